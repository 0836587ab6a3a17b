/*
 * Describes the server: ServerInfo holds id, name, version, contacts and conference settings.
 * FillFromV4 copies these from the ServerInfoV4 product shape. FillConferenceRecordingSettings
 * asks DalnoTixWebClient for the conference edit settings and turns the recording mode string into
 * a number in conference.recording.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelroLor
{
    public class ServerSettingsConference
    {
        public int default_duration { get; set; }
        /// <summary>
        /// Stays -1 unless FillConferenceRecordingSettings stores 0, 1 or 3.
        /// </summary>
        public int recording { get; set; } = -1;
    }
    public class ServerSettingsContacts
    {
        public string company { get; set; }
        public string admin_name { get; set; }
        public string tel { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
    }

    public class ServerInfo
    {
        public ServerSettingsConference conference { get; set; }
        public ServerSettingsContacts contacts { get; set; }

        public string id { get; set; }
        public string name { get; set; }
        public string version { get; set; }

        public void FillFromV4(ServerInfoV4 info)
        {
            this.id = info.product?.id;
            // Prefers name and falls back to display_name; id, name and version all become null
            // when product is null.
            this.name = info.product?.name ?? info.product?.display_name;
            this.version = info.product?.version;
            this.contacts = info.contacts;
        }

        /// <summary>
        /// Leaves the object untouched when the request reports an error, when no recording_mode
        /// comes back, or when the mode is none of the three known strings. Otherwise it replaces
        /// conference with a new instance, so default_duration is reset to 0. Example: "by_request"
        /// gives recording = 3.
        /// </summary>
        public async Task FillConferenceRecordingSettings(DalnoTixWebClient client, CancellationToken cancelToken)
		{
            var confSettingsResult = await client.GetConferenceEditSettings(cancelToken);

            if (!(confSettingsResult.error is null))
                return;

			if (confSettingsResult?.obj?.conference != null && !string.IsNullOrEmpty(confSettingsResult?.obj?.conference.recording_mode))
			{
                int? recording = null;
                switch (confSettingsResult.obj.conference.recording_mode)
				{
                    case "disabled": recording = 0; break;
                    case "enabled": recording = 1; break;
                    case "by_request": recording = 3; break;
				} 

                if (recording != null)
				{
					this.conference = new ServerSettingsConference();
                    this.conference.recording = (int)recording;
				}
					
			}
		}
    }

    public class ServerProductV4
	{
		public string display_name { get; set; }
		public string id { get; set; }
		public string name { get; set; }
		public string platform { get; set; }
		public string time { get; set; }
		public string version { get; set; }
	}


	public class ServerInfoV4
    {
        public ServerSettingsContacts contacts { get; set; }
		public ServerProductV4 product { get; set; }
	}
}
