/*
 * Converts the application's data classes to and from XML strings with XmlSerializer.
 * SerializeObject takes any object. Each DeSerialize method builds a serializer for one fixed root
 * type, reads the string through a StringReader and casts the result, so the XML root has to match
 * that type. No method catches exceptions, so malformed or mismatched XML reaches the caller as an
 * InvalidOperationException from Deserialize.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;


namespace PST_Mover_for_Outlook
{
    class XML_Tasks
    {
        /// <summary>
        /// Uses the runtime type of o rather than T, so a derived instance is written with its own
        /// members. A null o throws at GetType.
        /// </summary>
        public string SerializeObject<T>(T o)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(o.GetType());
            StringWriter textWriter = new StringWriter();
            XmlWriter xmlWriter = XmlWriter.Create(textWriter);

            xmlSerializer.Serialize(xmlWriter, o);
            return textWriter.ToString();
        }


        /// <summary>
        /// Each DeSerialize method below repeats this pattern with its own root type. Members
        /// absent from the XML keep the defaults set by the type's constructor and initializers.
        /// </summary>
        public PSTFiles DeSerializePSTFiles(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(PSTFiles));
            StringReader textReader = new StringReader(xml);
            PSTFiles pstFiles = (PSTFiles)xmlSerializer.Deserialize(textReader);
            textReader.Close();
            return pstFiles;
        }

        public Stores DeSerializeStores(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Stores));
            StringReader textReader = new StringReader(xml);
            Stores storeList = (Stores)xmlSerializer.Deserialize(textReader);
            textReader.Close();
            return storeList;
        }
        /// <summary>
        /// The result type OBRARO_PST_Track_List, not the method name, decides which XML is
        /// accepted.
        /// </summary>
        public OBRARO_PST_Track_List DeSerializeLAEPSTTracking(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(OBRARO_PST_Track_List));
            StringReader textReader = new StringReader(xml);
            OBRARO_PST_Track_List tracking = (OBRARO_PST_Track_List)xmlSerializer.Deserialize(textReader);
            textReader.Close();
            return tracking;
        }
        public CopyStatusList DeSerializeOBRAROCopyStatus(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(CopyStatusList));
            StringReader textReader = new StringReader(xml);
            CopyStatusList copyStatus = (CopyStatusList)xmlSerializer.Deserialize(textReader);
            textReader.Close();
            return copyStatus;
        }
        public RelocatePST_List DeSerializeRelocatePST_List(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(RelocatePST_List));
            StringReader textReader = new StringReader(xml);
            RelocatePST_List relocateList = (RelocatePST_List)xmlSerializer.Deserialize(textReader);
            textReader.Close();
            return relocateList;
        }
        /// <summary>
        /// Only public read/write properties are filled. For example, ReadyForNewOutlook keeps "Not
        /// Evaluated" when its element is absent.
        /// </summary>
        public StatusMessage DeSerializeStatusMessage(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(StatusMessage));
            StringReader textReader = new StringReader(xml);
            StatusMessage statusMessage = (StatusMessage)xmlSerializer.Deserialize(textReader);
            textReader.Close();
            return statusMessage;
        }
        public ErrorTrack_List DeSerializeErrorTracking(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ErrorTrack_List));
            StringReader textReader = new StringReader(xml);
            ErrorTrack_List errorList = (ErrorTrack_List)xmlSerializer.Deserialize(textReader);
            textReader.Close();
            return errorList;
        }
        public NewOutlookIssue_List DeSerializeNewOutlookIssues(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(NewOutlookIssue_List));
            StringReader textReader = new StringReader(xml);
            NewOutlookIssue_List issueList = (NewOutlookIssue_List)xmlSerializer.Deserialize(textReader);
            textReader.Close();
            return issueList;
        }
        public OutlookAddin_List DeSerializeAddIns(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(OutlookAddin_List));
            StringReader textReader = new StringReader(xml);
            OutlookAddin_List addInList = (OutlookAddin_List)xmlSerializer.Deserialize(textReader);
            textReader.Close();
            return addInList;
        }
        public OutlookForm_List DeSerializeOutlookForms(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(OutlookForm_List));
            StringReader textReader = new StringReader(xml);
            OutlookForm_List outlookForms = (OutlookForm_List)xmlSerializer.Deserialize(textReader);
            textReader.Close();
            return outlookForms;
        }
    }
}
