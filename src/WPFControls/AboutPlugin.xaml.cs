using System.Reflection;

namespace MelroLor.WPFControls
{
    /// <summary>
    /// About box: the add-in's vendor and the version of this assembly. OK and the close button
    /// both just end the dialog.
    /// </summary>
    public partial class AboutPlugin : CustomControl
    {
        public AboutPlugin()
        {
            InitializeComponent();
            VersionText.Text = $"Version {Assembly.GetExecutingAssembly().GetName().Version}";
        }
    }
}
