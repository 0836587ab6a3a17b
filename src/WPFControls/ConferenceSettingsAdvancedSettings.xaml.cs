using System.Windows;
using System.Windows.Controls;

namespace MelroLor.WPFControls
{
    /// <summary>
    /// Дополнительные параметры конференции в форме создания 
    /// </summary>
    public partial class ConferenceSettingsAdvancedSettings : CustomControl
    {
        /// <summary>
        /// The constructor only loads the XAML and assigns no values.
        /// </summary>
        public ConferenceSettingsAdvancedSettings()
        {
            InitializeComponent();
        }
    }
}
