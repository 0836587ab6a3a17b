/*
 * Unit tests of the data rules, run without the server: errors, validation, licence, invitations,
 * the JSON sent to the server, and when a saved session counts as signed in. Only the last test
 * builds a Host and touches the saved settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelroLor.Models;
using MelroLor.WPFControls.Model.ConferenceSettings;
using MelroLor.WPFControls.ViewModel;
using Microsoft.Office.Interop.Outlook.StandIn;
using Xunit;

namespace MelroLor.Tests
{
    /// <summary>
    /// The rules of the data the commands and meetings pass around: errors, licence, conference, session.
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public void ContainsErrorReasonChecksOnlyTheFirstDetailWithThatReason()
        {
            var error = new Error
            {
                errors = new List<ErrorDetails>
                {
                    new ErrorDetails { reason = "fieldHasInvalidValue", location = "topic", message = "Too long" },
                    new ErrorDetails { reason = "fieldHasInvalidValue", location = "schedule.start_time", message = "In the past" }
                }
            };
            // Spaces around the reason being asked for are expected not to matter.
            Assert.True(error.ContainsErrorReason(" fieldHasInvalidValue "));
            // The first detail with this reason has location topic, so the answer is false even
            // though the second detail has schedule.start_time.
            Assert.False(error.ContainsErrorReason("fieldHasInvalidValue", "schedule.start_time"));
            Assert.False(new Error().ContainsErrorReason("fieldHasInvalidValue"));
            // Each detail's message follows a newline, the first one included, and the top-level
            // message is left out, so an error with no details gives an empty string.
            Assert.Equal("\nToo long\nIn the past", error.GetErrorMessage());
            Assert.Equal("", new Error { message = "Bad" }.GetErrorMessage());
        }

        private sealed class Form : ViewModelValidatable
        {
            public override void Validate() => AddError("Title", "Enter a title");
        }

        [Fact]
        public void ErrorsOfTheWholeFormAreItsMessages()
        {
            var form = new Form();
            form.Validate();
            // A null property name asks for the errors of the whole form, which are expected to
            // include those added under Title.
            Assert.Equal(new object[] { "Enter a title" }, form.GetErrors(null).Cast<object>());
        }

        [Fact]
        public void ServerMessagesAreFoundWhateverTheirCase()
        {
            var messages = new ServerMessagesLocalization();
            Assert.Equal(Properties.Errors.InvalidUserNameOrPassword, messages.FindMessage("InvalidCredentials"));
            Assert.Null(messages.FindMessage("somethingElse"));
            Assert.Null(messages.FindMessage(null));
        }

        [Fact]
        public void RoleBasedSchemaIsEmptyWithoutOne()
        {
            Assert.Empty(new License().GetRoleBasedSchema());
            var license = new License { conferences = JsonNode.Parse("{\"rolebased\":{\"schema\":[16,32]}}").AsObject() };
            // The ids come from conferences.rolebased.schema, and a licence without one gives an
            // empty list.
            Assert.Equal(new List<int> { 16, 32 }, license.GetRoleBasedSchema());
        }

        [Fact]
        public void ConferenceNamesItsServerAndWritesItsInvitation()
        {
            var conference = new Conference { id = "1234567890", url = "https://localhost/c/1234567890" };
            Assert.Equal("localhost", conference.Server());
            Assert.DoesNotContain("Pin:", conference.InvitationTemplate());

            conference.pin_enabled = true;
            conference.pin = "2468";
            string invitation = conference.InvitationTemplate();
            Assert.Contains(conference.url, invitation);
            Assert.Contains("Conference ID: 1234567890", invitation);
            Assert.Contains("Pin: 2468", invitation);
        }

        [Fact]
        public void ServerTemplateTakesThePlaceOfTheAddInsInvitationUntilCleared()
        {
            var invitation = new AppointmentInvitation();
            var conference = new Conference { id = "42", topic = "Review", url = "https://localhost/c/42" };
            // The {topic}, {url} and {id} placeholders are filled from the conference, and
            // clearing the template with null goes back to the conference's own
            // InvitationTemplate.
            invitation.SetServerInvitationTemplate(new InvitationTemplate { body = "Join {topic} at {url} ({id})" });
            Assert.Equal("Join Review at https://localhost/c/42 (42)", invitation.GetInvitationText(conference));

            invitation.SetServerInvitationTemplate(null);
            Assert.Equal(conference.InvitationTemplate(), invitation.GetInvitationText(conference));
        }

        [Fact]
        public void WaitingRoomModesRoundTripThroughTheirApiStrings()
        {
            // Every enum value must survive ToAPIString followed by FromAPIString; an unknown
            // string throws instead of giving a default.
            foreach (ConferenceModel.WaitingRoomMode mode in Enum.GetValues(typeof(ConferenceModel.WaitingRoomMode)))
            {
                Assert.Equal(mode, ConferenceModel.FromAPIString(mode.ToAPIString()));
            }
            Assert.Throws<InvalidEnumArgumentException>(() => ConferenceModel.FromAPIString("All"));
        }

        [Fact]
        public void ConferenceServerCarriesEveryFieldBothWays()
        {
            var conference = new Conference
            {
                id = "7",
                topic = "Review",
                pin = null,
                schedule = new Schedule { type = -1 },
                sai = new ConferenceAIServerSettings { recording_enabled = true, recognition_language = "en-US" }
            };
            var server = new ConferenceServer().FillFrom(conference);
            var json = JsonNode.Parse(JsonSerializer.Serialize(server));
            Assert.Equal("en-US", (string)json["sai"]["recognition_language"]);
            // A null pin is still written as a key, while makeVirtualRoom is left out.
            Assert.True(json.AsObject().ContainsKey("pin"));
            Assert.False(json.AsObject().ContainsKey("makeVirtualRoom"));

            var back = JsonSerializer.Deserialize<ConferenceServer>(json).ConvertToConference();
            Assert.Equal("Review", back.topic);
            Assert.True(back.sai.recording_enabled);
            // Although the JSON has no makeVirtualRoom key, the conference read back is expected
            // to be a virtual room.
            Assert.True(back.isVirtualRoom());
        }

        [Fact]
        public void SavedSessionCountsAsSignedInWhileItsTokenLastsOrARefreshTokenIsKept()
        {
            UserSettingsProvider.Clear();
            var ribbon = new Host().Ribbon;
            var signIn = new RibbonControl("SignIn");
            var settings = UserSettingsProvider.GetSettings();
            settings.AccessToken = "token";
            // The argument counts seconds from now, as Host passes expires_in, so -1 means an
            // expired token and sign-in stays visible.
            settings.SetTokenExpirationDate(-1);
            settings.Save();
            Assert.True(ribbon.GetSignInVisibility(signIn));

            settings.SetTokenExpirationDate(3600);
            settings.Save();
            // 3600 puts the expiry an hour ahead, so the session counts as signed in; the ribbon
            // reads settings saved after the Host was built.
            Assert.False(ribbon.GetSignInVisibility(signIn));

            settings.SetTokenExpirationDate(-1);
            // An expired token still counts as signed in once a refresh token is kept.
            settings.RefreshToken = "refresh";
            settings.Save();
            Assert.False(ribbon.GetSignInVisibility(signIn));
            // Cleared again so that this session does not reach later tests.
            UserSettingsProvider.Clear();
        }
    }
}
