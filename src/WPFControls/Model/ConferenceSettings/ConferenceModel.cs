/*
 * Defines the editable conference state that the settings view models share, plus the conversions
 * around it. ConferenceModel is a plain property bag: each settings section writes into the same
 * instance, and a mapper moves it to and from the server conference object. The enums fix the
 * choices for mode, waiting room, end reminder and schedule type. The static helpers turn waiting
 * room modes into UI text and into lowercase API strings and back, and turn reminder timeouts into
 * display text. The waiting room conversions throw InvalidEnumArgumentException on any value or
 * string they do not list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MelroLor.Models;

namespace MelroLor.WPFControls.Model.ConferenceSettings
{
	public static class ConferenceWaitingRoomOnEntryModeExtensions
	{
		/// <summary>
		/// isPublic only changes the text for Unplanned and Strangers; All and Guests use one
		/// resource either way. A value outside the enum, such as a cast integer, throws.
		/// </summary>
		public static string ToUIString(this ConferenceModel.WaitingRoomMode mode, bool isPublic)
		{
			string res = "";
			switch (mode)
			{
				case ConferenceModel.WaitingRoomMode.All:
					res = Properties.Resources.confSettingsWaitingGroupTypeAll;
					break;
				case ConferenceModel.WaitingRoomMode.Unplanned:
					res = isPublic ? 
						Properties.Resources.confSettingsWaitingGroupTypeUnplannedForPublic : 
						Properties.Resources.confSettingsWaitingGroupTypeUnplanned;
					break;
				case ConferenceModel.WaitingRoomMode.Strangers:
					res = isPublic ? 
						Properties.Resources.confSettingsWaitingGroupTypeStrangersForPublic : 
						Properties.Resources.confSettingsWaitingGroupTypeStrangers;
					break;
				case ConferenceModel.WaitingRoomMode.Guests:
					res = Properties.Resources.confSettingsWaitingGroupTypeGuests;
					break;
				default:
					throw new InvalidEnumArgumentException($"Не учтён {mode.ToString()}!");
			}

			return res;
		}
		
		/// <summary>
		/// Produces the lowercase token that FromAPIString reads back, so the two switches must
		/// list the same four pairs.
		/// </summary>
		public static string ToAPIString(this ConferenceModel.WaitingRoomMode mode)
		{
			string res;
			switch (mode)
			{
				case ConferenceModel.WaitingRoomMode.All:
					res = "all";
					break;
				case ConferenceModel.WaitingRoomMode.Unplanned:
					res = "unplanned";
					break;
				case ConferenceModel.WaitingRoomMode.Strangers:
					res = "strangers";
					break;
				case ConferenceModel.WaitingRoomMode.Guests:
					res = "guests";
					break;
				default:
					throw new InvalidEnumArgumentException($"Не учтён {mode.ToString()}!");
			}

			return res;
		}
	}
	
	public class ConferenceModel
	{
		public enum ConferenceMode
		{
			SmartMeeting,
			ModeratedRoleBased,
			AllOnScreen,
			VideoLecture,
		}
		
		public enum WaitingRoomMode
		{
			All = 0,
			Unplanned,
			Strangers,
			Guests
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so "All" or a null string falls to the default
		/// branch and throws.
		/// </summary>
		public static WaitingRoomMode FromAPIString(string apiString)
		{
			WaitingRoomMode res;
			switch (apiString)
			{
				case "all":
					res = WaitingRoomMode.All;
					break;
				case "unplanned":
					res = WaitingRoomMode.Unplanned;
					break;
				case "strangers":
					res = WaitingRoomMode.Strangers;
					break;
				case "guests":
					res = WaitingRoomMode.Guests;
					break;
				default:
					throw new InvalidEnumArgumentException($"Не учтена строка {apiString} при конвертации в {typeof(WaitingRoomMode)}!");
			}
			return res;
		}
		
		/// <summary>
		/// Each value is a minute count times 60, so FiveMinutes is 300 and None is 0.
		/// </summary>
		public enum NotificationTimeOut
		{
			None = 0,
			FiveMinutes = 60 * 5,
			TenMinutes = 60 * 10,
			FifteenMinutes = 60 * 15,
			ThirtyMinutes = 60 * 30,
			OneHour = 60 * 60,
		}

		/// <summary>
		/// The minute cases fill one format resource with the count, and OneHour has its own
		/// resource. None or any unlisted value gives an empty string rather than throwing.
		/// </summary>
		public static string TimeOutToString(NotificationTimeOut timeOut)
		{
			string res;
			switch (timeOut)
			{
				case NotificationTimeOut.FiveMinutes:
					res = String.Format(Properties.Resources.confSettingsConferenceEndMinTimeout, "5");
					break;
				case NotificationTimeOut.TenMinutes:
					res = String.Format(Properties.Resources.confSettingsConferenceEndMinTimeout, "10");
					break;
				case NotificationTimeOut.FifteenMinutes:
					res = String.Format(Properties.Resources.confSettingsConferenceEndMinTimeout, "15");
					break;
				case NotificationTimeOut.ThirtyMinutes:
					res = String.Format(Properties.Resources.confSettingsConferenceEndMinTimeout, "30");
					break;
				case NotificationTimeOut.OneHour:
					res = Properties.Resources.confSettingsConferenceEndHourTimeout;
					break;
				default:
					res = "";
					break;
			}

			return res;
		}

		public enum ConferenceScheduleType
		{
			Scheduled = 1,
			Recurring = 0,
			Virtual = -1
		}

		#region Conference REST

		/// <summary>
		/// These are filled by the settings sub-view models, which all hold this same instance, so
		/// a write in one section is seen by the others.
		/// </summary>
		public string Id { get; set; }
		public string ConferenceName { get; set; }
		public string Description { get; set; }
		public string Owner { get; set; }
        public ConferenceMode Mode { get; set; }
        public ConferenceScheduleType ScheduleType { get; set; }
        public DateTime? StartTime { get; set; }
        public int? Duration { get; set; }
        public string Time { get; set; }
        public int? TimeOffset { get; set; }
        public HashSet<string> Days { get; set; }
        public bool IsAutoTerminationEnabled { get; set; }
        public bool IsEndReminderEnabled { get; set; }
        public NotificationTimeOut NotifyTimeMinutes { get; set; }
        /// <summary>
        /// MaxSpeakers and MaxParticipants are set from the mode selector's chosen
        /// speakers-x-participants option.
        /// </summary>
        public int MaxSpeakers { get; set; }
        public int MaxParticipants { get; set; }
        public bool IsConferenceTimeExtensionEnabled { get; set; }
        public bool IsGuestsAllowed { get; set; }
        public bool IsWaitingRoomOnEntry {get; set;}
        public WaitingRoomMode WaitingRoomOnEntryMode { get; set; }
        public bool IsPinEnabled { get; set; }
        public string PIN {get; set;}
        public bool IsConferenceRecordingEnabled { get; set; }
        public bool IsConferenceTranscriptEnabled { get; set; }
        public string ConferenceTranscriptLanguageCode { get; set; }
        public bool IsMuteParticipantsOnEntry { get; set; }
        public bool IsStopParticipantsVideoOnEntry { get; set; }
        public bool DisableAudioRemarks { get; set; }
        public bool IsGuestMessagesAllowed { get; set; }
        public bool IsGuestAudioAllowed { get; set; }
        public bool IsGuestVideoAllowed { get; set; }

		#endregion
	}
}
