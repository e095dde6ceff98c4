// Stand-in for Microsoft Outlook's object model (Microsoft.Office.Interop.Outlook), the host program that
// PST Migrator for Outlook drives through COM and that this machine lacks. A small in-memory model over a
// profile file (Profile.cs) and store files (StoreFile.cs); only the types and members the program calls,
// under the names of Outlook's interop library. Collections are 1-based, as in Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9, olFolderContacts = 10, olFolderJournal = 11, olFolderNotes = 12, olFolderTasks = 13, olFolderDrafts = 16, olFolderRssFeeds = 25, olFolderSuggestedContacts = 30 }
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3, olJournalItem = 4, olNoteItem = 5, olPostItem = 6 }
    public enum OlExchangeStoreType { olPrimaryExchangeMailbox = 0, olExchangeMailbox = 1, olExchangePublicFolder = 2, olNotExchange = 3, olAdditionalExchangeMailbox = 4 }
    public enum OlSyncState { olSyncStopped = 0, olSyncStarted = 1 }
    public enum OlViewType { olTableView = 0, olCardView = 1, olCalendarView = 2, olIconView = 3, olTimelineView = 4 }
    public enum OlViewSaveOption { olViewSaveOptionThisFolderEveryone = 0, olViewSaveOptionThisFolderOnlyMe = 1, olViewSaveOptionAllFoldersOfType = 2 }
    public enum OlAppointmentCopyOptions { olCreateAppointment = 1 }

    public interface _Store
    {
        string DisplayName { get; }
        string FilePath { get; }
        OlExchangeStoreType ExchangeStoreType { get; }
        bool IsDataFileStore { get; }
        bool IsCachedExchange { get; }
        bool IsConversationEnabled { get; }
        bool IsOpen { get; }
        string StoreID { get; }
        NameSpace Session { get; }
        PropertyAccessor PropertyAccessor { get; }
        MAPIFolder GetRootFolder();
    }
    public interface Store : _Store { }

    public interface MAPIFolder
    {
        string Name { get; }
        string FullFolderPath { get; }
        OlItemType DefaultItemType { get; }
        Folders Folders { get; }
        Items Items { get; }
        PropertyAccessor PropertyAccessor { get; }
        Views Views { get; }
        View CurrentView { get; }
        MAPIFolder CopyTo(MAPIFolder DestinationFolder);
    }
    public interface Folder : MAPIFolder { }

    public interface _MailItem { string MessageClass { get; set; } string Subject { get; } int Size { get; } DateTime ReceivedTime { get; } string SenderEmailAddress { get; } bool ReminderSet { get; set; } Recipients Recipients { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _AppointmentItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } bool ReminderSet { get; set; } AppointmentItem CopyTo(MAPIFolder DestinationFolder, OlAppointmentCopyOptions CopyOptions); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _ContactItem { string MessageClass { get; } int Size { get; } string FileAs { get; } string FirstName { get; } string LastName { get; } string FullNameAndCompany { get; } string Email1Address { get; } string BusinessTelephoneNumber { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _TaskItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _MeetingItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime ReceivedTime { get; } bool ReminderSet { get; set; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _PostItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } bool ReminderSet { get; set; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _DistListItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _DocumentItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _JournalItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _MobileItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _NoteItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _RemoteItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _ReportItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _SharingItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _TaskRequestItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _TaskRequestAcceptItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _TaskRequestDeclineItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface _TaskRequestUpdateItem { string MessageClass { get; } string Subject { get; } int Size { get; } DateTime LastModificationTime { get; } object Copy(); object Move(MAPIFolder DestFldr); void Delete(); }
    public interface MailItem : _MailItem { }
    public interface AppointmentItem : _AppointmentItem { }
    public interface ContactItem : _ContactItem { }
    public interface TaskItem : _TaskItem { }
    public interface MeetingItem : _MeetingItem { }
    public interface PostItem : _PostItem { }
    public interface DistListItem : _DistListItem { }
    public interface DocumentItem : _DocumentItem { }
    public interface JournalItem : _JournalItem { }
    public interface MobileItem : _MobileItem { }
    public interface NoteItem : _NoteItem { }
    public interface RemoteItem : _RemoteItem { }
    public interface ReportItem : _ReportItem { }
    public interface SharingItem : _SharingItem { }
    public interface TaskRequestItem : _TaskRequestItem { }
    public interface TaskRequestAcceptItem : _TaskRequestAcceptItem { }
    public interface TaskRequestDeclineItem : _TaskRequestDeclineItem { }
    public interface TaskRequestUpdateItem : _TaskRequestUpdateItem { }

    public interface _Account { string SmtpAddress { get; } string AutoDiscoverXml { get; } Store DeliveryStore { get; } Recipient CurrentUser { get; } }
    public interface Account : _Account { }

    /// <summary>
    /// Unlike Outlook's Stores, this one cannot be enumerated with foreach; callers must count from
    /// 1 to Count.
    /// </summary>
    public class Stores
    {
        readonly List<StoreImpl> list;
        internal Stores(List<StoreImpl> list) { this.list = list; }
        public int Count { get { return list.Count; } }
        /// <summary>
        /// Only a number is taken as the index here: a string, which Outlook matches against each
        /// store's display name, fails the cast to int with an InvalidCastException.
        /// </summary>
        public Store this[object Index] { get { return list[(int)Index - 1]; } }
    }

    public class Accounts
    {
        readonly List<Account> list;
        internal Accounts(List<Account> list) { this.list = list; }
        public int Count { get { return list.Count; } }
        /// <summary>
        /// As with Stores, only a 1-based number works; Outlook also accepts an account's display
        /// name, which throws InvalidCastException here.
        /// </summary>
        public Account this[object Index] { get { return list[(int)Index - 1]; } }
    }

    /// <summary>
    /// Outlook's Folders also has Count and an indexer by number or name; this stub offers only
    /// enumeration and Add.
    /// </summary>
    public class Folders : IEnumerable
    {
        readonly XElement folder;
        internal Folders(XElement folder) { this.folder = folder; }
        IEnumerable<XElement> List { get { return folder.Elements("Folder"); } }
        public IEnumerator GetEnumerator() { return List.Select(f => new FolderImpl(f)).ToList().GetEnumerator(); }

        // Type: an OlDefaultFolders value gives the new folder that kind of items (default: mail).
        public MAPIFolder Add(string Name, object Type = null)
        {
            if (List.Any(f => string.Equals((string)f.Attribute("Name"), Name, StringComparison.OrdinalIgnoreCase)))
                throw new System.Runtime.InteropServices.COMException("Cannot create the folder. A folder named \"" + Name + "\" already exists.");
            var itemType = OlItemType.olMailItem;
            switch (Type as OlDefaultFolders?)
            {
                case OlDefaultFolders.olFolderCalendar: itemType = OlItemType.olAppointmentItem; break;
                case OlDefaultFolders.olFolderContacts: case OlDefaultFolders.olFolderSuggestedContacts: itemType = OlItemType.olContactItem; break;
                case OlDefaultFolders.olFolderTasks: itemType = OlItemType.olTaskItem; break;
                case OlDefaultFolders.olFolderJournal: itemType = OlItemType.olJournalItem; break;
                case OlDefaultFolders.olFolderNotes: itemType = OlItemType.olNoteItem; break;
                case OlDefaultFolders.olFolderRssFeeds: itemType = OlItemType.olPostItem; break;
            }
            var added = new XElement("Folder", new XAttribute("Name", Name), new XAttribute("DefaultItemType", itemType));
            folder.Add(added);
            StoreImpl.Of(folder).Write();
            return new FolderImpl(added);
        }
    }

    public class Items : IEnumerable
    {
        readonly XElement folder;
        internal Items(XElement folder) { this.folder = folder; }
        IEnumerable<XElement> List { get { return folder.Elements("Item"); } }
        public int Count { get { return List.Count(); } }
        /// <summary>
        /// A string index, which Outlook matches against the items' default property, fails the
        /// cast to int here.
        /// </summary>
        public object this[object Index] { get { return ItemImpl.Wrap(List.ElementAt((int)Index - 1)); } }
        public void Remove(int Index)
        {
            List.ElementAt(Index - 1).Remove();
            StoreImpl.Of(folder).Write();
        }
        public IEnumerator GetEnumerator() { return List.Select(ItemImpl.Wrap).ToList().GetEnumerator(); }
    }

    public class Views : IEnumerable
    {
        readonly XElement folder;
        internal Views(XElement folder) { this.folder = folder; }
        public View Add(string Name, OlViewType ViewType, OlViewSaveOption SaveOption = OlViewSaveOption.olViewSaveOptionThisFolderEveryone)
        {
            var view = new XElement("View", new XAttribute("Name", Name), new XAttribute("ViewType", ViewType), new XAttribute("SaveOption", SaveOption));
            folder.Add(view);
            StoreImpl.Of(folder).Write();
            return new View(view);
        }
        public IEnumerator GetEnumerator() { return folder.Elements("View").Select(v => new View(v)).ToList().GetEnumerator(); }
    }

    // A folder's view: its XML definition is the element's text; Apply makes it the folder's current view.
    public class View
    {
        readonly XElement view;
        internal View(XElement view) { this.view = view; }
        public string Name { get { return (string)view.Attribute("Name"); } }
        public OlViewType ViewType { get { return StoreImpl.Parse((string)view.Attribute("ViewType"), OlViewType.olTableView); } }
        public OlViewSaveOption SaveOption { get { return StoreImpl.Parse((string)view.Attribute("SaveOption"), OlViewSaveOption.olViewSaveOptionThisFolderEveryone); } }
        public string XML { get { return view.Value; } set { view.Value = value; } }
        public void Save() { if (view.Parent != null) StoreImpl.Of(view).Write(); }
        public void Apply()
        {
            foreach (var v in view.Parent.Elements("View")) v.SetAttributeValue("Current", null);
            view.SetAttributeValue("Current", true);
            StoreImpl.Of(view).Write();
        }
    }

    // The recipients of a mail: the addresses in its To property, separated by ';'.
    public class Recipients : IEnumerable
    {
        readonly List<Recipient> list;
        internal Recipients(string to)
        {
            // Only the To string is read, so recipients that Outlook would list from Cc or Bcc are
            // missing, and each address book entry carries the single property built from its
            // address.
            list = (to ?? "").Split(';').Select(a => a.Trim()).Where(a => a != "")
                .Select(a => new Recipient(a, new XElement("Recipient", PropertyAccessor.Property("http://schemas.microsoft.com/mapi/proptag/0x39FE001E", a)))).ToList();
        }
        public int Count { get { return list.Count; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    // A recipient and its address book entry, whose properties are those of the element given (for an account's
    // CurrentUser: the Account element of the profile).
    public class Recipient
    {
        readonly XElement entry;
        internal Recipient(string address, XElement entry) { Address = address; this.entry = entry; }
        public string Address { get; private set; }
        public PropertyAccessor PropertyAccessor { get { return new PropertyAccessor(entry, false); } }
        public AddressEntry AddressEntry { get { return new AddressEntry(entry); } }
    }

    public class AddressEntry
    {
        readonly XElement entry;
        internal AddressEntry(XElement entry) { this.entry = entry; }
        public PropertyAccessor PropertyAccessor { get { return new PropertyAccessor(entry, false); } }
    }

    public class Explorer
    {
        internal Explorer(MAPIFolder folder) { CurrentFolder = folder; }
        public MAPIFolder CurrentFolder { get; private set; }
        public string Caption { get { return CurrentFolder.Name + " - " + ((FolderImpl)CurrentFolder).Store.DisplayName + " - Outlook"; } }
    }
}
