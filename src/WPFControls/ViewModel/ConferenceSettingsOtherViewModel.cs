/*
 * Presents the conference options for muting participants' microphones on entry, stopping their
 * cameras on entry and disabling audio remarks to WPF bindings. Each option pairs an Enabled value
 * stored in the ConferenceModel with an Available flag and a Visibility. Init fills them from
 * Settings in a fixed order: hidden flags first, then defaults on first setup only, then locks.
 * The audio-remarks option adds a server lock field that gates its Available flag and drives a
 * computed hint visibility. GroupVisibility and the hint have no backing fields, so the setters
 * they depend on raise their change notices.
 */
using MelroLor.WPFControls.Model.ConferenceSettings;

namespace MelroLor.WPFControls.ViewModel
{
    public class ConferenceSettingsOtherViewModel : ViewModelBase
    {
        private readonly ConferenceModel _conference;
        private bool _isMuteParticipantsOnEntryAvailable;
        private System.Windows.Visibility _muteParticipantsOnEntryVisibility;
        private bool _isStopParticipantsVideoOnEntryAvailable;
        private System.Windows.Visibility _stopParticipantsVideoOnEntryVisibility;
        private System.Windows.Visibility _disableAudioRemarksVisibility;
        private bool _isDisableAudioRemarksAvailable;
        /// <summary>
        /// Copied from the server lock in LoadLockedProperties. Both the
        /// IsDisableAudioRemarksAvailable setter and the hint read it, so it must be stored before
        /// that setter runs.
        /// </summary>
        private bool _audioRemarksLockedFromServer;

        /// <summary>
        /// Collapses the section only when all three options are collapsed. There is no outer group
        /// switch, and the fields start at Visible, so the section shows until Init has collapsed
        /// every option.
        /// </summary>
        public System.Windows.Visibility GroupVisibility
        {
            get
            {
                if (MuteParticipantsOnEntryVisibility == System.Windows.Visibility.Collapsed
                    && StopParticipantsVideoOnEntryVisibility == System.Windows.Visibility.Collapsed
                    && DisableAudioRemarksVisibility == System.Windows.Visibility.Collapsed)
                    return System.Windows.Visibility.Collapsed;
                return System.Windows.Visibility.Visible;
            }
        }

        public bool IsMuteParticipantsOnEntryEnabled
        {
            get
            {
                return _conference.IsMuteParticipantsOnEntry;
            }
            set
            {
                _conference.IsMuteParticipantsOnEntry = value;
                OnPropertyChanged("IsMuteParticipantsOnEntryEnabled");
            }
        }
        public bool IsMuteParticipantsOnEntryAvailable
        {
            get
            {
                return _isMuteParticipantsOnEntryAvailable;
            }
            set
            {
                _isMuteParticipantsOnEntryAvailable = value;
                OnPropertyChanged("IsMuteParticipantsOnEntryAvailable");
            }
        }
        public System.Windows.Visibility MuteParticipantsOnEntryVisibility
        {
            get
            {
                return _muteParticipantsOnEntryVisibility;
            }
            set
            {
                _muteParticipantsOnEntryVisibility = value;
                OnPropertyChanged("MuteParticipantsOnEntryVisibility");
                OnPropertyChanged("GroupVisibility");
            }
        }


        public bool IsStopParticipantsVideoOnEntryEnabled
        {
            get
            {
                return _conference.IsStopParticipantsVideoOnEntry;
            }
            set
            {
                _conference.IsStopParticipantsVideoOnEntry = value;
                OnPropertyChanged("IsStopParticipantsVideoOnEntryEnabled");
            }
        }
        public bool IsStopParticipantsVideoOnEntryAvailable
        {
            get
            {
                return _isStopParticipantsVideoOnEntryAvailable;
            }
            set
            {
                _isStopParticipantsVideoOnEntryAvailable = value;
                OnPropertyChanged("IsStopParticipantsVideoOnEntryAvailable");
            }
        }
        public System.Windows.Visibility StopParticipantsVideoOnEntryVisibility
        {
            get
            {
                return _stopParticipantsVideoOnEntryVisibility;
            }
            set
            {
                _stopParticipantsVideoOnEntryVisibility = value;
                OnPropertyChanged("StopParticipantsVideoOnEntryVisibility");
                OnPropertyChanged("GroupVisibility");
            }
        }

