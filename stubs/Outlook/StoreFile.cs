// Stand-in for Outlook's stores (mailbox, online archive, PST): each is one XML "store file", kept in memory
// and written back at once by every change (item Copy, CopyTo, Move, Delete; Items.Remove, Folders.Add, folder
// CopyTo, views, SetProperty). A stand-in PST is a store file named *.pst; stubs/pst reads the same format.
//
//   <Store DisplayName="Personal Folders" ExchangeStoreType="olNotExchange" IsDataFileStore="true" IsCachedExchange="false">
//     <Property Name="http://schemas.microsoft.com/mapi/proptag/0x666E0003">1048576</Property>
//     <Folder Name="Inbox" DefaultItemType="olMailItem">
//       <Item MessageClass="IPM.Note" Subject="Hello" SenderEmailAddress="a@contoso.com" ReceivedTime="2021-03-04T10:00:00" To="b@contoso.com" />
//       <View Name="Compact" ViewType="olTableView" SaveOption="olViewSaveOptionThisFolderEveryone" Current="true">view XML</View>
//       <Folder Name="Projects">...</Folder>
//     </Folder>
//   </Store>
//
// The Store element is also the root folder (GetRootFolder; its Name is the DisplayName), so FullFolderPath is
// "\\DisplayName\Inbox\Projects". ExchangeStoreType (default olNotExchange) tells the account's mailbox
// (olPrimaryExchangeMailbox) and its online archive (olExchangeMailbox) from PSTs; IsDataFileStore (default true)
// is false for an online-only store, whose FilePath is then "" as in Outlook. An item is its MessageClass (default
// IPM.Note; it decides the item type, see ItemImpl.Wrap) plus named properties as attributes: Subject, Body,
// SenderEmailAddress, SenderName, To (';'-separated addresses: the Recipients), ReceivedByName,
// ReceivedByEmailAddress, InternetAccountName, EmailAddress, ReminderSet, contact fields, and dates
// (ReceivedTime, CreationTime, LastModificationTime; ISO 8601; a missing date is 4501-01-01 as in Outlook).
// Size is the Size attribute, else the item's XML length. <Property> elements on a store or folder hold
// PropertyAccessor values by schema name; PR_MESSAGE_SIZE(_EXTENDED) is computed: a folder's items, a store's all.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    internal class StoreImpl : Store
    {
        internal readonly string Path;
        internal readonly XDocument Doc;
        readonly NameSpace session;

        // A file that does not exist becomes a new empty store, as Outlook creates a new PST.
        internal StoreImpl(string path, NameSpace session)
        {
            Path = path;
            this.session = session;
            Doc = File.Exists(path) ? XDocument.Load(path)
                : new XDocument(new XElement("Store", new XAttribute("DisplayName", "Outlook Data File"), new XElement("Folder", new XAttribute("Name", "Deleted Items"))));
            Doc.AddAnnotation(this);
            if (!File.Exists(path)) Write();
        }

        internal static StoreImpl Of(XObject node) { return node.Document.Annotation<StoreImpl>(); }
        internal static T Parse<T>(string text, T missing) { return text == null ? missing : (T)Enum.Parse(typeof(T), text); }
        internal void Write() { Doc.Save(Path); }
        string Attribute(string name, string missing) { return (string)Doc.Root.Attribute(name) ?? missing; }

        public string DisplayName { get { return Attribute("DisplayName", ""); } }
        public OlExchangeStoreType ExchangeStoreType { get { return Parse(Attribute("ExchangeStoreType", null), OlExchangeStoreType.olNotExchange); } }
        public bool IsDataFileStore { get { return bool.Parse(Attribute("IsDataFileStore", "true")); } }
        public string FilePath { get { return IsDataFileStore ? Path : ""; } }
        public bool IsCachedExchange { get { return bool.Parse(Attribute("IsCachedExchange", "false")); } }
        public bool IsConversationEnabled { get { return ExchangeStoreType != OlExchangeStoreType.olNotExchange; } }
        /// <summary>
        /// IsOpen is always true in this stub, unlike Outlook, which reports false for a store that
        /// is not open.
        /// </summary>
        public bool IsOpen { get { return true; } }
        /// <summary>
        /// In this stub the StoreID is the hex of the path's UTF-8 bytes, so it changes whenever
        /// the path does. Outlook's StoreID is the hex of the store's MAPI entry ID.
        /// </summary>
        public string StoreID { get { return BitConverter.ToString(Encoding.UTF8.GetBytes(Path)).Replace("-", ""); } }
        public NameSpace Session { get { return session; } }
        public PropertyAccessor PropertyAccessor { get { return new PropertyAccessor(Doc.Root, true); } }
        public MAPIFolder GetRootFolder() { return new FolderImpl(Doc.Root); }
    }

    internal class FolderImpl : Folder
    {
        internal readonly XElement E;
        internal FolderImpl(XElement e) { E = e; }
        internal StoreImpl Store { get { return StoreImpl.Of(E); } }

        public string Name { get { return E.Parent == null ? Store.DisplayName : (string)E.Attribute("Name"); } }
        public string FullFolderPath { get { return E.Parent == null ? @"\\" + Name : new FolderImpl(E.Parent).FullFolderPath + @"\" + Name; } }
        public OlItemType DefaultItemType { get { return StoreImpl.Parse((string)E.Attribute("DefaultItemType"), OlItemType.olMailItem); } }
        public Folders Folders { get { return new Folders(E); } }
        public Items Items { get { return new Items(E); } }
        public PropertyAccessor PropertyAccessor { get { return new PropertyAccessor(E, false); } }
        public Views Views { get { return new Views(E); } }

        // The view marked Current, else the first; a folder without views shows Outlook's plain table view.
        public View CurrentView
        {
            get
            {
                return new View(E.Elements("View").OrderBy(v => (bool?)v.Attribute("Current") == true ? 0 : 1).FirstOrDefault()
                    ?? new XElement("View", new XAttribute("Name", "Compact")));
            }
        }

        public MAPIFolder CopyTo(MAPIFolder DestinationFolder)
        {
            var copy = new XElement("Folder", new XAttribute("Name", Name), E.Attribute("DefaultItemType"), E.Elements());
            var target = ((FolderImpl)DestinationFolder).E;
            target.Add(copy);
            StoreImpl.Of(target).Write();
            return new FolderImpl(copy);
        }
    }

    internal class ItemImpl
    {
        XElement e;

        // The item type follows the MessageClass, as in Outlook.
        internal static object Wrap(XElement e)
        {
            var messageClass = ((string)e.Attribute("MessageClass") ?? "IPM.Note").ToUpperInvariant() + ".";
            Func<string, bool> isOfClass = prefix => messageClass.StartsWith(prefix.ToUpperInvariant() + ".");
            ItemImpl item = isOfClass("IPM.Note.Mobile") ? new MobileItemImpl()
                : isOfClass("IPM.Appointment") ? new AppointmentItemImpl()
                : isOfClass("IPM.Contact") ? new ContactItemImpl()
                : isOfClass("IPM.DistList") ? new DistListItemImpl()
                : isOfClass("IPM.Activity") ? new JournalItemImpl()
                : isOfClass("IPM.StickyNote") ? new NoteItemImpl()
                : isOfClass("IPM.Post") ? new PostItemImpl()
                : isOfClass("IPM.Schedule.Meeting") ? new MeetingItemImpl()
                : isOfClass("IPM.TaskRequest.Accept") ? new TaskRequestAcceptItemImpl()
                : isOfClass("IPM.TaskRequest.Decline") ? new TaskRequestDeclineItemImpl()
                : isOfClass("IPM.TaskRequest.Update") ? new TaskRequestUpdateItemImpl()
                : isOfClass("IPM.TaskRequest") ? new TaskRequestItemImpl()
                : isOfClass("IPM.Task") ? new TaskItemImpl()
                : messageClass.StartsWith("IPM.SHARING") ? new SharingItemImpl()
                : isOfClass("IPM.Remote") ? new RemoteItemImpl()
                : messageClass.StartsWith("IPM.DOCUMENT.") ? new DocumentItemImpl()
                : messageClass.StartsWith("REPORT.") ? new ReportItemImpl()
                : (ItemImpl)new MailItemImpl();
            item.e = e;
            return item;
        }

        string Text(string name) { return (string)e.Attribute(name) ?? ""; }
        DateTime Date(string name) { var d = (string)e.Attribute(name); return d == null ? new DateTime(4501, 1, 1) : DateTime.Parse(d, CultureInfo.InvariantCulture); }
        void Write(XElement copy) { copy.SetAttributeValue("CreationTime", DateTime.Now.ToString("s")); copy.SetAttributeValue("LastModificationTime", DateTime.Now.ToString("s")); StoreImpl.Of(copy).Write(); }

        public string MessageClass { get { return (string)e.Attribute("MessageClass") ?? "IPM.Note"; } set { e.SetAttributeValue("MessageClass", value); } }
        public string Subject { get { return Text("Subject"); } }
        public string SenderEmailAddress { get { return Text("SenderEmailAddress"); } }
        public string FileAs { get { return Text("FileAs"); } }
        public string FirstName { get { return Text("FirstName"); } }
        public string LastName { get { return Text("LastName"); } }
        public string FullNameAndCompany { get { return Text("FullNameAndCompany"); } }
        public string Email1Address { get { return Text("Email1Address"); } }
        public string BusinessTelephoneNumber { get { return Text("BusinessTelephoneNumber"); } }
        public DateTime ReceivedTime { get { return Date("ReceivedTime"); } }
        public DateTime LastModificationTime { get { return Date("LastModificationTime"); } }
        public bool ReminderSet { get { return (bool?)e.Attribute("ReminderSet") ?? false; } set { e.SetAttributeValue("ReminderSet", value); } }
        public Recipients Recipients { get { return new Recipients((string)e.Attribute("To")); } }
        public int Size { get { return (int?)e.Attribute("Size") ?? Encoding.UTF8.GetByteCount(e.ToString(SaveOptions.DisableFormatting)); } }

        // Copy: a new item beside this one in its folder (Outlook then moves it where it is wanted).
        public object Copy()
        {
            var copy = new XElement(e);
            e.Parent.Add(copy);
            Write(copy);
            return Wrap(copy);
        }

        /// <summary>
        /// This stub ignores CopyOptions. In Outlook the option decides whether to prompt, create a
        /// new appointment or make a copy marked as accepted.
        /// </summary>
        public AppointmentItem CopyTo(MAPIFolder DestinationFolder, OlAppointmentCopyOptions CopyOptions)
        {
            var copy = new XElement(e);
            ((FolderImpl)DestinationFolder).E.Add(copy);
            Write(copy);
            return (AppointmentItem)Wrap(copy);
        }

        // Move: the moved item is a new item, which Move returns; this reference keeps the item as it was and no
        // longer reaches any store, so a change made through it after the move is lost, as in Outlook.
        public object Move(MAPIFolder DestFldr)
        {
            var from = StoreImpl.Of(e);
            var moved = new XElement(e);
            e.Remove();
            ((FolderImpl)DestFldr).E.Add(moved);
            from.Write();
            if (StoreImpl.Of(moved) != from) StoreImpl.Of(moved).Write();
            return Wrap(moved);
        }

        /// <summary>
        /// This stub removes the item outright. Outlook's Delete first moves it to Deleted Items
        /// and removes it for good only when it is deleted from there.
        /// </summary>
        public void Delete()
        {
            var from = StoreImpl.Of(e);
            e.Remove();
            from.Write();
        }
    }

    internal class MailItemImpl : ItemImpl, MailItem { }
    internal class AppointmentItemImpl : ItemImpl, AppointmentItem { }
    internal class ContactItemImpl : ItemImpl, ContactItem { }
    internal class TaskItemImpl : ItemImpl, TaskItem { }
    internal class MeetingItemImpl : ItemImpl, MeetingItem { }
    internal class PostItemImpl : ItemImpl, PostItem { }
    internal class DistListItemImpl : ItemImpl, DistListItem { }
    internal class DocumentItemImpl : ItemImpl, DocumentItem { }
    internal class JournalItemImpl : ItemImpl, JournalItem { }
    internal class MobileItemImpl : ItemImpl, MobileItem { }
    internal class NoteItemImpl : ItemImpl, NoteItem { }
    internal class RemoteItemImpl : ItemImpl, RemoteItem { }
    internal class ReportItemImpl : ItemImpl, ReportItem { }
    internal class SharingItemImpl : ItemImpl, SharingItem { }
    internal class TaskRequestItemImpl : ItemImpl, TaskRequestItem { }
    internal class TaskRequestAcceptItemImpl : ItemImpl, TaskRequestAcceptItem { }
    internal class TaskRequestDeclineItemImpl : ItemImpl, TaskRequestDeclineItem { }
    internal class TaskRequestUpdateItemImpl : ItemImpl, TaskRequestUpdateItem { }

    // Reads and writes the <Property Name="schema name"> elements of a store, folder or address entry. The value's
    // type follows the proptag's last four hex digits: 0003 int, 0014 long, 000B bool, 0040 date, 0102 binary (hex
    // text), 101E/101F several strings (separated by ';'), else text.
    public class PropertyAccessor
    {
        readonly XElement owner;
        readonly bool wholeStore;
        internal PropertyAccessor(XElement owner, bool wholeStore) { this.owner = owner; this.wholeStore = wholeStore; }
        internal static XElement Property(string name, object value) { return new XElement("Property", new XAttribute("Name", name), value); }
        XElement Find(string name) { return owner.Elements("Property").FirstOrDefault(p => (string)p.Attribute("Name") == name); }
        static string Type(string name) { return name.Length < 4 ? "" : name.Substring(name.Length - 4).ToUpperInvariant(); }

        public object GetProperty(string SchemaName)
        {
            var property = Find(SchemaName);
            if (property != null)
            {
                var v = property.Value;
                switch (Type(SchemaName))
                {
                    case "0003": return int.Parse(v, CultureInfo.InvariantCulture);
                    case "0014": return long.Parse(v, CultureInfo.InvariantCulture);
                    case "000B": return bool.Parse(v);
                    case "0040": return DateTime.Parse(v, CultureInfo.InvariantCulture);
                    case "0102": return StringToBinary(v);
                    case "101E": case "101F": return v.Split(';').Cast<object>().ToArray();
                    default: return v;
                }
            }
            if (SchemaName.EndsWith("/0x0E080003", StringComparison.OrdinalIgnoreCase) || SchemaName.EndsWith("/0x0E080014", StringComparison.OrdinalIgnoreCase))
            {
                long size = (wholeStore ? owner.Descendants("Item") : owner.Elements("Item")).Sum(i => (long)((ItemImpl)ItemImpl.Wrap(i)).Size);
                return Type(SchemaName) == "0003" ? (object)(int)size : size;
            }
            throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
        }

        public void SetProperty(string SchemaName, object Value)
        {
            var v = Value is byte[] ? BinaryToString(Value) : Value is DateTime ? ((DateTime)Value).ToString("s") : Convert.ToString(Value, CultureInfo.InvariantCulture);
            var property = Find(SchemaName);
            if (property != null) property.Value = v; else owner.AddFirst(Property(SchemaName, v));
            StoreImpl.Of(owner).Write();
        }

        public string BinaryToString(object Value) { return BitConverter.ToString((byte[])Value).Replace("-", ""); }
        public object StringToBinary(string Value)
        {
            return Enumerable.Range(0, Value.Length / 2).Select(i => Convert.ToByte(Value.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
