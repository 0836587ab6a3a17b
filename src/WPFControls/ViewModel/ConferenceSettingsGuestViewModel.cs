/*
 * Presents a conference's guest permissions (sending messages, audio and video) to WPF bindings.
 * Each option has three properties: an Enabled value that reads and writes the ConferenceModel
 * directly, an Allowed flag set to the opposite of the option's lock flag in the settings, and a
 * Visibility that collapses when the settings hide the option. Init fills these from a Settings
 * object in a fixed order: hidden flags first, then defaults on first setup only, then locks.
 * GroupVisibility is computed from the other visibilities, so every setter it depends on also
 * raises its change notice.
 */
using MelroLor.WPFControls.Model.ConferenceSettings;

namespace MelroLor.WPFControls.ViewModel
{
    public class ConferenceSettingsGuestViewModel : ViewModelBase
    {
        /// <summary>
        /// The model that the three Enabled properties read and write; a constructor sets it once
        /// and it is never replaced.
        /// </summary>
        private readonly ConferenceModel _conference;
        private bool _isGuestMessagesAllowed;
        private System.Windows.Visibility _guestMessagesVisibility;
        private bool _isGuestAudioAllowed;
        private System.Windows.Visibility _guestAudioVisibility;
        private bool _isGuestVideoAllowed;
        private System.Windows.Visibility _guestVideoVisibility;

