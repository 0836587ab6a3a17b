/*
 * Runs the web client against the server replacement, whose test users have the user name followed
 * by -pass as their password. The SignIn helper first gives the add-in the server's info, then
 * signs in and hands both tokens to the client. The server collection keeps these tests from
 * running alongside AddInTests, which use the same server.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelroLor.Models;
using Xunit;

namespace MelroLor.Tests
{
    /// <summary>
    /// The add-in's web client against the running server replacement.
    /// </summary>
    [Collection("server")]
    public class ClientTests
    {
        private readonly Host host;
        private readonly DalnoTixWebClient client = new DalnoTixWebClient();

        public ClientTests()
        {
            UserSettingsProvider.Clear();
            host = new Host();
        }

        private async Task SignIn(string user = "alice")
        {
            var info = await client.GetServerInfo();
            host.AddIn.SetServerInfo(info.obj);
            var auth = await client.SignIn(new AuthInfo { username = user, password = user + "-pass" });
            client.SetAccessToken(auth.obj.access_token);
            client.SetRefreshToken(auth.obj.refresh_token);
        }

        /// <summary>
        /// The start is the local time as Unix seconds and the duration is 3600 s, one hour. A
        /// start one hour back, as used further down, is refused by the server at
        /// schedule.start_time.
        /// </summary>
        private static Conference NewConference(DateTime start)
        {
            return new Conference
            {
                topic = "Planning",
                max_participants = 10,
                max_podiums = 10,
                schedule = new Schedule { type = 1, start_time = new DateTimeOffset(start).ToUnixTimeSeconds(), duration = 3600 }
            };
        }

        [Fact]
        public async Task SignsInRefreshesAndReadsTheServersConfiguration()
        {
            await SignIn();
            // V4 support is read from the server info that the helper passed to the add-in.
            Assert.True(host.AddIn.IsApiV4Supported());
            string firstToken = client.GetAccessToken();

            // A refresh is expected to give a new access token, which is set back so that later
            // calls use it.
            var refreshed = await client.RefreshToken();
            Assert.Null(refreshed.error);
            Assert.NotEqual(firstToken, refreshed.obj.access_token);
            client.SetAccessToken(refreshed.obj.access_token);

            var license = await client.GetServerLicense();
            Assert.NotEmpty(license.obj.GetRoleBasedSchema());
            Assert.NotNull((await client.GetServerSettings()).obj.defaults);
            Assert.NotNull((await client.GetPublicServerSettings()).obj.defaults);
            Assert.Contains("{url}", (await client.GetConferenceInvitationTemplate()).obj.body);
            Assert.Equal("alice@localhost", (await client.GetSelfInfo()).obj.uid);

            var info = host.AddIn.GetServerInfo();
            await info.FillConferenceRecordingSettings(client, default);
            Assert.Equal(3, info.conference.recording);
        }

        [Fact]
        public async Task CreatesReadsUpdatesListsAndDeletesAConference()
        {
            await SignIn();
            var created = await client.CreateConference(NewConference(DateTime.Now.AddDays(1)));
            Assert.Null(created.error);
            // The owner is the signed-in user's uid, the same one that GetSelfInfo returns.
            Assert.Equal("alice@localhost", created.obj.owner);
            Assert.Equal("localhost", created.obj.Server());

            var read = await client.GetConference(created.obj.id);
            // The update sends the whole conference as it was read, with only the topic changed.
            read.obj.topic = "Planning, moved";
            Assert.Equal("Planning, moved", (await client.UpdateConference(read.obj)).obj.topic);
            Assert.Contains((await client.GetConferenceList()).obj, c => c.id == created.obj.id);

            Assert.True((await client.DeleteConference(created.obj.id)).obj);
            // Reading the conference after deletion gives the conferenceNotFound reason.
            var missing = await client.GetConference(created.obj.id);
            Assert.True(missing.error.ContainsErrorReason("conferenceNotFound"));
        }

        [Fact]
        public async Task ServerErrorsComeBackWithTheirReasons()
        {
            var info = await client.GetServerInfo();
            host.AddIn.SetServerInfo(info.obj);
            var badPassword = await client.SignIn(new AuthInfo { username = "alice", password = "wrong" });
            // A wrong password comes back as the translated resource text, not the server's
            // wording.
            Assert.Equal(Properties.Errors.InvalidUserNameOrPassword, badPassword.error.message);

            await SignIn();
            var pastStart = await client.CreateConference(NewConference(DateTime.Now.AddHours(-1)));
            Assert.True(pastStart.error.ContainsErrorReason(ServerErrors.Reasons.fieldHasInvalidValue, "schedule.start_time"));

            // A token the server never issued is refused with accessTokenInvalid.
            client.SetAccessToken("not-a-token");
            var badToken = await client.GetConferenceList();
            Assert.True(badToken.error.ContainsErrorReason(ServerErrors.Reasons.accessTokenInvalid));
        }
    }
}
