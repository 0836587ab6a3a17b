/*
 * Links an Outlook appointment to a conference held on a remote server, using the appointment's
 * user properties to store the conference id, the server and the invitation text. Most entry
 * points first refresh the conferenceID field from the stored property and then work against the
 * conferences dictionary, which caches server copies by id. Outlook save, delete and open handlers
 * push topic and schedule edits to the server, delete the server conference, or prefetch it.
 * SaveWithoutPersistingToServer clears persistChangesToServer so that the next save skips the
 * server update, and OnAppointmentSave sets it back. Static helpers turn the appointment's timing
 * and recurrence into a Schedule and check ownership and server identity.
 */
using Microsoft.Office.Tools.Outlook;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using MelroLor.Utils;
using MelroLor.Models;
using MelroLor.WPFControls.Model;
using MelroLor.WPFControls.Model.ConferenceSettings;
using System.Text.RegularExpressions;
using Microsoft.Web.WebView2.Core;

namespace MelroLor
{
    public partial class Appointment: IDisposable
    {
        /// <summary>
        /// Receives the appointment's GlobalAppointmentID after every pass through
        /// OnAppointmentSave, including passes that set cancel.
        /// </summary>
        public delegate void OnAfterSave(string appointmentID);
        /// <summary>
        /// Static, so one handler is shared by every Appointment instance; it is raised when the
        /// server reports an invalid access token or the client is not logged in.
        /// </summary>
        public delegate void OnLoginRequired();
        public delegate void OnUpdateRibbon();

        /// <summary>
        /// Cached copy of the id property, refreshed by GetConferenceID; when the property is
        /// absent the field keeps its previous value.
        /// </summary>
        private string conferenceID;
        private ComRef<Outlook.AppointmentItem> item;
        private readonly DalnoTixWebClient client;
        /// <summary>
        /// Server copies of conferences keyed by conference id. The save handler compares against
        /// these entries and edits them in place.
        /// </summary>
        private readonly Dictionary<string, Models.Conference> conferences;
        /// <summary>
        /// When false, the next OnAppointmentSave skips the server update; that handler always sets
        /// it back to true at its end.
        /// </summary>
        private bool persistChangesToServer = true;
        private static readonly string invitationBookmark = "InvitationBookmark";

        /// <summary>
        /// Names of the user properties written on the appointment; DeleteProperty removes all
        /// three.
        /// </summary>
        private static readonly string invitationTextTag = "DalnoTixInvitationText";
        private static readonly string conferenceIdTag = "DalnoTixID";
        private static readonly string conferenceServerTag = "DalnoTixServer";



        public static OnLoginRequired onLoginRequired;
        public static OnUpdateRibbon onUpdateRibbon;
        public OnAfterSave onAfterSave;


        public void SetConference(Models.Conference conference)
        {
            // The UserProperties collection is released when the block ends, while the single
            // property refs are disposed one by one.
            using (ComCleanser.AutoCleanup(item.Get().UserProperties))
            {
                var confIdProp = AddProperty(conferenceIdTag, Outlook.OlUserPropertyType.olText);
                confIdProp.Get().Value = conference.id;
                var server = conference.Server();
                if (!string.IsNullOrEmpty(server))
                {
                    // The id property ref is released before the variable is reused for the server
                    // property, and the last ref is disposed at the end.
                    confIdProp.Dispose();
                    confIdProp = AddProperty(conferenceServerTag, Outlook.OlUserPropertyType.olText);
                    confIdProp.Get().Value = server;
                }
                item.Get().MeetingStatus = Outlook.OlMeetingStatus.olMeeting;
                item.Get().IsOnlineMeeting = true;

                // Dictionary.Add throws if this id is already cached, so linking the same
                // conference twice on one instance fails here after the properties were already
                // written.
                conferences.Add(conference.id, conference);
                conferenceID = conference.id;

                // Saving without persisting means the save handler leaves the server untouched,
                // since the conference has just come from there and needs no update.
                UpdateItemFields(conference, false);
                SaveWithoutPersistingToServer();
                onUpdateRibbon?.Invoke();
                confIdProp.Dispose();
            }
        }

