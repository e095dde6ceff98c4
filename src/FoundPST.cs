/*
 * Plain data record for one PST file: its path, the address recorded as most used in it, its size,
 * and its creation, modification and last-access timestamps; each property stores and returns its
 * field with no validation.
 */
using System;

namespace PST_Mover_for_Outlook
{
    public class FoundPST
    {
        private string filePath = "";
        private string mostUsedEmail = "";
        /// <summary>
        /// No unit is enforced here; the size starts at 0 until assigned.
        /// </summary>
        private long size = 0;
        /// <summary>
        /// The three DateTime fields have no initializer, so each reads as DateTime.MinValue until
        /// set.
        /// </summary>
        private DateTime createdTimeStamp;
        private DateTime modifiedTimeStamp;
        private DateTime lastAccessTimeStamp;
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }
        public string MostUsedEmail
        {
            get
            {
                return mostUsedEmail;
            }
            set
            {
                mostUsedEmail = value;
            }
        }
        public long Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }
        public DateTime CreatedTimeStamp
        {
            get
            {
                return createdTimeStamp;
            }
            set
            {
                createdTimeStamp = value;
            }
        }
        public DateTime ModifiedTimeStamp
        {
            get
            {
                return modifiedTimeStamp;
            }
            set
            {
                modifiedTimeStamp = value;
            }
        }
        public DateTime LastAccessTimeStamp
        {
            get
            {
                return lastAccessTimeStamp;
            }
            set
            {
                lastAccessTimeStamp = value;
            }
        }
    }
}
