// Stand-in for host code (Outlook and Word): small in-memory classes that play Outlook's part
// (the host's side) for the stand-in interfaces. Not the real library; no COM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Interop.Outlook.StandIn
{
    /// <summary>The Outlook application: creates appointment items and keeps the open inspectors.</summary>
    public class OutlookApplication : Application, NameSpace, Recipient
    {
        private readonly OutlookInspectors inspectors = new OutlookInspectors();
        private readonly List<OutlookInspector> open = new List<OutlookInspector>();

        public OutlookApplication(string currentUserId, string addressType = "SMTP")
        {
            CurrentUser = new OutlookAddressEntry(currentUserId, addressType);
        }

        /// <summary>The Outlook user (Session.CurrentUser.AddressEntry).</summary>
        public OutlookAddressEntry CurrentUser { get; }

        public Inspectors Inspectors => inspectors;
        public NameSpace Session => this;
        Recipient NameSpace.CurrentUser => this;
        AddressEntry Recipient.AddressEntry => CurrentUser;

        public Inspector ActiveInspector() => open.Count == 0 ? null : open[open.Count - 1];

        public object CreateItem(OlItemType ItemType)
        {
            // Any type other than an appointment throws here, whereas Outlook's CreateItem also
            // makes mail, contact, task and other items.
            if (ItemType != OlItemType.olAppointmentItem)
                throw new ArgumentException("Only appointment items are made by this stand-in.", nameof(ItemType));
            return new OutlookAppointmentItem(this);
        }

        internal void Opened(OutlookInspector inspector)
        {
            open.Remove(inspector);
            open.Add(inspector);
        }

        internal void Closed(OutlookInspector inspector) => open.Remove(inspector);

        internal void RaiseNewInspector(OutlookInspector inspector) => inspectors.Raise(inspector);
    }

    /// <summary>
    /// Outlook raises events through COM: an exception in an add-in's handler goes back to Outlook
    /// as a failed call, which it ignores, and never to the code that made Outlook raise the event.
    /// </summary>
    internal static class Sink
    {
        internal static void Call(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("An add-in's event handler failed: " + e.Message);
            }
        }
    }

    public class OutlookInspectors : Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        internal void Raise(Inspector inspector) => Sink.Call(() => NewInspector?.Invoke(inspector));
    }

    /// <summary>An item's window. Open after the item's Display(), until Close() or the item's deletion.</summary>
    public class OutlookInspector : Inspector
    {
        private readonly OutlookApplication application;
        private readonly OutlookAppointmentItem item;

        internal OutlookInspector(OutlookApplication application, OutlookAppointmentItem item)
        {
            this.application = application;
            this.item = item;
        }

        public bool IsOpen { get; private set; }
        public object CurrentItem => item;
        public object WordEditor => item.Document;

        internal void Show()
        {
            IsOpen = true;
            application.Opened(this);
        }

        /// <summary>Closes the window (as the user would).</summary>
        public void Close()
        {
            IsOpen = false;
            application.Closed(this);
        }
    }

    public class OutlookAddressEntry : AddressEntry, ExchangeUser
    {
        public OutlookAddressEntry(string id, string type = "SMTP")
        {
            ID = id;
            Type = type;
        }

        public string Type { get; }
        public string ID { get; }

        /// <summary>The Exchange user for an "EX" entry (same id), otherwise null.</summary>
        public ExchangeUser GetExchangeUser() => Type == "EX" ? this : null;
    }

    public class OutlookAppointmentItem : AppointmentItem
    {
        private readonly OutlookApplication application;
        private readonly OutlookUserProperties userProperties = new OutlookUserProperties();
        private OutlookRecurrencePattern pattern;
        private OutlookInspector inspector;

        public OutlookAppointmentItem(OutlookApplication application, AddressEntry organizer = null)
        {
            this.application = application;
            Organizer = organizer ?? application.CurrentUser;
            var now = DateTime.Now;
            Start = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute < 30 ? 30 : 0, 0).AddHours(now.Minute < 30 ? 0 : 1);
            End = Start.AddMinutes(30);
        }

        public event ItemEvents_10_OpenEventHandler Open;
        public event ItemEvents_10_WriteEventHandler Write;
        public event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;

        /// <summary>The organizer (GetOrganizer); set it to another user's entry for tests.</summary>
        public AddressEntry Organizer { get; set; }
        /// <summary>The body as a Word document (Inspector.WordEditor); its text is Body.</summary>
        public WordDocument Document { get; } = new WordDocument();
        public int SaveCount { get; private set; }
        public bool Deleted { get; private set; }

        public UserProperties UserProperties => userProperties;
        public OlMeetingStatus MeetingStatus { get; set; }
        public bool IsOnlineMeeting { get; set; }
        public string Subject { get; set; } = "";
        public string Location { get; set; } = "";
        public string Body { get => Document.Text; set => Document.SetText(value); }
        public bool AllDayEvent { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool IsRecurring => RecurrenceState != OlRecurrenceState.olApptNotRecurring;
        /// <summary>Settable by the host to make the item an occurrence or an exception.</summary>
        public OlRecurrenceState RecurrenceState { get; set; }
        public string GlobalAppointmentID { get; private set; } = "";

        public Inspector GetInspector => inspector ?? (inspector = new OutlookInspector(application, this));

        public AddressEntry GetOrganizer() => Organizer;

        public RecurrencePattern GetRecurrencePattern()
        {
            if (pattern == null)
            {
                pattern = new OutlookRecurrencePattern
                {
                    RecurrenceType = OlRecurrenceType.olRecursWeekly,
                    Interval = 1,
                    NoEndDate = true,
                    DayOfWeekMask = (OlDaysOfWeek)(1 << (int)Start.DayOfWeek)
                };
                if (RecurrenceState == OlRecurrenceState.olApptNotRecurring)
                    RecurrenceState = OlRecurrenceState.olApptMaster;
            }
            return pattern;
        }

        public void Save()
        {
            // A new item gets its id as it is first saved, so Write already sees it.
            if (GlobalAppointmentID == "")
                GlobalAppointmentID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            bool cancel = false;
            Sink.Call(() => Write?.Invoke(ref cancel));
            if (cancel)
                return;
            SaveCount++;
        }

        public void Display(object Modal = null)
        {
            var window = (OutlookInspector)GetInspector;
            if (window.IsOpen)
            {
                window.Show();
                return;
            }
            window.Show();
            application.RaiseNewInspector(window);
            bool cancel = false;
            Sink.Call(() => Open?.Invoke(ref cancel));
            if (cancel)
                window.Close();
        }

        public void Delete()
        {
            bool cancel = false;
            Sink.Call(() => BeforeDelete?.Invoke(this, ref cancel));
            if (cancel)
                return;
            // The item is only flagged and its window closed; Outlook's Delete removes the item
            // from the folder that holds it.
            Deleted = true;
            inspector?.Close();
        }
    }

    public class OutlookRecurrencePattern : RecurrencePattern
    {
        public OlRecurrenceType RecurrenceType { get; set; }
        public bool NoEndDate { get; set; }
        public int Interval { get; set; }
        public OlDaysOfWeek DayOfWeekMask { get; set; }
    }

    public class OutlookUserProperties : UserProperties
    {
        private readonly Dictionary<string, OutlookUserProperty> properties = new Dictionary<string, OutlookUserProperty>(StringComparer.OrdinalIgnoreCase);

        public UserProperty Find(string Name, object Custom = null)
        {
            properties.TryGetValue(Name, out var property);
            return property;
        }

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            if (!properties.TryGetValue(Name, out var property))
                properties[Name] = property = new OutlookUserProperty(this, Name);
            return property;
        }

        internal void Remove(string name) => properties.Remove(name);
    }

    public class OutlookUserProperty : UserProperty
    {
        private readonly OutlookUserProperties owner;

        internal OutlookUserProperty(OutlookUserProperties owner, string name)
        {
            this.owner = owner;
            Name = name;
        }

        public string Name { get; }
        public object Value { get; set; } = "";

        public void Delete() => owner.Remove(Name);
    }

    /// <summary>The item's body as a Word document: one text store with named spans (bookmarks).</summary>
    public class WordDocument : Word.Document, Word.Bookmarks
    {
        private readonly Dictionary<string, WordBookmark> bookmarks = new Dictionary<string, WordBookmark>(StringComparer.OrdinalIgnoreCase);

        public string Text { get; private set; } = "";

        public Word.Range Content => new WordRange(this, 0, Text.Length);
        public Word.Bookmarks Bookmarks => this;

        internal void SetText(string text)
        {
            Text = text ?? "";
            bookmarks.Clear();
        }

        /// <summary>Replaces [start,end) with text and shifts the bookmarks after it.</summary>
        internal void Replace(int start, int end, string text)
        {
            text = text ?? "";
            Text = Text.Substring(0, start) + text + Text.Substring(end);
            int delta = text.Length - (end - start);
            foreach (var mark in bookmarks.Values)
            {
                mark.Start = Shift(mark.Start, start, end, text.Length, delta);
                mark.End = Math.Max(mark.Start, Shift(mark.End, start, end, text.Length, delta));
            }
        }

        private static int Shift(int pos, int start, int end, int length, int delta)
        {
            if (pos <= start) return pos;
            if (pos >= end) return pos + delta;
            return Math.Min(pos, start + length);
        }

        public bool Exists(string Name) => bookmarks.ContainsKey(Name);

        public Word.Bookmark Add(string Name, ref object Range)
        {
            var range = (Word.Range)Range;
            return bookmarks[Name] = new WordBookmark(this) { Start = range.Start, End = range.End };
        }

        public Word.Bookmark Item(ref object Index)
        {
            if (Index is string name && bookmarks.TryGetValue(name, out var mark))
                return mark;
            throw new ArgumentException("The requested member of the collection does not exist.", nameof(Index));
        }
    }

    public class WordBookmark : Word.Bookmark
    {
        private readonly WordDocument document;

        internal WordBookmark(WordDocument document) => this.document = document;

        public int Start { get; internal set; }
        public int End { get; internal set; }
        public Word.Range Range => new WordRange(document, Start, End);
    }

    /// <summary>A span [Start,End) over a WordDocument's text.</summary>
    public class WordRange : Word.Range
    {
        private readonly WordDocument document;

        public WordRange(WordDocument document, int start, int end)
        {
            this.document = document;
            Start = start;
            End = end;
        }

        public int Start { get; set; }
        public int End { get; set; }

        public string Text
        {
            get => document.Text.Substring(Start, End - Start);
            set
            {
                document.Replace(Start, End, value);
                End = Start + (value ?? "").Length;
            }
        }

        public void InsertAfter(string Text)
        {
            document.Replace(End, End, Text);
            End += (Text ?? "").Length;
        }

        /// <summary>Inserts the file's text at End; HTML tags are removed (a plain stand-in for Word's rendering).</summary>
        public void InsertFile(string FileName, object Range = null, object ConfirmConversions = null, object Link = null, object Attachment = null)
        {
            // Range, ConfirmConversions, Link and Attachment are ignored and the whole file is
            // inserted; in Word, Range can name a bookmark so that only that part of the file goes
            // in.
            var text = File.ReadAllText(FileName);
            text = Regex.Replace(text, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</p\s*>|</div\s*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, @"<[^>]*>", ""));
            InsertAfter(text);
        }
    }

    /// <summary>A ribbon control as the host hands it to callbacks.</summary>
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context = null)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; }
        public object Context { get; }
    }

    /// <summary>A loaded ribbon. Nothing is drawn here, so an invalidated control has nothing to repaint.</summary>
    public class RibbonUI : IRibbonUI
    {
        /// <summary>
        /// Both calls do nothing. In Office they make the host call the ribbon's callbacks again,
        /// so labels, images and visibility are read anew; here they are read only when a test
        /// calls the callbacks itself.
        /// </summary>
        public void Invalidate() { }
        public void InvalidateControl(string ControlID) { }
    }
}
