/*
 * Backs the conference settings form. It holds one ConferenceModel that five section view models
 * all edit, validates the title, and on finish maps the model and appointment data back into the
 * server Conference object. The constructor builds the model from an existing conference when
 * updating, or from scratch otherwise. It then creates the sections and wires their cross-section
 * events, and only after that calls each section's Init, since those calls raise events whose
 * handlers touch other sections. Finish runs validation and then either fills the conference and
 * calls the onFinish callback or raises OnRequestToScroll.
 */
using System;
using System.Windows;
using MelroLor.Models;
using MelroLor.WPFControls.Commands;
using MelroLor.WPFControls.Mappers;
using MelroLor.WPFControls.Model.ConferenceSettings;

namespace MelroLor.WPFControls.ViewModel
{
    public class ConferenceSettingsViewModel : ViewModelValidatable
    {
	    private Visibility _titleGroupVisibility;
        /// <summary>
        /// The caller's Conference object itself: appointment data is written into it in the
        /// constructor, and the model is mapped into it on finish.
        /// </summary>
        private readonly Conference _conf;
        private RelayCommand _finishCommand;
        private RelayCommand _cancelCommand;
        private string _finishButtonText;
        private ConferenceModel _conference;
        private readonly AppointmentScheduleData _appointmentData;
        
	    public event Action OnRequestToScroll = () => {};
	    
	    /// <summary>
	    /// With the empty defaults, CancelCommand does nothing when the parameterless constructor
	    /// is used.
	    /// </summary>
	    private Action _onFinish = () => {};
	    private Action _onCancel = () => {};

	    public Visibility TitleGroupVisibility
	    {
		    get => _titleGroupVisibility;
		    set
		    {
			    _titleGroupVisibility = value;
			    OnPropertyChanged(nameof(TitleGroupVisibility));
		    }
	    }

	    /// <summary>
	    /// Reads and writes the model's ConferenceName directly, so _conference must exist before
	    /// the first set; each set revalidates.
	    /// </summary>
	    public string Title
        {
            get => _conference.ConferenceName;
            set
            {
                _conference.ConferenceName = value;
                OnPropertyChanged(nameof(Title));
                
                ValidateTitle();
            }
        }

        /// <summary>
        /// Adds an error for an empty or whitespace-only title and clears it otherwise, which
        /// updates HasErrors.
        /// </summary>
        private void ValidateTitle()
        {
	        ClearErrors(nameof(Title));
	        
	        if (string.IsNullOrWhiteSpace(Title))
	        {
		        AddError(nameof(Title), MelroLor.Properties.Resources.confSettingsTitleErrorMessage);
	        }
        }
        
        public override void Validate()
        {
	        ValidateTitle();
	        
	        // AdvancedViewModel is null after the parameterless constructor, hence the
	        // null-conditional call.
	        AdvancedViewModel?.Validate();
        }
        
        public ConferenceSettingsModeSelectorViewModel ModeViewModel { get; private set; }
		public ConferenceSettingsScheduleSelectorViewModel ScheduleViewModel { get; private set; }
		public ConferenceSettingsAdvancedViewModel AdvancedViewModel { get; private set; }
		public ConferenceSettingsOtherViewModel OtherViewModel { get; private set; }
		public ConferenceSettingsGuestViewModel GuestViewModel { get; private set; }
		/// <summary>
		/// CanExecute uses the same test as the execute branch, so Finish also stays disabled while
		/// AdvancedViewModel is null.
		/// </summary>
		public RelayCommand FinishCommand => _finishCommand ?? (_finishCommand = new RelayCommand(
	        obj =>
	        {
		        Validate();
		        
		        if (!HasErrors && AdvancedViewModel != null && !AdvancedViewModel.HasErrors)
		        {
		        	ConferenceMapper.FillConferenceWithViewModelData(_conf, _conference, _appointmentData);
					
			        _onFinish();
		        }
		        else
		        {
			        // On failure the conference is left untouched and the view is notified through
			        // OnRequestToScroll.
			        OnRequestToScroll();
		        }
	        },
	        obj => !HasErrors && AdvancedViewModel != null && !AdvancedViewModel.HasErrors
        ));
        
        public RelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(
	        obj => { _onCancel(); }, 
	        obj => true
        ));
        
