// Stand-in for Outlook's running application and its mail profile: new Application() loads the profile file
// named by the environment variable OUTLOOK_PROFILE (none: an empty profile). As Outlook runs once per user,
// every Application of a process shares one session; a profile at another path is loaded afresh.
//
//   <Profile Name="Outlook" CurrentFolder="\\user@contoso.com\Inbox">
//     <Account SmtpAddress="user@contoso.com" DeliveryStore="mailbox.ost" CurrentUser="/o=ExchangeLabs/ou=.../cn=Recipients/cn=user">
//       <AutoDiscoverXml><![CDATA[<Autodiscover>...</Autodiscover>]]></AutoDiscoverXml>
//       <Property Name="http://schemas.microsoft.com/mapi/proptag/0x800F101F">SMTP:user@contoso.com;smtp:jane@contoso.com</Property>
//     </Account>
//     <COMAddIn Description="Sample Add-in" ProgId="Sample.Addin" Guid="{...}" Connect="true" />
//     <Store Path="mailbox.ost" />
//     <Store Path="Personal.pst" />
//   </Profile>
//
// Name: the profile's name (default Outlook). Store: a store file open in Outlook (StoreFile.cs), in the order of
// Session.Stores; a relative Path is taken from the profile's folder. AddStore and RemoveStore rewrite the profile.
// Account: DeliveryStore is the Path of its mailbox store; CurrentUser the user's address (default SmtpAddress),
// whose address entry has the account's <Property> values (e.g. the proxy addresses). CurrentFolder: the
// FullFolderPath of the folder selected in Outlook (ActiveExplorer; default: the first store's root folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        static NameSpace running;

        static Application() { ComRelease.Install(); }

        public Application()
        {
            var path = Environment.GetEnvironmentVariable("OUTLOOK_PROFILE");
            path = string.IsNullOrEmpty(path) ? null : Path.GetFullPath(path);
            if (running == null || running.ProfilePath != path) running = new NameSpace(path);
            Session = running;
        }

        public NameSpace Session { get; private set; }
        public string Version { get { return "16.0.0.0"; } }
        public Core.COMAddIns COMAddIns { get { return new Core.COMAddIns(Session.Profile.Root.Elements("COMAddIn")); } }

        public Explorer ActiveExplorer()
        {
            var selected = (string)Session.Profile.Root.Attribute("CurrentFolder");
            var roots = Session.StoreList.Select(s => s.GetRootFolder()).ToList();
            Func<MAPIFolder, MAPIFolder> find = null;
            find = f => f.FullFolderPath == selected ? f : f.Folders.Cast<MAPIFolder>().Select(find).FirstOrDefault(x => x != null);
            var folder = selected == null ? roots.FirstOrDefault() : roots.Select(find).FirstOrDefault(x => x != null);
            return folder == null ? null : new Explorer(folder);
        }
    }

    public class NameSpace
    {
        internal readonly string ProfilePath;
        internal readonly XDocument Profile;
        internal readonly List<StoreImpl> StoreList = new List<StoreImpl>();
        readonly List<Account> accounts;

        internal NameSpace(string profilePath)
        {
            ProfilePath = profilePath;
            Profile = profilePath == null ? new XDocument(new XElement("Profile")) : XDocument.Load(profilePath);
            foreach (var s in Profile.Root.Elements("Store")) StoreList.Add(new StoreImpl(FullPath((string)s.Attribute("Path")), this));
            accounts = Profile.Root.Elements("Account").Select(a => (Account)new AccountImpl(a, this)).ToList();
        }

        internal string FullPath(string path)
        {
            return Path.GetFullPath(ProfilePath == null ? path : Path.Combine(Path.GetDirectoryName(ProfilePath), path));
        }

        void WriteProfile() { if (ProfilePath != null) Profile.Save(ProfilePath); }

        public string CurrentProfileName { get { return (string)Profile.Root.Attribute("Name") ?? "Outlook"; } }
        public Stores Stores { get { return new Stores(StoreList); } }
        public Accounts Accounts { get { return new Accounts(accounts); } }

        // Opens a store file (a new empty one when missing, as Outlook creates a PST); one already open is left as it is.
        public void AddStore(object Store)
        {
            var path = Path.GetFullPath((string)Store);
            if (StoreList.Any(s => string.Equals(s.Path, path, StringComparison.OrdinalIgnoreCase))) return;
            StoreList.Add(new StoreImpl(path, this));
            Profile.Root.Add(new XElement("Store", new XAttribute("Path", path)));
            WriteProfile();
        }

        // Closes the store whose root folder is given.
        public void RemoveStore(MAPIFolder Folder)
        {
            var store = StoreList.First(s => s.Doc.Root == ((FolderImpl)Folder).E);
            StoreList.Remove(store);
            Profile.Root.Elements("Store").Where(s => FullPath((string)s.Attribute("Path")) == store.Path).Remove();
            WriteProfile();
        }
    }

    internal class AccountImpl : Account
    {
        readonly XElement e;
        readonly NameSpace session;
        internal AccountImpl(XElement e, NameSpace session) { this.e = e; this.session = session; }
        public string SmtpAddress { get { return (string)e.Attribute("SmtpAddress") ?? ""; } }
        public string AutoDiscoverXml { get { return (string)e.Element("AutoDiscoverXml"); } }
        public Store DeliveryStore { get { return session.StoreList.FirstOrDefault(s => e.Attribute("DeliveryStore") != null && s.Path == session.FullPath((string)e.Attribute("DeliveryStore"))); } }
        public Recipient CurrentUser { get { return new Recipient((string)e.Attribute("CurrentUser") ?? SmtpAddress, e); } }
    }
}

namespace Microsoft.Office.Core
{
    // Outlook's COM add-ins (Application.COMAddIns; in Outlook this type comes from the Office core library).
    public class COMAddIns
    {
        readonly List<COMAddIn> list;
        internal COMAddIns(IEnumerable<XElement> addIns) { list = addIns.Select(a => new COMAddIn(a)).ToList(); }
        public int Count { get { return list.Count; } }
        public COMAddIn Item(ref object Index) { return list[(int)Index - 1]; }
    }

    public class COMAddIn
    {
        readonly XElement e;
        internal COMAddIn(XElement e) { this.e = e; }
        public string Description { get { return (string)e.Attribute("Description") ?? ""; } }
        public string ProgId { get { return (string)e.Attribute("ProgId") ?? ""; } }
        public string Guid { get { return (string)e.Attribute("Guid") ?? ""; } }
        public bool Connect { get { return (bool?)e.Attribute("Connect") ?? false; } }
    }
}
