/*
 * Exposes a checkbox control's header, tooltip and state as dependency properties that its XAML
 * and outside bindings can target. Each one is registered with BindsTwoWayByDefault, so a parent
 * binding writes changes made in the control back to its source without declaring Mode=TwoWay.
 */
using System.Windows;

namespace MelroLor.WPFControls
{
    /// <summary>
    /// Логика взаимодействия для LabeledCheckBox.xaml
    /// </summary>
    public partial class LabeledCheckBox : CustomControl
    {
        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register(
            "HeaderText",
            typeof(string),
            typeof(LabeledCheckBox),
            new FrameworkPropertyMetadata(
                "Header",
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string HeaderText
        {
            // WPF bindings and XAML set the value through SetValue directly and skip this setter,
            // so logic added here would not run for them.
            set { SetValue(HeaderTextProperty, value); }
            get { return (string)GetValue(HeaderTextProperty); }
        }

        public static System.Windows.DependencyProperty TooltipTextProperty =
            System.Windows.DependencyProperty.Register(
            "TooltipText",
            typeof(string),
            typeof(LabeledCheckBox),
            new System.Windows.FrameworkPropertyMetadata(
                "Tooltip Tooltip Tooltip",
                System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string TooltipText
        {
            set { SetValue(TooltipTextProperty, value); }
            get { return (string)GetValue(TooltipTextProperty); }
        }

        /// <summary>
        /// The default is Visible, so the tooltip shows unless a consumer sets Hidden or Collapsed.
        /// </summary>
        public static DependencyProperty TooltipVisibilityProperty =
            DependencyProperty.Register(
            "TooltipVisibility",
            typeof(Visibility),
            typeof(LabeledCheckBox),
            new FrameworkPropertyMetadata(
                Visibility.Visible,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Visibility TooltipVisibility
        {
            set { SetValue(TooltipVisibilityProperty, value); }
            get { return (Visibility)GetValue(TooltipVisibilityProperty); }
        }

        /// <summary>
        /// Because binding is two-way by default, toggling the box updates a bound flag directly;
        /// it starts as false.
        /// </summary>
        public static DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(
            "IsChecked",
            typeof(bool),
            typeof(LabeledCheckBox),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsChecked
        {
            set { SetValue(IsCheckedProperty, value); }
            get { return (bool)GetValue(IsCheckedProperty); }
        }

        /// <summary>
        /// This starts as false, so a consumer must set or bind it to get true.
        /// </summary>
        public static DependencyProperty IsAvailableProperty =
            DependencyProperty.Register(
            "IsAvailable",
            typeof(bool),
            typeof(LabeledCheckBox),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsAvailable
        {
            set { SetValue(IsAvailableProperty, value); }
            get { return (bool)GetValue(IsAvailableProperty); }
        }

        public LabeledCheckBox()
        {
            // Loads the XAML-defined visuals; named elements from the XAML stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
