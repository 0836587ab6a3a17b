/*
 * Carries an appointment's topic, all-day flag and schedule into the conference settings view
 * model.
 */
using MelroLor.Models;

namespace MelroLor.WPFControls.Model.ConferenceSettings
{
	public class AppointmentScheduleData
	{
		public string Topic { get; set; }
		public bool IsAllDayEvent { get; set; }
		public Schedule Schedule { get; set; }
	}
}
