/*
 * Backs the schedule part of the conference settings: scheduled versus virtual room, whether the
 * conference time may be extended, and whether and when an end reminder fires, all read and
 * written through a ConferenceModel that subclasses share. Init applies hidden flags, locks and
 * the reminder list, then admin defaults for a new conference, then the all-day rule, and last the
 * overridable CustomInit. Scheduled and virtual behave as a radio pair: each setter acts only on
 * true, switches the schedule type and notifies both. The reminder index is the enum position
 * shifted by one, because the list leaves out None.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using MelroLor.WPFControls.Commands;
using MelroLor.WPFControls.Model.ConferenceSettings;

namespace MelroLor.WPFControls.ViewModel
{
    /// <summary>
    /// View model for selection in Schedule Conference window
    /// requires child to init
    /// </summary>
    public class ConferenceSettingsScheduleSelectorViewModel : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// Protected so derived view models work on the same model; the parameterless constructor
        /// creates a new one, the other keeps the caller's.
        /// </summary>
        protected readonly ConferenceModel _conference;
        #endregion

        #region Binding
        /// <summary>
        /// Is conference scheduled property.
        /// </summary>
        public bool IsConferenceScheduled
        {
            get
            {
                return _conference.ScheduleType == ConferenceModel.ConferenceScheduleType.Scheduled;
            }
            set
            {
                // Only true is acted on, as with a radio button: an option is cleared by setting
                // the other one, so false is ignored.
                if (value)
                {
                    _conference.ScheduleType = ConferenceModel.ConferenceScheduleType.Scheduled;
                    ConferenceScheduleTypeChanged();
                }
            }
        }

        /// <summary>
        /// Scheduled conference type visibility property.
        /// </summary>
        private Visibility _scheduledVisibility;

        public Visibility ScheduledVisibility
        {
            get => _scheduledVisibility;
            set
            {
                _scheduledVisibility = value;
                OnPropertyChanged(nameof(ScheduledVisibility));
            }
        }

        /// <summary>
        /// Is scheduled conference availiable checkbox.
        /// </summary>
        private bool _isConferenceScheduledAvailable;
        public bool IsConferenceScheduledAvailable
        {
            get
            {
                // The option holding the current choice stays enabled even when locked, so a lock
                // does not grey out the selected value.
                return _isConferenceScheduledAvailable || IsConferenceScheduled;
            }
            set
            {
                _isConferenceScheduledAvailable = value;
                OnPropertyChanged(nameof(IsConferenceScheduledAvailable));
            }
        }

        /// <summary>
        /// Gets or sets the scheduled fresh content visibility property.
        /// </summary>
        private Visibility _scheduledFreshContentVisibility;
        public Visibility ScheduledFreshContentVisibility
        {
            get => _scheduledFreshContentVisibility;
            set
            {
                _scheduledFreshContentVisibility = value;
                OnPropertyChanged(nameof(ScheduledFreshContentVisibility));
            }
        }

        /// <summary>
        /// Gets or sets the scheduled fallback content visibility property.
        /// </summary>
        private Visibility _scheduledFallbackContentVisibility;
        public virtual Visibility ScheduledFallbackContentVisibility
        {
            get => _scheduledFallbackContentVisibility;
            set
            {
                _scheduledFallbackContentVisibility = value;
                OnPropertyChanged(nameof(ScheduledFallbackContentVisibility));
            }
        }

        /// <summary>
        /// Is end reminder enabled property.
        /// </summary>
        public bool IsEndReminderEnabled
        {
            get
            {
                return _conference.IsEndReminderEnabled;
            }
            set
            {
                _conference.IsEndReminderEnabled = value;
                OnPropertyChanged(nameof(IsEndReminderEnabled));
                // Turning the reminder on or off also shows or hides the interval combobox and
                // enables or disables it.
                OnPropertyChanged(nameof(EndReminderSelectorVisibility));
                OnPropertyChanged(nameof(IsEndReminderSelectorEnabled));
            }
        }

        /// <summary>
        /// Is end reminder checkbox availiable checkbox.
        /// </summary>
        private bool _isEndReminderAvailable;
        public bool IsEndReminderAvailable
        {
            get
            {
                return _isEndReminderAvailable;
            }
            set
            {
                _isEndReminderAvailable = value;
                OnPropertyChanged(nameof(IsEndReminderAvailable));
            }
        }

        /// <summary>
        /// End reminder visibility state.
        /// </summary>
        private Visibility _endReminderVisibility;
        public virtual Visibility EndReminderVisibility
        {
            get
            {
                return _endReminderVisibility;
            }
            set
            {
                _endReminderVisibility = value;
                OnPropertyChanged(nameof(EndReminderVisibility));
                OnPropertyChanged(nameof(EndReminderSelectorVisibility));
            }
        }

        /// <summary>
        /// End reminder combobox items.
        /// </summary>
        public ObservableCollection<string> EndReminderSelectorItems { get; set; }


        /// <summary>
        /// End reminder combobox selected index.
        /// </summary>
        public int EndReminderSelectorSelectedIndex
        {
            // The combobox leaves out None, so the index is the enum position minus one. This
            // assumes None is declared first.
            get => Array.IndexOf(Enum.GetValues(typeof(ConferenceModel.NotificationTimeOut)), _conference.NotifyTimeMinutes) - 1;
            set
            {
                // List index 0 maps to enum position 1, the first interval after None, and -1 maps
                // to position 0, which is None. Example: index 2 stores the value at enum position
                // 3.
                _conference.NotifyTimeMinutes = (ConferenceModel.NotificationTimeOut)Enum.GetValues(typeof(ConferenceModel.NotificationTimeOut)).GetValue(value + 1);
                OnPropertyChanged(nameof(EndReminderSelectorSelectedIndex));
            }
        }

        /// <summary>
        /// End reminder combobox visibility.
        /// </summary>
        public Visibility EndReminderSelectorVisibility
        {
            get
            {
                // Collapsed when the reminder is off or the whole reminder row is hidden by
                // settings; both of those setters raise this property.
                if (!IsEndReminderEnabled
                    || EndReminderVisibility == Visibility.Collapsed)
                {
                    return Visibility.Collapsed;
                } else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Is end reminder combobox selector enabled.
        /// </summary>
        public bool IsEndReminderSelectorEnabled => IsEndReminderEnabled;


        /// <summary>
        /// Is conference time extension allowed property.
        /// </summary>
        public bool IsConferenceTimeExtensionEnabled
        {
            get
            {
                return _conference.IsConferenceTimeExtensionEnabled;
            }
            set
            {
                _conference.IsConferenceTimeExtensionEnabled = value;
                OnPropertyChanged(nameof(IsConferenceTimeExtensionEnabled));
            }
        }

        /// <summary>
        /// Is conference time extension availiable checkbox.
        /// </summary>
        private bool _isConferenceTimeExtensionAvailable;
        public bool IsConferenceTimeExtensionAvailable
        {
            get
            {
                return _isConferenceTimeExtensionAvailable;
            }
            set
            {
                _isConferenceTimeExtensionAvailable = value;
                OnPropertyChanged(nameof(IsConferenceTimeExtensionAvailable));
            }
        }

        /// <summary>
        /// Conference time extension visibility state.
        /// </summary>
        private Visibility _conferenceTimeExtensionVisibility;
        public virtual Visibility ConferenceTimeExtensionVisibility
        {
            get
            {
                return _conferenceTimeExtensionVisibility;
            }
            set
            {
                _conferenceTimeExtensionVisibility = value;
                OnPropertyChanged(nameof(ConferenceTimeExtensionVisibility));
            }
        }

        /// <summary>
        /// Is conference virtual property.
        /// </summary>
        public bool IsConferenceVirtual
        {
            get
            {
                return _conference.ScheduleType == ConferenceModel.ConferenceScheduleType.Virtual;
            }
            set
            {
                if (value)
                {
                    _conference.ScheduleType = ConferenceModel.ConferenceScheduleType.Virtual;
                    ConferenceScheduleTypeChanged();
                }
            }
        }

        /// <summary>
        /// Virtual visibility property.
        /// </summary>
        private Visibility _virtualVisibility;
        public Visibility VirtualVisibility
        {
            get => _virtualVisibility;
            set
            {
                _virtualVisibility = value;
                OnPropertyChanged(nameof(VirtualVisibility));
            }

        }

        /// <summary>
        /// Is virtual conference availiable checkbox
        /// </summary>
        private bool _isConferenceVirtualAvailable;
        public bool IsConferenceVirtualAvailable
        {
            get
            {
                return _isConferenceVirtualAvailable || IsConferenceVirtual;
            }
            set
            {
                _isConferenceVirtualAvailable = value;
                OnPropertyChanged(nameof(IsConferenceVirtualAvailable));
            }
        }
        #endregion

        #region Constructors
        public ConferenceSettingsScheduleSelectorViewModel()
        {
            _conference = new ConferenceModel();
        }

        public ConferenceSettingsScheduleSelectorViewModel(ConferenceModel conference)
        {
            _conference = conference;
        }
        #endregion

        #region Initialization methods
        /// <summary>
        /// Initialize settings view model.
        /// </summary>
        public void Init(Settings settings, bool isUpdate, Version serverVersion, bool isAllDayEvent = false)
        {
            // Hidden flags, locks and the reminder items are set up first, so the defaults below
            // pick an index in an already filled list.
            LoadHiddenProperties(settings);
            LoadLockedProperties(settings);
            LoadDefaultProperties();

            if (!isUpdate)
            {
                LoadDefaultValues(settings);
            }
            // An all-day event is forced to a virtual room; with IsConferenceScheduled now false,
            // the scheduled option's availability getter also returns false.
            if (isAllDayEvent)
            {
                _conference.ScheduleType = ConferenceModel.ConferenceScheduleType.Virtual;
                IsConferenceScheduledAvailable = false;
            }

            // Runs last so subclasses can override anything set above.
            CustomInit(settings, isUpdate, serverVersion);
        }

        /// <summary>
        /// Custom initialization; may be overridden by child class
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="isUpdate"></param>
        /// <param name="serverVersion"></param>
        protected virtual void CustomInit(Settings settings, bool isUpdate, Version serverVersion)
        {
            // Приходится делать фоллбэк на старый контенг из-за ограничения на вертикальную
            // высоту окна, для исправления этого шаблон шиммера следует переделать
            if (serverVersion.CompareTo(new Version("5.4")) < 0)
            {
                // Servers before 5.4 get the fallback content, and 5.4 and later get the fresh
                // content; by Version ordering, 5.3.9 falls back while 5.4 and 5.4.1 do not.
                ScheduledFreshContentVisibility = Visibility.Collapsed;
                ScheduledFallbackContentVisibility = Visibility.Visible;
            }
            else
            {
                ScheduledFreshContentVisibility = Visibility.Visible;
                ScheduledFallbackContentVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Load hidden properties from settings.
        /// </summary>
        protected virtual void LoadHiddenProperties(Settings settings)
        {
            // One hidden flag hides both schedule options together.
            if (settings.hidden.conference.virtual_room)
            {
                ScheduledVisibility = Visibility.Collapsed;
                VirtualVisibility = Visibility.Collapsed;
            }
            if (settings.hidden.conference.expiration_time_updating_allowed)
            {
                ConferenceTimeExtensionVisibility = Visibility.Collapsed;
            }
            if (settings.hidden.conference.expiration_time_alert)
            {
                EndReminderVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Load locked properties from settings.
        /// </summary>
        protected virtual void LoadLockedProperties(Settings settings)
        {
            // One lock covers both options, though each still reports available while it is the
            // selected one.
            IsConferenceVirtualAvailable = !settings.locked.conference.virtual_room;
            IsConferenceScheduledAvailable = !settings.locked.conference.virtual_room;
            IsConferenceTimeExtensionAvailable = !settings.locked.conference.expiration_time_updating_allowed;
            IsEndReminderAvailable = !settings.locked.conference.expiration_time_alert;
            IsEndReminderAvailable = !settings.locked.conference.expiration_time_alert;
        }

        /// <summary>
        /// Load default properties.
        /// </summary>
        protected virtual void LoadDefaultProperties()
        {
            // Built without None, so list position i holds the enum value at position i + 1, the
            // shift the selected-index property undoes.
            EndReminderSelectorItems = new ObservableCollection<string>();
            foreach (ConferenceModel.NotificationTimeOut val in Enum.GetValues(typeof(ConferenceModel.NotificationTimeOut)))
            {
                if (val != ConferenceModel.NotificationTimeOut.None)
                {
                    EndReminderSelectorItems.Add(ConferenceModel.TimeOutToString(val));
                }
            }
        }

        /// <summary>
        /// Load default values from settings.
        /// </summary>
        protected virtual void LoadDefaultValues(Settings settings)
        {
            // 0 picks scheduled and 1 picks virtual; a setter given false does nothing, so any
            // other value leaves the model's type unchanged.
            IsConferenceScheduled = settings.defaults.conference.virtual_room == 0;
            IsConferenceVirtual = settings.defaults.conference.virtual_room == 1;
            IsConferenceTimeExtensionEnabled = settings.defaults.conference.expiration_time_updating_allowed == 1;
            // -1 means no reminder; an interval is still chosen below so the combobox has a value
            // if the user turns the reminder on.
            IsEndReminderEnabled = settings.defaults.conference.expiration_time_alert != -1;
            
            Array enums = Enum.GetValues(typeof(ConferenceModel.NotificationTimeOut));
            // Finds the enum position whose numeric value equals the default and selects the list
            // entry one before it; for example, a match at position 3 selects index 2. With no
            // match, index 0, the first interval, is used.
            for (int i = 0; i < enums.Length; ++i)
            {
                if ((int)enums.GetValue(i) == settings.defaults.conference.expiration_time_alert)
                {
                    EndReminderSelectorSelectedIndex = i - 1;
                    return;
                }
            }
            EndReminderSelectorSelectedIndex = 0;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Both radio properties are raised because switching the type changes both of them.
        /// </summary>
        private void ConferenceScheduleTypeChanged()
        {
            OnPropertyChanged(nameof(IsConferenceScheduled));
            OnPropertyChanged(nameof(IsConferenceVirtual));
        }
        #endregion
    }
}
