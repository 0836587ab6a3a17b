using System;
using System.Collections.Generic;
using MelroLor.Models;
using MelroLor.WPFControls.Model.ConferenceSettings;

namespace MelroLor.WPFControls.Mappers
{
    /// <summary>
    /// Copies the settings screen's ConferenceModel to the Conference DTO and back. The four modes
    /// are stored as the DTO type (0 for all on screen and video lecture, 2 for the role-based
    /// modes) with vad_selector 1 marking the smart meeting, and the "SxP" option as max_podiums x
    /// max_participants. IsAutoTerminationEnabled has no DTO field and is not carried over.
    /// </summary>
    public static class ConferenceMapper
    {
        private const int PersonalType = 0;
        private const int AuditoriumType = 2;
        private const string GuestRightsKey = "guest";

        public static void FillConferenceWithViewModelData(Conference conference, ConferenceModel model, AppointmentScheduleData appointmentData)
        {
            conference.id = model.Id;
            conference.owner = model.Owner;
            conference.topic = model.ConferenceName;
            conference.description = model.Description;

            bool isSmartMeeting = model.Mode == ConferenceModel.ConferenceMode.SmartMeeting;
            bool isRoleBased = isSmartMeeting || model.Mode == ConferenceModel.ConferenceMode.ModeratedRoleBased;
            conference.type = isRoleBased ? AuditoriumType : PersonalType;
            // The smart meeting picks its speakers by voice activity; the moderated mode leaves it
            // to the moderator.
            conference.vad_selector = isSmartMeeting ? 1 : 0;
            conference.max_podiums = model.MaxSpeakers;
            conference.max_participants = model.MaxParticipants;

            // A virtual room has no time: schedule type -1. Otherwise the meeting's own schedule is
            // used, so the conference follows the appointment.
            conference.makeVirtualRoom = model.ScheduleType == ConferenceModel.ConferenceScheduleType.Virtual;
            if (conference.makeVirtualRoom)
            {
                conference.schedule = new Schedule { type = (int)ConferenceModel.ConferenceScheduleType.Virtual };
            }
            else if (appointmentData?.Schedule != null)
            {
                conference.schedule = appointmentData.Schedule;
            }
            else
            {
                conference.schedule = new Schedule
                {
                    type = (int)model.ScheduleType,
                    start_time = model.StartTime.HasValue ? new DateTimeOffset(model.StartTime.Value).ToUnixTimeSeconds() : (long?)null,
                    duration = model.Duration,
                    time = model.Time,
                    time_offset = model.TimeOffset,
                    days = model.Days
                };
            }

            conference.expiration_time_updating_allowed = model.IsConferenceTimeExtensionEnabled;
            // The alert is in seconds, as the NotificationTimeOut values are; a reminder that is
            // off is sent as None (0).
            conference.expiration_time_alert = model.IsEndReminderEnabled
                ? (int)model.NotifyTimeMinutes
                : (int)ConferenceModel.NotificationTimeOut.None;

            conference.allow_guests = model.IsGuestsAllowed;
            // A conference open to guests takes the licence's guest limit.
            conference.max_guests = model.IsGuestsAllowed ? Globals.ThisAddIn.GetLicense()?.max_guests : null;
            if (conference.rights == null)
            {
                conference.rights = new Dictionary<string, ClientRights>();
            }
            if (!conference.rights.TryGetValue(GuestRightsKey, out ClientRights guestRights))
            {
                // A new guest entry receives everything; of the send rights only the three set
                // below can be given.
                guestRights = new ClientRights
                {
                    chat_rcv = true,
                    slide_show_rcv = true,
                    white_board_rcv = true,
                    file_transfer_rcv = true,
                    audio_rcv = true,
                    video_rcv = true
                };
                conference.rights[GuestRightsKey] = guestRights;
            }
            guestRights.chat_send = model.IsGuestMessagesAllowed;
            guestRights.audio_send = model.IsGuestAudioAllowed;
            guestRights.video_send = model.IsGuestVideoAllowed;

            conference.waiting_room_enabled = model.IsWaitingRoomOnEntry;
            conference.waiting_room_scope = model.IsWaitingRoomOnEntry ? model.WaitingRoomOnEntryMode.ToAPIString() : null;

            conference.pin_enabled = model.IsPinEnabled;
            // With the PIN off the model holds the placeholder text, so null is sent to clear the
            // PIN.
            conference.pin = model.IsPinEnabled ? model.PIN : null;

            conference.recording = model.IsConferenceRecordingEnabled ? RecordingFor(model.Mode) : 0;
            conference.sai = new ConferenceAIServerSettings
            {
                recording_enabled = model.IsConferenceTranscriptEnabled,
                recognition_language = model.ConferenceTranscriptLanguageCode
            };

            conference.on_join_mute_mic = model.IsMuteParticipantsOnEntry ? 1 : 0;
            conference.on_join_mute_camera = model.IsStopParticipantsVideoOnEntry ? 1 : 0;
            // Audio remarks exist only in the moderated role-based mode, the one mode where the
            // option is available.
            conference.disable_audio_remarks = model.DisableAudioRemarks
                                               && model.Mode == ConferenceModel.ConferenceMode.ModeratedRoleBased;
        }

