// Stand-in for host code (Word, Microsoft.Office.Interop.Word), not the real library.
// Only the members the add-in uses; the in-memory document is in StandIn.cs.
namespace Microsoft.Office.Interop.Word
{
    public interface Document
    {
        Range Content { get; }
        Bookmarks Bookmarks { get; }
    }

    public interface Bookmarks
    {
        bool Exists(string Name);
        Bookmark Add(string Name, ref object Range);
        Bookmark Item(ref object Index);
    }

    public interface Bookmark
    {
        Range Range { get; }
    }

    public interface Range
    {
        int Start { get; set; }
        int End { get; set; }
        string Text { get; set; }
        void InsertAfter(string Text);
        void InsertFile(string FileName, object Range = null, object ConfirmConversions = null, object Link = null, object Attachment = null);
    }
}
