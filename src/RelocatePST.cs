/*
 * Holds the state of one PST relocation: source and destination paths plus one flag per step of
 * the move, all false or empty by default and freely settable. RelocatePST_List gathers these
 * records and is the type that XML_Tasks.DeSerializeRelocatePST_List reads back from XML.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace PST_Mover_for_Outlook
{
    public class RelocatePST
    {
        private bool foundAttached = false;
        public bool FoundAttached
        {
            get { return foundAttached; }
            set { foundAttached = value; }
        }
        private bool detachCompleted = false;
        public bool DetachCompleted
        {
            get { return detachCompleted; }
            set { detachCompleted = value; }
        }
        private bool moveCompleted = false;
        public bool MoveCompleted
        {
            get { return moveCompleted; }
            set { moveCompleted = value; }
        }
        private bool trackingUpdated = false;
        public bool TrackingUpdated
        {
            get { return trackingUpdated; }
            set { trackingUpdated = value; }
        }
        private bool reAttachedCompleted = false;
        public bool ReAttachedCompleted
        {
            get { return reAttachedCompleted; }
            set { reAttachedCompleted = value; }
        }
        private string sourcePath = "";
        public string SourcePath
        {
            get { return sourcePath; }
            set { sourcePath = value; }
        }
        private string destinationPath = "";
        public string DestinationPath
        {
            get { return destinationPath; }
            set { destinationPath = value; }
        }
        private bool driveCheck = false;
        public bool DriveCheck
        {
            get { return driveCheck; }
            set { driveCheck = value; }
        }
    }
    public class RelocatePST_List
    {
        /// <summary>
        /// A public field initialised to an empty list, so items can be added to a new instance
        /// right away. XmlSerializer treats it as a serializable member.
        /// </summary>
        public List<RelocatePST> relocatePSTs = new List<RelocatePST>();
    }
}
