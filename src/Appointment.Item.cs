using System.Collections.Generic;
using MelroLor.Utils;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;

namespace MelroLor
{
    /// <summary>
    /// The part of Appointment that owns the Outlook item: it follows the item's events and writes
    /// the conference into the meeting or takes it out again.
    /// </summary>
    public partial class Appointment
    {
        public Appointment(ComRef<Outlook.AppointmentItem> item, DalnoTixWebClient client, Dictionary<string, Models.Conference> conferences)
        {
            this.item = item;
            this.client = client;
            this.conferences = conferences;

            var events = (Outlook.ItemEvents_10_Event)item.Get();
            events.Write += OnAppointmentSave;
            events.Open += OnAppointmentOpen;
            events.BeforeDelete += OnAppointmentDelete;
        }

        public void Dispose()
        {
            if (item.IsNull)
            {
                return;
            }
            var events = (Outlook.ItemEvents_10_Event)item.Get();
            events.Write -= OnAppointmentSave;
            events.Open -= OnAppointmentOpen;
            events.BeforeDelete -= OnAppointmentDelete;
            item.Dispose();
        }

        /// <summary>
        /// Writes the conference into the meeting: its topic as subject, its url in the location and
        /// the invitation text at the end of the body, marked by a bookmark. An update first takes
        /// the earlier invitation out of the body.
        /// </summary>
        public void UpdateItemFields(Models.Conference conference, bool isUpdate)
        {
            var appointment = item.Get();
            if (!string.IsNullOrEmpty(conference.topic))
            {
                appointment.Subject = conference.topic;
            }
            else if (string.IsNullOrEmpty(appointment.Subject))
            {
                appointment.Subject = Properties.Resources.conferenceTitle;
            }

            string location = RemoveLocationUrl(appointment.Location);
            appointment.Location = string.IsNullOrEmpty(location) ? conference.url : location + "; " + conference.url;

            if (isUpdate)
            {
                appointment.Body = RemoveInvitationTemplate(appointment.Body, GetCurrentInvitationText());
            }

            string invitation = Globals.ThisAddIn.GetAppointmentInvitation().GetInvitationText(conference);
            using (var inspector = ComCleanser.AutoCleanup(appointment.GetInspector))
            using (var document = ComCleanser.AutoCleanup(inspector.Get().WordEditor as Word.Document))
            using (var bookmarks = ComCleanser.AutoCleanup(document.Get().Bookmarks))
            using (var range = ComCleanser.AutoCleanup(document.Get().Content))
            {
                range.Get().Start = range.Get().End;
                InsertText(invitation, range);
                object bookmarkRange = range.Get();
                ComCleanser.AutoCleanup(bookmarks.Get().Add(invitationBookmark, ref bookmarkRange)).Dispose();
            }
            SetCurrentInvtitationText(invitation);
        }

        /// <summary>
        /// Unties the meeting from its conference: the conference's topic, url and invitation text
        /// leave the meeting, the user's own text stays.
        /// </summary>
        public void ClearAppoinment()
        {
            GetConferenceID();
            var appointment = item.Get();
            appointment.Subject = RemoveTopic(appointment.Subject);
            appointment.Location = RemoveLocationUrl(appointment.Location);
            appointment.Body = RemoveInvitationTemplate(appointment.Body, GetCurrentInvitationText());
            appointment.IsOnlineMeeting = false;
            DeleteProperty();

            if (!string.IsNullOrEmpty(conferenceID))
            {
                conferences.Remove(conferenceID);
            }
            conferenceID = null;
        }
    }
}
