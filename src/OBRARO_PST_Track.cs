/*
 * Tracks the state of one PST file through discovery, processing, disconnection and deletion: its
 * path, owner addresses, item and folder counts, sizes, timestamps, file attributes, and exclusion
 * and repair flags. Most members are plain get/set properties, but a few setters have side
 * effects. Setting UserAccepted to "TRUE" also turns on OverrideExclusions, the first size given
 * to LastFileSize also fills InitialFileSize, and Notes appends rather than replaces. File
 * attributes go in through the write-only FAttributes and are turned into text by SetAttributeList
 * and into the Scannable flag by SetScannable, which the Scannable getter reruns on every read.
 * Two hash properties combine the file name with its last size, and the first size with the file
 * timestamp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PST_Mover_for_Outlook
{
    public class OBRARO_PST_Track
    {
        /// <summary>
        /// Mirrors the Windows file attribute bits as a uint so that bits absent from
        /// FileAttributes, such as Pinned, Unpinned and RecallOnDataAccess, can be tested by name.
        /// The U-prefixed members label the remaining high bits by their hex value;
        /// SetAttributeList still reports them when set.
        /// </summary>
        [Flags]
        public enum FileAttributesEx : uint
        {
            Readonly = 0x00000001u,
            Hidden = 0x00000002u,
            System = 0x00000004u,
            Directory = 0x00000010u,
            Archive = 0x00000020u,
            Device = 0x00000040u,
            Normal = 0x00000080u,
            Temporary = 0x00000100u,
            SparseFile = 0x00000200u,
            ReparsePoint = 0x00000400u,
            Compressed = 0x00000800u,
            Offline = 0x00001000u,
            NotContentIndexed = 0x00002000u,
            Encrypted = 0x00004000u,
            IntegrityStream = 0x00008000u,
            Virtual = 0x00010000u,
            NoScrubData = 0x00020000u,
            EA = 0x00040000u,
            Pinned = 0x00080000u,
            Unpinned = 0x00100000u,
            U200000 = 0x00200000u,
            RecallOnDataAccess = 0x00400000u,
            U800000 = 0x00800000u,
            U1000000 = 0x01000000u,
            U2000000 = 0x02000000u,
            U4000000 = 0x04000000u,
            U8000000 = 0x08000000u,
            U10000000 = 0x10000000u,
            U20000000 = 0x20000000u,
            U40000000 = 0x40000000u,
            U80000000 = 0x80000000u,
        }
        private string name = "";
        /// <summary>
        /// Starts as "NOT SET" rather than empty, so an untouched record differs from one
        /// explicitly given an empty string.
        /// </summary>
        private string userAccepted = "NOT SET";
        private String matchedEmail = "";

        private string connectionType = "";
        /// <summary>
        /// Filled only through the AddFoldertoList setter, one entry per set, with duplicates kept;
        /// nothing in this class clears it.
        /// </summary>
        private List<string> topFolders = new List<string>();
        private bool emailMatched;
        private bool processed;
        private int itemsDiscovered;
        private int ssnMessagesDiscovered;
        private int ccPatternMessagesDiscovered;
        /// <summary>
        /// The counts from here down are float although ItemsDiscovered is int, so ItemsToGo, which
        /// subtracts one from the other, yields a float.
        /// </summary>
        private float foldersDiscovered;
        private float itemsDiscoveredAfterProcessed;
        private float foldersDiscoveredAfterProcessed;
        private float itemsMoved;
        private float errorCount;
        private float itemsCopied;
        private bool connected;

        private bool disconnectReadable;
        private bool likelyCorrupted;
        private float disconnectedElementCount;
        private bool disconnectedElementCountReached;

        /// <summary>
        /// Holds the default DateTime until set, and SizeModifiedHash uses its text form either
        /// way.
        /// </summary>
        private DateTime fileTimeStamp;
        private bool excluded;
        private string excludedBy = "";

        /// <summary>
        /// Zero means no size recorded yet; the LastFileSize setter copies the first size it gets
        /// into this field while it is still zero.
        /// </summary>
        private long initialFileSize;
        private long lastFileSize;

        private string computer = "";
        private string loggedInUser = "";
        private string notes = "";
        private DateTime disconnectTimeStamp;

        private bool disconnected;

        private DateTime deleteTimeStamp;
        private string primarySMTP = "";
        private string primaryNonSMTP = "";
        private string primaryx500 = "";
        private bool deleted;

        /// <summary>
        /// Unlike the other strings this starts null; FileName catches the resulting failure and
        /// returns an empty string.
        /// </summary>
        private string path;
        private bool passwordProtected;
        private bool overrideExclusions;
        private string targetFolderPath = "";
        private string migrationType = "";

        private string fileAction = "";
        private bool fileActionCompleted;
        private bool roboInProcess;

        /// <summary>
        /// Starts with no bits set, which SetScannable treats as scannable and SetAttributeList
        /// turns into an empty list.
        /// </summary>
        private FileAttributes fileAttributes;
        private string attributeList = "";
        /// <summary>
        /// Recomputed from the attributes on every read of Scannable, so a value written through
        /// its setter is overwritten before it can be read back.
        /// </summary>
        private bool scannable;
        private bool repairAttempted;
        private bool repairSuccessful;

        public OBRARO_PST_Track()
        {
        }

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        public string UserAccepted
        {
            get
            {
                return userAccepted;
            }
            // Only the exact, case-sensitive string "TRUE" turns OverrideExclusions on; setting
            // any other value later does not turn it back off.
            set
            {
                userAccepted = value;
                if (value == "TRUE")
                {
                    overrideExclusions = true;
                }
            }
        }
        public string MatchedEmail
        {
            get
            {
                return matchedEmail;
            }
            set
            {
                matchedEmail = value;
            }
        }
        public bool EmailMatched
        {
            get
            {
                return emailMatched;
            }
            set
            {
                emailMatched = value;
            }
        }
        public bool Processed
        {
            get
            {
                return processed;
            }
            set
            {
                processed = value;
            }
        }
        public int ItemsDiscovered
        {
            get
            {
                return itemsDiscovered;
            }
            set
            {
                itemsDiscovered = value;
            }
        }
        public int SSNMessagesDiscovered
        {
            get
            {
                return ssnMessagesDiscovered;
            }
            set
            {
                ssnMessagesDiscovered = value;
            }
        }
        public int CCPatternMessagesDiscovered
        {
            get
            {
                return ccPatternMessagesDiscovered;
            }
            set
            {
                ccPatternMessagesDiscovered = value;
            }
        }
        public float FoldersDiscovered
        {
            get
            {
                return foldersDiscovered;
            }
            set
            {
                foldersDiscovered = value;
            }
        }
        public float ItemsDiscoveredAfterProcessed
        {
            get
            {
                return itemsDiscoveredAfterProcessed;
            }
            set
            {
                itemsDiscoveredAfterProcessed = value;
            }
        }
        public float FoldersDiscoveredAfterProcessed
        {
            get
            {
                return foldersDiscoveredAfterProcessed;
            }
            set
            {
                foldersDiscoveredAfterProcessed = value;
            }
        }
        public float ItemsMoved
        {
            get
            {
                return itemsMoved;
            }
            set
            {
                itemsMoved = value;
            }
        }
        public float ErrorCount
        {
            get
            {
                return errorCount;
            }
            set
            {
                errorCount = value;
            }
        }
        public float ItemsCopied
        {
            get
            {
                return itemsCopied;
            }
            set
            {
                itemsCopied = value;
            }
        }
        public string ConnectionType
        {
            get
            {
                return connectionType;
            }
            set
            {
                connectionType = value;
            }
        }
        public bool Connected
        {
            get
            {
                return connected;
            }
            set
            {
                connected = value;
            }
        }
        /// <summary>
        /// Discovered minus moved, e.g. 120 discovered and 45 moved gives 75; it goes negative if
        /// more items are moved than were counted.
        /// </summary>
        public float ItemsToGo
        {
            get
            {
                return itemsDiscovered - itemsMoved;
            }
        }
        /// <summary>
        /// Setting appends one folder name; getting returns all names in insertion order, each
        /// followed by CRLF, so "Inbox" then "Sent" reads back as "Inbox\r\nSent\r\n", and no names
        /// read back as "".
        /// </summary>
        public string AddFoldertoList
        {
            get
            {
                string folderList = "";
                if (topFolders.Count > 0)
                {
                    foreach (string folder in topFolders)
                    {
                        folderList = folderList + folder + "\r\n";
                    }
                }
                return folderList;

            }
            set
            {
                topFolders.Add(value);
            }
        }
        public bool DisconnectReadable
        {
            get
            {
                return disconnectReadable;
            }
            set
            {
                disconnectReadable = value;
            }
        }
        public bool LikelyCorrupted
        {
            get
            {
                return likelyCorrupted;
            }
            set
            {
                likelyCorrupted = value;
            }
        }
        public float DisconnectedElementCount
        {
            get
            {
                return disconnectedElementCount;
            }
            set
            {
                disconnectedElementCount = value;
            }
        }
        public bool DisconnectedElementCountReached
        {
            get
            {
                return disconnectedElementCountReached;
            }
            set
            {
                disconnectedElementCountReached = value;
            }
        }
        public DateTime FileTimeStamp
        {
            get
            {
                return fileTimeStamp;
            }
            set
            {
                fileTimeStamp = value;
            }
        }
        public bool Excluded
        {
            get
            {
                return excluded;
            }
            set
            {
                excluded = value;
            }
        }
        public string ExcludedBy
        {
            get
            {
                return excludedBy;
            }
            set
            {
                excludedBy = value;
            }
        }
        public long InitialFileSize
        {
            get
            {
                return initialFileSize;
            }
            set
            {
                initialFileSize = value;
            }
        }
        public long LastFileSize
        {
            get
            {
                return lastFileSize;
            }
            set
            {
                lastFileSize = value;

                // Setting 500 then 800 leaves the initial size 500 and the last 800. A first value
                // of 0 leaves the initial size at zero, so the next size set fills it instead.
                if (initialFileSize == 0)
                {
                    initialFileSize = value;
                }
            }
        }
        public string Computer
        {
            get
            {
                return computer;
            }
            set
            {
                computer = value;
            }
        }
        public string LoggedInUser
        {
            get
            {
                return loggedInUser;
            }
            set
            {
                loggedInUser = value;
            }
        }
        public string Notes
        {
            get
            {
                return notes;
            }
            set
            {
                // Setting goes through NotesUpdate, so Notes accumulates across calls and cannot
                // be cleared through this property.
                notes = NotesUpdate(notes, value);
            }
        }
        public string PrimarySMTP
        {
            get
            {
                return primarySMTP;
            }
            set
            {
                primarySMTP = value;
            }
        }
        public string PrimaryNonSMTP
        {
            get
            {
                return primaryNonSMTP;
            }
            set
            {
                primaryNonSMTP = value;
            }
        }
        public string Primaryx500
        {
            get
            {
                return primaryx500;
            }
            set
            {
                primaryx500 = value;
            }
        }
        public DateTime DisconnectTimeStamp
        {
            get
            {
                return disconnectTimeStamp;
            }
            set
            {
                disconnectTimeStamp = value;
            }
        }
        public bool Disconnected
        {
            get
            {
                return disconnected;
            }
            set
            {
                disconnected = value;
            }
        }
        public DateTime DeleteTimeStamp
        {
            get
            {
                return deleteTimeStamp;
            }
            set
            {
                deleteTimeStamp = value;
            }
        }
        public bool Deleted
        {
            get
            {
                return deleted;
            }
            set
            {
                deleted = value;
            }
        }
        public bool PasswordProtected
        {
            get
            {
                return passwordProtected;
            }
            set
            {
                passwordProtected = value;
            }
        }
        public bool OverrideExclusions
        {
            get
            {
                return overrideExclusions;
            }
            set
            {
                overrideExclusions = value;
            }
        }
        public string TargetFolderPath
        {
            get
            {
                return targetFolderPath;
            }
            set
            {
                targetFolderPath = value;
            }
        }
        public string MigrationType
        {
            get
            {
                return migrationType;
            }
            set
            {
                migrationType = value;
            }
        }
        public string FileAction
        {
            get
            {
                return fileAction;
            }
            set
            {
                fileAction = value;
            }
        }
        public bool FileActionCompleted
        {
            get
            {
                return fileActionCompleted;
            }
            set
            {
                fileActionCompleted = value;
            }
        }
        public bool RoboInProcess
        {
            get
            {
                return roboInProcess;
            }
            set
            {
                roboInProcess = value;
            }
        }
        /// <summary>
        /// XOR of the hash codes of the file name and the last size's decimal text. String hash
        /// codes are not guaranteed to match between processes, so compare these values only within
        /// one run.
        /// </summary>
        public int NameSizeHash
        {
            get
            {
                return GetHash(FileName(), lastFileSize.ToString());
            }
        }
        /// <summary>
        /// Uses InitialFileSize rather than LastFileSize, with the timestamp formatted by the
        /// current culture, so it reflects the file as first measured. An untouched record hashes
        /// the text "0" with the default DateTime's text.
        /// </summary>
        public int SizeModifiedHash
        {
            get
            {
                return GetHash(initialFileSize.ToString(), fileTimeStamp.ToString());
            }
        }
        /// <summary>
        /// Skips text already contained anywhere in the current notes (a case-sensitive substring
        /// test), takes the text as is when the notes are empty, and otherwise joins with " &amp;
        /// ". "moved" then "errors" gives "moved &amp; errors", and adding "moved" again changes
        /// nothing. An empty addText is always contained, so it also changes nothing; a null one
        /// makes Contains throw, and the catch returns the notes unchanged.
        /// </summary>
        private static string NotesUpdate(string current, string addText)
        {
            try
            {
                if (current.Contains(addText))
                {
                    return current;
                }
                if (current == "")
                {
                    current = addText;
                }
                else
                {
                    current = current + " & " + addText;
                }

                return current;
            }
            catch
            {
                return current;
            }
        }

        /// <summary>
        /// XOR is symmetric, so swapping the arguments gives the same value, and two equal strings
        /// cancel to 0. A null argument throws inside and is turned into 0 by the catch.
        /// </summary>
        private int GetHash(string a, string b)
        {
            try
            {
                return a.GetHashCode() ^ b.GetHashCode();
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Splits the path on backslashes and returns the last piece, so "C:\Mail\old.pst" gives
        /// "old.pst". A path with no backslash is returned whole, one ending in a backslash gives
        /// "", and a null path gives "" through the catch. Forward slashes are not treated as
        /// separators.
        /// </summary>
        public string FileName()
        {
            try
            {
                String[] substrings = Regex.Split(path, Regex.Escape("\\"));
                if (substrings.Count() > 1)
                {
                    return substrings.Last();
                }
                else
                {
                    return path;
                }
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Write-only. Set it before calling SetAttributeList or reading Scannable, since both work
        /// from this stored value and neither reads the file itself.
        /// </summary>
        public FileAttributes FAttributes
        {
            set
            {
                fileAttributes = value;
            }
        }
        public string AttributeList
        {
            get
            {
                return attributeList;
            }
            set
            {
                attributeList = value;
            }
        }
        /// <summary>
        /// Configures Attribute List based on File Attributes
        /// </summary>
        public void SetAttributeList()
        {
            try
            {
                List<string> attributeNames = new List<string>();
                // Walks every named member of the extended enum and keeps each one whose bit is
                // set, joined with hyphens in enum order: attributes 0x22 give "Hidden-Archive".
                // Bits that FileAttributes lacks, such as RecallOnDataAccess, are reported by name
                // as well.
                FileAttributesEx[] values = (FileAttributesEx[])Enum.GetValues(typeof(FileAttributesEx));
                foreach (FileAttributesEx value in values)
                {
                    try
                    {
                        if ((fileAttributes & (FileAttributes)value) == (FileAttributes)value)
                        {
                            attributeNames.Add(value.ToString());
                        }
                    }
                    catch
                    {
                    }
                }
                // No matching bits gives "", and any failure also resets the list to "" rather
                // than keeping an older value.
                if (attributeNames.Count >= 1)
                {
                    attributeList = String.Join("-", attributeNames.ToArray());
                }
                else
                {
                    attributeList = "";
                }

            }
            catch
            {
                attributeList = "";
            }

        }
        /// <summary>
        /// This sets the scannable status of the PST.  A PST in an offline directory or an OneDrive PST are not scannable.  
        /// </summary>
        public bool Scannable
        {
            get
            {
                SetScannable(); //so it is always updated
                return scannable;
            }
            set
            {
                // A value written here lasts only until the next read, because the getter
                // recomputes it from the attributes first.
                scannable = value;
            }
        }
        public bool RepairAttempted
        {
            get
            {
                return repairAttempted;
            }
            set
            {
                repairAttempted = value;
            }
        }
        public bool RepairSuccessful
        {
            get
            {
                return repairSuccessful;
            }
            set
            {
                repairSuccessful = value;
            }
        }
        public void SetScannable()
        {
            // The file counts as not scannable when any one of three bits is set:
            // RecallOnDataAccess (0x400000), Offline (0x1000) or Virtual (0x10000). For example
            // 0x400020 is not scannable, while 0x20 (Archive only) is.
            if (((fileAttributes & (FileAttributes)FileAttributesEx.RecallOnDataAccess) == (FileAttributes)FileAttributesEx.RecallOnDataAccess) || ((fileAttributes & FileAttributes.Offline) == FileAttributes.Offline) || ((fileAttributes & (FileAttributes)FileAttributesEx.Virtual) == (FileAttributes)FileAttributesEx.Virtual))
            {
                scannable = false;
                return;
            }
            scannable = true;
        }
    }
}
