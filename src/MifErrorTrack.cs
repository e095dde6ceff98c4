/*
 * Holds one error record tied to a numbered group and a user: a short message, a longer detail,
 * the group's text and a level. It is a plain property bag with no logic of its own. Every string
 * starts empty and both numbers start at zero, so an untouched record reads as level 0 in group 0.
 */
namespace PST_Mover_for_Outlook
{
    class MifErrorTrack
    {
        private int groupNumber = 0;
        private string userName = "";
        private string groupMIFText = "";
        private string errorMessage = "";
        private string errorDetail = "";
        private int errorLevel = 0; //0-No Error, 1=Info, 2=Failure (Ok but needs investigation), 3=Critical Failure (Manual Fix Required), 4-Error (failures that can be retried)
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
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
            }
        }
        public string ErrorDetail
        {
            get
            {
                return errorDetail;
            }
            set
            {
                errorDetail = value;
            }
        }
        /// <summary>
        /// The setter stores any int without checking it against the 0 to 4 scale noted on the
        /// field, so code that branches on this value must cope with numbers outside that scale.
        /// </summary>
        public int ErrorLevel
        {
            get
            {
                return errorLevel;
            }
            set
            {
                errorLevel = value;
            }
        }
    }
}