        public static ConferenceModel FromDTOToViewModel(Conference conference)
        {
            Schedule schedule = conference.schedule;
            ClientRights guestRights = null;
            conference.rights?.TryGetValue(GuestRightsKey, out guestRights);
            int alert = conference.expiration_time_alert;

            return new ConferenceModel
            {
                Id = conference.id,
                Owner = conference.owner,
                ConferenceName = conference.topic,
                Description = conference.description,

                Mode = ModeFrom(conference),
                MaxSpeakers = conference.max_podiums,
                MaxParticipants = conference.max_participants,

                // The schedule codes are the ConferenceScheduleType values; no schedule counts as a
                // virtual room.
                ScheduleType = conference.isVirtualRoom()
                    ? ConferenceModel.ConferenceScheduleType.Virtual
                    : (ConferenceModel.ConferenceScheduleType)schedule.type,
                StartTime = schedule?.start_time != null
                    ? DateTimeOffset.FromUnixTimeSeconds(schedule.start_time.Value).LocalDateTime
                    : (DateTime?)null,
                Duration = schedule?.duration,
                Time = schedule?.time,
                TimeOffset = schedule?.time_offset,
                Days = schedule?.days,

                IsConferenceTimeExtensionEnabled = conference.expiration_time_updating_allowed,
                IsEndReminderEnabled = alert > 0,
                NotifyTimeMinutes = Enum.IsDefined(typeof(ConferenceModel.NotificationTimeOut), alert)
                    ? (ConferenceModel.NotificationTimeOut)alert
                    : ConferenceModel.NotificationTimeOut.None,

                IsGuestsAllowed = conference.allow_guests,
                IsGuestMessagesAllowed = guestRights?.chat_send ?? false,
                IsGuestAudioAllowed = guestRights?.audio_send ?? false,
                IsGuestVideoAllowed = guestRights?.video_send ?? false,

                IsWaitingRoomOnEntry = conference.waiting_room_enabled,
                // The server leaves the scope out when the waiting room is off.
                WaitingRoomOnEntryMode = string.IsNullOrEmpty(conference.waiting_room_scope)
                    ? ConferenceModel.WaitingRoomMode.All
                    : ConferenceModel.FromAPIString(conference.waiting_room_scope),

                IsPinEnabled = conference.pin_enabled,
                // As the PIN checkbox does: the placeholder text while the PIN is off.
                PIN = conference.pin_enabled ? conference.pin : Properties.Resources.confSettingsPinTextBox,

                IsConferenceRecordingEnabled = conference.recording != 0,
                IsConferenceTranscriptEnabled = conference.sai?.recording_enabled ?? false,
                // An empty code is the "select automatically" entry.
                ConferenceTranscriptLanguageCode = conference.sai?.recognition_language ?? "",

                IsMuteParticipantsOnEntry = conference.on_join_mute_mic != 0,
                IsStopParticipantsVideoOnEntry = conference.on_join_mute_camera != 0,
                DisableAudioRemarks = conference.disable_audio_remarks
            };
        }

        /// <summary>
        /// Type 0 is all on screen when everyone has a podium ("NxN") and a video lecture when
        /// fewer do ("1xN"); any other type is role-based, a smart meeting when vad_selector is on.
        /// </summary>
        private static ConferenceModel.ConferenceMode ModeFrom(Conference conference)
        {
            if (conference.type == PersonalType)
            {
                return conference.max_podiums < conference.max_participants
                    ? ConferenceModel.ConferenceMode.VideoLecture
                    : ConferenceModel.ConferenceMode.AllOnScreen;
            }
            return conference.vad_selector == 1
                ? ConferenceModel.ConferenceMode.SmartMeeting
                : ConferenceModel.ConferenceMode.ModeratedRoleBased;
        }

        /// <summary>
        /// Recording code when recording is on: the video lecture records its one speaker (the
        /// master, 2), the smart meeting its presenters and auto podiums (5), the other modes their
        /// presenters (3).
        /// </summary>
        private static int RecordingFor(ConferenceModel.ConferenceMode mode)
        {
            switch (mode)
            {
                case ConferenceModel.ConferenceMode.VideoLecture:
                    return 2;
                case ConferenceModel.ConferenceMode.SmartMeeting:
                    return 5;
                default:
                    return 3;
            }
        }
    }
}
