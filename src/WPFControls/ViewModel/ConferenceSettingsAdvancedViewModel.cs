/*
 * Presents a conference's advanced options (guest participants, waiting room, PIN, recording and
 * transcription) as bindable properties that read and write straight through to a ConferenceModel,
 * raising change notifications for each dependent visibility or availability flag. Init runs the
 * setup in a fixed order: admin defaults for a new conference, then locks, then hidden flags, then
 * server config for transcription and recording, then the license, so a later stage can override
 * an earlier one. Availability and visibility flags are kept in this view model's own fields,
 * while the chosen values live in the model. The guest flag reshapes the waiting-room list, the
 * PIN flag drives PIN generation and validation, and several transcript flags combine into one
 * group visibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using MelroLor.WPFControls.Commands;
using MelroLor.WPFControls.Model.ConferenceSettings;
using MelroLor.Properties;
using MelroLor.Utils;

namespace MelroLor.WPFControls.ViewModel
{
    /// <summary>
    /// ViewModel for the advanced settings of a conference.
    /// </summary>
    public class ConferenceSettingsAdvancedViewModel : ViewModelValidatable
    {
        //Underlying conference
        private readonly ConferenceModel _conference;
        //For InnerGuestsCanBeOfflineCheckbox update
        public event Action OnIsGuestsAllowedChanged = delegate { };

        #region General properties
        /// <summary>
        /// Visibility of the whole advanced settings group.
        /// </summary>
        public Visibility GroupVisibility
        {
            get
            {
                // The whole group collapses only when all five sections are collapsed, so any one
                // visible section keeps it shown; it is recomputed on each read, and the guest,
                // waiting-room, recording and transcript-group setters raise a change for it.
                if (PinVisibility == Visibility.Collapsed
                    && PutInWaitingRoomVisibility == Visibility.Collapsed
                    && ConferenceRecordingVisibility == Visibility.Collapsed
                    && ConferenceTranscriptGroupVisibility == Visibility.Collapsed
                    && GuestParticipantsVisibility == Visibility.Collapsed)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        #region GuestParticipantsCheckbox
        /// <summary>
        /// Is guest participants allowed property.
        /// </summary>
        public bool IsGuestParticipantsEnabled
        {
            get
            {
                return _conference.IsGuestsAllowed;
            }
            set
            {
                _conference.IsGuestsAllowed = value;

                // Captured before any notification, so the index restored and range-checked below
                // is the one from before the option list is rebuilt.
                int guestsIndex = WaitingRoomComboboxSelectedIndex;

                OnPropertyChanged(nameof(IsGuestParticipantsEnabled));
                // The guest flag changes the option list, because the Guests mode is offered only
                // when guests are allowed, and it also changes each entry's wording, because
                // ToUIString receives the flag.
                OnPropertyChanged(nameof(WaitingRoomComboboxOptions));
                OnPropertyChanged(nameof(WaitingRoomComboboxSelectedIndex));

                // The event starts with an empty delegate, so this call works even with no
                // subscribers.
                OnIsGuestsAllowedChanged();
                // When guests are switched off and the old index lies past the end of the
                // shortened list, the waiting room is turned off rather than left on some other
                // mode. Example: four modes shrink to three options, an old index of 3 is >= 3, so
                // the waiting room goes off and the clamp below gives 2.
                if (!value && guestsIndex >= WaitingRoomComboboxOptions.Count)
                {
                    IsPutParticipantsInWaitRoomEnabled = false;
                }
                // Brings the saved index back into 0..Count-1 of the current list; when guests are
                // on, the list is full and an in-range index passes through unchanged.
                WaitingRoomComboboxSelectedIndex = MathHelper.Clamp(
                                                            guestsIndex,
                                                            0,
                                                            WaitingRoomComboboxOptions.Count - 1);
            }
        }
        /// <summary>
        /// Guest participants checkbox tooltip text.
        /// </summary>
        private string _guestTooltipText;
        public string GuestTooltipText
        {
            get
            {
                return _guestTooltipText;
            }
            set
            {
                _guestTooltipText = value;
                OnPropertyChanged(nameof(GuestTooltipText));
            }
        }

        /// <summary>
        /// Is guest participants checkbox available property.
        /// </summary>
        private bool _isGuestParticipantsAvailable;
        public bool IsGuestParticipantsAvailable
        {
            get
            {
                return _isGuestParticipantsAvailable;
            }
            set
            {
                _isGuestParticipantsAvailable = value;
                OnPropertyChanged(nameof(IsGuestParticipantsAvailable));
            }
        }

        /// <summary>
        /// Guest participants checkbox visibility state.
        /// </summary>
        private Visibility _guestParticipantsVisibility;
        public Visibility GuestParticipantsVisibility
        {
            get
            {
                return _guestParticipantsVisibility;
            }
            set
            {
                _guestParticipantsVisibility = value;
                OnPropertyChanged(nameof(GuestParticipantsVisibility));
                OnPropertyChanged(nameof(GroupVisibility));
            }
        }
        #endregion
        #region PutInWaitingRoomCheckbox
        /// <summary>
        /// Is put guests in waiting room property.
        /// </summary>
        public bool IsPutParticipantsInWaitRoomEnabled
        {
            get
            {
                return _conference.IsWaitingRoomOnEntry;
            }
            set
            {
                _conference.IsWaitingRoomOnEntry = value;
                OnPropertyChanged(nameof(IsPutParticipantsInWaitRoomEnabled));
                // The options and the combobox visibility are raised so the list is rebuilt and
                // the combobox shows or hides with the checkbox.
                OnPropertyChanged(nameof(WaitingRoomComboboxOptions));
                OnPropertyChanged(nameof(WaitingRoomComboboxVisibility));
            }
        }


        /// <summary>
        /// Is put guests in waiting room checkbox available property.
        /// </summary>
        private bool _isPutParticipantsInWaitRoomAvailable;
        public bool IsPutParticipantsInWaitRoomAvailable
        {
            get
            {
                return _isPutParticipantsInWaitRoomAvailable;
            }
            set
            {
                _isPutParticipantsInWaitRoomAvailable = value;
                OnPropertyChanged(nameof(IsPutParticipantsInWaitRoomAvailable));
            }
        }


        /// <summary>
        /// Is put guests in waiting room checkbox visibility property.
        /// </summary>
        private Visibility _putInWaitingRoomVisibility;
        public Visibility PutInWaitingRoomVisibility
        {
            get
            {
                return _putInWaitingRoomVisibility;
            }
            set
            {
                _putInWaitingRoomVisibility = value;
                OnPropertyChanged(nameof(PutInWaitingRoomVisibility));
                OnPropertyChanged(nameof(GroupVisibility));
            }
        }

        /// <summary>
        /// Waiting room checkbox options.
        /// </summary>
        public ObservableCollection<string> WaitingRoomComboboxOptions => new ObservableCollection<string>(
            from mode in Enum.GetValues(typeof(ConferenceModel.WaitingRoomMode)).Cast<ConferenceModel.WaitingRoomMode>()
            where mode != ConferenceModel.WaitingRoomMode.Guests || _conference.IsGuestsAllowed
            select mode.ToUIString(_conference.IsGuestsAllowed)
        );

        /// <summary>
        /// Get waiting room checkbox visibility.
        /// </summary>
        public Visibility WaitingRoomComboboxVisibility
        {
            get
            {
                if (!_conference.IsWaitingRoomOnEntry)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }


        /// <summary>
        /// Get or set waiting room checkbox selected index.
        /// </summary>
        public int WaitingRoomComboboxSelectedIndex
        {
            // The selected index is the WaitingRoomMode value cast to int, so combobox positions
            // must match the enum's numeric order; the options property builds a new list from
            // Enum.GetValues in that order on every read, leaving out Guests unless guests are
            // allowed.
            get => (int)_conference.WaitingRoomOnEntryMode;
            set
            {
                // A combobox reports -1 when nothing is selected, and that is stored as the first
                // mode instead of an undefined enum value; values above the range are not checked
                // here, and IsGuestParticipantsEnabled clamps them itself.
                if (value < 0)
                {
                    value = 0;
                }
                _conference.WaitingRoomOnEntryMode = (ConferenceModel.WaitingRoomMode)value;
                OnPropertyChanged(nameof(WaitingRoomComboboxSelectedIndex));
            }
        }
        #endregion
        #region PinCheckbox
        /// <summary>
        /// Is random pin is enabled property.
        /// </summary>
        public bool IsPinEnabled
        {
            get
            {
                return _conference.IsPinEnabled;
            }
            set
            {
                _conference.IsPinEnabled = value;
                // The model flag is written first so the validation run by the PIN setter sees the
                // new state. Enabling puts in a fresh six-digit PIN; disabling puts in the
                // placeholder resource text, which ValidatePin skips because the PIN is off.
                PIN = value ? RandomPin : Resources.confSettingsPinTextBox;

                OnPropertyChanged(nameof(IsPinEnabled));
                // Editing needs both the enabled flag and availability, so this is raised from
                // here and from IsPinAvailable.
                OnPropertyChanged(nameof(IsPinEditingAvailable));
                OnPropertyChanged(nameof(PinComboboxVisibility));
            }
        }

        /// <summary>
        /// Is pin gen enabled checkbox available property.
        /// </summary>
        private bool _isPinAvailable;
        public bool IsPinAvailable
        {
            get
            {
                return _isPinAvailable;
            }
            set
            {
                _isPinAvailable = value;
                OnPropertyChanged(nameof(IsPinAvailable));
                OnPropertyChanged(nameof(IsPinEditingAvailable));
            }
        }

        /// <summary>
        /// Is pin editing available property.
        /// </summary>
        public bool IsPinEditingAvailable => IsPinEnabled && IsPinAvailable;

        /// <summary>
        /// Is pin availability checkbox visibility state.
        /// </summary>
        private Visibility _pinVisibility;
        public Visibility PinVisibility
        {
            get
            {
                return _pinVisibility;
            }
            set
            {
                _pinVisibility = value;
                OnPropertyChanged(nameof(PinVisibility));
            }
        }

        /// <summary>
        /// Pin combobox visibility state.
        /// </summary>
        public Visibility PinComboboxVisibility
        {
            get
            {
                if (!IsPinEnabled)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Conference pin property.
        /// </summary>
        public string PIN
        {
            get
            {
                return _conference.PIN;
            }
            set
            {
                _conference.PIN = value;
                OnPropertyChanged(nameof(PIN));
                // Every assignment, whether typed by the user, generated, or set by IsPinEnabled,
                // re-runs validation so the errors track the current text.
                ValidatePin();
            }
        }

        /// <summary>
        /// Gen pin button command.
        /// </summary>
        private RelayCommand _generatePinCommand;
        public RelayCommand GeneratePinCommand
        {
            get
            {
                // Created on first read and cached, so the view binds to one command instance;
                // each run replaces the PIN with a new random one, which the PIN setter
                // revalidates.
                return _generatePinCommand ?? (_generatePinCommand = new RelayCommand(obj =>
                {
                    PIN = RandomPin;
                }));
            }
        }

        #endregion
        #endregion

        #region Constructors
        public ConferenceSettingsAdvancedViewModel()
        {
            // Without a given model a new ConferenceModel is created; the other constructor keeps
            // the caller's model, so every setter here writes straight into it.
            _conference = new ConferenceModel();
        }

        public ConferenceSettingsAdvancedViewModel(ConferenceModel conference)
        {
            _conference = conference;
        }
        #endregion

        #region Initialization methods
        /// <summary>
        /// Initialize settings view model.
        /// </summary>
        public void Init(Settings settings, License license, ConferenceConfig config, ServerInfo serverInfo, bool isUpdate)
        {
            // Set first so LoadLicenseProperties, which runs last, can replace it with the
            // not-available text.
            GuestTooltipText = Resources.confSettingsGuestsCheckBoxTooltip;

            if (!isUpdate)
            {
                // Admin defaults apply only to a new conference; an update keeps the conference's
                // saved values.
                LoadDefaultValues(settings);
            }
            else
            {
                // Re-assigning the current value still runs the setter, which rebuilds the
                // waiting-room options, fires the guest event and clamps the selected index to the
                // saved guest flag.
                IsGuestParticipantsEnabled = _conference.IsGuestsAllowed;
            }
            // Locks and hidden flags come after the defaults so they apply whatever the starting
            // values; the server-config and license steps after them can change availability
            // again.
            LoadLockedProperties(settings);
            LoadHiddenProperties(settings);
            // Without a server config, recording and transcription keep their lock-based state and
            // the language list is not filled here.
            if (config != null)
            {
                LoadConferenceTranscriptSettings(config);
                LoadConferenceRecordingSettings(serverInfo, settings);

                // The automatic entry is always first, so index 0 means automatic detection;
                // server codes follow as English names, and codes the lookup cannot name are
                // dropped.
                TranscriptLanguages = new ObservableCollection<string>
                {
                    Resources.confSettingsTranscriptionSelectAutomaticallyText
                };
                foreach (string lang in GetTranscriptionLanguages(config.conference.available_recognition_languages))
                {
                    TranscriptLanguages.Add(lang);
                }

                // The server's default language is for a new conference; an update keeps its own.
                if (!isUpdate && string.IsNullOrEmpty(config.ui.sai_recognition_language))
                {
                    // The automatic entry is stored by the setter as an empty language code.
                    ConferenceTranscriptSelectedItem = TranscriptLanguages[0];
                }
                else if (!isUpdate)
                {
                    ConferenceTranscriptSelectedItem = Globals.ThisAddIn.GetDefaultTranscriptionLanguageList()
                        .FromCodeToEnName(config.ui.sai_recognition_language);
                }
            }
            // Runs last so a license without webinars turns guests off and unavailable even if
            // defaults or locks enabled them.
            LoadLicenseProperties(license);
        }

        /// <summary>
        /// Load hidden properties from config.
        /// </summary>
        private void LoadHiddenProperties(Settings settings)
        {
            if (settings.hidden.conference.pin)
            {
                PinVisibility = Visibility.Collapsed;
            }
            if (settings.hidden.conference.waiting_room)
            {
                PutInWaitingRoomVisibility = Visibility.Collapsed;
            }
            if (settings.hidden.conference.recording)
            {
                ConferenceRecordingVisibility = Visibility.Collapsed;
            }
            if (settings.hidden.conference.transcription)
            {
                // The flag is set before the notifications so the checkbox and hint bindings read
                // the hidden state; the group itself may stay visible when transcription is on.
                _isTranscriptHidden = true;
                OnPropertyChanged(nameof(ConferenceTranscriptCheckBoxVisibility));
                OnPropertyChanged(nameof(ConferenceTranscriptDisabledHintVisibility));
                UpdateTranscriptVisibility();
            }
            if (settings.hidden.conference.guest_participants)
            {
                GuestParticipantsVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Load license properties from license.
        /// </summary>
        private void LoadLicenseProperties(License license)
        {
            if (!license.enabled_webinar)
            {
                IsGuestParticipantsAvailable = false;
                // Going through the setter also turns off a waiting room left pointing past the
                // end of the guest-less list.
                IsGuestParticipantsEnabled = false;
                GuestTooltipText = Resources.confSettingsOptionNotAvailable;
            }
        }

        /// <summary>
        /// Load default properties from config.
        /// </summary>
        private void LoadDefaultValues(Settings settings)
        {
            // Defaults are integer flags where only 1 means on. Guests are set first so the guests
            // case below sees the default guest flag.
            IsGuestParticipantsEnabled = settings.defaults.conference.guest_participants == 1;
            IsPinEnabled = settings.defaults.conference.pin == 1;
            // An empty or missing waiting_room default leaves both the mode and the checkbox as
            // the model has them.
            if (!string.IsNullOrEmpty(settings.defaults.conference.waiting_room))
            {
                switch (settings.defaults.conference.waiting_room)
                {
                    case "all":
                        WaitingRoomComboboxSelectedIndex = (int)ConferenceModel.WaitingRoomMode.All;
                        IsPutParticipantsInWaitRoomEnabled = true;
                        break;
                    case "unplanned":
                        WaitingRoomComboboxSelectedIndex = (int)ConferenceModel.WaitingRoomMode.Unplanned;
                        IsPutParticipantsInWaitRoomEnabled = true;
                        break;
                    case "strangers":
                        WaitingRoomComboboxSelectedIndex = (int)ConferenceModel.WaitingRoomMode.Strangers;
                        IsPutParticipantsInWaitRoomEnabled = true;
                        break;
                    case "guests":
                        // Without guests the Guests mode is not offered, so the mode falls back to
                        // All and the waiting room stays off.
                        WaitingRoomComboboxSelectedIndex = _conference.IsGuestsAllowed ? (int)ConferenceModel.WaitingRoomMode.Guests : (int)ConferenceModel.WaitingRoomMode.All;
                        IsPutParticipantsInWaitRoomEnabled = _conference.IsGuestsAllowed;
                        break;
                    default:
                        // An unrecognised string selects All but leaves the waiting-room checkbox
                        // as it was.
                        WaitingRoomComboboxSelectedIndex = (int)ConferenceModel.WaitingRoomMode.All;
                        break;
                }
            }

            IsConferenceRecordingEnabled = settings.defaults.conference.recording == 1;
            IsConferenceTranscriptEnabled = settings.defaults.conference.transcription == 1;
        }

        /// <summary>
        /// Load locked properties from config.
        /// </summary>
        private void LoadLockedProperties(Settings settings)
        {
            // Each lock flag is inverted into an availability flag: a locked setting keeps its
            // value but its control is disabled.
            IsPinAvailable = !settings.locked.conference.pin;
            IsConferenceRecordingAvailable = !settings.locked.conference.recording;
            IsPutParticipantsInWaitRoomAvailable = !settings.locked.conference.waiting_room;
            IsConferenceTranscriptAvailable = !settings.locked.conference.transcription;
            IsGuestParticipantsAvailable = !settings.locked.conference.guest_participants;
        }
        #endregion

        #region Pin generator methods
        /// <summary>
        /// Generates a random pin of 6 digits.
        /// </summary>
        private string RandomPin
        {
            get
            {
                byte[] bytes = new byte[4];
                // A new generator is created and disposed on each read, so every read of RandomPin
                // yields a fresh value.
                using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
                {
                    generator.GetBytes(bytes);
                }
                // Four random bytes form a UInt32; modulo 899999 gives 0..899998, and adding
                // 100000 gives 100000..999998, so the PIN always has six digits and passes
                // ValidatePin. Example: 1000000 % 899999 = 100001, giving the PIN 200001.
                return (100000 + BitConverter.ToUInt32(bytes, 0) % 899999).ToString();
            }
        }
        #endregion
        #region Conference Recording
        #region Properties

        /// <summary>
        /// Text - member variable.
        /// </summary>
        private string _conferenceRecordingText = Resources.conferenceRecordingEnabledMessage;
        /// <summary>
        /// Conference Recording Available - property.
        /// </summary>
        private bool _isConferenceRecordingAvailable;
        public bool IsConferenceRecordingAvailable
        {
            get
            {
                return _isConferenceRecordingAvailable;
            }
            set
            {
                _isConferenceRecordingAvailable = value;
                OnPropertyChanged(nameof(IsConferenceRecordingAvailable));
            }
        }

        /// <summary>
        /// Conference Recording Visibility - property.
        /// </summary>
        private Visibility _conferenceRecordingVisibility;
        public Visibility ConferenceRecordingVisibility
        {
            get
            {
                return _conferenceRecordingVisibility;
            }
            set
            {
                _conferenceRecordingVisibility = value;
                OnPropertyChanged(nameof(ConferenceRecordingVisibility));
                OnPropertyChanged(nameof(GroupVisibility));
            }
        }

        /// <summary>
        /// Conference Recording Text - property.
        /// </summary>
        public string ConferenceRecordingText
        {
            get
            {
                return _conferenceRecordingText;
            }
            set
            {
                _conferenceRecordingText = value;
                OnPropertyChanged(nameof(ConferenceRecordingText));
            }
        }

        /// <summary>
        /// Conference Recording State - property.
        /// </summary>
        public bool IsConferenceRecordingEnabled
        {
            get
            {
                return _conference.IsConferenceRecordingEnabled;
            }
            set
            {
                _conference.IsConferenceRecordingEnabled = value;
                OnPropertyChanged(nameof(IsConferenceRecordingEnabled));
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Initialize Conference Recording.
        /// </summary>
        private void LoadConferenceRecordingSettings(
            ServerInfo serverInfo, Settings settings)
        {
            // Runs after LoadLockedProperties and overrides its availability: Forbidden forces
            // recording off and Enforced forces it on, both with the checkbox disabled and a
            // matching text.
            if (serverInfo.conference.recording == (int)State.Forbidden)
            {
                // Disable control.
                IsConferenceRecordingAvailable = false;
                IsConferenceRecordingEnabled = false;
                ConferenceRecordingText = Resources.conferenceRecordingDisabledMessage;
            }
            else if (serverInfo.conference.recording == (int)State.Enforced)
            {
                // Disable checkbox. It's always on.
                IsConferenceRecordingAvailable = false;
                IsConferenceRecordingEnabled = true;
                ConferenceRecordingText = Resources.conferenceRecordingEnabledMessage;
            }
            else
            {
                IsConferenceRecordingAvailable = !settings.locked.conference.recording;
                // When the server leaves the choice open, the admin lock stays, and the flag stays
                // as LoadDefaultValues set it for a new conference, or as the conference has it on
                // an update.
                ConferenceRecordingText = Resources.confSettingsRecordConferenceCheckBox;
            }
        }
        #endregion
        #endregion
        #region Conference Transcription
        #region Conference Transcription Properties

        /// <summary>
        /// Starts true and is cleared only when the current user lacks the transcript_recording
        /// right; while false, UpdateTranscriptVisibility keeps the transcript group collapsed.
        /// </summary>
        private bool _hasTranscriptRecordingRight = true;

        /// <summary>
        /// Trancript Available - property.
        /// </summary>
        private bool _isConferenceTranscriptAvailable;
        public bool IsConferenceTranscriptAvailable
        {
            get
            {
                return _isConferenceTranscriptAvailable;
            }
            set
            {
                _isConferenceTranscriptAvailable = value;
                OnPropertyChanged(nameof(IsConferenceTranscriptAvailable));
                OnPropertyChanged(nameof(ConferenceTranscriptDisabledHintVisibility));
            }
        }

        /// <summary>
        /// Transcript Visibility - property.
        /// </summary>
        private bool _isTranscriptHidden;
        private Visibility _conferenceTranscriptGroupVisibility;
        public Visibility ConferenceTranscriptGroupVisibility
        {
            get
            {
                return _conferenceTranscriptGroupVisibility;
            }
            set
            {
                _conferenceTranscriptGroupVisibility = value;
                OnPropertyChanged(nameof(ConferenceTranscriptGroupVisibility));
                OnPropertyChanged(nameof(GroupVisibility));
            }
        }

        public Visibility ConferenceTranscriptCheckBoxVisibility
        {
            get
            {
                // Hiding transcription in the admin settings removes only the checkbox; the
                // language combobox can remain while transcription is on.
                return _isTranscriptHidden ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Conference Transcription Disabled Hint Visibility - property.
        /// </summary>
        public Visibility ConferenceTranscriptDisabledHintVisibility
        {
            get
            {
                // The hint explains why transcription cannot be changed, so it shows only when the
                // option is unavailable and not hidden outright.
                bool visible = _isConferenceTranscriptAvailable == false
                    && _isTranscriptHidden == false;
                return visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Conference Transcription Disabled Hint Text - property.
        /// </summary>
        private string _conferenceTranscriptDisabledHintText;
        public string ConferenceTranscriptDisabledHintText
        {
            get
            {
                return _conferenceTranscriptDisabledHintText;
            }
            set
            {
                _conferenceTranscriptDisabledHintText = value;
                OnPropertyChanged(nameof(ConferenceTranscriptDisabledHintText));
            }
        }

        /// <summary>
        /// Get Transcript Language list for combobox
        /// </summary>
        public ObservableCollection<string> TranscriptLanguages { get; set; }

        /// <summary>
        /// Selected Transcription language - property.
        /// </summary>
        public string ConferenceTranscriptSelectedItem
        {
            get
            {
                // An empty code means automatic detection; the automatic entry is returned only
                // once the language list has items, so the combobox is not handed an item it
                // lacks.
                if (string.IsNullOrEmpty(_conference.ConferenceTranscriptLanguageCode))
                {
                    return TranscriptLanguages?.Count > 0
                        ? Resources.confSettingsTranscriptionSelectAutomaticallyText
                        : null;
                }

                // Any other code is turned into its English name through the same add-in language
                // list that filled TranscriptLanguages.
                return Globals.ThisAddIn.GetDefaultTranscriptionLanguageList()
                    .FromCodeToEnName(_conference.ConferenceTranscriptLanguageCode);
            }
            set
            {
                // The automatic entry is stored as an empty code, matching the getter's check; any
                // other name is converted back to its code.
                if (value == Resources.confSettingsTranscriptionSelectAutomaticallyText)
                {
                    _conference.ConferenceTranscriptLanguageCode = "";
                }
                else
                {
                    var code = Globals.ThisAddIn.GetDefaultTranscriptionLanguageList()
                        .FromEnNameToCode(value);
                    _conference.ConferenceTranscriptLanguageCode = code;
                }
                OnPropertyChanged(nameof(ConferenceTranscriptSelectedItem));
            }
        }

        /// <summary>
        /// Conference Transcription State - property.
        /// </summary>
        public bool IsConferenceTranscriptEnabled
        {
            get
            {
                return _conference.IsConferenceTranscriptEnabled;
            }
            set
            {
                _conference.IsConferenceTranscriptEnabled = value;

                OnPropertyChanged(nameof(IsConferenceTranscriptEnabled));
                OnPropertyChanged(nameof(ConferenceTranscriptComboboxVisibility));

                // When the checkbox is hidden, group visibility depends on this flag, so it is
                // recomputed after each change.
                UpdateTranscriptVisibility();
            }
        }

        /// <summary>
        /// Conference Transcription Combobox Visibility - property.
        /// </summary>
        public Visibility ConferenceTranscriptComboboxVisibility
        {
            get
            {
                if (!IsConferenceTranscriptEnabled)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        private void UpdateTranscriptVisibility()
        {
            // The group needs the user's transcript right, and then either a visible checkbox or
            // transcription already on. Example: hidden by the admin but on by default or forced
            // by server mode "always", it stays visible so the language can be chosen; hidden and
            // off, it collapses.
            bool visible = _hasTranscriptRecordingRight
                && (!_isTranscriptHidden || IsConferenceTranscriptEnabled);

            ConferenceTranscriptGroupVisibility = visible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Initialize Transcription settings.
        /// </summary>
        private void LoadConferenceTranscriptSettings(
            ConferenceConfig config)
        {
            // Without API v4 support no transcript setting is touched here, so availability stays
            // as LoadLockedProperties set it.
            if (!Globals.ThisAddIn.IsApiV4Supported()) return;

            // Overrides the admin lock: the user may toggle transcription only when the server
            // allows it and records on demand.
            IsConferenceTranscriptAvailable =
                config.ui.transcription_allowed
                && config.ui.sai_record_mode == "on_demand";

            if (!config.ui.transcription_allowed)
            {
                IsConferenceTranscriptEnabled = false;
                ConferenceTranscriptDisabledHintText = Resources.confSettingsTranscriptionNotAvailableText;
                return;
            }

            // The right flag is cleared before the enable setter so that setter's visibility
            // recompute keeps the group collapsed.
            if (!HasTranscriptRecordingRight())
            {
                ConferenceTranscriptGroupVisibility = Visibility.Collapsed;
                _hasTranscriptRecordingRight = false;
                IsConferenceTranscriptEnabled = false;
                return;
            }

            // Modes "always" and "never" force the state and explain it in the hint; on_demand
            // keeps the default or saved state.
            if (config.ui.sai_record_mode == "always")
            {
                IsConferenceTranscriptEnabled = true;
                ConferenceTranscriptDisabledHintText = Resources
                    .confSettingsTranscriptionEnabledAlwaysText;
            }
            else if (config.ui.sai_record_mode == "never")
            {
                IsConferenceTranscriptEnabled = false;
                ConferenceTranscriptDisabledHintText = Resources
                    .confSettingsTranscriptionDisabledAlwaysText;
            }
        }

        private bool HasTranscriptRecordingRight()
        {
            User user = Globals.ThisAddIn.CurrentUser;
            // A missing user or rights collection yields null through ?., and == true turns that
            // into false.
            return user?.sai_rights?.Contains("transcript_recording") == true;
        }

        private string[] GetTranscriptionLanguages(string[] supportedLanguageCodes)
        {
            var supportedLanguages = new List<string>();

            foreach (string languageCode in supportedLanguageCodes)
            {
                string language = Globals.ThisAddIn
                    .GetDefaultTranscriptionLanguageList()
                    .FromCodeToEnName(languageCode);
                // Codes for which the lookup returns an empty string are left out of the combobox.
                if (language != "")
                {
                    supportedLanguages.Add(language);
                }
            }

            return supportedLanguages.ToArray();
        }
        #endregion
        #endregion
        #region Validation
        private void ValidatePin()
        {
            // Old errors are cleared first so a corrected or disabled PIN shows none.
            ClearErrors(nameof(PIN));
            
            // A disabled PIN holds placeholder text, which is not validated.
            if (!IsPinEnabled) return;

            // Length is checked before content, 4 to 10 characters. Example: "12a4" passes this
            // check and then fails at 'a' with the digits error.
            if (PIN.Length < 4
                || PIN.Length > 10)
            {
                AddError(nameof(PIN),
                         string.Format(Resources.lengthValueValidationError,
                            4,
                            10));
                return;
            }

            for (int i = 0; i < PIN.Length; ++i)
            {
                // Only ASCII 0 to 9 are accepted, and the loop stops at the first bad character,
                // so at most one error is added.
                if (PIN[i] < '0' || PIN[i] > '9')
                {
                    AddError(nameof(PIN),
                        Resources.digitsValidationError);
                    return;
                }
            }
        }

        public override void Validate()
        {
            // Validation here covers the PIN only.
            ValidatePin();
        }
        #endregion
    }
}
