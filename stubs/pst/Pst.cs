// Stand-in for the offline PST reader library "pst", which reads a PST file without Outlook. It reads a stand-in
// PST: a store file of stubs/Outlook (format in stubs/Outlook/StoreFile.cs). PSTFile(path).TopOfPST is the root
// folder; a message property is the item attribute of the same name without "PidTag"/"PidLid"
// (PidTagSenderEmailAddress: SenderEmailAddress), read as the UTF-16 text that a PST holds; one the item lacks has no value.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace pst
{
    public enum MAPIProperties { PidTagSubject, PidTagBody, PidTagSenderEmailAddress, PidTagReceivedByEmailAddress, PidTagEmailAddress, PidLidInternetAccountName }

    public class PSTFile
    {
        public PSTFile(string path) { TopOfPST = new Folder(XDocument.Load(path).Root); }
        public Folder TopOfPST { get; private set; }
    }

    public class Folder
    {
        readonly XElement e;
        internal Folder(XElement e) { this.e = e; }
        public string DisplayName { get { return (string)e.Attribute(e.Parent == null ? "DisplayName" : "Name"); } }
        public List<Folder> GetSubFolders() { return e.Elements("Folder").Select(f => new Folder(f)).ToList(); }
        public List<Message> GetMessagesList() { return e.Elements("Item").Select(i => new Message(i)).ToList(); }
    }

    public class Message
    {
        readonly XElement e;
        internal Message(XElement e) { this.e = e; }
        public ExchangeProperty? GetProperty(MAPIProperties property)
        {
            var a = e.Attribute(property.ToString().Substring(6));
            return a == null ? (ExchangeProperty?)null : new ExchangeProperty(new PropertyValue(Encoding.Unicode.GetBytes(a.Value)));
        }
    }

    public struct ExchangeProperty
    {
        internal ExchangeProperty(PropertyValue value) { Value = value; }
        public PropertyValue Value { get; private set; }
    }

    public class PropertyValue
    {
        readonly byte[] data;
        internal PropertyValue(byte[] data) { this.data = data; }
        public string ToUnicode() { return Encoding.Unicode.GetString(data); }
    }
}
