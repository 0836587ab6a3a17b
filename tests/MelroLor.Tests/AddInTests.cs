using System;
using System.Threading;
using System.Threading.Tasks;
using MelroLor.Models;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.StandIn;
using Xunit;

namespace MelroLor.Tests
{
    /// <summary>
    /// The add-in as Outlook loads it: start-up, ribbons and the item events it follows.
    /// </summary>
    [Collection("server")]
    public class AddInTests
    {
        private readonly DalnoTixWebClient client = new DalnoTixWebClient();

        public AddInTests()
        {
            // xUnit builds a new instance for each test, so this runs before every one and removes
            // any session an earlier test saved, which would otherwise show the ribbon signed in.
            UserSettingsProvider.Clear();
        }

        [Fact]
        public void StartUpShowsBothRibbonsSignedOut()
        {
            var host = new Host();
            Assert.Contains("id=\"HomeGroup\"", host.Ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
            Assert.Contains("id=\"AppointmentGroup\"", host.Ribbon.GetCustomUI("Microsoft.Outlook.Appointment"));

            var group = new RibbonControl("HomeGroup");
            var signIn = new RibbonControl("SignIn");
            Assert.True(host.Ribbon.GetGroupVisibility(group));
            Assert.Equal("DalnoTix", host.Ribbon.GetLabel(group));
            Assert.True(host.Ribbon.GetSignInVisibility(signIn));
            Assert.False(host.Ribbon.GetSignOutVisibility(new RibbonControl("SignOut")));
            Assert.Equal(Properties.Resources.ribbonSignInLabel, host.Ribbon.GetLabel(signIn));
            Assert.NotNull(host.Ribbon.GetImage(signIn));
            // No meeting window is open.
            Assert.False(host.Ribbon.GetEditingButtonVisibility(new RibbonControl("CreateConfFromAppointment")));
        }

        [Fact]
        public async Task StartUpRestoresTheSavedSession()
        {
            // The session is saved before the Host exists, so startup restores it and the group
            // labels carry the user's name.
            await Host.SaveSignedInSession(client);
            var host = new Host();
            Assert.Equal("DalnoTix @alice", host.Ribbon.GetLabel(new RibbonControl("CalendarGroup")));
            Assert.Equal("DalnoTix @alice", host.Ribbon.GetLabel(new RibbonControl("AppointmentGroup")));
            Assert.True(host.Ribbon.GetSignOutVisibility(new RibbonControl("SignOutCalendar")));
        }

        [Fact]
        public async Task OpeningATiedMeetingFetchesItsConferenceAndDeletingItDeletesTheConference()
        {
            await Host.SaveSignedInSession(client);
            var conference = (await client.CreateConference(new Conference { topic = "Review", schedule = new Schedule { type = -1 } })).obj;

            var host = new Host();
            var item = (OutlookAppointmentItem)host.Outlook.CreateItem(OlItemType.olAppointmentItem);
            item.Subject = "Review";
            item.UserProperties.Add("DalnoTixID", OlUserPropertyType.olText).Value = conference.id;
            item.UserProperties.Add("DalnoTixServer", OlUserPropertyType.olText).Value = "localhost";
            item.Save();

            // Display raises NewInspector and then Open, and the add-in's fetch of the conference
            // completes later. The loop therefore waits up to 100 times 50 ms, about five seconds,
            // and if the conference never arrives the indexer below throws.
            item.Display();
            var conferences = host.AddIn.GetConferencesDictionary();
            for (int i = 0; i < 100 && !conferences.ContainsKey(conference.id); i++)
            {
                Thread.Sleep(50);
            }
            Assert.Equal("Review", conferences[conference.id].topic);

            var inspector = host.Outlook.ActiveInspector();
            Assert.False(host.Ribbon.GetEditingButtonVisibility(new RibbonControl("CreateConfFromAppointment", inspector)));
            Assert.True(host.Ribbon.GetEditingButtonVisibility(new RibbonControl("ConferenceSettings", inspector)));
            Assert.True(host.Ribbon.GetEditingButtonVisibility(new RibbonControl("CancelConference", inspector)));

            // The server is checked right after, with no wait, so the conference is expected to be
            // gone once Delete returns.
            item.Delete();
            Assert.True(item.Deleted);
            Assert.True((await client.GetConference(conference.id)).error.ContainsErrorReason("conferenceNotFound"));
        }

        [Fact]
        public void EditingButtonsFollowTheMeetingsTieOrganizerAndRecurrence()
        {
            var host = new Host();
            var item = (OutlookAppointmentItem)host.Outlook.CreateItem(OlItemType.olAppointmentItem);
            // GetInspector gives the item's window without opening it, so these checks need no
            // Display, Save or sign-in.
            bool Visible(string id) => host.Ribbon.GetEditingButtonVisibility(new RibbonControl(id, item.GetInspector));
            Assert.True(Visible("CreateConfFromAppointment"));
            Assert.False(Visible("ConferenceSettings"));

            // No Save follows, so the buttons are expected to follow the item's current
            // properties.
            item.UserProperties.Add("DalnoTixID", OlUserPropertyType.olText).Value = "1234567890";
            Assert.False(Visible("CreateConfFromAppointment"));
            Assert.True(Visible("CancelConference"));

            item.RecurrenceState = OlRecurrenceState.olApptOccurrence;
            Assert.True(Visible("ConferenceSettings"));
            Assert.False(Visible("CancelConference"));

            item.Organizer = new OutlookAddressEntry("bob@localhost");
            Assert.False(Visible("ConferenceSettings"));
        }
    }
}
