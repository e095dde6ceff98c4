/*
 * Holds one add-in entry: whether it connects, a description, two identifier strings and when it
 * was last discovered. All members are plain get/set properties. Strings start empty, Connect
 * starts false and LastDiscovery holds the default DateTime until set.
 */
using System;

namespace PST_Mover_for_Outlook
{
    public class OutlookAddin
    {
        private bool connect = false;
        private string description = "";
        private string guid = "";
        private string progid = "";
        private DateTime lastDiscovery;
        public bool Connect
        {
            get
            {
                return connect;
            }
            set
            {
                connect = value;
            }
        }
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        /// <summary>
        /// Kept as a string and never parsed, so any text is accepted, including an empty one.
        /// </summary>
        public string Guid
        {
            get
            {
                return guid;
            }
            set
            {
                guid = value;
            }
        }
        public string Progid
        {
            get
            {
                return progid;
            }
            set
            {
                progid = value;
            }
        }
        public DateTime LastDiscovery
        {
            get
            {
                return lastDiscovery;
            }
            set
            {
                lastDiscovery = value;
            }
        }
    }
}
