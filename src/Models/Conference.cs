/*
 * Describes one conference as a set of snake_case properties that System.Text.Json maps directly
 * to field names, plus three helpers that read those properties. isVirtualRoom classifies the
 * conference from its schedule, Server extracts the host part of url, and InvitationTemplate
 * builds the text a user can send to invitees. The integer codes for type, recording and the mute
 * options follow the values listed in their own summaries.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MelroLor.WPFControls.Model.ConferenceSettings;

namespace MelroLor.Models
{
    public class Conference
    {
        public string id { get; set; }
        /// <summary>
        /// The type of the conference.<br />
        /// Personal = 0<br />
        /// Auditorium = 2
        /// </summary>
        public int type { get; set; }
        public string topic { get; set; }
        public string owner { get; set; } = null;
        public string description { get; set; }
        public int max_podiums { get; set; }
        public int max_participants { get; set; }
        public Schedule schedule { get; set; }
        public List<Invitation> invitations { get; set; }
        public string url { get; set; } = null;
        public string webclient_url { get; set; } = null;
        public bool allow_guests { get; set; }
        public Dictionary<string, ClientRights> rights { get; set; } = null;
        public int auto_invite { get; set; }
        public string state { get; set; } = null;
        public List<string> tags { get; set; } = null;
        /// <summary>
        /// The recording mode.<br />
        /// NoRecording = 0<br />
        /// CompositeMasterOnly = 2<br />
        /// CompositePresentersOnly = 3<br />
        /// CompositePresentersOnlyAndAutoPodiums = 5<br />
        /// </summary>
        public int recording { get; set; }
        public bool pin_enabled { get; set; }
        /// <summary>
        /// JsonIgnoreCondition.Never makes the serializer always write pin, even when it is null,
        /// overriding any serializer-wide setting that skips null values.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public string pin { get; set; } = null;
        public bool waiting_room_enabled { get; set; }
        /// <summary>
        /// First = 0<br />
        /// Later = 1
        /// </summary>
        public string waiting_room_scope { get; set; } = null;
        public string meeting_room { get; set; } = null;
        /// <summary>
        /// Off = 0<br />
        /// On = 1<br />
        /// AutoPodiumOnly = 2<br />
        /// </summary>
        public int on_join_mute_mic { get; set; } = 0;
        /// <summary>
        /// Off = 0<br />
        /// On = 1<br />
        /// AutoPodiumOnly = 2<br />
        /// </summary>
        public int on_join_mute_camera { get; set; }
        /// <summary>
        /// Off = 0<br />
        /// On = 1<br />
        /// </summary>
        public int vad_selector { get; set; }
        public int? max_guests { get; set; }
        public bool expiration_time_updating_allowed { get; set; } = false;
        public int expiration_time_alert { get; set; }
        public bool disable_audio_remarks { get; set; } = false;
        public ConferenceAIServerSettings sai { get; set; }

        /// <summary>
        /// Checks conference type
        /// </summary>
        /// <returns>Return true, if schedule type is virtual room</returns>
        public bool isVirtualRoom()
        {
            // A conference with no schedule at all counts as a virtual room, so callers get true
            // rather than a null dereference.
            if (schedule == null)
            {
                return true;
            }
            // The schedule type is stored as a plain int, so the enum is cast for the comparison.
            return schedule.type == (int)ConferenceModel.ConferenceScheduleType.Virtual;
        }

        /// <summary>
        /// Always is set so this flag is never written to or read from JSON; it only exists in
        /// memory.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.Always)]
        public bool makeVirtualRoom { get; set; } = false;

        public string Server()
        {
            // The Uri constructor throws when url is null or cannot be parsed, so call this only
            // with a url set.
            Uri uri = new Uri(url);
            // A url that parses but is not well formed as written (for example with unescaped
            // characters) yields an empty string instead of a host.
            if (uri.IsWellFormedOriginalString())
            {
                return uri.Host;
            }
            else
            {
                return "";
            }
        }

        /// <returns>String with preset invitation</returns>
        public string InvitationTemplate()
        {
            // Lines are joined with CRLF and built from localized resource strings, then the join
            // url and the conference id.
            string invitation = $"\r\n{Properties.Resources.conferenceYouWereInvited} \r\n\r\n{Properties.Resources.conferenceClickToJoin} \r\n" +
                $"{url} \r\n" +
                $"{Properties.Resources.conferenceID}: {id} \r\n";

            // The pin line is added only when pin_enabled is true; if pin is null at that point
            // the line reads "Pin: " with nothing after it.
            if (pin_enabled)
            {
                invitation += $"Pin: {pin} \r\n";
            }

            return invitation;
        }
    }
}
