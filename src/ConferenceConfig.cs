/*
 * Mirrors the JSON sketched in ConferenceConfig's comment. A conference section lists the allowed
 * recognition languages and a recording mode, and a ui section holds the transcription and
 * recording choices.
 */
namespace MelroLor
{
    public class ConferenceConfig
    {
        //{
        //    "conference":{
        //        "available_recognition_languages":[
        //            "br", "ru-RU", "en-US" ],
        //            "recording_mode":"by_request"
        //},
        //	"ui":{
        //        "transcription_allowed":false,
        //        "sai_record_mode":"always",
        //        "sai_recognize_mode":"always",
        //        "sai_recognition_language":"ru-RU"
        //    }
        //}


        public ConfereceConfigConferenceSettings conference { get; set; }
        public ConferenceConfigUISettings ui { get; set; }
    }

    public class ConfereceConfigConferenceSettings
	{
        /// <summary>
        /// The initializer runs on every construction and asks Globals.ThisAddIn for its default
        /// language list. A payload that supplies this key overwrites that list.
        /// </summary>
        public string[] available_recognition_languages { get; set; } = Globals.ThisAddIn.GetDefaultTranscriptionLanguageList().GetCodes();
        /// <summary>
        /// ServerInfo.FillConferenceRecordingSettings turns these three strings into 0, 1 and 3.
        /// </summary>
        public string recording_mode { get; set; } // "disabled", "enabled", "by_request"
    }

    public class ConferenceConfigUISettings
    {
        public bool transcription_allowed { get; set; }
        public string sai_record_mode { get; set; }
        public string sai_recognize_mode { get; set; }
        public string sai_recognition_language { get; set; }
    }
}
