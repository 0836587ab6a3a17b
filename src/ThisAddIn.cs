using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using Microsoft.Office.Tools.Outlook;
using MelroLor.Models;
using MelroLor.Utils;
using NLog;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace MelroLor
{
    public static class Globals
    {
        public static ThisAddIn ThisAddIn { get; internal set; }
    }

    /// <summary>
    /// The add-in as Outlook loads it: joins the ribbon, the web client and the meetings Outlook
    /// opens, and keeps what the server said for the session.
    /// </summary>
    public class ThisAddIn : OutlookAddInBase
    {
        // Servers from this version on serve the v4 API.
        private static readonly Version apiV4ServerVersion = new Version(5, 0);
        private const string originClientId = "plugin_outlook_desktop";

        public static Logger logger = LogManager.GetCurrentClassLogger();

        private DalnoTixRibbon ribbon;
        private DalnoTixWebClient client;
        private SynchronizationContext syncContext;
        private AppointmentHandler appointmentHandler;
        private Outlook.Inspectors inspectors;
        private readonly AppointmentInvitation appointmentInvitation = new AppointmentInvitation();
        private readonly Dictionary<string, Conference> conferences = new Dictionary<string, Conference>();
        private readonly TranscriptionLanguageList transcriptionLanguages = new TranscriptionLanguageList();
        private ConferenceConfig conferenceConfig;
        private License license;
        private ServerInfo serverInfo;
        private Settings serverSettings;

        public User CurrentUser { get; set; }

        public ThisAddIn(Outlook.Application application) : base(application)
        {
            Globals.ThisAddIn = this;
            Startup += ThisAddIn_Startup;
            Shutdown += ThisAddIn_Shutdown;
        }

        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return ribbon ?? (ribbon = new DalnoTixRibbon());
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Outlook starts add-ins with no context on its UI thread; the ribbon's awaits need one
            // that returns to this thread.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
            }
            syncContext = SynchronizationContext.Current;

            // The saved session: a server and, when the user stayed logged in, the tokens.
            client = new DalnoTixWebClient();
            UserSettings settings = UserSettingsProvider.GetSettings();
            client.SetServer(settings.Server);
            client.SetAccessToken(settings.AccessToken);
            client.SetRefreshToken(settings.RefreshToken);

            appointmentHandler = new AppointmentHandler(client, conferences);
            inspectors = Application.Inspectors;
            inspectors.NewInspector += OnNewInspector;

            CreateRibbonExtensibilityObject();
            ribbon.SetSynchronizationContext(ref syncContext);
            ribbon.SetWebClient(ref client);
            ribbon.SetInitialized(true);
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            inspectors.NewInspector -= OnNewInspector;
            appointmentHandler.Dispose();
        }

        /// <summary>
        /// Follows each saved meeting Outlook opens, so its conference is kept in step.
        /// </summary>
        private void OnNewInspector(Outlook.Inspector inspector)
        {
            var item = ComCleanser.AutoCleanup(inspector.CurrentItem as Outlook.AppointmentItem);
            if (item.IsNull || string.IsNullOrEmpty(item.Get().GlobalAppointmentID) || appointmentHandler.Contains(item.Get().GlobalAppointmentID))
            {
                item.Dispose();
                return;
            }
            appointmentHandler.Acquire(item);
        }

        /// <summary>
        /// True when the meeting's organizer is the Outlook user.
        /// </summary>
        public bool CheckUserID(string organizerId)
        {
            using (var session = ComCleanser.AutoCleanup(Application.Session))
            using (var recipient = ComCleanser.AutoCleanup(session.Get().CurrentUser))
            using (var entry = ComCleanser.AutoCleanup(recipient.Get().AddressEntry))
            {
                string userId = entry.Get().Type == "EX" ? entry.Get().GetExchangeUser().ID : entry.Get().ID;
                return string.Equals(userId, organizerId, StringComparison.OrdinalIgnoreCase);
            }
        }

        public AppointmentHandler GetAppointmentHandler() { return appointmentHandler; }

        public AppointmentInvitation GetAppointmentInvitation() { return appointmentInvitation; }

        public IDictionary<string, Conference> GetConferencesDictionary() { return conferences; }

        public ConferenceConfig GetConferenceConfig() { return conferenceConfig; }
        public void SetConferenceConfig(ConferenceConfig config) { conferenceConfig = config; }

        public License GetLicense() { return license; }
        public void SetServerLicense(License serverLicense) { license = serverLicense; }

        public ServerInfo GetServerInfo() { return serverInfo; }
        public void SetServerInfo(ServerInfo info) { serverInfo = info; }

        public Settings GetServerSettings() { return serverSettings; }
        public void SetServerSettings(Settings settings) { serverSettings = settings; }

        public TranscriptionLanguageList GetDefaultTranscriptionLanguageList() { return transcriptionLanguages; }

        public string GetOriginClientId() { return originClientId; }

        /// <summary>
        /// The server the connection page offers first, from the add-in's settings; may be empty.
        /// </summary>
        public string GetDefaultServerAddress()
        {
            return ConfigurationManager.AppSettings["DefaultServerAddress"] ?? "";
        }

        /// <summary>
        /// The version of the server the add-in talks to; null while it is not known.
        /// </summary>
        public Version GetServerVersion()
        {
            return Version.TryParse(serverInfo?.version, out Version version) ? version : null;
        }

        public bool IsApiV4Supported()
        {
            return GetServerVersion() >= apiV4ServerVersion;
        }
    }
}