        public bool IsDisableAudioRemarksEnabled
        {
            get
            {
                return _conference.DisableAudioRemarks;
            }
            set
            {
                _conference.DisableAudioRemarks = value;
                OnPropertyChanged("IsDisableAudioRemarksEnabled");
            }
        }
        public System.Windows.Visibility DisableAudioRemarksVisibility
        {
            get
            {
                return _disableAudioRemarksVisibility;
            }
            set
            {
                _disableAudioRemarksVisibility = value;
                OnPropertyChanged("DisableAudioRemarksVisibility");
                OnPropertyChanged("GroupVisibility");
            }
        }
        public bool IsDisableAudioRemarksAvailable
        {
            get
            {
                return _isDisableAudioRemarksAvailable;
            }
            set
            {
                // Available is the value AND not locked: with the lock set, even true is stored as
                // false, and with no lock the value is stored as given.
                _isDisableAudioRemarksAvailable = value && !_audioRemarksLockedFromServer;
                OnPropertyChanged("IsDisableAudioRemarksAvailable");
                // The hint is computed from this flag, so its notice is raised here as well.
                OnPropertyChanged("DisableAudioRemarksHintVisibility");
            }
        }

        /// <summary>
        /// Shows only when the server does not lock the option and Available is false. Traced: lock
        /// on gives Collapsed whatever Available holds; lock off with Available set to true gives
        /// Collapsed; lock off with Available set to false gives Visible. Init itself only ever
        /// sets Available to true.
        /// </summary>
        public System.Windows.Visibility DisableAudioRemarksHintVisibility
        {
            get
            {
                if (_audioRemarksLockedFromServer)
                    return System.Windows.Visibility.Collapsed;

                if (!IsDisableAudioRemarksAvailable)
                    return System.Windows.Visibility.Visible;
                
                return System.Windows.Visibility.Collapsed;
            }
        }

        public ConferenceSettingsOtherViewModel()
        {
            _conference = new ConferenceModel();
        }

        public ConferenceSettingsOtherViewModel(ConferenceModel conference)
        {
            _conference = conference;
        }

        /// <summary>
        /// Order matters for audio remarks. LoadHiddenProperties may set Available using the lock
        /// left from before, and LoadLockedProperties runs last so that Available is recomputed
        /// with the current lock.
        /// </summary>
        public void Init(Settings settings, bool isUpdate)
        {
            LoadHiddenProperties(settings);
            if (!isUpdate)
                LoadDefaultValues(settings);
            LoadLockedProperties(settings);
        }

        /// <summary>
        /// These only collapse, so an option hidden once stays hidden on later Init calls.
        /// </summary>
        private void LoadHiddenProperties(Settings settings)
        {
            if (settings.hidden.conference.on_join_mute_mic)
                MuteParticipantsOnEntryVisibility = System.Windows.Visibility.Collapsed;

            if (settings.hidden.conference.on_join_mute_camera)
                StopParticipantsVideoOnEntryVisibility = System.Windows.Visibility.Collapsed;

            // Hiding the option also asks for Available true, computed with the previous lock
            // value (false on the first Init). The final value comes from LoadLockedProperties.
            if (settings.hidden.conference.disable_audio_remarks)
            {
                DisableAudioRemarksVisibility = System.Windows.Visibility.Collapsed;
                IsDisableAudioRemarksAvailable = true;
            }
        }

        private void LoadDefaultValues(Settings settings)
        {
            // Smart meeting mode always starts with participants muted, whatever the server
            // default says. An update keeps the saved value, because this method is skipped then.
            IsMuteParticipantsOnEntryEnabled = _conference.Mode == ConferenceModel.ConferenceMode.SmartMeeting
                                               || settings.defaults.conference.on_join_mute_mic == 1;

            // There is no mode override for the camera: only a default of exactly 1 turns it on,
            // so 0 or 2 leave it off.
            IsStopParticipantsVideoOnEntryEnabled = settings.defaults.conference.on_join_mute_camera == 1;

            // The model takes this default even when the option is hidden, because hiding changes
            // only the view properties.
            IsDisableAudioRemarksEnabled = settings.defaults.conference.disable_audio_remarks == 1;
        }

        private void LoadLockedProperties(Settings settings)
        {
            // A lock flag of true gives Available false, and the model value loaded earlier stays
            // as it was.
            IsMuteParticipantsOnEntryAvailable = !settings.locked.conference.on_join_mute_mic;
            IsStopParticipantsVideoOnEntryAvailable = !settings.locked.conference.on_join_mute_camera;
            // The lock is stored first, so the setter makes the option available unless locked and
            // refreshes the hint.
            _audioRemarksLockedFromServer = settings.locked.conference.disable_audio_remarks;
            IsDisableAudioRemarksAvailable = true;
        }
    }
}
