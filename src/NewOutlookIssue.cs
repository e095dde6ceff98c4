/*
 * Describes one finding for a computer and its logged-in user: a name, a type and free-text notes,
 * all plain strings that start empty. A second class wraps a public list of these findings, and
 * callers add to and read that list field directly.
 */
using System.Collections.Generic;

namespace PST_Mover_for_Outlook
{
    public class NewOutlookIssue
    {
        private string computer = "";
        private string loggedInUser = "";
        private string name = "";
        private string type = "";
        private string notes = "";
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

        /// <summary>
        /// Unlike the Notes property on the PST tracking class, this setter replaces the old text
        /// rather than appending to it.
        /// </summary>
        public string Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
            }
        }
    }
    public class NewOutlookIssue_List
    {
        /// <summary>
        /// Initialised where it is declared, so a new wrapper starts with an empty, non-null list.
        /// </summary>
        public List<NewOutlookIssue> obraroNewOutlookIssues = new List<NewOutlookIssue>();
    }
}
