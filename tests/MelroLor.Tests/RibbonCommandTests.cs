/*
 * Drives the ribbon's create, edit, cancel and sign-out paths against the local server
 * replacement, without the dialogs. Each test signs in, builds a meeting and a settings-form
 * model, and maps them into a conference. It then creates that conference through the web client
 * and hands the result to the appointment handler. CreateForNewMeeting leaves the meeting in item
 * and its handler-side wrapper in appointment, and the edit and cancel tests then act on both.
 * xUnit builds a new instance per test, so these fields never carry over between tests.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelroLor.Models;
using MelroLor.Utils;
using MelroLor.WPFControls.Mappers;
using MelroLor.WPFControls.Model.ConferenceSettings;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.StandIn;
using Xunit;

namespace MelroLor.Tests
{
    /// <summary>
    /// The ribbon's commands, through the add-in's own code up to its dialogs and from their result on.
    /// </summary>
    [Collection("server")]
    public class RibbonCommandTests
    {
        /// <summary>
        /// The same client is passed to Host.SaveSignedInSession and is used for every later server
        /// call in a test.
        /// </summary>
        private readonly DalnoTixWebClient client = new DalnoTixWebClient();
        private Host host;
        private OutlookAppointmentItem item;
        private Appointment appointment;

        private async Task SignIn()
        {
            // The session is saved before the Host is built so the new Host starts from it; the
            // last test shows a Host built on cleared settings coming up signed out.
            await Host.SaveSignedInSession(client);
            host = new Host();
        }

        /// <summary>
        /// The create command from the settings form on: the form's model into a conference, created on
        /// the server and tied to a new meeting as SetUpAppointmentItem does.
        /// </summary>
        private async Task<Conference> CreateForNewMeeting(string body = "")
        {
            await SignIn();
            item = (OutlookAppointmentItem)host.Outlook.CreateItem(OlItemType.olAppointmentItem);
            item.Subject = "Design review";
            item.Body = body;
            // Tomorrow at ten keeps the start in the future, which StartTimeCheck requires of a
            // single, timed meeting.
            item.Start = DateTime.Today.AddDays(1).AddHours(10);
            item.End = item.Start.AddHours(1);
            var itemRef = ComCleanser.AutoCleanup<AppointmentItem>(item);
            var data = Appointment.GetAppointmentScheduleData(itemRef);

            // With IsPinEnabled set, this PIN is what the create test later finds as "Pin: 2468"
            // in the meeting body.
            var model = new ConferenceModel
            {
                ConferenceName = data.Topic,
                Mode = ConferenceModel.ConferenceMode.SmartMeeting,
                MaxSpeakers = 4,
                MaxParticipants = 16,
                ScheduleType = ConferenceModel.ConferenceScheduleType.Scheduled,
                IsPinEnabled = true,
                PIN = "2468"
            };
            var conference = new Conference();
            // Copies the form model and the meeting's schedule data onto the empty conference
            // before it is sent.
            ConferenceMapper.FillConferenceWithViewModelData(conference, model, data);
            // The server's reply in obj replaces the local object, so the returned conference
            // carries the id and url that the asserts compare the meeting against.
            conference = (await client.CreateConference(conference)).obj;

            var handler = host.AddIn.GetAppointmentHandler();
            handler.Acquire(itemRef);
            // The wrapper is looked up by the meeting's GlobalAppointmentID after Acquire, and the
            // assert stops the test at once if the item was not registered.
            Assert.True(handler.GetNonOwningAppointmentRef(item.GlobalAppointmentID, out appointment));
            // SetConference writes the conference onto the meeting: the user properties, location,
            // online flag and invitation text that the create test checks.
            appointment.SetConference(conference);
            return conference;
        }

        [Fact]
        public async Task CreateTiesTheNewMeetingToItsConference()
        {
            var conference = await CreateForNewMeeting();
            Assert.Equal(2, conference.type);
            Assert.Equal(1, conference.vad_selector);
            Assert.Equal(conference.id, item.UserProperties.Find("DalnoTixID").Value);
            Assert.Equal("localhost", item.UserProperties.Find("DalnoTixServer").Value);
            Assert.Equal(OlMeetingStatus.olMeeting, item.MeetingStatus);
            Assert.True(item.IsOnlineMeeting);
            Assert.Equal(conference.url, item.Location);
            Assert.Contains(conference.url, item.Body);
            Assert.Contains("Conference ID: " + conference.id, item.Body);
            Assert.Contains("Pin: 2468", item.Body);
            // SaveCount counts the item's saves, and tying the conference must save it exactly
            // once.
            Assert.Equal(1, item.SaveCount);
            Assert.True(host.AddIn.GetConferencesDictionary().ContainsKey(conference.id));
        }

        [Fact]
        public async Task EditUpdatesTheConferenceAndTheMeeting()
        {
            var conference = await CreateForNewMeeting();
            var model = ConferenceMapper.FromDTOToViewModel(conference);
            Assert.Equal(ConferenceModel.ConferenceMode.SmartMeeting, model.Mode);
            model.ConferenceName = "Design review, second round";
            model.IsPinEnabled = false;
            // With null schedule data, only the edited model is mapped onto the conference already
            // created.
            ConferenceMapper.FillConferenceWithViewModelData(conference, model, null);

            var updated = await client.UpdateConference(conference);
            appointment.TryUpdateConference(updated.obj);
            Assert.Equal("Design review, second round", item.Subject);
            Assert.DoesNotContain("Pin:", item.Body);
            // A single "Conference ID" shows that the invitation text was replaced rather than
            // added a second time.
            Assert.Single(Regex.Matches(item.Body, "Conference ID"));
        }

        [Fact]
        public async Task CancelDeletesTheConferenceAndClearsTheMeeting()
        {
            var conference = await CreateForNewMeeting("Agenda: budget");
            var result = appointment.TryDeleteAssociatedConference();
            // obj true means the deletion succeeded, and the next line confirms that the server no
            // longer knows the id.
            Assert.True(result.obj);
            Assert.True((await client.GetConference(conference.id)).error.ContainsErrorReason("conferenceNotFound"));
            // The user's own text, written before the conference, survives at the start of the
            // body while location and the id property are cleared.
            Assert.StartsWith("Agenda: budget", item.Body);
            Assert.DoesNotContain("Conference ID", item.Body);
            Assert.Equal("", item.Location);
            Assert.Null(item.UserProperties.Find("DalnoTixID"));
        }

        [Fact]
        public async Task CancelOfAConferenceGoneFromTheServerUntiesTheMeeting()
        {
            var conference = await CreateForNewMeeting("Agenda: budget");
            await client.DeleteConference(conference.id);
            var result = appointment.TryDeleteAssociatedConference();
            // Once the server has lost the conference, the first attempt reports
            // conferenceNotFound and leaves the meeting tied, as the kept DalnoTixID property
            // shows.
            Assert.True(result.error.ContainsErrorReason("conferenceNotFound"));
            Assert.NotNull(item.UserProperties.Find("DalnoTixID"));

            // The user confirms untying in the dialog that follows; with no stored invitation text
            // to take out, the user's body stays.
            item.UserProperties.Find("DalnoTixInvitationText").Delete();
            // The true argument stands for that confirmation and removes DalnoTixID even though
            // the conference is gone.
            appointment.TryDeleteAssociatedConference(true);
            Assert.Null(item.UserProperties.Find("DalnoTixID"));
            Assert.StartsWith("Agenda: budget", item.Body);
        }

        [Fact]
        public async Task SignOutRevokesTheTokenAndTheNextStartIsSignedOut()
        {
            await SignIn();
            Assert.True((await client.SignOut()).obj);
            // A revoked token is answered 403, the status the ribbon refreshes or signs in again on.
            Assert.Equal(403, (await client.TokenValidation()).error.code);
            UserSettingsProvider.Clear();
            // After Clear no session is stored, so a fresh Host shows the signed-out label on the
            // HomeGroup control.
            Assert.Equal("DalnoTix", new Host().Ribbon.GetLabel(new RibbonControl("HomeGroup")));
        }
    }
}