        private void SaveWithoutPersistingToServer()
        {
            // Set before Save because the save handler reads this flag during the save.
            persistChangesToServer = false;
            item.Get().Save();
        }

        /// <summary>
        /// Appends <paramref name="text"/> to <paramref name="range"/>. For html text, inserts file content instead.
        /// </summary>
        private void InsertText(string text, ComRef<Word.Range> range)
        {
            // Word's Range.InsertFile renders an HTML file as formatted content, so HTML text goes
            // through a temporary file under the local application data folder with a GUID name
            // that avoids collisions, and the file is deleted after insertion. Plain text is just
            // appended to the range.
            if (text.IsHtml())
            {
                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var telemostDir = "DalnoTix";
                var clientID = "Client";
                var filePath = new FileInfo(Path.Combine(appDataPath, telemostDir, clientID, Guid.NewGuid().ToString() + ".html"));
                filePath.Directory.Create();
                File.WriteAllText(filePath.FullName, text);
                range.Get().InsertFile(filePath.FullName, Attachment: false);
                File.Delete(filePath.FullName);
            }
            else
            {
                range.Get().InsertAfter(text);
            }
        }

        /// <summary>
        /// Gets conference linked to this appointment. Null if no conference is linked or fetch error occured.
        /// </summary>
        public async Task<Models.Conference> GetConference()
        {
            // Refreshes conferenceID from the property first, so an appointment whose id was
            // written elsewhere is still found.
            GetConferenceID();
            if (!string.IsNullOrEmpty(conferenceID))
            {
                return await FetchConferenceAsync();
            }
            return null;
        }

        /// <summary>
        /// Updates appointment fields from the conference and stores the conference locally.
        /// </summary>
        public void TryUpdateConference(Models.Conference conference)
        {
            // Entries are added or replaced, so a later FetchConferenceAsync, which only adds
            // missing ids, will not overwrite this copy.
            UpdateItemFields(conference, true);
            if (!conferences.ContainsKey(conference.id))
            {
                conferences.Add(conference.id, conference);
            }
            else
            {
                conferences[conference.id] = conference;
            }
        }

        /// <summary>
        /// Tries to delete conference that is tied to this appointment, returns true on success.
        /// If <paramref name="force"/> is true, doesn't send delete request to the server
        /// </summary>
        public Result<bool> TryDeleteAssociatedConference(bool force = false)
        {
            // With force, the server is not contacted and the appointment is cleared at once,
            // returning success.
            if (force)
            {
                // This code is called when conference was already remotely deleted
                ClearAppoinment();
                return new Result<bool>(true, null);
            }
            GetConferenceID();
            if (!string.IsNullOrEmpty(conferenceID))
            {
                return DeleteConference();
            }
            // No stored id gives a false result with a fresh error object rather than a server
            // call.
            return new Result<bool>(false, new MelroLor.Error());
        }

        public static HashSet<string> DayOfWeekMaskToList(Outlook.OlDaysOfWeek days)
        {
            // Tests each weekday flag separately, so a combined mask yields several names; for
            // example olMonday|olFriday gives {"monday","friday"}, and a mask with no weekday
            // flags gives an empty set.
            var list = new HashSet<string>();
            if ((days & Outlook.OlDaysOfWeek.olMonday) == Outlook.OlDaysOfWeek.olMonday) list.Add("monday");
            if ((days & Outlook.OlDaysOfWeek.olTuesday) == Outlook.OlDaysOfWeek.olTuesday) list.Add("tuesday");
            if ((days & Outlook.OlDaysOfWeek.olWednesday) == Outlook.OlDaysOfWeek.olWednesday) list.Add("wednesday");
            if ((days & Outlook.OlDaysOfWeek.olThursday) == Outlook.OlDaysOfWeek.olThursday) list.Add("thursday");
            if ((days & Outlook.OlDaysOfWeek.olFriday) == Outlook.OlDaysOfWeek.olFriday) list.Add("friday");
            if ((days & Outlook.OlDaysOfWeek.olSaturday) == Outlook.OlDaysOfWeek.olSaturday) list.Add("saturday");
            if ((days & Outlook.OlDaysOfWeek.olSunday) == Outlook.OlDaysOfWeek.olSunday) list.Add("sunday");
            return list;
        }








