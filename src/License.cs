/*
 * Holds licence data in two shapes. License has participant limits, a webinar flag and the
 * conferences section kept as a raw JsonObject. LicenseV4 has integer extension flags and numeric
 * restrictions. ConferencesV4 groups limits per conference kind: single maxima for symmetric and
 * asymmetric, and arrays of podium/participant pairs for role_based and smart_meeting. Only the
 * raw conferences object needs code to read, and GetRoleBasedSchema pulls the role-based schema
 * out of it.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MelroLor
{
    public class License
    {
        public int max_symmetric_participants { get; set; }
        public int max_guests { get; set; }

        public bool enabled_webinar { get; set; }

        public JsonObject conferences { get; set; }

        /// <summary>
        /// Returns conferences.rolebased.schema as integers. It returns an empty list when
        /// conferences is null, has no rolebased key, or that object lacks schema. Example:
        /// {"rolebased":{"schema":[4,20]}} yields [4, 20]. AsObject throws if rolebased is not a
        /// JSON object, and Deserialize throws if schema is not an integer array.
        /// </summary>
        public List<int> GetRoleBasedSchema()
        {
            if (this.conferences != null && this.conferences.TryGetPropertyValue("rolebased", out JsonNode node) && node.AsObject().ContainsKey("schema"))
            {
                return JsonSerializer.Deserialize<List<int>>(node["schema"]);
            }
            else
                return new List<int>();
        }
    }

    public class LicenseV4
	{
        public LicenseV4Extensions extensions { get; set; }
        public LicenseV4Restrictions restrictions { get; set; }
    }

    public class LicenseV4Extensions
    {
        /// <summary>
        /// Each extension is an int, not a bool, so numeric values other than 0 and 1 are kept as
        /// given.
        /// </summary>
        public int ASYMMETRICCONF_ALLOWED { get; set; }
        public int BROADCAST_ENABLED { get; set; }
        public int CONF_TRANSLATION_ALLOWED { get; set; }
        public int DIRECTORY { get; set; }
        public int DLP_ALLOWED { get; set; }
        public int ENABLE_SUPPORT { get; set; }
        public int ENABLE_WEBINARS { get; set; }
        public int ENCRYPT_ALLOWED { get; set; }
        public int ENTERPRISE_MASTER { get; set; }
        public int ENTERPRISE_SLAVE { get; set; }
        public int FILETRANSFER_ALLOWED { get; set; }
        public int GRACE_PERIOD { get; set; }
        public int HD_ALLOWED { get; set; }
        public int IMPROVED_SECURITY { get; set; }
        public int LDAP_ALLOWED { get; set; }
        public int MULTIGATEWAY_ALLOWED { get; set; }
        public int PAID_SERVER { get; set; }
        public int PART_REC_FOR_TRANSCRIPTION { get; set; }
        public int REG_CONNECTED { get; set; }
        public int ROAMING_ALLOWED { get; set; }
        public int ROLECONF_ALLOWED { get; set; }
        public int SCREENSHARING_ALLOWED { get; set; }
        public int SLIDESHOW_ALLOWED { get; set; }
        public int DALNOTIX_SDK { get; set; }
        public int UDPMULTICAST_ALLOWED { get; set; }
        public int USER_GROUPS_ALLOWED { get; set; }
        public int VIDEORECORDING_ALLOWED { get; set; }
        public int WEBRTC_BROADCAST_ALLOWED { get; set; }
        public int WHITEBOARD_ALLOWED { get; set; }
    }

    public class LicenseV4Restrictions
    {
        public int max_gateways { get; set; }
        public int max_guests { get; set; }
        public int max_online_users { get; set; }
        public int max_running_conferences { get; set; }
        public int max_symmetric_participants { get; set; }
        public int max_terminals { get; set; }

        public int conference_slots { get; set; }
        public int trial_time { get; set; }
    }

    public class ConferencesV4
	{
        public ConferenceV4Setting symmetric { get; set; }
        public ConferenceV4Setting asymmetric { get; set; }
        public ConferenceV4SchemaSetting[] role_based { get; set; }
        public ConferenceV4SchemaSetting[] smart_meeting { get; set; }
    }

    public class ConferenceV4SchemaSetting
	{
        public int podiums { get; set; }
        public int participants { get; set; }
    }

    public class ConferenceV4Setting
    {
        public int max_participants { get; set; }
        public int max_podiums { get; set; }

        /// <summary>
        /// Example: limits of 8 and 2 give "max_participants: 8, max_podiums: 2".
        /// </summary>
        public override string ToString()
        {
            return $"max_participants: {this.max_participants}, max_podiums: {this.max_podiums}";
        }
    }

    public class ConferenseV4SchemaSetting
    {
        public int podiums { get; set; }
        public int participants { get; set; }
    }
}
