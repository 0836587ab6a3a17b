/*
 * Client settings payload mapped with System.Text.Json. Settings carries server and sign-in
 * choices plus three sections, defaults, lock and hidden, each with a conference object whose
 * field names run in parallel. defaults holds the values, while lock and hidden hold one bool per
 * field, and hidden also splits type and mode into one flag per option. JsonPropertyName maps the
 * JSON keys lock, private and public, which are C# keywords, onto other property names.
 */
using System.Text.Json.Serialization;

namespace MelroLor
{
    public class DefaultConferenceSettings
    {
        public string type { get; set; }
        public string mode { get; set; }

        public string topic { get; set; }
        /// <summary>
        /// The -1 initializers survive when a key is absent, because deserialization only sets
        /// properties present in the JSON, while fields without an initializer stay 0. So a missing
        /// max_smart_meeting_speakers reads as -1 and a missing pin as 0.
        /// </summary>
        public int max_smart_meeting_speakers { get; set; } = -1;
        public int max_smart_meeting_participants { get; set; } = -1;
        public int max_moderated_role_based_speakers { get; set; } = -1;
        public int max_moderated_role_based_participants { get; set; } = -1;

        public int max_all_on_screen_participants { get; set; } = -1;

        public int default_smart_meeting_speakers { get; set; } = -1;
        public int default_moderated_role_based_speakers { get; set; } = -1;

        public int additional_conf_time { get; set; }

        public int pin { get; set; }

        /// <summary>
        /// A string, unlike the int-typed options around it, and null when absent.
        /// </summary>
        public string waiting_room { get; set; }

        public int recording { get; set; }

        public int transcription { get; set; }

        public int on_join_mute_mic { get; set; } = -1;

        public int on_join_mute_camera { get; set; } = -1;

        public int disable_audio_remarks { get; set; } = -1;

        public int guest_participants { get; set; }

        public int guest_send_messages { get; set; } = -1;

        public int guest_send_audio { get; set; } = -1;

        public int guest_send_video { get; set; } = -1;

        /// <summary>
        /// The one field here initialised to 1, which it keeps when the key is absent.
        /// </summary>
        public int virtual_room { get; set; } = 1;

        public int expiration_time_updating_allowed { get; set; }

        public int expiration_time_alert { get; set; } = -1;

        public int auto_termination_enabled { get; set; }
    }

    public class DefaultSettings
    {
        public DefaultConferenceSettings conference { get; set; }
    }

    /// <summary>
    /// Same field names as DefaultConferenceSettings, minus its type, mode, topic, limit and
    /// additional_conf_time fields, each as a bool.
    /// </summary>
    public class LockedConferenceSettings
    {
        public bool pin { get; set; }

        public bool waiting_room { get; set; }

        public bool transcription { get; set; }

        public bool recording { get; set; }

        public bool on_join_mute_mic { get; set; }

        public bool on_join_mute_camera { get; set; }

        public bool disable_audio_remarks { get; set; }

        public bool guest_participants { get; set; }

        public bool guest_send_messages { get; set; }

        public bool guest_send_audio { get; set; }

        public bool guest_send_video { get; set; }

        public bool virtual_room { get; set; }

        public bool expiration_time_updating_allowed { get; set; }

        public bool expiration_time_alert { get; set; }

        public bool auto_termination_enabled { get; set; }
    }

    public class LockedSettings
    {
        public LockedConferenceSettings conference {get;set;}
	}

    /// <summary>
    /// Flags per conference type, keyed private and public in JSON.
    /// </summary>
    public class HiddenConferenceType
	{
        [JsonPropertyName("private")]
        public bool privateConference { get; set; }

        [JsonPropertyName("public")]
        public bool publicConference { get; set; }
    }

    public class HiddenConferenceMode
    {

        public bool smart_meeting { get; set; }

        public bool moderated_role_based { get; set; }

        public bool all_on_screen { get; set; }

        public bool video_lecture { get; set; }
    }

    /// <summary>
    /// Like LockedConferenceSettings, but type and mode are added as nested flag objects.
    /// </summary>
    public class HiddenConferenceSettings
    {
        public HiddenConferenceType type { get; set; }

        public HiddenConferenceMode mode { get; set; }

        public bool pin { get; set; }

        public bool waiting_room { get; set; }

        public bool recording { get; set; }

        public bool transcription { get; set; }

        public bool on_join_mute_mic { get; set; }

        public bool on_join_mute_camera { get; set; }

        public bool disable_audio_remarks { get; set; }

        public bool guest_participants { get; set; }

        public bool guest_send_messages { get; set; }

        public bool guest_send_audio { get; set; }

        public bool guest_send_video { get; set; }

        public bool virtual_room { get; set; }

        public bool expiration_time_updating_allowed { get; set; }

        public bool expiration_time_alert { get; set; }

        public bool auto_termination_enabled { get; set; }
    }

    public class HiddenSettings
    {
        public HiddenConferenceSettings conference {get;set;}
    }
    public class Settings
	{
        /// <summary>
        /// True when the key is absent, unlike the other bools in these classes, which default to
        /// false.
        /// </summary>
        public bool allow_server_change { get; set; } = true;
        public string server_url { get; set; }
        public string custom_conference_location { get; set; }
		public bool remember_me { get; set; }
		public bool simplified_сonf_creation_method { get; set; }
        public DefaultSettings defaults { get; set; }

        [JsonPropertyName("lock")]
        public LockedSettings locked { get; set; }
        public HiddenSettings hidden { get; set; }
	}
}
