/*
 * Two settings: whether recording is enabled, and a recognition language string.
 */
namespace MelroLor
{
	public class ConferenceAIServerSettings
	{
		public bool recording_enabled { get; set; }
		public string recognition_language { get; set; }
	}
}
