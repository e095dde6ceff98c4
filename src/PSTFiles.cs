/*
 * Represents files by path, each with disconnect and delete timestamps and deleted and move flags,
 * and gathers them in a public list that starts empty.
 */
using System;
using System.Collections.Generic;

namespace PST_Mover_for_Outlook
{
    // Extended Classes
    public class LAEPSTFile
    {
        private string path;
        /// <summary>
        /// Unset timestamps hold DateTime.MinValue, and unset flags are false.
        /// </summary>
        private DateTime disconnectTimeStamp;
        private DateTime deleteTimeStamp;
        private Boolean deleted;
        private Boolean fileMove;

        public string Path { get => path; set => path = value; }
        public DateTime DisconnectTimeStamp { get => disconnectTimeStamp; set => disconnectTimeStamp = value; }
        public DateTime DeleteTimeStamp { get => deleteTimeStamp; set => deleteTimeStamp = value; }
        public bool Deleted { get => deleted; set => deleted = value; }
        public bool FileMove { get => fileMove; set => fileMove = value; }
    }
    public class PSTFiles
    {
        /// <summary>
        /// Created along with the object, so it is never null until reassigned. The field is not
        /// readonly, so it can be reassigned.
        /// </summary>
        public List<LAEPSTFile> pstFiles = new List<LAEPSTFile>();
    }
}