        public string FinishButtonText
        {
	        get => _finishButtonText; 
	        set
	        {
		        _finishButtonText = value;
		        OnPropertyChanged(nameof(FinishButtonText));
	        }
        }

	    public ConferenceSettingsViewModel()
	    {
		    _conference = new ConferenceModel();
	    }
	    
        public ConferenceSettingsViewModel(Settings globalServerSettings, 
	        Version serverVersion, 
	        License license, 
	        ConferenceConfig config, 
	        ServerInfo serverInfo,
	        ref Conference conference,
	        AppointmentScheduleData appointmentData,
	        bool isUpdate, 
	        Action onFinish, 
	        Action onCancel)
        {
	        _conf = conference;
	        
	        _appointmentData = appointmentData;
	        
	        _onFinish = onFinish;
	        _onCancel = onCancel;

	        if (appointmentData != null)
	        {
		        _conf.topic = appointmentData.Topic;
		        // The appointment schedule replaces the conference schedule except when updating a
		        // virtual room.
		        if (!isUpdate || !_conf.isVirtualRoom())
		        {
			        _conf.schedule = appointmentData.Schedule;
		        }
	        }
	        
	        if (isUpdate)
	        {
		        _conference = ConferenceMapper.FromDTOToViewModel(conference);
		        _finishButtonText = MelroLor.Properties.Resources.confSettingsSaveButton_Update.ToUpper();
	        }
	        else
	        {
		        _conference = new ConferenceModel();
		        if (!String.IsNullOrEmpty(_conf.topic))
		        {
			        // A known topic fills the title and hides the title group; _conference was
			        // created just above, which this setter needs.
			        Title = _conf.topic;
			        TitleGroupVisibility = Visibility.Collapsed;
		        }
		        _finishButtonText = MelroLor.Properties.Resources.confSettingsSaveButton.ToUpper();
	        }
	        
	        ModeViewModel = new ConferenceSettingsModeSelectorViewModel(_conference);
	        // The handler reads OtherViewModel, which is created further down; no mode change
	        // fires before the Init calls at the end. Mute on entry is enabled only in smart
	        // meeting mode or when the server default mutes on join.
	        ModeViewModel.OnConferenceModeChanged += () =>
	        {
		        OtherViewModel.IsDisableAudioRemarksAvailable = _conference.Mode == ConferenceModel.ConferenceMode.ModeratedRoleBased;
		        OtherViewModel.IsMuteParticipantsOnEntryEnabled = _conference.Mode == ConferenceModel.ConferenceMode.SmartMeeting ||
		                                                          globalServerSettings.defaults.conference.on_join_mute_mic == 1;
	        };
	        
	        // CompareTo > 0 means the server is older than 5.5.0: 5.4.2 gets the base schedule
	        // view model, while 5.5.0 or later gets the V550 one.
	        var v550 = new Version(5, 5, 0);
	        ScheduleViewModel = v550.CompareTo(serverVersion) > 0 ? 
		        new ConferenceSettingsScheduleSelectorViewModel(_conference) : 
		        new ConferenceSettingsScheduleSelectorViewModel_V550(_conference);
	        
	        AdvancedViewModel = new ConferenceSettingsAdvancedViewModel(_conference);
	        AdvancedViewModel.OnIsGuestsAllowedChanged += () =>
	        {
		        GuestViewModel.GuestGroupVisibility = _conference.IsGuestsAllowed ? Visibility.Visible : Visibility.Collapsed;
	        };
	        
	        OtherViewModel = new ConferenceSettingsOtherViewModel(_conference);
	        GuestViewModel = new ConferenceSettingsGuestViewModel(_conference);

	        // Init calls come last so every section exists before any event handler above fires.
	        ModeViewModel.Init(globalServerSettings, license, isUpdate);
	        ScheduleViewModel.Init(globalServerSettings, isUpdate, serverVersion, _appointmentData?.IsAllDayEvent ?? false);
	        AdvancedViewModel.Init(globalServerSettings, license, config, serverInfo, isUpdate);
	        OtherViewModel.Init(globalServerSettings, isUpdate);
	        GuestViewModel.Init(globalServerSettings, isUpdate);
        }
    }
}
