using System;
using System.Collections.Generic;
using MelroLor.Utils;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MelroLor
{
    /// <summary>
    /// Keeps one Appointment for each meeting the add-in follows, by its GlobalAppointmentID. A new
    /// meeting has no id until it is first saved: it is kept under "" until then.
    /// </summary>
    public class AppointmentHandler : IDisposable
    {
        private readonly Dictionary<string, Appointment> appointments = new Dictionary<string, Appointment>();
        private readonly DalnoTixWebClient client;
        private readonly Dictionary<string, Models.Conference> conferences;

        public AppointmentHandler(DalnoTixWebClient client, Dictionary<string, Models.Conference> conferences)
        {
            this.client = client;
            this.conferences = conferences;
        }

        /// <summary>
        /// Takes over the item's reference and follows its events. A meeting that is followed
        /// already keeps its Appointment; an unsaved one replaces the unsaved one before it.
        /// </summary>
        public void Acquire(ComRef<Outlook.AppointmentItem> item)
        {
            string id = item.Get().GlobalAppointmentID ?? "";
            if (appointments.TryGetValue(id, out var existing))
            {
                if (id != "")
                {
                    return;
                }
                existing.Dispose();
            }

            var appointment = new Appointment(item, client, conferences);
            appointment.onAfterSave = savedId =>
            {
                // The first save gives the meeting its id.
                if (savedId != id && appointments.TryGetValue(id, out var saved) && saved == appointment)
                {
                    appointments.Remove(id);
                    appointments[savedId] = appointment;
                    id = savedId;
                }
            };
            appointments[id] = appointment;
        }

        public bool Contains(string id)
        {
            return appointments.ContainsKey(id ?? "");
        }

        /// <summary>
        /// The Appointment of a followed meeting; the handler keeps owning it.
        /// </summary>
        public bool GetNonOwningAppointmentRef(string id, out Appointment appointment)
        {
            return appointments.TryGetValue(id ?? "", out appointment);
        }

        public void Dispose()
        {
            foreach (var appointment in appointments.Values)
            {
                appointment.Dispose();
            }
            appointments.Clear();
        }
    }
}
