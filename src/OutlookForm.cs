/*
 * Holds one form entry by name and type, plus a last-discovery time that stays at the default
 * DateTime until a caller sets it. The class has no logic of its own.
 */
using System;

namespace PST_Mover_for_Outlook
{
    public class OutlookForm
    {
        private string name = "";
        private string type = "";
        private DateTime lastDiscovery;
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
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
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
