using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook.StandIn;

namespace MelroLor.Tests
{
    /// <summary>
    /// Does Outlook's part for a test: the stand-in application and the add-in loaded into it.
    /// </summary>
    public sealed class Host
    {
        public const string OutlookUser = "alice@localhost";

        public readonly OutlookApplication Outlook = new OutlookApplication(OutlookUser);
        public readonly ThisAddIn AddIn;
        public readonly DalnoTixRibbon Ribbon;

        public Host()
        {
            AddIn = new ThisAddIn(Outlook);
            Ribbon = (DalnoTixRibbon)AddIn.RequestRibbonExtensibility();
            // The add-in keeps the UI context it installs for Outlook's UI thread, whose message
            // loop runs it; the test's own awaits go on in the test's context.
            SynchronizationContext testContext = SynchronizationContext.Current;
            AddIn.RaiseStartup();
            SynchronizationContext.SetSynchronizationContext(testContext);
        }

        /// <summary>
        /// Signs alice in, in an earlier run of Outlook, and saves the session as the login page does
        /// when she stays logged in; the client keeps her token.
        /// </summary>
        public static async Task SaveSignedInSession(DalnoTixWebClient client)
        {
            UserSettingsProvider.Clear();
            new Host();
            var auth = (await client.SignIn(new AuthInfo { username = "alice", password = "alice-pass" })).obj;
            client.SetAccessToken(auth.access_token);
            var settings = UserSettingsProvider.GetSettings();
            settings.Server = "localhost";
            settings.UserName = "alice";
            settings.AccessToken = auth.access_token;
            settings.RefreshToken = auth.refresh_token;
            settings.SetTokenExpirationDate(auth.expires_in);
            settings.StayLogged = true;
            settings.Save();
        }
    }
}
