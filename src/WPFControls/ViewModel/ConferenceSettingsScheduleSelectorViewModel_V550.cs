/*
 * Extends the conference schedule selector view model with an auto-termination flag that is stored
 * on the conference model, together with whether the user may change it and whether its control is
 * shown. When auto-termination is off, the end reminder and time extension sections collapse. When
 * it is also hidden, the scheduled fallback content is forced visible. The overridden load hooks
 * feed these values from Settings: a hidden setting collapses the control, a locked one makes it
 * unavailable, and the defaults set the initial flag.
 */
using System.Windows;

namespace MelroLor.WPFControls.ViewModel
{
    public class ConferenceSettingsScheduleSelectorViewModel_V550 : ConferenceSettingsScheduleSelectorViewModel
    {
        /// <summary>
        /// Stays false until LoadLockedProperties sets it from the locked settings.
        /// </summary>
        private bool _isAutoTerminationAvailable;
        /// <summary>
        /// Starts at Visibility.Visible, the enum's zero value, until the hidden settings collapse
        /// it.
        /// </summary>
        private Visibility _autoTerminationVisibility;
        public bool IsAutoTerminationEnabled
        {
            get
            {
                // The value lives on the conference model, not in this view model.
                return _conference.IsAutoTerminationEnabled;
            }
            set
            {
                _conference.IsAutoTerminationEnabled = value;
                OnPropertyChanged();
                // These getters depend on the flag, so the bindings must re-read them whenever it
                // changes.
                OnPropertyChanged(nameof(EndReminderVisibility));
                OnPropertyChanged(nameof(ConferenceTimeExtensionVisibility));
                OnPropertyChanged(nameof(EndReminderSelectorVisibility));
            }
        }
        public bool IsAutoTerminationAvailable
        {
            get { return _isAutoTerminationAvailable; }
            set { _isAutoTerminationAvailable = value; OnPropertyChanged(); }
        }
        public Visibility AutoTerminationVisibility
        {
            get { return _autoTerminationVisibility; }
            set { _autoTerminationVisibility = value; OnPropertyChanged(); }
        }
        public override Visibility ScheduledFallbackContentVisibility
        {
            get
            {
                // Example: with auto-termination off and its control hidden, the fallback is
                // Visible whatever the base value; in every other case the base value applies.
                if(!IsAutoTerminationEnabled && AutoTerminationVisibility == Visibility.Collapsed)
                {
                    return Visibility.Visible;
                }
                return base.ScheduledFallbackContentVisibility;
            }
            set
            {
                base.ScheduledFallbackContentVisibility = value;
            }
        }
        public override Visibility EndReminderVisibility
        {
            get
            {
                // With auto-termination off, the reminder is always collapsed; with it on, the
                // base decides.
                if (!IsAutoTerminationEnabled)
                {
                    return Visibility.Collapsed;
                }
                return base.EndReminderVisibility;
            }
            set
            {
                base.EndReminderVisibility = value;
            }
        }
        public override Visibility ConferenceTimeExtensionVisibility
        {
            get
            {
                if (!IsAutoTerminationEnabled)
                {
                    return Visibility.Collapsed;
                }
                return base.ConferenceTimeExtensionVisibility;
            }
            set
            {
                base.ConferenceTimeExtensionVisibility = value;
            }
        }


        public ConferenceSettingsScheduleSelectorViewModel_V550(): base()
        {
        }
        public ConferenceSettingsScheduleSelectorViewModel_V550(WPFControls.Model.ConferenceSettings.ConferenceModel conference) : base(conference)
        {
        }
        protected override void CustomInit(Settings settings, bool isUpdate, System.Version serverVersion)
        {
            base.CustomInit(settings, isUpdate, serverVersion);

        }
        protected override void LoadHiddenProperties(Settings settings)
        {
            base.LoadHiddenProperties(settings);
            // Only a true hidden flag changes visibility; false leaves the control shown.
            if(settings.hidden.conference.auto_termination_enabled)
            {
                AutoTerminationVisibility = Visibility.Collapsed;
            }
        }
        protected override void LoadLockedProperties(Settings settings)
        {
            base.LoadLockedProperties(settings);
            // A locked setting means the user cannot change auto-termination.
            IsAutoTerminationAvailable = !settings.locked.conference.auto_termination_enabled;
        }
        protected override void LoadDefaultProperties()
        {
            base.LoadDefaultProperties();
        }
        protected override void LoadDefaultValues(Settings settings)
        {
            base.LoadDefaultValues(settings);
            // The default is stored as a number, and only exactly 1 turns the flag on; 0 or 2
            // leave it off. Going through the setter also refreshes the dependent visibilities.
            IsAutoTerminationEnabled = settings.defaults.conference.auto_termination_enabled == 1;
        }

    }
}
