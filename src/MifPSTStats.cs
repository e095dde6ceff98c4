/*
 * Carries a group number, a user name and the group's text, with the same defaults and plain
 * get/set behaviour as the PST detail record but without a path.
 */
namespace PST_Mover_for_Outlook
{
    /// <summary>
    /// Has no statistic fields of its own; only the three identifying values are kept.
    /// </summary>
    internal class MifPSTStats
    {
        private int groupNumber = 0;
        private string userName = "";
        private string groupMIFText = ""; //to document the whole group to get some context for any output.  Index 2

        public int GroupNumber
        {
            get
            {
                return groupNumber;
            }
            set
            {
                groupNumber = value;
            }
        }
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }
        public string GroupMIFText
        {
            get
            {
                return groupMIFText;
            }
            set
            {
                groupMIFText = value;
            }
        }
    }
}
