/*
 * Shows a titled progress bar that Start makes creep up by one each second. Complete stops that
 * creep and animates the bar from its current value to 100 over half a second. When the animation
 * ends, the text reads "Done" and onSuccess is invoked if it is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MelroLor.WPFControls
{
    /// <summary>
    /// Interaction logic for ProgressVisualizer.xaml
    /// </summary>
    public partial class ProgressVisualizer : CustomControl
    {
        readonly DispatcherTimer dispatcherTimer;
        public ProgressVisualizer(string title = "") : base()
        {
            InitializeComponent();

            Tittle.Content = title;

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += UpdateProgress;
            // Each tick adds one to the bar, so after Start the bar gains one unit per second
            // until Complete is called.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        }
        void UpdateProgress(object sender, EventArgs e) => pBar.Value++;
        public void Complete()
        {
            // The timer is stopped first so that no tick changes the value while it is being
            // animated.
            dispatcherTimer.Stop();
            // The animation starts from the bar's current value, e.g. 37, and runs to 100.
            var animation = new DoubleAnimation(pBar.Value, 100, TimeSpan.FromMilliseconds(500));
            animation.Completed += (object sender, EventArgs e) =>
            {
                pBar.Value = 100;
                ProgressValueText.Text = "Done";
                onSuccess?.Invoke();
            };

            pBar.BeginAnimation(ProgressBar.ValueProperty, animation);
        }
        public void Start() => dispatcherTimer.Start();
    }
}
