/*
 * A wizard step that lets the user choose whether a conference is private or public, stored as
 * allow_guests on the Conference it is given. The form keeps the caller's Conference object, so
 * writing to it changes the caller's data directly. In update mode the radio buttons start from
 * the current value, InitializeUI greys out the public option when the license lacks webinar
 * support, and the finish handler writes the choice back before signalling success.
 */
using System.Windows;
using System.Windows.Controls;
using MelroLor.Models;

namespace MelroLor.WPFControls
{
    public partial class ConferenceTypeForm: CustomControl
    {
        readonly Conference conf;

        public ConferenceTypeForm(ref Conference conference, bool isUpdate = false)
        {
            conf = conference;

            // The controls must exist before LoadValuesFromConf sets them, so this call comes
            // first.
            InitializeComponent();

            if (isUpdate)
            {
                confTypeTitle.Content = Properties.Resources.confTypeTitle_update;

                LoadValuesFromConf();
            }
        }

        public override void InitializeUI()
        {
            License license = Globals.ThisAddIn.GetLicense();
            // With no license the public option stays enabled.
            if (license != null)
            {
                if (!license.enabled_webinar)
                {
                    confTypeIsPublicRadioButton.IsEnabled = false;
                    confTypeIsPublicTextBlock.IsEnabled = false;

                    confTypeLicenseErrorTextBlock.Visibility = Visibility.Visible;
                }
            }
        }

        void LoadValuesFromConf()
        {
            confTypeIsPrivateRadioButton.IsChecked = !conf.allow_guests;
            confTypeIsPublicRadioButton.IsChecked = conf.allow_guests;
        }

        protected override void OnButtonFinish(object sender, RoutedEventArgs e)
        {
            // A checked public button sets allow_guests to true; otherwise it becomes false.
            conf.allow_guests = confTypeIsPublicRadioButton.IsChecked.Value;
            onSuccess?.Invoke();
        }
    }
}
