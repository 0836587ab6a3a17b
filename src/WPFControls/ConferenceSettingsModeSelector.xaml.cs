/*
 * Code-behind for the conference mode selector; the constructor only loads the XAML-defined
 * layout.
 */
namespace MelroLor.WPFControls
{
    /// <summary>
    /// Выбор режима конференции
    /// </summary>
    public partial class ConferenceSettingsModeSelector : CustomControl
    {
        public ConferenceSettingsModeSelector()
        {
            InitializeComponent();
        }
    }
}