        /// <summary>
        /// Collapses the whole guest section when the outer GuestGroupVisibility is Collapsed or
        /// when all three options are collapsed; Hidden counts as shown here. The per-option fields
        /// start at Visible, the enum's zero value, so the section shows once GuestGroupVisibility
        /// leaves Collapsed, unless Init has collapsed every option.
        /// </summary>
        public System.Windows.Visibility GroupVisibility
        {
            get
            {
                if (GuestGroupVisibility == System.Windows.Visibility.Collapsed)
                    return GuestGroupVisibility;

                if (GuestMessagesVisibility == System.Windows.Visibility.Collapsed 
                    && GuestAudioVisibility == System.Windows.Visibility.Collapsed 
                    && GuestVideoVisibility == System.Windows.Visibility.Collapsed)
                    return System.Windows.Visibility.Collapsed;
                return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Starts Collapsed, so GroupVisibility reports Collapsed until a caller sets this to
        /// Visible or Hidden.
        /// </summary>
        private System.Windows.Visibility _guestGroupVisibility = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility GuestGroupVisibility
        {
            get { return _guestGroupVisibility; }
            set
            {
                _guestGroupVisibility = value;
                OnPropertyChanged("GuestGroupVisibility");
                // GroupVisibility has no backing field, so bindings re-read it only when this
                // notice is raised.
                OnPropertyChanged("GroupVisibility");
            }
        }

        #region IsGuestMessagesEnabled

        /// <summary>
        /// Writes go straight into the model's IsGuestMessagesAllowed, and only this setter raises
        /// a notice, so changes made to the model by other code are not announced here.
        /// </summary>
        public bool IsGuestMessagesEnabled
        {
            get
            {
                return _conference.IsGuestMessagesAllowed;
            }
            set
            {
                _conference.IsGuestMessagesAllowed = value;
                OnPropertyChanged("IsGuestMessagesEnabled");
            }
        }

        /// <summary>
        /// Kept apart from the model value and filled by LoadLockedProperties as the opposite of
        /// the server lock flag.
        /// </summary>
        public bool IsGuestMessagesAllowed
        {
            get
            {
                return _isGuestMessagesAllowed;
            }
            set
            {
                _isGuestMessagesAllowed = value;
                OnPropertyChanged("IsGuestMessagesAllowed");
            }
        }

        public System.Windows.Visibility GuestMessagesVisibility
        {
            get
            {
                return _guestMessagesVisibility;
            }
            set
            {
                _guestMessagesVisibility = value;
                OnPropertyChanged("GuestMessagesVisibility");
                OnPropertyChanged("GroupVisibility");
            }
        }
        #endregion

        #region IsGuestAudioEnabled

        public bool IsGuestAudioEnabled
        {
            get
            {
                return _conference.IsGuestAudioAllowed;
            }
            set
            {
                _conference.IsGuestAudioAllowed = value;
                OnPropertyChanged("IsGuestAudioEnabled");
            }
        }
        public bool IsGuestAudioAllowed
        {
            get
            {
                return _isGuestAudioAllowed;
            }
            set
            {
                _isGuestAudioAllowed = value;
                OnPropertyChanged("IsGuestAudioAllowed");
            }
        }
        public System.Windows.Visibility GuestAudioVisibility
        {
            get
            {
                return _guestAudioVisibility;
            }
            set
            {
                _guestAudioVisibility = value;
                OnPropertyChanged("GuestAudioVisibility");
                OnPropertyChanged("GroupVisibility");
            }
        }
        #endregion

        #region IsGuestVideoEnabled

        public bool IsGuestVideoEnabled
        {
            get
            {
                return _conference.IsGuestVideoAllowed;
            }
            set
            {
                _conference.IsGuestVideoAllowed = value;
                OnPropertyChanged("IsGuestVideoEnabled");
            }
        }
        public bool IsGuestVideoAllowed
        {
            get
            {
                return _isGuestVideoAllowed;
            }
            set
            {
                _isGuestVideoAllowed = value;
                OnPropertyChanged("IsGuestVideoAllowed");
            }
        }
        public System.Windows.Visibility GuestVideoVisibility
        {
            get
            {
                return _guestVideoVisibility;
            }
            set
            {
                _guestVideoVisibility = value;
                OnPropertyChanged("GuestVideoVisibility");
                OnPropertyChanged("GroupVisibility");
            }
        }
        #endregion

        public ConferenceSettingsGuestViewModel()
        {
            _conference = new ConferenceModel();
        }

        /// <summary>
        /// Shares the caller's model, so the Enabled setters write into that instance.
        /// </summary>
        public ConferenceSettingsGuestViewModel(ConferenceModel conference)
        {
            _conference = conference;
        }

        /// <summary>
        /// With isUpdate true, the values already in the model are kept and only visibility and
        /// locks are refreshed; with false, the three Enabled values are overwritten by the server
        /// defaults.
        /// </summary>
        public void Init(Settings settings, bool isUpdate)
        {
            LoadHiddenProperties(settings);
            if (!isUpdate)
                LoadDefaultValues(settings);
            LoadLockedProperties(settings);
        }

        /// <summary>
        /// Only collapses: nothing here sets Visible, so an option hidden by one Init call stays
        /// collapsed through later calls with different Settings.
        /// </summary>
        private void LoadHiddenProperties(Settings settings)
        {
            if (settings.hidden.conference.guest_send_messages)
                GuestMessagesVisibility = System.Windows.Visibility.Collapsed;
                
            if (settings.hidden.conference.guest_send_audio)
                GuestAudioVisibility = System.Windows.Visibility.Collapsed;

            if (settings.hidden.conference.guest_send_video)
                GuestVideoVisibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Only the integer 1 means on, so 1 gives true while 0, or any other number such as 2,
        /// gives false.
        /// </summary>
        private void LoadDefaultValues(Settings settings)
        {
            IsGuestMessagesEnabled = settings.defaults.conference.guest_send_messages == 1;

            IsGuestAudioEnabled = settings.defaults.conference.guest_send_audio == 1;

            IsGuestVideoEnabled = settings.defaults.conference.guest_send_video == 1;

        }

        /// <summary>
        /// A lock flag of true gives Allowed false. The lock does not change the model, so a locked
        /// option still holds the default loaded just before.
        /// </summary>
        private void LoadLockedProperties(Settings settings)
        {
            IsGuestMessagesAllowed = !settings.locked.conference.guest_send_messages;
            IsGuestAudioAllowed = !settings.locked.conference.guest_send_audio;
            IsGuestVideoAllowed = !settings.locked.conference.guest_send_video;
        }
    }
}