        private async Task<Models.Conference> FetchConferenceAsync(System.Threading.CancellationToken cancelToken = default(System.Threading.CancellationToken))
        {
            // Failures are not reported here: a null obj simply returns null, and the error in the
            // result is discarded.
            var res = await client.GetConference(conferenceID, cancelToken);
            if (res.obj != null)
            {
                // An existing cached entry is never replaced, so edits already made to the cached
                // copy survive a refetch.
                if (!conferences.ContainsKey(conferenceID))
                {
                    conferences.Add(conferenceID, res.obj);
                }
                return res.obj;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Updates conference and shows error if unsuccessfull, return true if succeeded
        /// </summary>
        private bool UpdateConference(Models.Conference conference)
        {
            // Runs the async client call on the thread pool and blocks for its result, because the
            // save handler that uses this method is synchronous and needs the outcome before
            // setting cancel.
            Result<Models.Conference> ret = Task.Run(() => client.UpdateConference(conference)).GetAwaiter().GetResult();
            if (ret.error != null)
            {
                // Brings the appointment window up so the message box that follows refers to a
                // visible item. Reasons are tested in order and the first match picks the message;
                // the start-time check only matches that reason on the schedule.start_time field.
                item.Get().Display();
                if (ret.error.ContainsErrorReason(ServerErrors.Reasons.accessTokenInvalid))
                {
                    System.Windows.MessageBox.Show("Access token is invalid",
                        Properties.Resources.messageBoxTitleWarning);
                }
                else if (ret.error.ContainsErrorReason(ServerErrors.Reasons.conferenceFieldUnavailableForChange))
                {
                    System.Windows.MessageBox.Show(Properties.Errors.ConferenceUnavailableForChange, Properties.Resources.messageBoxTitleWarning);
                }
                else if (ret.error.ContainsErrorReason(ServerErrors.Reasons.fieldHasInvalidValue, "schedule.start_time"))
                {
                    System.Windows.MessageBox.Show(Properties.Errors.ConferenceStartTimeError, Properties.Resources.messageBoxTitleWarning);
                }
                else
                {
                    System.Windows.MessageBox.Show(ret.error.GetErrorMessage(), Properties.Resources.messageBoxTitleError);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes conference on the server and clears the appointment on success.
        /// </summary>
        private Result<bool> DeleteConference()
        {
            // Blocks like UpdateConference. The appointment is cleared only when there is no error
            // and the server returns true, and the result is passed back either way.
            var res = Task.Run(() => client.DeleteConference(conferenceID)).GetAwaiter().GetResult();
            if (res.error == null && res.obj == true)
            {
                ClearAppoinment();
            }
            return res;
        }

        private static string RemoveTopic(string source)
        {
            // Removes every occurrence of the resource title, not just a leading one; null comes
            // back as null.
            if (source != null && source.Contains(MelroLor.Properties.Resources.conferenceTitle))
            {
                return source.Replace(MelroLor.Properties.Resources.conferenceTitle, "");
            }
            else
            {
                return source;
            }
        }

        private static string RemoveInvitationTemplate(string body, string invitation)
        {
            if (!string.IsNullOrEmpty(body) && !string.IsNullOrEmpty(invitation))
            {
                // The pattern is built from resource strings: the invitation header, then any
                // characters including newlines, then the conference ID label with a colon and
                // digits or spaces, then an optional Pin part with digits. Because [\s\S]+ is
                // greedy, one match can span from the first header to the last ID line. The
                // invitation argument only decides whether the replacement runs.
                string contains = MelroLor.Properties.Resources.conferenceYouWereInvited +
                    @"[\s\S]+" +
                    MelroLor.Properties.Resources.conferenceID + @":[\s0-9]+" +
                    @"(Pin:[\s0-9]+)?";
                return Regex.Replace(body, contains, "");
            }
            // With nothing to remove, the body comes back as it was.
            return body;
        }

        private static string RemoveLocationUrl(string source)
        {
            if (source != null)
            {
                // Drops an optional semicolon, then one optional whitespace character, then "http"
                // and all following non-whitespace characters, so a location such as "Room 5;
                // http..." becomes "Room 5". Null input gives an empty string instead of null.
                return System.Text.RegularExpressions.Regex.Replace(source, @";?\s?(http[\S]+)", "");
            }
            else
            {
                return "";
            }
        }

        // Выполняется, когда встреча сохраняется (новая или после отправки изменений)
        private void OnAppointmentSave(ref bool cancel)
        {
            // Refresh the id before checking, because the property may have been written since the
            // last read.
            GetConferenceID();

            if (persistChangesToServer && !string.IsNullOrEmpty(conferenceID))   // С идентификатором конференции  
            {
                // конференция есть на остальных клиентах, но на этом вызывается раньше
                // OnActivate - конференция на этом клиенте
                // так что нужно загрузить её с сервера
                if (!conferences.ContainsKey(conferenceID))
                {
                    // Blocking fetch, because cancel must be decided before this handler returns.
                    // On failure, cancel is set but the method goes on; the TryGetValue below then
                    // finds nothing, so no update is attempted.
                    var conferenceResult = Task.Run(() => client.GetConference(conferenceID)).GetAwaiter().GetResult();

                    if (conferenceResult.obj != null)
                    {
                        conferences.Add(conferenceID, conferenceResult.obj);
                    }
                    else
                    {
                        if (conferenceResult.error.ContainsErrorReason(ServerErrors.Reasons.accessTokenInvalid))
                        {
                            onLoginRequired?.Invoke();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(Properties.Errors.FailedToFetchConference,
                                Properties.Resources.messageBoxTitleWarning);
                        }
                        cancel = true;
                    }
                }

                if (conferences.TryGetValue(conferenceID, out var conference))  // Конференция загружена
                {
                    // The schedule is rebuilt from the current appointment fields and compared
                    // with the cached conference, so the server is only called when the topic or
                    // the schedule differs.
                    var data = GetAppointmentScheduleData(item);

                    bool conferenceChanged = false;
                    // The topic here is the trimmed subject, so a subject that differs only by
                    // surrounding spaces does not count as a change.
                    if (data.Topic != conference.topic)  // Тема была изменена
                    {
                        conference.topic = data.Topic;
                        conferenceChanged = true;
                    }

                    // Virtual rooms keep their server schedule whatever the appointment times are;
                    // only other conferences take the schedule from the appointment.
                    if (!conference.isVirtualRoom() && !data.Schedule.Equals(conference.schedule)) // Статус или параметры, связанные с запланированностью встречи, были изменены
                    {
                        conference.schedule = data.Schedule; // Обновляем параметры, только если встреча запланирована
                        conferenceChanged = true;
                    }

                    if (conferenceChanged) // Если были совершены изменения, отправляем конференцию их на сервер
                    {
                        if (!UpdateConference(conference))
                        {
                            // A failed server update cancels the save, so Outlook and the server
                            // do not drift apart. The cached copy already holds the new values, so
                            // it is dropped and the next save fetches the server's again.
                            cancel = true;
                            conferences.Remove(conferenceID);
                        }
                    }
                }
            }
            persistChangesToServer = true;      // Более не требует сохранения данных конференции при сохранении
            onAfterSave?.Invoke(item.Get().GlobalAppointmentID);
        }

        // Выполняется при попытке удалить встречу
        private void OnAppointmentDelete(object Item, ref bool Cancel)
        {
            // When the client is logged out, deletion is cancelled and a login is requested, so
            // the appointment is not removed while the conference stays on the server. When logged
            // in, the delete result is ignored and the appointment deletion goes ahead.
            if (client.IsLoggedIn())
            {
                GetConferenceID();

                if ((!string.IsNullOrEmpty(conferenceID))
                    )    // С идентификатором конференции
                {
                    DeleteConference();
                }
            }
            else
            {
                onLoginRequired?.Invoke();
                Cancel = true;
            }
        }

        // Загрузка конференции с сервера при открытии встречи
        // (если конференция есть на остальных клиентах - на этом выполняется до OnActivate) 
        private void OnAppointmentOpen(ref bool cancel)
        {
            GetConferenceID();

            if (!string.IsNullOrEmpty(conferenceID))
            {
                onUpdateRibbon?.Invoke();
                if (!conferences.ContainsKey(conferenceID))
                {
                   // Fire-and-forget fetch: the open is not delayed, and the conference lands in
                   // the cache whenever the request completes, or not at all on error.
                   _ = FetchConferenceAsync();
                }
            }
        }

        // Удаляет свойства DalnoTix у встречи
        private void DeleteProperty()
        {
            // Each property is deleted only if found; GetPropertyRef wraps the Find result, which
            // is null when no property has that name.
            var prop = GetPropertyRef(conferenceIdTag);
            prop.Get()?.Delete();
            prop.Dispose();
            var propServer = GetPropertyRef(conferenceServerTag);
            propServer.Get()?.Delete();
            propServer.Dispose();
            var propInvitation = GetPropertyRef(invitationTextTag);
            propInvitation.Get()?.Delete();
            propInvitation.Dispose();
        }

        // Получение идентификатора конференции из свойств встречи
        private void GetConferenceID()
        {
            using (var confIdProp = GetPropertyRef(conferenceIdTag))
            {
                if (!confIdProp.IsNull)
                {
                    // Value is a COM variant, and ToString turns it into the id string stored by
                    // SetConference.
                    conferenceID = confIdProp.Get().Value.ToString();
                }
            }
        }

        private string GetCurrentInvitationText()
        {
            using (var invitationProp = GetPropertyRef(invitationTextTag))
            {
                // Returns an empty string when the property is missing, but null when the property
                // exists with a null value.
                if (invitationProp != null && invitationProp.Get() != null)
                {
                    return invitationProp.Get().Value?.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        private void SetCurrentInvtitationText(string text)
        {
            var invitationProp = GetPropertyRef(invitationTextTag);
            // Reuses the existing property when there is one, and otherwise creates it, so the
            // invitation text is never stored twice.
            if (invitationProp.Get() == null)
            {
                invitationProp.Dispose();
                invitationProp = AddProperty(invitationTextTag, Outlook.OlUserPropertyType.olText);
            }
            invitationProp.Get().Value = text;
            invitationProp.Dispose();
        }

        public static WPFControls.Model.ConferenceSettings.AppointmentScheduleData GetAppointmentScheduleData(ComRef<Outlook.AppointmentItem> appointment)
        {
            int additionalConferenceTime = 0;
            // Server setting additional_conf_time is in minutes and is turned into seconds; for
            // example, 15 adds 900 seconds to every duration below. Missing settings leave the
            // extra time at 0.
            Settings serverSettings = Globals.ThisAddIn.GetServerSettings();
            if (serverSettings != null && serverSettings.defaults != null && serverSettings.defaults.conference != null)
            {
                additionalConferenceTime = serverSettings.defaults.conference.additional_conf_time * 60;
            }

            WPFControls.Model.ConferenceSettings.AppointmentScheduleData result = new WPFControls.Model.ConferenceSettings.AppointmentScheduleData
            {
                Topic = appointment.Get().Subject?.Trim(),
                IsAllDayEvent = appointment.Get().AllDayEvent,
                Schedule = new Schedule
                {
                    type = (int)ConferenceModel.ConferenceScheduleType.Virtual
                }
            };

            // All-day events return with the Virtual schedule type and no times set.
            if (result.IsAllDayEvent)
            {
                return result;
            }

            // Local UTC offset in minutes at the current moment, e.g. 180 for UTC+3; this is the
            // current offset, not the one at the appointment's date.
            int offset = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes;

            result.Schedule.type = (int)ConferenceModel.ConferenceScheduleType.Scheduled;
            result.Schedule.start_time = new DateTimeOffset(appointment.Get().Start).ToUnixTimeSeconds();
            result.Schedule.special_time_offset = offset;
            // For example, a 10:00 to 11:00 appointment with 15 extra minutes gives 3600 + 900 =
            // 4500 seconds.
            result.Schedule.duration = ((int)(appointment.Get().End - appointment.Get().Start).TotalSeconds) + additionalConferenceTime;

            if (appointment.Get().IsRecurring)
            {
                using(var recurrencePatern = ComCleanser.AutoCleanup(appointment.Get().GetRecurrencePattern()))
                {
                    var recurrenceType = recurrencePatern.Get().RecurrenceType;

                    // Only open-ended weekly series with interval 0 or 1, or open-ended daily
                    // series with interval exactly 1, become Recurring; every other recurrence,
                    // including one with an end date, falls back to Virtual.
                    if (recurrenceType == Outlook.OlRecurrenceType.olRecursWeekly && recurrencePatern.Get().NoEndDate && recurrencePatern.Get().Interval <= 1
                        || recurrenceType == Outlook.OlRecurrenceType.olRecursDaily && recurrencePatern.Get().NoEndDate && recurrencePatern.Get().Interval == 1)
                    {
                        result.Schedule.type = (int)ConferenceModel.ConferenceScheduleType.Recurring;
                        result.Schedule.start_time = new DateTimeOffset(appointment.Get().Start).ToUnixTimeSeconds();
                        result.Schedule.duration = (int)(appointment.Get().End - appointment.Get().Start).TotalSeconds + additionalConferenceTime;
                        // The start time is formatted as 24-hour HH:mm in local time, and
                        // time_offset gives the matching UTC offset.
                        result.Schedule.time = appointment.Get().Start.ToString("HH:mm");
                        result.Schedule.time_offset = offset;
                        result.Schedule.special_time_offset = offset;

                        // An empty day mask, which a daily series can have, is treated as every
                        // day of the week.
                        if (recurrencePatern.Get().DayOfWeekMask == 0)
                        {
                            result.Schedule.days = new HashSet<string> { "saturday", "friday", "thursday", "wednesday", "tuesday", "monday", "sunday" };
                        }
                        else
                        {
                            result.Schedule.days = DayOfWeekMaskToList(recurrencePatern.Get().DayOfWeekMask);
                        }
                    }
                    else
                    {
                        result.Schedule.type = (int)ConferenceModel.ConferenceScheduleType.Virtual;
                    }
                }
            }

            // Caps the duration at 86340 seconds (23 h 59 min), so a long appointment or the extra
            // time cannot push it past that value.
            if (result.Schedule.duration > 86340)
                result.Schedule.duration = 86340;

            return result;
        }

        /// <summary>
        /// Returns true if item has conference ID property
        /// </summary>
        public static bool IsValidConference(ComRef<Outlook.AppointmentItem> item)
        {
            // An unset COM wrapper counts as having no conference instead of throwing.
            if (item.IsNull)
                return false;
            var idProp = GetPropertyRef(item, conferenceIdTag);
            if (idProp.Get() != null)
            {
                idProp.Dispose();
                return true;
            }
            else
            {
                idProp.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Returns true if item is not a conference occurrence
        /// </summary>
        public static bool IsCancellable(ComRef<Outlook.AppointmentItem> item)
        {
            if (item.IsNull)
                return false;
            // True for single appointments and series masters; single occurrences and exceptions
            // of a series give false.
            return item.Get().RecurrenceState == Outlook.OlRecurrenceState.olApptNotRecurring
                || item.Get().RecurrenceState == Outlook.OlRecurrenceState.olApptMaster;
        }

        public static bool IsValidServer(ComRef<Outlook.AppointmentItem> item, DalnoTixWebClient client)
        {
            if (item.IsNull)
                return false;
            var serverProp = GetPropertyRef(item, conferenceServerTag);

            // Matches only when the stored server string equals the client's current server
            // exactly; a missing property gives false.
            if (serverProp.Get() != null && serverProp.Get().Value?.ToString() == client.GetServer())
            {
                serverProp.Dispose();
                return true;
            }
            else
            {
                serverProp.Dispose();
                return false;
            }
        }

        public static string GetConferenceIDPropertyValue(ComRef<Outlook.AppointmentItem> item)
        {
            if (item.IsNull)
                return null;
            // Null when the item is unset, the property is missing or its value is null;
            // CheckItemPropertiesAndOwnership treats all three the same way.
            using (var idProp = GetPropertyRef(item, conferenceIdTag))
            {
                if (idProp.Get() != null)
                {
                    return idProp.Get().Value?.ToString();
                }
                return null;
            }
        }

        // Возвращает свойство с выбранным тегом из текущей встречи
        private ComRef<Outlook.UserProperty> GetPropertyRef(string tag)
        {
            // Returns null rather than an empty wrapper when there is no item, so callers that
            // call Get() on the result assume an item is present.
            if (item == null || item.IsNull)
                return null;
            return GetPropertyRef(item, tag);
        }

        // Возвращает свойство с выбранным тегом из встречи item
        private static ComRef<Outlook.UserProperty> GetPropertyRef(ComRef<Outlook.AppointmentItem> item, string tag)
        {
            if (item == null || item.IsNull)
                return null;
            // The collection wrapper is released after Find, while the returned property wrapper
            // stays owned by the caller, who must dispose it.
            using (var appProps = ComCleanser.AutoCleanup(item.Get().UserProperties))
            {
                return ComCleanser.AutoCleanup(appProps.Get().Find(tag));
            }
        }

        private ComRef<Outlook.UserProperty> AddProperty(string name, Outlook.OlUserPropertyType type)
        {
            return AddProperty(item, name, type);
        }

        private static ComRef<Outlook.UserProperty> AddProperty(ComRef<Outlook.AppointmentItem> item, string name, Outlook.OlUserPropertyType type)
        {
            using (var appProps = ComCleanser.AutoCleanup<Outlook.UserProperties>(item.Get().UserProperties))
            {
                // The new property is returned wrapped and the caller disposes it; SetConference
                // and SetCurrentInvtitationText do so once they have set Value.
                return ComCleanser.AutoCleanup(appProps.Get().Add(name, type));
            }
        }


        public static bool CheckItemPropertiesAndOwnership(ComRef<Outlook.AppointmentItem> item)
        {
            if (item.IsNull)
                return false;
            // Ownership is checked only for items that hold a conference id and have an organizer
            // that can be resolved; either gap gives false before the user check runs.
            if (GetConferenceIDPropertyValue(item) == null)
                return false;
            string organizer = GetAppointmentOrganizer(item);
            if (organizer == null)
                return false;
            return Globals.ThisAddIn.CheckUserID(organizer);
        }

        private static string GetAppointmentOrganizer(ComRef<Outlook.AppointmentItem> appointment)
        {
            if (appointment.IsNull)
                return null;
            try
            {
                using (var organizer = ComCleanser.AutoCleanup<Outlook.AddressEntry>(appointment.Get().GetOrganizer()))
                {
                    // Сначала проверяем тип - для Exchange идентификаторы немного отличаются,
                    // см. https://learn.microsoft.com/en-us/office/vba/api/outlook.exchangeuser.id
                    if (organizer.Get().Type == "EX")   
                        return organizer.Get().GetExchangeUser().ID;
                    else
                        return organizer.Get().ID;
                }
            } 
            catch (Exception ex)
            {
                // Any COM failure, for example an item with no organizer, is logged and reported
                // as null, which callers treat as not owned.
                ThisAddIn.logger?.Error(ex);
                return null;
            }
        }
    }
}
