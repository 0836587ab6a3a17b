/*
 * Drives the conference mode choice and its speaker and participant limits for one ConferenceModel
 * shared with the other settings sections. Four radio-style flags read and write the model's Mode.
 * Each mode has a visibility that server settings can collapse, plus options written as
 * "speakersxparticipants" strings such as "4x16". Init must run once after construction: it hides
 * modes, builds the option lists from server defaults and the license schema, then either applies
 * default selections or, when updating, restores the saved mode and finds the option matching the
 * stored limits. Any change of mode or selected index re-parses the active option into MaxSpeakers
 * and MaxParticipants.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelroLor.Models;
using MelroLor.WPFControls.Model.ConferenceSettings;
using System.Windows;

namespace MelroLor.WPFControls.ViewModel
{
    public class ConferenceSettingsModeSelectorViewModel : ViewModelBase
	{
	    private readonly ConferenceModel _conference;
	    
	    /// <summary>
	    /// Starts with an empty handler so it can be raised without a null check. It is raised
	    /// after every mode selection, even of the mode already set.
	    /// </summary>
	    public event Action OnConferenceModeChanged = () => {};
	    
	    #region GroupVisiblity

		/// <summary>
		/// Collapsed only when all four mode sections are collapsed. Each visibility setter raises
		/// this property too, so the group hides or shows with them.
		/// </summary>
		public Visibility GroupVisibility
		{
			get
			{
				return (SmartMeetingVisibility == Visibility.Collapsed &&
				        RoleBasedVisibility == Visibility.Collapsed &&
				        AllOnScreenVisibility == Visibility.Collapsed &&
				        VideoLectureVisibility == Visibility.Collapsed) ? Visibility.Collapsed : Visibility.Visible;
			}
		}
		
		#endregion
		
		#region SmartMeeting
		
		/// <summary>
		/// Visibility fields start at Visibility.Visible, the enum's zero value, until
		/// LoadHiddenOptions collapses them.
		/// </summary>
		private Visibility _smartMeetingVisibility;
		private int _smartMeetingSelectedIndex;
		
		/// <summary>
		/// Replaced wholesale in LoadConferenceModeOptions; SmartMeetingSelectedIndex indexes into
		/// it.
		/// </summary>
		public ObservableCollection<string> SmartMeetingOptions { get; set; } = new ObservableCollection<string>();
		
		public bool IsSmartMeetingSelected
		{
			get
			{
			    return _conference.Mode == ConferenceModel.ConferenceMode.SmartMeeting;
			}
			
			set
			{
				// A false write is ignored: choosing another mode sets Mode and raises all four
				// flags, which is what turns this one off.
				if (value == true)
				{
					_conference.Mode = ConferenceModel.ConferenceMode.SmartMeeting;
					ConferenceModeChanged();
					// Limits are recomputed after the mode switch because
					// UpdateMaxSpeakersAndParticipants picks its branch from the current mode.
					UpdateMaxSpeakersAndParticipants();
				}
			}
		}

		public Visibility SmartMeetingVisibility
		{
		    get => _smartMeetingVisibility;
		    
		    set
		    {
		        _smartMeetingVisibility = value;
		        
		        OnPropertyChanged(nameof(SmartMeetingVisibility));
		        OnPropertyChanged(nameof(GroupVisibility));
		    }
		}

		public int SmartMeetingSelectedIndex
		{
		    get => _smartMeetingSelectedIndex;
		    
		    set
		    {
		        _smartMeetingSelectedIndex = value;
		        
		        OnPropertyChanged(nameof(SmartMeetingSelectedIndex));
		        // Recomputes limits on every index change; if another mode is active, the limits
		        // come from that mode's option instead.
		        UpdateMaxSpeakersAndParticipants();
		    }
		}
		
		#endregion
		
		#region RoleBased

		private Visibility _roleBasedVisibility;
		private int _roleBasedSelectedIndex;
		
		public ObservableCollection<string> RoleBasedOptions { get; set; } = new ObservableCollection<string>();

		public bool IsRoleBasedSelected
		{
			get
			{
			    return _conference.Mode == ConferenceModel.ConferenceMode.ModeratedRoleBased;
			}

			set
			{
				if (value == true)
				{
					_conference.Mode = ConferenceModel.ConferenceMode.ModeratedRoleBased;
					ConferenceModeChanged();
					UpdateMaxSpeakersAndParticipants();
				}
			}
		}

		public Visibility RoleBasedVisibility
		{
		    get => _roleBasedVisibility;
		    set
		    {
		        _roleBasedVisibility = value;
		        
		        OnPropertyChanged(nameof(RoleBasedVisibility));
		        OnPropertyChanged(nameof(GroupVisibility));
		    }
		}

		public int RoleBasedSelectedIndex
		{
		    get => _roleBasedSelectedIndex;
		    set
		    {
		        _roleBasedSelectedIndex = value;
		        
		        OnPropertyChanged(nameof(RoleBasedSelectedIndex));
		        UpdateMaxSpeakersAndParticipants();
		    }
		}

		#endregion
		
		#region AllOnScreen

		private Visibility _allOnScreenVisibility;

		public bool IsAllOnScreenSelected
		{
			get
			{
			    return _conference.Mode == ConferenceModel.ConferenceMode.AllOnScreen;
			}

			set
			{
				if (value == true)
				{
					_conference.Mode = ConferenceModel.ConferenceMode.AllOnScreen;
					ConferenceModeChanged();
					UpdateMaxSpeakersAndParticipants();
				}
			}
		}

		public Visibility AllOnScreenVisibility
		{
		    get => _allOnScreenVisibility;
		    set
		    {
		        _allOnScreenVisibility = value;
		        
		        OnPropertyChanged(nameof(AllOnScreenVisibility));
		        OnPropertyChanged(nameof(GroupVisibility));
		    }
		}

		/// <summary>
		/// Single fixed option for this mode, built as NxN in LoadConferenceModeOptions; its setter
		/// does not recompute limits.
		/// </summary>
		private string _allOnScreenOption;
		public string AllOnScreenOption
		{
		    get => _allOnScreenOption;
		    set
		    {
		        _allOnScreenOption = value;
		        OnPropertyChanged(nameof(AllOnScreenOption));
		    }
		}

		#endregion

		#region VideoLecture

		private Visibility _videoLectureVisibility;
		/// <summary>
		/// Built as 1xN with the same N as AllOnScreenOption.
		/// </summary>
		private string _videoLectureOption;

		public bool IsVideoLectureSelected
		{
			get
			{
			    return _conference.Mode == ConferenceModel.ConferenceMode.VideoLecture;
			}

			set
			{
				if (value == true)
				{
					_conference.Mode = ConferenceModel.ConferenceMode.VideoLecture;
					ConferenceModeChanged();
					UpdateMaxSpeakersAndParticipants();
				}
			}
		}

		public Visibility VideoLectureVisibility
		{
		    get => _videoLectureVisibility;
		    set
		    {
		        _videoLectureVisibility = value;
		        
		        OnPropertyChanged(nameof(VideoLectureVisibility));
		        OnPropertyChanged(nameof(GroupVisibility));
		    }
		}

		public string VideoLectureOption
		{
		    get => _videoLectureOption; 
		    set
		    {
		        _videoLectureOption = value;
		        OnPropertyChanged(nameof(VideoLectureOption));
		    }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Raises all four selection flags, not only the new one, so the previously selected radio
		/// binding turns off.
		/// </summary>
		private void ConferenceModeChanged()
		{
			OnPropertyChanged(nameof(IsSmartMeetingSelected));
			OnPropertyChanged(nameof(IsRoleBasedSelected));
			OnPropertyChanged(nameof(IsAllOnScreenSelected));
			OnPropertyChanged(nameof(IsVideoLectureSelected));
			
			OnConferenceModeChanged();
		}

		/// <summary>
		/// Splits the active mode's option on 'x' after lowercasing, so "4X16" gives 4 speakers and
		/// 16 participants. An empty list or option leaves the limits unchanged.
		/// </summary>
		private void UpdateMaxSpeakersAndParticipants()
		{
		    if (IsSmartMeetingSelected && SmartMeetingOptions.Count > 0)
		    {
		        _conference.MaxSpeakers = int.Parse(SmartMeetingOptions[SmartMeetingSelectedIndex].ToLower().Split('x')[0]);
		        _conference.MaxParticipants = int.Parse(SmartMeetingOptions[SmartMeetingSelectedIndex].ToLower().Split('x')[1]);
		    } 
		    else if (IsRoleBasedSelected && RoleBasedOptions.Count > 0)
		    {
		        _conference.MaxSpeakers = int.Parse(RoleBasedOptions[RoleBasedSelectedIndex].ToLower().Split('x')[0]);
		        _conference.MaxParticipants = int.Parse(RoleBasedOptions[RoleBasedSelectedIndex].ToLower().Split('x')[1]);
		    }
		    else if (IsAllOnScreenSelected && !string.IsNullOrEmpty(AllOnScreenOption))
		    {
		        _conference.MaxSpeakers = int.Parse(AllOnScreenOption.ToLower().Split('x')[0]);
		        _conference.MaxParticipants = int.Parse(AllOnScreenOption.ToLower().Split('x')[1]);
		    }
		    else if (IsVideoLectureSelected && !string.IsNullOrEmpty(VideoLectureOption))
		    {
		        _conference.MaxSpeakers = int.Parse(VideoLectureOption.ToLower().Split('x')[0]);
		        _conference.MaxParticipants = int.Parse(VideoLectureOption.ToLower().Split('x')[1]);
		    }
		}

		#endregion Methods
		
		#region Constructors

		public ConferenceSettingsModeSelectorViewModel()
		{
		    _conference = new ConferenceModel();
		}

		public ConferenceSettingsModeSelectorViewModel(ConferenceModel conference)
		{
		    _conference = conference;
		}
		
		#endregion

		#region FromServerSettings
		
		/// <summary>
		/// isUpdate is true when editing an existing conference whose Mode and limits are already
		/// in the model.
		/// </summary>
		public void Init(Settings settings, License license, bool isUpdate)
		{
			// save updated max speaker/participants values
			int maxSpeakers = _conference.MaxSpeakers;
			int maxParticipants = _conference.MaxParticipants;
			
			// The limits must be captured before this point: the selection setters below call
			// UpdateMaxSpeakersAndParticipants, which overwrites the model's limits with the
			// option at the current index before the search runs.
			LoadServerDependantSettings(settings, license, isUpdate);
			if (isUpdate)
			{
				// Returns the index of the option whose parsed pair equals the saved limits, or 0
				// if none does. For example, options "4x16","5x20" searched with 5 and 20 give 1.
				Func<ObservableCollection<string>, int, int, int> getOptionIndex = (options, speakers, participants) =>
				{
					for (int i = 0; i < options.Count; i++)
					{
						int s = int.Parse(options[i].ToLower().Split('x')[0]);
					
						int p = int.Parse(options[i].ToLower().Split('x')[1]);

						if (speakers == s && participants == p)
						{
							return i;
						}
					}

					return 0;
				};
				
				switch (_conference.Mode)
				{
					case ConferenceModel.ConferenceMode.SmartMeeting:
					{
						IsSmartMeetingSelected = true;
						// Setting the index recomputes the limits from the matched option, so an
						// unmatched pair resets them to the first option's values.
						SmartMeetingSelectedIndex = getOptionIndex(SmartMeetingOptions, maxSpeakers, maxParticipants);
						// The mode in use is shown even if server settings hid it.
						SmartMeetingVisibility = Visibility.Visible;
						break;
					}
					case ConferenceModel.ConferenceMode.ModeratedRoleBased:
					{
						IsRoleBasedSelected = true;
						RoleBasedSelectedIndex = getOptionIndex(RoleBasedOptions, maxSpeakers, maxParticipants);
						RoleBasedVisibility = Visibility.Visible;
						break;
					}
					case ConferenceModel.ConferenceMode.AllOnScreen:
					{
						// These modes have no index, so selecting one recomputes the limits from
						// the single option built during loading, replacing the saved values.
						IsAllOnScreenSelected = true;
						AllOnScreenVisibility = Visibility.Visible;
						break;
					}
					case ConferenceModel.ConferenceMode.VideoLecture:
					{
						IsVideoLectureSelected = true;
						VideoLectureVisibility = Visibility.Visible;
						break;
					}
				}
			}
		}

		private void LoadServerDependantSettings(Settings settings, License license, bool isUpdate)
		{
			LoadHiddenOptions(settings);
			LoadDefaultProperties(settings, license, isUpdate);
			// The default mode is applied only for a new conference, so an update keeps the
			// model's saved Mode.
			if (!isUpdate)
			{
				LoadDefaultValues(settings);
			}
		}

		private void LoadHiddenOptions(Settings settings)
		{
			// With no hidden conference block, every section keeps its current visibility.
			if (settings != null && settings.hidden.conference != null)
			{
				if (settings.hidden.conference.mode.smart_meeting)
				{
					SmartMeetingVisibility = Visibility.Collapsed;
				}
				if (settings.hidden.conference.mode.moderated_role_based)
				{
					RoleBasedVisibility = Visibility.Collapsed;
				}
				if (settings.hidden.conference.mode.all_on_screen)
				{
					AllOnScreenVisibility = Visibility.Collapsed;
				}
				if (settings.hidden.conference.mode.video_lecture)
				{
					VideoLectureVisibility = Visibility.Collapsed;
				}
			}
		}

		private void LoadDefaultProperties(Settings settings, License license, bool isUpdate)
		{
			LoadConferenceModeOptions(settings, license, isUpdate);
		}
		
		private void LoadDefaultValues(Settings settings)
		{
			LoadConferenceMode(settings.defaults.conference.mode);
		}

		/// <summary>
		/// Maps the server's default mode string to a selection and makes that section visible. An
		/// unknown or null string selects SmartMeeting without changing visibility.
		/// </summary>
		private void LoadConferenceMode(string confMode)
		{
			switch (confMode)
			{
				case "smart_meeting":
				{
					IsSmartMeetingSelected = true;
					SmartMeetingVisibility = Visibility.Visible;
					break;
				}
				case "moderated_role_based":
				{
					IsRoleBasedSelected = true;
					RoleBasedVisibility = Visibility.Visible;
					break;
				}
				case "all_on_screen":
				{
					IsAllOnScreenSelected = true;
					AllOnScreenVisibility = Visibility.Visible;
					break;
				}
				case "video_lecture":
				{
					IsVideoLectureSelected = true;
					VideoLectureVisibility = Visibility.Visible;
					break;
				}
				default:
					IsSmartMeetingSelected = true;
					break;
			}
		}

		private void LoadConferenceModeOptions(Settings settings, License license, bool isUpdate)
		{
			var conferenceSettings = settings.defaults.conference;
			
			// Smart meeting offers at least 4 speakers and role-based at least 1; both derive
			// participant counts from the license schema.
			SmartMeetingOptions = LoadConferenceModeOptions(license.GetRoleBasedSchema(),
				maxParticipants: conferenceSettings.max_smart_meeting_participants,
			    maxSpeakers: conferenceSettings.max_smart_meeting_speakers, 
			    minSpeakers: 4, 
			    defaultSpeakersCount: conferenceSettings.default_smart_meeting_speakers,
			    out var smartMeetingIndex);
			// On update the index is left for Init to set from the saved limits.
			if (!isUpdate)
			{
				SmartMeetingSelectedIndex = smartMeetingIndex;
			}
			
			RoleBasedOptions = LoadConferenceModeOptions(license.GetRoleBasedSchema(),
				maxParticipants: conferenceSettings.max_moderated_role_based_participants, 
			    maxSpeakers: conferenceSettings.max_moderated_role_based_speakers,
			    minSpeakers: 1, 
			    defaultSpeakersCount: conferenceSettings.default_moderated_role_based_speakers,
			    out var roleBasedIndex);
			if (!isUpdate)
			{
				RoleBasedSelectedIndex = roleBasedIndex;
			}

			// Uses the configured all-on-screen maximum when it lies between 2 and the license
			// maximum, otherwise the license maximum: config 10 with license 16 gives 10, and
			// config 1 or 20 gives 16.
			int maxSymmetricParticipants = 2;
			if (maxSymmetricParticipants <= conferenceSettings.max_all_on_screen_participants && conferenceSettings.max_all_on_screen_participants <= license.max_symmetric_participants)
			{
				maxSymmetricParticipants = conferenceSettings.max_all_on_screen_participants;
			}
			else
			{
				maxSymmetricParticipants = license.max_symmetric_participants;
			}
			AllOnScreenOption = $"{maxSymmetricParticipants}x{maxSymmetricParticipants}";
			
			VideoLectureOption = $"1x{maxSymmetricParticipants}";
		}
		
		/// <summary>
		/// schema[i] is read as the participant limit for i+1 speakers, and entries above
		/// maxParticipants are clamped in the passed list itself. A value of -1 for either maximum
		/// means no limit. Example: schema 8,12,16,20,25,30 with maxParticipants 20, maxSpeakers 5,
		/// minSpeakers 4 and default 5 clamps the tail to 20 and yields "4x20","5x20" with
		/// defaultIndex 1.
		/// </summary>
		private ObservableCollection<string> LoadConferenceModeOptions(List<int> schema, int maxParticipants, int maxSpeakers, int minSpeakers, int defaultSpeakersCount, out int defaultIndex)
		{
		    var speakers = minSpeakers;
		    
		    // speakers only serves as the floor for maxParticipants below; a maxSpeakers outside
		    // minSpeakers..schema.Count leaves it at minSpeakers.
		    if (maxSpeakers != -1 && maxSpeakers >= minSpeakers && maxSpeakers <= schema.Count)
				speakers = maxSpeakers;
		    
		    if (maxParticipants != -1)
		    {
			    // The participant cap is raised to at least the speaker count before clamping.
			    if (maxParticipants < speakers)
					maxParticipants = speakers;
			    
			    for (var i = 0; i < schema.Count; i++)
				    if (schema[i] > maxParticipants)
					    schema[i] = maxParticipants;
		    }
		    
		    // From here maxSpeakers is the last speaker count listed. No limit, or one beyond the
		    // schema, becomes schema.Count, and anything under minSpeakers becomes minSpeakers.
		    if (maxSpeakers == -1 || maxSpeakers > schema.Count)
				maxSpeakers = schema.Count;
		    
		    if (maxSpeakers < minSpeakers)
				maxSpeakers = minSpeakers;
		    
		    defaultIndex = 0;
		    ObservableCollection<string> options = new ObservableCollection<string>();
			// A schema shorter than minSpeakers yields an empty list with defaultIndex 0.
			if (schema.Count >= Math.Max(minSpeakers, maxSpeakers))
			{
				for (int i = minSpeakers; i <= maxSpeakers; i++)
				{
					options.Add($"{i}x{schema[i - 1]}");

					// A default speaker count outside the listed range leaves defaultIndex at 0.
					if (i == defaultSpeakersCount)
					{
						defaultIndex = i - minSpeakers;
					}
				}
			}

			return options;
		}
		#endregion
	}
}
