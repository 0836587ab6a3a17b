/*
 * Implements the Outlook ribbon extension that signs the user in, shows the sign-in state, and
 * creates, edits and cancels conferences tied to appointment items. Ribbon callbacks check or
 * refresh the access token first and fall back to the interactive login through DoAuth. Creation
 * and editing then run ConferenceDependenciesCheck, which caches server info, license, settings
 * and templates in Globals.ThisAddIn, before a settings dialog and the server call. SetWebClient
 * and SetSynchronizationContext must run before any callback, because server calls use the client
 * and dialogs are shown only after awaiting that context. Each ribbon UI given to Ribbon_Load is
 * kept, so sign-in changes and appointment events can invalidate controls and make Office call the
 * get* callbacks again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using NLog;
using MelroLor.Models;
using MelroLor.Properties;
using MelroLor.Utils;
using MelroLor.WPFControls;
using MelroLor.WPFControls.Model;
using MelroLor.WPFControls.Model.ConferenceSettings;
using Office = Microsoft.Office.Core;

namespace MelroLor
{
    /// <summary>
    /// COM visibility lets Office call GetCustomUI and the callbacks that the ribbon XML names.
    /// </summary>
    [ComVisible(true)]
    public class DalnoTixRibbon : Office.IRibbonExtensibility
    {
        /// <summary>
        /// Read by GetGroupVisibility, so every group stays hidden until SetInitialized(true)
        /// invalidates the stored ribbons.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// Holds each distinct IRibbonUI that Office handed to Ribbon_Load, and every invalidation
        /// in this class loops over it.
        /// </summary>
        private List<Office.IRibbonUI> ribbons = new List<Office.IRibbonUI>();

        /// <summary>
        /// Set only through SetWebClient and null until then, so that call must come before any
        /// callback that talks to the server.
        /// </summary>
        private DalnoTixWebClient client = null;
        /// <summary>
        /// The context that each `await syncContext` resumes on; dialogs and SendKeys calls are
        /// made only after awaiting it, so they run there.
        /// </summary>
        private SynchronizationContext syncContext = null;

        // Callback run on sign-in to fetch the server's configuration
        private delegate void OnSignedIn();

        /// <summary>
        /// Invoked by DoFallBackLogin after a successful login; the constructor subscribes
        /// FetchDataFromServer, so a new login reloads server data.
        /// </summary>
        private OnSignedIn onSignedIn;

        /// <summary>
        /// Subscribes to the static Appointment events, so appointment code can ask this ribbon to
        /// sign in again or to refresh its meeting buttons.
        /// </summary>
        public DalnoTixRibbon()
        {
            onSignedIn += FetchDataFromServer;
            Appointment.onLoginRequired += this.OnLoginRequired;
            Appointment.onUpdateRibbon += this.OnUpdateRibbon;
        }

        /// <summary>
        /// async void because it handles an event. A silent token refresh is tried first, and the
        /// login dialog appears only when the refresh fails. DoAuth runs after awaiting the UI
        /// context because it shows a modal form.
        /// </summary>
        private async void OnLoginRequired()
        {
            if (!await TryRefreshToken())
            {
                await syncContext;
                DoAuth();
            }
        }

        private void OnUpdateRibbon()
        {
            UpdateMettingButtonsVisibility();
        }

        /// <summary>
        /// Runs after a fresh login and caches the server info, license and conference list. The
        /// requests are awaited one after another, and a failed one (null obj) leaves its cache
        /// untouched without stopping the later ones.
        /// </summary>
        private async void FetchDataFromServer()
        {
            Result<ServerInfo> serverInfo = await client.GetServerInfo();
            if (serverInfo.obj != null)
            {
                Globals.ThisAddIn.SetServerInfo(serverInfo.obj);
            }

            Result<License> license = await client.GetServerLicense();
            if (license.obj != null)
            {
                Globals.ThisAddIn.SetServerLicense(license.obj);
            }

            Result<List<Conference>> conferences = await client.GetConferenceList();
            if (conferences.obj != null)
            {
                var cfDict = Globals.ThisAddIn.GetConferencesDictionary();
                if (cfDict != null)
                {
                    // Existing ids keep their cached entry and only new ids are added; if the list
                    // holds the same id twice, only its first entry is stored.
                    foreach (Conference conference in conferences.obj)
                    {
                        if (!cfDict.ContainsKey(conference.id))
                            cfDict.Add(conference.id, conference);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the client and, if it already reports a session, starts a token refresh without
        /// awaiting it, so this returns before the refresh ends. A failed refresh shows only
        /// through its side effects: cleared settings and refreshed sign-in controls.
        /// </summary>
        public void SetWebClient(ref DalnoTixWebClient apiClient)
        {
            client = apiClient;
            if (client?.IsLoggedIn() == true)
            {
                TryRefreshToken();
            }
        }

        /// <summary>
        /// Every `await syncContext` in this class depends on this value, so it must be set before
        /// any callback that shows a dialog.
        /// </summary>
        public void SetSynchronizationContext(ref SynchronizationContext context)
        {
            syncContext = context;
        }

        /// <summary>
        /// Invalidate makes Office call every control callback again, so GetGroupVisibility picks
        /// up the new flag on each loaded ribbon.
        /// </summary>
        public void SetInitialized(bool initialized)
        {
            isInitialized = initialized;
            foreach (var ribbon in ribbons)
            {
                ribbon?.Invalidate();
            }
        }

        /// <summary>
        /// Every caller in this class calls it either straight from a ribbon callback or after
        /// awaiting syncContext, because the fallback login shows a modal dialog.
        /// </summary>
        public bool DoAuth()
        {
            // DoDalnoTixLogin always returns false here, so in effect this returns the result of
            // DoFallBackLogin.
            return !DoDalnoTixLogin() && DoFallBackLogin();
        }

        private bool DoDalnoTixLogin()
        {
            return false;
        }

        #region Ribbon

        // Get ribbon definition from resource
        public string GetCustomUI(string ribbonID)
        {
            // Office passes the ID of the window whose ribbon it loads. The explorer and the
            // appointment inspector each get their own embedded XML, and any other window gets
            // null, which leaves its ribbon without customization.
            switch (ribbonID)
            {
                case "Microsoft.Outlook.Explorer":
                    return GetResourceText("MelroLor.DalnoTixRibbon.xml");
                case "Microsoft.Outlook.Appointment":
                    return GetResourceText("MelroLor.DalnoTixRibbon_Appointment.xml");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Shows a modal progress form for task t on the UI context and gives the form src so it
        /// can cancel. It is async void, so callers cannot await it; they read the source's cancel
        /// flag and the task's Result after this call returns.
        /// </summary>
        async public void RunTaskWithProgressVisualizer<T>(Task<T> t, CancellationTokenSource src, String title = "")
        {
            await syncContext;
            // The using block disposes the progress form once ShowDialog returns.
            using (var progressForm = new ProgressForm<T>(ref t, src, ref syncContext, title))
            {
                progressForm.ShowDialog();
            }
        }

        /// <summary>
        /// Gathers and caches what the conference dialogs need. Server info, invitation template
        /// and public settings are requested together before the first await, so they run at the
        /// same time; the license, self info, owner settings and edit config requests are issued
        /// one after another. Returns false when server info, a missing license or the API v4 edit
        /// config cannot be fetched. A failed template, self info or settings request does not fail
        /// the check.
        /// </summary>
        async private Task<bool> ConferenceDependenciesCheck(CancellationToken token = default)
        {
            // Read before any request, so the license is fetched below only when none is cached
            // yet.
            License license = Globals.ThisAddIn.GetLicense();
            var serverInfoTask = client.GetServerInfo(token);
            var invitationTemplateTask = client.GetConferenceInvitationTemplate(token, "smtp", "conf_invite_outlook");
            var settingsTask = client.GetPublicServerSettings(token);

            Result<ServerInfo> serverInfoResult = await serverInfoTask;
            if (serverInfoResult.obj != null)
            {
                Globals.ThisAddIn.SetServerInfo(serverInfoResult.obj);
            } else
            {
                // Without server info the check fails at once; the two other requests already
                // started are not awaited.
                return false;
            }

            if (license == null)
            {
                var licenseResult = await client.GetServerLicense(token);
                if (licenseResult.obj == null)
                {
                    return false;
                }
                Globals.ThisAddIn.SetServerLicense(licenseResult.obj);
            }

            // If user was not fetched at the plugin startup, fetch it now
            var usersInfo = await client.GetSelfInfo(token);
            // A failed self-info request is not fatal, and CurrentUser keeps its earlier value.
            if (usersInfo.obj != null)
            {
                Globals.ThisAddIn.CurrentUser = usersInfo.obj;
            }

            Result<InvitationTemplate> invitationTemplateResult = await invitationTemplateTask;
            AppointmentInvitation invite = Globals.ThisAddIn.GetAppointmentInvitation();
            // A failed template fetch passes null here, so the invitation does not keep a template
            // from an earlier check.
            if (invitationTemplateResult.obj != null)
            {
                invite.SetServerInvitationTemplate(invitationTemplateResult.obj);
            } else
            {
                invite.SetServerInvitationTemplate(null);
            }
            
            Result<Settings> publicSettingsResult = await settingsTask;
            Settings settings = null;
            // Public settings are taken whenever error is null, even if obj is null. Only when the
            // public request returns an error are the owner settings tried, and if both fail the
            // cached settings stay unchanged.
            if (publicSettingsResult.error == null)
            {
                settings = publicSettingsResult.obj;
            } else
            {
                Result<Settings> ownerSettingsResult = await client.GetServerSettings(token);
                if (ownerSettingsResult.obj != null)
                {
                    settings = ownerSettingsResult.obj;
                }

            }

            if (settings != null)
            {
                Globals.ThisAddIn.SetServerSettings(settings);
            }

            // Only servers that report API v4 support need the edit config. For them a failed
            // fetch shows an error box and fails the whole check.
            if (Globals.ThisAddIn.IsApiV4Supported())
            {
                Result<ConferenceConfig> conferenceConfigResult = await client.GetConferenceEditSettings(token);
                if (conferenceConfigResult.error != null)
                {
                    System.Windows.Forms.MessageBox.Show(Errors.FailedToFetchConference, Resources.messageBoxTitleError);
                    return false;
                }
                Globals.ThisAddIn.SetConferenceConfig(conferenceConfigResult.obj);
            }
            return true;
        }

        /// <summary>
        /// Ribbon callback in the appointment window. It uses the item open in the inspector, or
        /// creates and displays a new appointment when the inspector holds none. It is async void,
        /// so exceptions are caught and logged here rather than reaching Office.
        /// </summary>
        async public void OnCreateConfFromAppointment(IRibbonControl control)
        {
            try
            {
                var appointment = GetAppointmentItemFromInspector(control);
                if (appointment.IsNull)
                {
                    appointment = CreateAppointment();
                    appointment.Get().Display();
                }

                await CreateConf(appointment);

            } catch (System.Exception e)
            {
                ThisAddIn.logger?.Error(e);
            }
        }

        /// <summary>
        /// Ribbon callback from the explorer; it always opens a new appointment before setting up
        /// its conference.
        /// </summary>
        async public void OnCreateConf(IRibbonControl control)
        {
            try
            {

                var appointment = CreateAppointment();
                appointment.Get().Display();

                await CreateConf(appointment);
            }
            catch (System.Exception e)
            {
                ThisAddIn.logger?.Error(e);
            }
        }

        /// <summary>
        /// Runs the full creation flow. The steps are a token check with progress, a login if
        /// needed, a dependency check with progress, a start-time check, the settings dialog and
        /// then the server call. It returns false at the first step that fails or is cancelled, and
        /// ties the appointment to the conference only after the server returns it.
        /// </summary>
        async private Task<bool> CreateConf(ComRef<AppointmentItem> appointment)
        {
            if (appointment.IsNull)
            {
                System.Windows.Forms.MessageBox.Show("Outlook failed to create AppointmentItem.", Resources.messageBoxTitleError);
                return false;
            }

            var userVerificationSource = new CancellationTokenSource();
            var userVerificationTask = IsUserTokenValidAsync(userVerificationSource.Token);
            RunTaskWithProgressVisualizer(userVerificationTask, userVerificationSource, Resources.authCheckTitle);

            // A cancel in the progress form ends the flow before the task's Result is read.
            if (userVerificationSource.IsCancellationRequested)
            {
                return false;
            }

            // Result blocks until verification finishes if it is still running. False means no
            // session is stored or a refresh after a 403 failed, so the interactive login is
            // offered.
            if (!userVerificationTask.Result)
            {
                await syncContext;
                if (!DoAuth())
                {
                    return false;
                }
            }

            var checkDependenciesSource = new CancellationTokenSource();
            var checkDepsTask = ConferenceDependenciesCheck(checkDependenciesSource.Token); 
            // A fresh source is used for the second progress form, so cancelling here cancels only
            // the dependency requests.
            RunTaskWithProgressVisualizer(checkDepsTask, checkDependenciesSource, Resources.conferenceDependenciesCheckTitle);

            if (checkDependenciesSource.IsCancellationRequested)
            {
                return false;
            }

            if (!checkDepsTask.Result)
            {
                System.Windows.Forms.MessageBox.Show(Resources.conferenceDependenciesCheckError, Resources.messageBoxTitleError);
                return false;
            }

            await syncContext;
            // On the UI context, Ctrl+End and then Tab go to the window that has focus. SendWait
            // waits until they are processed, before the start time is read below.
            SendKeys.SendWait("^{END}");
            SendKeys.SendWait("{TAB}");

            // A non-recurring appointment must start in the future, or today or later if it is
            // all-day; see StartTimeCheck for the rule.
            if (!StartTimeCheck(appointment))
            {
                System.Windows.Forms.MessageBox.Show(Errors.ConferenceStartTimeError, Resources.messageBoxTitleError);
                return false;
            }

            Conference conf = new Conference();

            // Schedule data read from the appointment goes to the settings dialog, which
            // ConfigureConference shows for conf.
            WPFControls.Model.ConferenceSettings.AppointmentScheduleData scheduleData = Appointment.GetAppointmentScheduleData(appointment);

            if (ConfigureConference(ref conf, scheduleData))
            {
                // A virtual room gets a schedule whose only setting is the Virtual type, replacing
                // any schedule conf held.
                if (conf.isVirtualRoom())
                {
                    Schedule vrSchedule = new Schedule();
                    vrSchedule.type = (int)ConferenceModel.ConferenceScheduleType.Virtual;
                    conf.schedule = vrSchedule;
                }

                var res = await client.CreateConference(conf);

                if (res.error != null)
                {
                    // One retry: an invalid access token triggers a refresh and a second create.
                    // If the refresh or the retry fails, the error then held in res is reported
                    // below.
                    if (res.error.ContainsErrorReason("accessTokenInvalid"))
                    {
                        if (await TryRefreshToken())
                        {
                            res = await client.CreateConference(conf);
                            if (res.error == null)
                            {
                                conf = res.obj;
                                SetUpAppointmentItem(appointment, conf);
                                return true;
                            }
                        }
                    }
                    string message = null;
                    // A server message containing "Forbidden" is mapped to a dedicated text; any
                    // other error shows its own message.
                    if (!string.IsNullOrEmpty(res.error.message) && res.error.message.Contains("Forbidden"))
                    {
                        message = Errors.ConferenceCreationForbidden;
                    }

                    if (string.IsNullOrEmpty(message))
                    {
                        message = res.error.GetErrorMessage();
                    }

                    System.Windows.Forms.MessageBox.Show(message, Resources.messageBoxTitleError);
                    return false;
                }

                // The conference returned by the server replaces the local object before the
                // appointment is tied to it.
                conf = res.obj;
                SetUpAppointmentItem(appointment, conf);
            }

            // Also reached when the user cancels the settings dialog, because only failed checks
            // and server errors return false.
            return true;
        }

        /// <summary>
        /// Shows a two-page connection and login wizard that shares one Auth and the web client.
        /// When user settings hold a server, the wizard opens on the login page and the cached
        /// server info is cleared, so it is loaded again for that server. On OK, onSignedIn
        /// subscribers reload server data and the sign-in controls are refreshed.
        /// </summary>
        public Boolean DoFallBackLogin()
        {
            using (HostForm host = new HostForm(""))
            {
                var auth = new Auth();

                var connectionForm = new WPFControls.ConnectionForm(ref auth, ref client);
                var loginForm = new WPFControls.LoginForm(ref auth, ref client);
                List<WPFControls.CustomControl> controls = new List<CustomControl>();
                int startPage = 0;

                UserSettings settings = UserSettingsProvider.GetSettings();
                if (!string.IsNullOrEmpty(settings.Server))
                {
                    auth.server = settings.Server;
                    // Page index 1 is loginForm, the second control added below.
                    startPage = 1;

                    Globals.ThisAddIn.SetServerInfo(null);
                }

                // Runs when the connection page resets the server choice, so server info and
                // settings cached for the previous server are not reused.
                connectionForm.SetResetHandler(delegate
                {
                    // Reset ServerInfo when setting another server
                    Globals.ThisAddIn.SetServerInfo(null);

                    // Reset Server Settings cache
                    Globals.ThisAddIn.SetServerSettings(null);
                });

                controls.Add(connectionForm);
                controls.Add(loginForm);

                host.HostControls(controls, startPage);
                // Cancel or close returns false and leaves the sign-in state unchanged.
                if (host.ShowDialog() == DialogResult.OK)
                {
                    onSignedIn?.Invoke();
                    UpdateRibbonAuthStatus();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows ConferenceSettingsForm for conf and returns true only on OK. conf is never
        /// reassigned here, so callers read the dialog's changes from the same object. For a new
        /// conference, allow_guests is first preset from server settings, and only when defaults,
        /// hidden and both of their conference parts are present.
        /// </summary>
        private Boolean ConfigureConference(ref Conference conf, WPFControls.Model.ConferenceSettings.AppointmentScheduleData appointmentData, Boolean isUpdate = false)
        { 
            using (HostForm host = new HostForm(""))
            {
                if (!isUpdate)
                {
                    Settings settings = Globals.ThisAddIn.GetServerSettings();
                    if (settings != null 
                        && settings.defaults  != null && settings.defaults.conference != null
                        && settings.hidden != null && settings.hidden.conference != null)
                    {
                        //new check for conference json
                        if (!string.IsNullOrEmpty(settings.defaults.conference.type))
                        {
                            // The defaults value wins when it is non-empty. For example, "public"
                            // sets allow_guests to true, and "private" or any other value sets it
                            // to false.
                            conf.allow_guests = settings.defaults.conference.type == "public";
                        }
                        //if "type" not present in config
                        //legacy support
                        else if (settings.hidden.conference.type != null)
                        {
                            // With privateConference hidden and publicConference not, guests are
                            // allowed, and the reverse pair disallows them. Any other combination
                            // leaves allow_guests as it was.
                            if (settings.hidden.conference.type.privateConference == true && settings.hidden.conference.type.publicConference == false)
                            {
                                conf.allow_guests = true;
                            }
                            else if (settings.hidden.conference.type.privateConference == false && settings.hidden.conference.type.publicConference == true)
                            {
                                conf.allow_guests = false;
                            }
                        }
                    }
                }

                WPFControls.ConferenceSettingsForm settingsForm = new WPFControls.ConferenceSettingsForm(conf, appointmentData, isUpdate);
                host.HostControl(settingsForm);
                if (host.ShowDialog() == DialogResult.OK)
                {
                    return true;
                }
            }
            return false;
        }

        public void OnSignIn(IRibbonControl control)
        {
            DoAuth();
        }

        /// <summary>
        /// Asks for confirmation first. On OK it signs out on the server, clears the stored user
        /// settings, resets the client and refreshes the sign-in controls; cancelling changes
        /// nothing.
        /// </summary>
        public void OnSignOut(IRibbonControl control)
        {
           
            using (HostForm host = new HostForm(""))
            {
                var confirmation = new WPFControls.MessageBox(Resources.signOutTitle, Resources.signOutQuestion, Resources.signOutConfirmButton);
                host.HostControl(confirmation);
                if (host.ShowDialog() == DialogResult.OK)
                {
                    client.SignOut();

                    UserSettingsProvider.Clear();
                    client.Reset();

                    UpdateRibbonAuthStatus();
                }
            }
        }

        private void UpdateRibbonAuthStatus()
        {
            foreach (var ribbon in ribbons)
            {
                ribbon?.InvalidateControl("SignIn");
                ribbon?.InvalidateControl("SignOut");
                ribbon?.InvalidateControl("SignInCalendar");
                ribbon?.InvalidateControl("SignOutCalendar");
                ribbon?.InvalidateControl("HomeGroup");
                ribbon?.InvalidateControl("CalendarGroup");
                ribbon?.InvalidateControl("AppointmentGroup");
            }
        }

        public void OnAboutPlugin(IRibbonControl control)
        {
            using (HostForm host = new HostForm(Resources.aboutPluginTitle))
            {
                var aboutPlugin = new WPFControls.AboutPlugin();
                host.HostControl(aboutPlugin);
                host.ShowDialog();
            }
        }

        /// <summary>
        /// Gives the COM reference to the appointment handler first, so the wrapper can then be
        /// found by GlobalAppointmentID and store the conference. If the lookup fails the error is
        /// only logged and no conference is set.
        /// </summary>
        void SetUpAppointmentItem(ComRef<AppointmentItem> appointment, Conference conference)
        {
            var appointmentHandler = Globals.ThisAddIn.GetAppointmentHandler();
            appointmentHandler.Acquire(appointment);
            Appointment wrapper;

            if (!appointmentHandler.GetNonOwningAppointmentRef(appointment.Get().GlobalAppointmentID, out wrapper))
            {
                ThisAddIn.logger?.Error("Failed aquired appointment for item " + appointment.Get().GlobalAppointmentID);
                return;
            }

            wrapper?.SetConference(conference);
        }

        /// <summary>
        /// Edit flow for the open appointment. One CancellationTokenSource serves both progress
        /// forms. A conference owned by someone else leads to the not-owner dialog. A null
        /// conference from the wrapper leads to the dialog that drops the tie. A successful server
        /// update is pushed back into the wrapper.
        /// </summary>
        async public void OnAppintmentConfSettings(IRibbonControl control)
        {
            try
            {
                CancellationTokenSource tokenVerificationSource = new CancellationTokenSource();
                var userVerificationTask = IsUserTokenValidAsync(tokenVerificationSource.Token);
                RunTaskWithProgressVisualizer(userVerificationTask, tokenVerificationSource, Resources.authCheckTitle);
                // As in CreateConf, cancelling a progress form ends the edit before the next step.
                if (tokenVerificationSource.IsCancellationRequested)
                {
                    return;
                }
                if (!userVerificationTask.Result)
                {
                    await syncContext;
                    if (!DoAuth())
                    {
                        return;
                    }
                }

                var checkDepsTask = ConferenceDependenciesCheck(tokenVerificationSource.Token);
                RunTaskWithProgressVisualizer(checkDepsTask, tokenVerificationSource, Resources.conferenceDependenciesCheckTitle);
                if (tokenVerificationSource.IsCancellationRequested)
                {
                    return;
                }
                if (!checkDepsTask.Result)
                {
                    System.Windows.Forms.MessageBox.Show(Resources.conferenceDependenciesCheckError, Resources.messageBoxTitleError);
                    return;
                }

                await syncContext;

                ComRef<AppointmentItem> appointment = GetAppointmentItemFromInspector(control);
                if (appointment != null)
                {
                    SendKeys.SendWait("^{END}");
                    SendKeys.SendWait("{TAB}");

                    if (!StartTimeCheck(appointment))
                    {
                        System.Windows.Forms.MessageBox.Show(Errors.ConferenceStartTimeError, Resources.messageBoxTitleError);
                        return;
                    }

                    AppointmentHandler appointmentHandler = Globals.ThisAddIn.GetAppointmentHandler();
                    // The item is acquired only when the handler does not track it yet, so an
                    // existing wrapper is reused.
                    if (!appointmentHandler.Contains(appointment.Get().GlobalAppointmentID))
                    {
                        appointmentHandler.Acquire(appointment);
                    }
                    Appointment wrapper;
                    if (!appointmentHandler.GetNonOwningAppointmentRef(appointment.Get().GlobalAppointmentID, out wrapper))
                    {
                        ThisAddIn.logger?.Error("Failed to get non-owning reference for item " + appointment.Get().GlobalAppointmentID + " during conference update callback");
                        return;
                    }

                    bool isUpdate = true;

                    // The wrapper loads the conference asynchronously, and the UI context is
                    // awaited again before any dialog is shown.
                    var conference = await wrapper.GetConference();
                    await syncContext;
                    if (conference != null)
                    {
                        if (!IsCurrentUserConferenceOwner(conference))
                        {
                            ShowConferenceNotOwnerDialog(wrapper, control);
                            return;
                        }

                        WPFControls.Model.ConferenceSettings.AppointmentScheduleData appointmentData = Appointment.GetAppointmentScheduleData(appointment);

                        if (ConfigureConference(ref conference, appointmentData, isUpdate))
                        {
                            // The start time is checked again after the dialog, because the user
                            // may have edited the appointment, except when the conference is a
                            // virtual room.
                            if (!conference.isVirtualRoom() && !StartTimeCheck(appointment))
                            {
                                System.Windows.Forms.MessageBox.Show(Errors.ConferenceStartTimeError, Resources.messageBoxTitleError);
                                return;
                            }

                            var res = await client.UpdateConference(conference);

                            if (res.error != null)
                            {
                                // Same single refresh and retry as in CreateConf; on success the
                                // wrapper gets the returned conference and the method returns.
                                if (res.error.ContainsErrorReason("accessTokenInvalid"))
                                {
                                    if (await TryRefreshToken())
                                    {
                                        res = await client.UpdateConference(conference);
                                        if (res.error == null)
                                        {
                                            conference = res.obj;
                                            wrapper.TryUpdateConference(conference);
                                            return;
                                        }
                                    }
                                }

                                string message = null;
                                // A field the server refuses to change gets a dedicated message;
                                // other errors show the server's own text.
                                if (res.error.ContainsErrorReason("conferenceFieldUnavailableForChange"))
                                {
                                    message = Errors.ConferenceUnavailableForChange;
                                }

                                if (string.IsNullOrEmpty(message))
                                {
                                    message = res.error.GetErrorMessage();
                                }

                                System.Windows.Forms.MessageBox.Show(message, Resources.messageBoxTitleError);
                                return;
                            }

                            conference = res.obj;
                            wrapper.TryUpdateConference(conference);
                        }
                    } else
                    {
                        // A null conference leads to the dialog that offers to drop the link
                        // between appointment and conference.
                        RemoveConferenceTie(wrapper);
                    }
                }
            }
            catch (System.Exception e)
            {
                ThisAddIn.logger?.Error(e);
            }
        }

        /// <summary>
        /// Ownership is assumed when no current user is known or the conference has no owner, so
        /// this fails only on a definite mismatch. The comparison ignores case, so owner "Admin"
        /// matches uid "admin".
        /// </summary>
        static private bool IsCurrentUserConferenceOwner(Conference conference)
        {
            User currentUser = Globals.ThisAddIn.CurrentUser;
            if (currentUser == null || string.IsNullOrEmpty(conference?.owner))
            {
                return true;
            }
            return string.Equals(conference.owner, currentUser.uid, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// On OK, the wrapper is asked to delete its associated conference, and creation starts
        /// again from the same control, so the appointment gets a conference made under the current
        /// user.
        /// </summary>
        async private void ShowConferenceNotOwnerDialog(Appointment appointmentWrapper, IRibbonControl control)
        {
            await syncContext;

            // Question and hint are joined by two <LineBreak/> tags, which are passed on to the
            // WPF message box inside the text.
            string questionMesage = Resources.conferenceNotOwnerQuestion + "<LineBreak/><LineBreak/>" + Resources.conferenceNotOwnerQuestionHint;
            using (HostForm host = new HostForm(""))
            {
                var confirmation = new WPFControls.MessageBox(Resources.confSettingsTitle, questionMesage, Resources.conferenceNotOwnerCreateButton);
                host.HostControl(confirmation);
                if (host.ShowDialog() == DialogResult.OK)
                {
                    ThisAddIn.logger?.Trace("Attempt to untie associated conference due insufficient rights and create button pressed.");
                    appointmentWrapper.TryDeleteAssociatedConference(true);
                    OnCreateConfFromAppointment(control);
                }
            }
        }

        /// <summary>
        /// Shows a question that names the vendor and the current server, which is empty when there
        /// is no client. On OK, it drops the appointment's association and refreshes the meeting
        /// buttons.
        /// </summary>
        async private void RemoveConferenceTie(Appointment appointmentWrapper)
        {
            await syncContext;

            string server = client != null ? client.GetServer() : "";
            string questionMesage = string.Format(Resources.deleteConferenceNotFoundQuestion, Resources.vendorName, server)
                + "<LineBreak/><LineBreak/>" + Resources.deleteConferenceNotFoundQuestionHint;
            using (HostForm host = new HostForm(""))
            {
                var confirmation = new WPFControls.MessageBox(Resources.deleteConferenceNotFoundTitle, questionMesage, Resources.deleteConferenceNotFoundConfirmButton);
                host.HostControl(confirmation);
                if (host.ShowDialog() == DialogResult.OK)
                {
                    ThisAddIn.logger?.Trace("Attempt to untie associated conference due conference not found and untie button pressed.");
                    appointmentWrapper.TryDeleteAssociatedConference(true);
                    UpdateMettingButtonsVisibility();
                }
            }
        }

        /// <summary>
        /// Cancel flow. It shows no progress form; the token is checked directly, then a
        /// confirmation dialog is shown, then the conference is deleted through the wrapper. A
        /// conferenceNotFound error switches to the dialog that drops the tie, and any other error
        /// shows a message box.
        /// </summary>
        async public void OnConferenceCancel(IRibbonControl control)
        {
            try
            {
                if (!await IsUserTokenValidAsync())
                {
                    await syncContext;
                    if (!DoAuth())
                    {
                        return;
                    }
                }

                await syncContext;
                using (HostForm host = new HostForm(""))
                {
                    var confirmation = new WPFControls.MessageBox(Resources.deleteConferenceTitle, Resources.deleteConferenceQuestion, Resources.deleteConferenceConfirmButton);
                    host.HostControl(confirmation);
                    if (host.ShowDialog() == DialogResult.OK)
                    {
                        var appointment = GetAppointmentItemFromInspector(control);
                        if (appointment != null)
                        {
                            var appointmentHandler = Globals.ThisAddIn.GetAppointmentHandler();
                            if (!appointmentHandler.Contains(appointment.Get().GlobalAppointmentID))
                            {
                                appointmentHandler.Acquire(appointment);
                            }
                            Appointment wrapper;
                            if (!appointmentHandler.GetNonOwningAppointmentRef(appointment.Get().GlobalAppointmentID, out wrapper))
                            {
                                ThisAddIn.logger?.Error("Failed to get non-owning reference for item " + appointment.Get().GlobalAppointmentID + " during conference delete callback");
                                return;
                            }

                            ThisAddIn.logger?.Trace("Attempt to delete " + appointment.Get().GlobalAppointmentID + " associated conference on Cancel Conference button.");
                            // The result's error decides the messages below; no error means the
                            // delete went through.
                            Result<bool> res = wrapper.TryDeleteAssociatedConference();

                            if (res.error != null)
                            {
                                string message = null;
                                if (res.error.ContainsErrorReason("conferenceNotFound"))
                                {
                                    RemoveConferenceTie(wrapper);
                                    return;
                                }

                                if (res.error.ContainsErrorReason("conferenceUnavailableForChange"))
                                {
                                    message = Errors.ConferenceUnavailableForChange;
                                }

                                if (string.IsNullOrEmpty(message))
                                {
                                    message = res.error.GetErrorMessage();
                                }

                                System.Windows.Forms.MessageBox.Show(message, Resources.messageBoxTitleError);
                            }
                            // Reached after an error box as well, so the buttons reflect whatever
                            // state the delete left behind.
                            UpdateMettingButtonsVisibility();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                ThisAddIn.logger?.Error(e);
            }
        }

        #endregion Ribbon

        #region Helpers

        /// <summary>
        /// Each get* callback maps a control id from the ribbon XML to a resource, and ids not
        /// listed fall to the default: no image here, empty text in the label and tip callbacks.
        /// </summary>
        public Bitmap GetImage(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "CreateConfFromHome":
                case "CreateConfFromCalendar":
                   return Resources.schedule;

                case "SignIn":
                case "SignInCalendar":
                    return Resources.sign_out;

                case "SignOut":
                case "SignOutCalendar":
                    return Resources.sign_out;

                case "AboutPlugin":
                case "AboutPluginCalendar":
                    return Resources.help;

                case "CreateConfFromAppointment":
                    return Resources.schedule;

                case "ConferenceSettings":
                    return Resources.settings;

                case "CancelConference":
                    return Resources.cancel;

                default:
                    return null;
            }
        }

        public string GetLabel(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "HomeGroup":
                case "CalendarGroup":
                case "AppointmentGroup":
                    // The group label becomes "DalnoTix @name" when signed in with a stored user
                    // name, and "DalnoTix" otherwise.
                    return "DalnoTix" + GetLoggedUserName();
                case "CreateConfFromHome":
                case "CreateConfFromCalendar":
                    return Resources.ribbonCreateConfLabel;

                case "SignIn":
                case "SignInCalendar":
                    return Resources.ribbonSignInLabel;

                case "SignOut":
                case "SignOutCalendar":
                    return Resources.ribbonSignOutLabel;

                case "AboutPlugin":
                case "AboutPluginCalendar":
                    return Resources.ribbonAboutLabel;

                case "CreateConfFromAppointment":
                    return Resources.ribbonCreateConfLabelFromAppointment;

                case "ConferenceSettings":
                    return Resources.ribbonConferenceSettingsLabel;

                case "CancelConference":
                    return Resources.ribbonCancelConferenceLabel;

                default:
                    return "";
            }
        }

        public string GetScreenTip(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "CreateConfFromHome":
                case "CreateConfFromCalendar":
                    return Resources.ribbonCreateConfScreenTip;

                case "SignIn":
                case "SignInCalendar":
                    return Resources.ribbonSignInScreenTip;

                case "SignOut":
                case "SignOutCalendar":
                    return Resources.ribbonSignOutScreenTip;

                case "AboutPlugin":
                case "AboutPluginCalendar":
                    return Resources.ribbonAboutScreenTip;

                case "CreateConfFromAppointment":
                    return Resources.ribbonCreateConfScreenTipFromAppointment;

                case "ConferenceSettings":
                    return Resources.ribbonConferenceSettingsScreenTip;

                case "CancelConference":
                    return Resources.ribbonCancelConferenceScreenTip;

                default:
                    return "";
            }
        }

        /// <summary>
        /// Only the Home-tab ids and the appointment buttons have super tips; Calendar ids such as
        /// SignInCalendar get the empty default.
        /// </summary>
        public string GetSuperTip(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "CreateConfFromHome":
                    return Resources.ribbonCreateConfSuperTip;

                case "SignIn":
                    return Resources.ribbonSignInSuperTip;

                case "SignOut":
                    return Resources.ribbonSignOutSuperTip;

                case "AboutPlugin":
                    return Resources.ribbonAboutSuperTip;

                case "CreateConfFromAppointment":
                    return Resources.ribbonCreateConfFromAppoinmentSuperTip;

                case "ConferenceSettings":
                    return Resources.ribbonConferenceSettingsSuperTip;

                case "CancelConference":
                    return Resources.ribbonCancelConferenceSuperTip;

                default:
                    return "";
            }
        }

        /// <summary>
        /// Every group gets the same answer: hidden until SetInitialized(true) is called.
        /// </summary>
        public Boolean GetGroupVisibility(IRibbonControl control)
        {
           return isInitialized;
        }

        /// <summary>
        /// This method gets called when the ribbon is initialized.
        /// </summary>
        /// <param name="ribbonUI"></param>
        public void Ribbon_Load(Office.IRibbonUI ribbonUI)
        {
            // Office may hand over the same IRibbonUI again; Contains keeps one entry per
            // instance, so invalidations are not repeated.
            if (!ribbons.Contains(ribbonUI))
            {
                ribbons.Add(ribbonUI);
            }
        }

        /// <summary>
        /// Needs both a session as IsUserLoggedIn sees it and a non-empty saved name; otherwise the
        /// suffix is empty and the label is the bare name.
        /// </summary>
        private string GetLoggedUserName()
        {
            UserSettings settings = UserSettingsProvider.GetSettings();
            if (IsUserLoggedIn() && settings.UserName.Length > 0)
            {
                return " @" + settings.UserName;
            }
            return "";
        }

        /// <summary>
        /// Invalidating these three controls makes Office call GetEditingButtonVisibility again for
        /// each of them.
        /// </summary>
        public void UpdateMettingButtonsVisibility()
        {
            foreach (var ribbon in ribbons)
            {
                ribbon?.InvalidateControl("CreateConfFromAppointment");
                ribbon?.InvalidateControl("CancelConference");
                ribbon?.InvalidateControl("ConferenceSettings");
            }
        }

        public Boolean GetSignInVisibility(IRibbonControl control)
        {
            return !IsUserLoggedIn();
        }

        public Boolean GetSignOutVisibility(IRibbonControl control)
        {
            return IsUserLoggedIn();
        }

        /// <summary>
        /// Uses the inspector passed as the control's context, or else the active inspector.
        /// Returns null when there is no inspector, and a reference whose IsNull is true when the
        /// current item is not an appointment. The inspector reference is disposed here, while the
        /// caller disposes the returned item reference.
        /// </summary>
        private ComRef<Microsoft.Office.Interop.Outlook.AppointmentItem> GetAppointmentItemFromInspector(IRibbonControl control)
        {
            Object contextItem = control.Context;
            ComRef<Inspector> inspector;

            if (contextItem is Inspector)
            {
                inspector = ComCleanser.AutoCleanup(contextItem as Inspector);
            } else
            {
                inspector = ComCleanser.AutoCleanup(Globals.ThisAddIn.Application.ActiveInspector());
            }

            if (inspector.IsNull)
            {
                return null;
            }

            ComRef<Microsoft.Office.Interop.Outlook.AppointmentItem> app = ComCleanser.AutoCleanup(inspector.Get().CurrentItem as Microsoft.Office.Interop.Outlook.AppointmentItem);
            inspector.Dispose();
            return app;
        }

        /// <summary>
        /// The new item is neither saved nor shown here; the callers call Display on it.
        /// </summary>
        private ComRef<Microsoft.Office.Interop.Outlook.AppointmentItem> CreateAppointment()
        {
            return ComCleanser.AutoCleanup((Microsoft.Office.Interop.Outlook.AppointmentItem)Globals.ThisAddIn.Application.CreateItem(OlItemType.olAppointmentItem));
        }

        /// <summary>
        /// The create button shows only when the item has no valid conference, and settings only
        /// when the item's properties and ownership check pass. Cancel also needs the conference to
        /// be cancellable. No appointment or an unknown id means hidden. The using block releases
        /// the item reference after each query.
        /// </summary>
        public Boolean GetEditingButtonVisibility(IRibbonControl control)
        {
            using (var appointment = GetAppointmentItemFromInspector(control))
            {
                if (appointment != null)
                {
                    switch (control.Id)
                    {
                        case "CreateConfFromAppointment":
                            return !Appointment.IsValidConference(appointment);
                        case "ConferenceSettings":
                            return Appointment.CheckItemPropertiesAndOwnership(appointment);
                        case "CancelConference":
                            return Appointment.CheckItemPropertiesAndOwnership(appointment) && Appointment.IsCancellable(appointment);
                        default:
                            return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Example at 10:00 today: a timed meeting at 09:30 today fails and one at 10:30 passes. An
        /// all-day event today passes because only dates are compared, and an all-day event
        /// yesterday fails.
        /// </summary>
        public Boolean StartTimeCheck(ComRef<AppointmentItem> appointment)
        {
            // Validation does not make sence for recurring appointments, because every new conference may differ from others
            if (appointment.Get().IsRecurring)
            {
                return true;
            }

            if (appointment.Get().AllDayEvent)
            {
                return appointment.Get().Start.Date >= System.DateTime.Now.Date;
            }

            return appointment.Get().Start > System.DateTime.Now;
        }

        /// <summary>
        /// Counts as signed in when the client reports a session, a stored access token has not yet
        /// expired, or any refresh token is stored. &amp;&amp; binds tighter than ||, so the expiry
        /// test applies only to the access token.
        /// </summary>
        private Boolean IsUserLoggedIn()
        {
            UserSettings settings = UserSettingsProvider.GetSettings();
            return (client != null && client.IsLoggedIn()) || settings.AccessToken.Length > 0 && DateTime.Now < settings.TokenExpiration
                || settings.RefreshToken.Length > 0;
        }

        /// <summary>
        /// Refreshes tokens through the client. On success the new access and refresh tokens and
        /// the expiry from expires_in are saved in user settings and given to the client. On
        /// failure the stored settings are cleared, the client's tokens are set to empty and the
        /// sign-in controls are refreshed.
        /// </summary>
        async private Task<bool> TryRefreshToken()
        {
            // Get default server or server from settings
            if (Globals.ThisAddIn.GetServerInfo() == null)
            {
                // A failed fetch is ignored, and the refresh below runs anyway.
                Result<ServerInfo> serverInfoResult = await client.GetServerInfo();
                if (serverInfoResult.obj != null)
                {
                    Globals.ThisAddIn.SetServerInfo(serverInfoResult.obj);
                }
            }

            Result<Auth> res = await client.RefreshToken();

            bool success = res.obj != null;
            if (success)
            {
                Auth auth = res.obj;

                UserSettings settings = UserSettingsProvider.GetSettings();
                settings.AccessToken = auth.access_token;
                settings.SetTokenExpirationDate(auth.expires_in);
                settings.RefreshToken = auth.refresh_token;
                settings.Save();

                client.SetAccessToken(auth.access_token);
                client.SetRefreshToken(auth.refresh_token);
                ThisAddIn.logger?.Trace("Token refreshed successfully.");
                return true;
            } else
            {
                UserSettingsProvider.Clear();
                client.SetAccessToken("");
                client.SetRefreshToken("");

                ThisAddIn.logger?.Error("Failed to refresh token" + res.error?.ToFormatedString());
                UpdateRibbonAuthStatus();
            }
            return success;
        }

        /// <summary>
        /// Returns false without a request when IsUserLoggedIn finds no session. Only a 403 from
        /// token validation leads to a refresh, whose result is returned. Any other outcome, other
        /// errors included, counts as valid.
        /// </summary>
        async private Task<Boolean> IsUserTokenValidAsync(CancellationToken token = default)
        {
            if (!IsUserLoggedIn())
            {
                return false;
            }

            Result<Boolean> res = await client.TokenValidation();

            if (res.error?.code == 403)
            {
                return await TryRefreshToken();
            }

            return true;
        }

        /// <summary>
        /// Finds an embedded resource by name, ignoring case, and returns its full text, or null
        /// when no name matches. Embedded file names follow the default namespace, folder path and
        /// file name, as in "MelroLor.DalnoTixRibbon.xml".
        /// </summary>
        private static String GetResourceText(String resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            String[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (String.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        #endregion Helpers
    }
}
