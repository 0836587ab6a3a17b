/*
 * Code-behind for the conference schedule mode selector; its constructor only builds the layout
 * declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelroLor.WPFControls
{
    /// <summary>
    /// Выбор режима расписания конференции
    /// </summary>
    public partial class ConferenceSettingsScheduleSelector : CustomControl
    {
        public ConferenceSettingsScheduleSelector()
        {
            InitializeComponent();
        }
    }
}
