// Stand-in for host code (Outlook, Microsoft.Office.Interop.Outlook), not the real library.
// Only the members the add-in uses; the in-memory host classes are in StandIn.cs.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Only olAppointmentItem is named here. The Outlook enum also has olMailItem (0) and other
    /// item types, so in this stub no value but 1 has a name.
    /// </summary>
    public enum OlItemType
    {
        olAppointmentItem = 1
    }

    public enum OlUserPropertyType
    {
        olText = 1
    }

    /// <summary>
    /// Outlook also defines olMeetingReceived (3), olMeetingCanceled (5) and
    /// olMeetingReceivedAndCanceled (7), which this stub leaves out.
    /// </summary>
    public enum OlMeetingStatus
    {
        olNonMeeting = 0,
        olMeeting = 1
    }

    [Flags]
    public enum OlDaysOfWeek
    {
        olSunday = 1,
        olMonday = 2,
        olTuesday = 4,
        olWednesday = 8,
        olThursday = 16,
        olFriday = 32,
        olSaturday = 64
    }

    public enum OlRecurrenceType
    {
        olRecursDaily = 0,
        olRecursWeekly = 1,
        olRecursMonthly = 2,
        olRecursMonthNth = 3,
        olRecursYearly = 5,
        olRecursYearNth = 6
    }

    public enum OlRecurrenceState
    {
        olApptNotRecurring = 0,
        olApptMaster = 1,
        olApptOccurrence = 2,
        olApptException = 3
    }

    public interface Application
    {
        Inspector ActiveInspector();
        object CreateItem(OlItemType ItemType);
        Inspectors Inspectors { get; }
        NameSpace Session { get; }
    }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface Inspectors
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspector
    {
        object CurrentItem { get; }
        object WordEditor { get; }
    }

    public interface NameSpace
    {
        Recipient CurrentUser { get; }
    }

    public interface Recipient
    {
        AddressEntry AddressEntry { get; }
    }

    public interface AddressEntry
    {
        string Type { get; }
        string ID { get; }
        ExchangeUser GetExchangeUser();
    }

    public interface ExchangeUser
    {
        string ID { get; }
    }

    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_BeforeDeleteEventHandler(object Item, ref bool Cancel);

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_OpenEventHandler Open;
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
    }

    public interface AppointmentItem : ItemEvents_10_Event
    {
        UserProperties UserProperties { get; }
        OlMeetingStatus MeetingStatus { get; set; }
        bool IsOnlineMeeting { get; set; }
        void Save();
        void Display(object Modal = null);
        void Delete();
        string Subject { get; set; }
        string Location { get; set; }
        string Body { get; set; }
        bool AllDayEvent { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        bool IsRecurring { get; }
        RecurrencePattern GetRecurrencePattern();
        OlRecurrenceState RecurrenceState { get; }
        string GlobalAppointmentID { get; }
        AddressEntry GetOrganizer();
        Inspector GetInspector { get; }
    }

    public interface RecurrencePattern
    {
        OlRecurrenceType RecurrenceType { get; set; }
        bool NoEndDate { get; set; }
        int Interval { get; set; }
        OlDaysOfWeek DayOfWeekMask { get; set; }
    }

    public interface UserProperties
    {
        UserProperty Find(string Name, object Custom = null);
        UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null);
    }

    public interface UserProperty
    {
        object Value { get; set; }
        void Delete();
    }
}
