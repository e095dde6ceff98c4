/*
 * Defines the data classes for Outlook accounts, weekly allowed run windows, PST setting choices,
 * folder copy progress, grid rows and error records, plus two classes with behaviour.
 * AllowedRunTime turns text of the form day-HH:MM-HH:MM into one window through ProcessString, and
 * IsAllowed checks whether the current local time falls inside any window given for today. Diag
 * looks for running processes named outlook and reports the result through a ref flag. When that
 * lookup fails, it logs the error with Program.WriteLogEntry. Accounts, CopyStatusList and
 * ErrorTrack_List each hold one public list field of the matching item type.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PST_Mover_for_Outlook
{
    /// <summary>
    /// Holds descriptive strings for one account. None of the backing fields has an initializer, so
    /// every property reads null until it is set, and no setter checks its value.
    /// </summary>
    public class Account
    {
        public string Computer
        {
            get { return computer; }
            set { computer = value; }
        }

        public string AccountType
        {
            get { return accountType; }
            set { accountType = value; }
        }

        public string AutoDiscoverConnectionMode
        {
            get { return autoDiscoverConnectionMode; }
            set { autoDiscoverConnectionMode = value; }
        }

        public string CurrentUser
        {
            get { return currentUser; }
            set { currentUser = value; }
        }

        public string DeliveryStore
        {
            get { return deliveryStore; }
            set { deliveryStore = value; }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public string ExchangeConnectionMode
        {
            get { return exchangeConnectionMode; }
            set { exchangeConnectionMode = value; }
        }

        public string ExchangeMailboxServerName
        {
            get { return exchangeMailboxServerName; }
            set { exchangeMailboxServerName = value; }
        }
        public string ExchangeMailboxServerVersion
        {
            get { return exchangeMailboxServerVersion; }
            set { exchangeMailboxServerVersion = value; }
        }

        public string SmtpAddress
        {
            get { return smtpAddress; }
            set { smtpAddress = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        private string computer;
        private string accountType;
        private string autoDiscoverConnectionMode;
        private string currentUser;
        private string deliveryStore;
        private string displayName;
        private string exchangeConnectionMode;
        private string exchangeMailboxServerName;
        private string exchangeMailboxServerVersion;
        private string smtpAddress;
        private string userName; 
    }


    /// <summary>
    /// Unlike CopyStatusList and ErrorTrack_List, this list has no initializer, so it is null until
    /// assigned and calling Add on a fresh instance throws.
    /// </summary>
    public class Accounts
    {
        public List<Account> accounts;
    }

    /// <summary>
    /// Describes one weekly window as a day name plus start and end hour and minute. A fresh
    /// instance has an empty day and all times at zero.
    /// </summary>
    public class AllowedRunTime
    {
        private string allowedDay = "";
        private int allowedStartHour, allowedEndHour, allowedStartMinute, allowedEndMinute;
        public string AllowedDay
        {
            get { return allowedDay; }
            set { allowedDay = value; }

        }
        public int AllowedStartHour
        {
            get { return allowedStartHour; }
            set { allowedStartHour = value; }

        }
        public int AllowedEndHour
        {
            get { return allowedEndHour; }
            set { allowedEndHour = value; }

        }
        public int AllowedStartMinute
        {
            get { return allowedStartMinute; }
            set { allowedStartMinute = value; }

        }
        public int AllowedEndMinute
        {
            get { return allowedEndMinute; }
            set { allowedEndMinute = value; }

        }
       
        /// <summary>
        /// Uses only the list passed in, not this instance's own fields, so any instance can check
        /// a whole schedule. It keeps entries whose day name matches DateTime.Now.DayOfWeek in any
        /// letter case, for example "monday" against Monday, then returns true on the first window
        /// that holds the current time. Any exception ends the whole check with false, including a
        /// null list or an entry with a null AllowedDay.
        /// </summary>
        public bool IsAllowed(List<AllowedRunTime> allowedList)
        {
            try
            {
                TimeSpan currentTime = DateTime.Now.TimeOfDay;
                List<AllowedRunTime> todaysRunTimes = allowedList.Where(a => a.AllowedDay.ToUpper() == DateTime.Now.DayOfWeek.ToString().ToUpper()).ToList();
                if (todaysRunTimes!=null)
                {
                    
                    foreach (AllowedRunTime runTime in todaysRunTimes)
                    {
                        // Both bounds are exclusive. For a 09:00-17:00 window, 09:00:00 exactly
                        // gives false and 09:00:01 gives true. An end of 24:00 builds a one-day
                        // TimeSpan, which is above every time of day, so the window runs to
                        // midnight. A window written across midnight, such as 22:00-02:00, has its
                        // start after its end and never matches.
                        TimeSpan startTime = new TimeSpan(runTime.allowedStartHour, runTime.allowedStartMinute, 0);
                        TimeSpan endTime = new TimeSpan(runTime.allowedEndHour, runTime.allowedEndMinute, 0);
                        if (currentTime > startTime && currentTime<endTime)
                            return true;
                    }
                    return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Parses text such as "Monday-08:30-17:45". Splitting on "-" gives Monday, 08:30 and
        /// 17:45, and splitting each time on ":" sets the hours to 8 and 17 and the minutes to 30
        /// and 45. The guard only checks that a dash and a colon appear somewhere. A missing
        /// segment throws IndexOutOfRangeException, a non-numeric part throws FormatException, and
        /// any fields assigned before the failure keep their new values. Extra dash-separated
        /// segments are ignored, and the day name is stored as given.
        /// </summary>
        public void ProcessString(string text)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(text, "-") && System.Text.RegularExpressions.Regex.IsMatch(text, ":"))
            {
                string[] allowedTime = System.Text.RegularExpressions.Regex.Split(text, "-");

                this.allowedDay = allowedTime[0];
                string[] startTime = System.Text.RegularExpressions.Regex.Split(allowedTime[1], ":");
                this.allowedStartHour = Int32.Parse(startTime[0]);
                this.allowedStartMinute = Int32.Parse(startTime[1]);
                string[] endTime = System.Text.RegularExpressions.Regex.Split(allowedTime[2], ":");
                this.allowedEndHour = Int32.Parse(endTime[0]);
                this.allowedEndMinute = Int32.Parse(endTime[1]);
            }
            else
            {
                // Reached when the text lacks either separator. No field has been changed at this
                // point.
                throw new System.Exception("Unable to process string for an allowed time.");
            }
        }
    }

    /// <summary>
    /// Tracks a user's choice for one PST path and its target folder. UserAccepted starts as the
    /// literal "NOT SET", IsNew as true and HasUpdates as false, so callers can tell an untouched
    /// item from one that has been decided.
    /// </summary>
    class ChangePSTSettingItem
    {
        private string path = "";
        private string userAccepted = "NOT SET";
        private string targetFolderPath = "";
        private bool hasUpdates = false;
        private bool isNew = true;

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public string UserAccepted
        {
            get { return userAccepted; }
            set { userAccepted = value; }
        }

        public string TargetFolderPath
        {
            get { return targetFolderPath; }
            set { targetFolderPath = value; }
        }

        public bool HasUpdates
        {
            get { return hasUpdates; }
            set { hasUpdates = value; }
        }

        public bool IsNew
        {
            get { return isNew; }
            set { isNew = value; }
        }
    }

    /// <summary>
    /// Records progress for copying one source folder of a PST file to a destination folder: item
    /// totals on both sides, how many items were copied, the last index reached, and two completion
    /// flags. All counts start at zero and all paths start empty.
    /// </summary>
    public class CopyStatus
    {
        private string pstFilePath = "";
        private string sourceFolderPath = "";
        private string destinationFolderPath = "";
        private bool completed = false;
        private bool processedThrough = false;
        private int lastIndex = 0;
        private int sourceTotalItems = 0;
        private int destinationTotalItems = 0;
        private int copiedCount = 0;

        public bool Completed
        {
            get { return completed; }
            set { completed = value; }
        }
        public bool ProcessedThrough
        {
            get { return processedThrough; }
            set { processedThrough = value; }
        }
        public string PSTFilePath
        {
            get { return pstFilePath; }
            set { pstFilePath = value; }
        }
        public string SourceFolderPath
        {
            get { return sourceFolderPath; }
            set { sourceFolderPath = value; }
        }
        public string DestinationFolderPath
        {
            get { return destinationFolderPath; }
            set { destinationFolderPath = value; }
        }
        public int LastIndex
        {
            get { return lastIndex; }
            set { lastIndex = value; }
        }
        public int SourceTotalItems
        {
            get { return sourceTotalItems; }
            set { sourceTotalItems = value; }
        }
        public int DestinationTotalItems
        {
            get { return destinationTotalItems; }
            set { destinationTotalItems = value; }
        }
        public int CopiedCount
        {
            get { return copiedCount; }
            set { copiedCount = value; }
        }
        /// <summary>
        /// True when the destination total equals the last index. For example, 120 and 120 gives
        /// true and 120 and 119 gives false. A fresh instance has both at zero and so also reads
        /// true.
        /// </summary>
        public bool CheckLastIndex
        {
            get
            {
                if (destinationTotalItems == lastIndex)
                    return true;
                return false;
            }
        }
    }

    /// <summary>
    /// Starts with an empty list, so items can be added right away without a null check.
    /// </summary>
    public class CopyStatusList
    {
        public List<CopyStatus> statusList = new List<CopyStatus>();
    }

    /// <summary>
    /// Holds the state shown for one PST entry. All status flags start false except IsNew, which
    /// starts true. UserAccepted starts as "NOT SET", and the text fields start empty rather than
    /// null.
    /// </summary>
    class DetailGridItem
    {
        private bool hasUpdates = false;
        private bool isNew = true;
        private string excludedBy = "";
        private string path = "";
        private string name = "";
        private bool processed = false;
        private bool disconnected = false;
        private bool deleted = false;
        private bool detachCompleted = false;
        private bool moveCompleted = false;
        private bool reAttachedCompleted = false;
        private string relocationStatus = "";
        private string connectionType = "";
        private float initialFileSize = 0;
        private bool excluded = false;
        private string userAccepted = "NOT SET";
        private bool passwordProtected = false;
        private string matchedEmail = "";
        private string primaryNonSMTP = "";


        public bool HasUpdates
        {
            get { return hasUpdates; }
            set { hasUpdates = value; }
        }

        public bool IsNew
        {
            get { return isNew; }
            set { isNew = value; }
        }

        public string ExcludedBy
        {
            get { return excludedBy; }
            set { excludedBy = value; }
        }
        public string Path
        {
            get { return path; }
            set { path = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public bool Processed
        {
            get { return processed; }
            set { processed = value; }
        }
        public bool Disconnected
        {
            get { return disconnected; }
            set { disconnected = value; }
        }
        public bool Deleted
        {
            get { return deleted; }
            set { deleted = value; }
        }

        public bool DetachCompleted
        {
            get { return detachCompleted; }
            set { detachCompleted = value; }
        }

        public bool MoveCompleted
        {
            get { return moveCompleted; }
            set { moveCompleted = value; }
        }

        public bool ReAttachedCompleted
        {
            get { return reAttachedCompleted; }
            set { reAttachedCompleted = value; }
        }

        public string RelocationStatus
        {
            get { return relocationStatus; }
            set { relocationStatus = value; }
        }

        public string ConnectionType
        {
            get { return connectionType; }
            set { connectionType = value; }
        }
        public float InitialFileSize
        {
            get { return initialFileSize; }
            set { initialFileSize = value; }
        }
        public bool Excluded
        {
            get { return excluded; }
            set { excluded = value; }
        }

        public string UserAccepted
        {
            get { return userAccepted; }
            set { userAccepted = value; }
        }

        public bool PasswordProtected
        {
            get { return passwordProtected; }
            set { passwordProtected = value; }
        }
        public string MatchedEmail
        {
            get { return matchedEmail; }
            set { matchedEmail = value; }
        }
        public string PrimaryNonSMTP
        {
            get { return primaryNonSMTP; }
            set { primaryNonSMTP = value; }
        }
    }

    /// <summary>
    /// Dispose(bool) only records that disposal happened. Repeat calls change nothing, and no
    /// resource is released by it.
    /// </summary>
    public class Diag : IDisposable
    {
        private bool disposedValue;
        System.Diagnostics.Process[] outlookProcesses;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Returns its answer through the ref parameter instead of a return value. The array of
        /// matches is kept in a field and replaced on each call. A failed lookup is logged and
        /// reported as not found, so callers cannot tell an error apart from Outlook not running.
        /// </summary>
        public void OutlookFound(ref bool found)
        {
            try
            {
                // GetProcessesByName takes the name without the .exe extension and returns an
                // empty array when nothing matches. In that case the length test sets found to
                // false.
                outlookProcesses = System.Diagnostics.Process.GetProcessesByName("outlook");

                if (outlookProcesses != null && outlookProcesses.Length != 0)
                {
                    found = true;
                }
                else
                {
                    found = false;
                }
            }
            catch (Exception ex)
            {
                Program.WriteLogEntry(Program.logFilePath, "Error checking for Outlook process.", ex.Message, 5);
                found = false;
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
    
    /// <summary>
    /// Records one error message and its detail, together with the computer, the logged-in user, a
    /// process count and an error level. The strings start empty and the two numbers start at zero.
    /// </summary>
    public class ErrorTrack
    {
        private string errorMessage = "";
        private string errorDetail = "";
        private string computer = "";
        private string loggedInUser = "";
        private int currentProcessCount;
        private int errorLevel;

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }
        public string ErrorDetail
        {
            get { return errorDetail; }
            set { errorDetail = value; }
        }
        public int CurrentProcessCount
        {
            get { return currentProcessCount; }
            set { currentProcessCount = value; }
        }
        public int ErrorLevel
        {
            get { return errorLevel; }
            set { errorLevel = value; }
        }
        public string Computer
        {
            get { return computer; }
            set { computer = value; }
        }
        public string LoggedInUser
        {
            get { return loggedInUser; }
            set { loggedInUser = value; }
        }
    }

    /// <summary>
    /// Starts with an empty list, so records can be added right away without a null check.
    /// </summary>
    public class ErrorTrack_List
    {
        public List<ErrorTrack> errorList = new List<ErrorTrack>();
    }
}
