/*
 * Carries one user's status report: identity and machine details, Outlook profile facts, folder
 * and item counts, timing, readiness notes, and the audit, migration and removal states plus a
 * quota state. XML_Tasks.DeSerializeStatusMessage rebuilds it through its public read/write
 * properties. The Update methods move one stage state toward a requested value; a reported
 * critical error sets Error and a matching LastStatus. NewOutlookAvailable derives a yes/no answer
 * from OutlookVersion.
 */
using System;
using System.Linq;

namespace PST_Mover_for_Outlook
{
    public class StatusMessage
    {
        private string topIPv4 = "";
        private string userPrincipalName = "";
        private string activeDirectorySite = "";
        private string userName = "";
        private string computerName = "";
        /// <summary>
        /// These four strings have no initializer and stay null until set. NewOutlookAvailable
        /// returns false while outlookVersion is null.
        /// </summary>
        private string defaultProfileName;
        private string outlookVersion;
        private string email;
        private string migrationType;
        private string lastStatus = "";
        private string scanPSTPath = "";
        private int errorCount = 0;
        private float itemCount = 0;
        private float totalFolderCount = 0;
        private float totalItemCount = 0;
        private float folderCount = 0;
        /// <summary>
        /// Plain DateTime values with no check that end follows start. Unset, they hold
        /// DateTime.MinValue.
        /// </summary>
        private DateTime start;
        private DateTime end;
        private bool fileSystemSearchCompleted;
        private bool processedThrough;
        private DateTime firstProcessCompletion;
        private State auditState;
        private State migrationState;
        private State removalState;
        private QuotaState quotaState;
        private bool licenseStatus;
        /// <summary>
        /// A text value rather than a flag; it reads "Not Evaluated" until a caller writes a
        /// result.
        /// </summary>
        private string readyForNewOutlook = "Not Evaluated";
        private string readyForNewOutlookReasons = "";
        private int customFormCount = 0;
        private int addInIssueCount = 0;
        private int pstsWithCCInfo = 0;
        private int pstsWithSSNInfo = 0;



        public string DefaultProfileName { get { return defaultProfileName; } set { defaultProfileName = value; } }
        public string OutlookVersion { get { return outlookVersion; } set { outlookVersion = value; } }
        public string Email { get { return email; } set { email = value; } }
        public string MigrationType { get { return migrationType; } set { migrationType = value; } }
        public int ErrorCount { get { return errorCount; } set { errorCount = value; } }
        public float ItemCount { get { return itemCount; } set { itemCount = value; } }
        public float TotalFolderCount { get { return totalFolderCount; } set { totalFolderCount = value; } }
        public float TotalItemCount { get { return totalItemCount; } set { totalItemCount = value; } }
        public float FolderCount { get { return folderCount; } set { folderCount = value; } }

        public DateTime Start
        {
            get
            {
                return start;
            }
            set
            {
                start = value;
            }
        }
        public DateTime End
        {
            get
            {
                return end;
            }
            set
            {
                end = value;
            }
        }

        public bool FileSystemSearchCompleted
        {
            get { return fileSystemSearchCompleted; }
            set { fileSystemSearchCompleted = value; }
        }

        public bool ProcessedThrough
        {
            get { return processedThrough; }
            set { processedThrough = value; }
        }

        public DateTime FirstProcessCompletion
        {
            get { return firstProcessCompletion; }
            set { firstProcessCompletion = value; }
        }

        public string TopIPv4 { get { return topIPv4; } set { topIPv4 = value; } }
        public string UserPrincipalName { get { return userPrincipalName; } set { userPrincipalName = value; } }
        public string ActiveDirectorySite { get { return activeDirectorySite; } set { activeDirectorySite = value; } }
        public string UserName { get { return userName; } set { userName = value; } }
        public string ComputerName { get { return computerName; } set { computerName = value; } }
        public string LastStatus { get { return lastStatus; } set { lastStatus = value; } }

        #region State
        public State AuditState { get { return auditState; } set { auditState = value; } }
        public State MigrationState { get { return migrationState; } set { migrationState = value; } }
        public State RemovalState { get { return removalState; } set { removalState = value; } }
        #endregion

        /// <summary>
        /// A property named QuotaState would clash with the nested enum of the same name in this
        /// class.
        /// </summary>
        public QuotaState Quota_State { get { return quotaState; } set { quotaState = value; } }
        public bool LicenseStatus { get { return licenseStatus; } set { licenseStatus = value; } }
        public string ScanPSTPath { get { return scanPSTPath; } set { scanPSTPath = value; } }
        public string ReadyForNewOutlook { get { return readyForNewOutlook; } set { readyForNewOutlook = value; } }
        public string ReadyForNewOutlookReasons { get { return readyForNewOutlookReasons; } set { readyForNewOutlookReasons = value; } }
        public int CustomFormCount { get { return customFormCount; } set { customFormCount = value; } }
        public int AddInIssueCount { get { return addInIssueCount; } set { addInIssueCount = value; } }
        public int PstsWithCCInfo { get { return pstsWithCCInfo; } set { pstsWithCCInfo = value; } }
        public int PstsWithSSNInfo { get { return pstsWithSSNInfo; } set { pstsWithSSNInfo = value; } }


        /// <summary>
        /// Used by all three stage states. An unset State field holds Not_Started, the first
        /// member, with value 0.
        /// </summary>
        public enum State
        {
            Not_Started,
            In_Progress,
            Completed,
            Error,
            Waiting
        }
        public enum QuotaState
        {
            Not_Evaluated,
            Under_Quota,
            Over_Quota,
            Error
        }

        /// <summary>
        /// Splits outlookVersion on a literal dot and needs part 0 to be at least 16 and part 3 to
        /// be at least 16731. For example, "16.0.1.16731" passes and "16.0.17029.16500" fails.
        /// "15.0.4569.1506" fails on the major part, and &amp;&amp; skips the fourth part. A
        /// version with fewer than four parts, a non-numeric part or a null value throws, and the
        /// catch turns that into false.
        /// </summary>
        public bool NewOutlookAvailable()
        {
            try
            {
                if (outlookVersion.Contains("."))
                {
                    string[] versionParts = System.Text.RegularExpressions.Regex.Split(outlookVersion, System.Text.RegularExpressions.Regex.Escape("."));
                    if (int.Parse(versionParts[0]) >= 16 && int.Parse(versionParts[3]) >= 16731)
                    {
                        return true;
                    }
                }
                else
                {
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
        /// Only Completed and In_Progress requests act; any other requested state changes nothing.
        /// Without a critical error, Completed applies only when connectedToOutlook contains "Yes",
        /// so it must not be null on that path. In_Progress never overwrites Completed, but it does
        /// replace Error.
        /// </summary>
        public void UpdateAuditState(string connectedToOutlook, bool criticalErrorFound, State requestedState)
        {
            switch (requestedState)
            {
                case State.Completed:
                    if (criticalErrorFound)
                    {
                        auditState = State.Error;
                        lastStatus = "Error in Audit";
                    }
                    else
                    {
                        //completed
                        if (connectedToOutlook.Contains("Yes") && !criticalErrorFound)
                        {
                            auditState = State.Completed;
                        }
                    }
                    break;
                case State.In_Progress:

                    if (criticalErrorFound)
                    {
                        auditState = State.Error;
                        lastStatus = "Error in Audit";
                    }
                    else
                    {
                        if (!criticalErrorFound & !(auditState == State.Completed))
                        {
                            auditState = State.In_Progress;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Completed needs disconnectedCount &gt; 0 and deletedCount &gt; 0. With disconnections
        /// but no deletions the state stays as it was, and with disconnectedCount 0 it resets to
        /// Not_Started. In_Progress and Waiting apply only when disconnectedCount &gt; 0 and the
        /// state is not Completed. For example, a state of Waiting followed by an In_Progress
        /// request with 3 disconnected gives In_Progress.
        /// </summary>
        public void UpdateRemovalState(bool criticalErrorFound, State requestedState, int disconnectedCount, int deletedCount)
        {
            switch (requestedState)
            {
                case State.Completed:
                    if (criticalErrorFound)
                    {
                        removalState = State.Error;
                        lastStatus = "Error in Removal";
                    }
                    else
                    {
                        //completed
                        if (!criticalErrorFound)
                        {
                            if (disconnectedCount > 0)
                            {
                                if ((deletedCount > 0))
                                {
                                    removalState = State.Completed;
                                }
                            }
                            else
                            {
                                removalState = State.Not_Started;
                            }
                        }
                    }
                    break;
                case State.In_Progress:

                    if (criticalErrorFound)
                    {
                        removalState = State.Error;
                        lastStatus = "Error in Removal";
                    }
                    else
                    {
                        if (!criticalErrorFound & !(removalState == State.Completed) & disconnectedCount > 0)
                        {
                            if (disconnectedCount > 0)
                            {
                                removalState = State.In_Progress;
                            }
                            else
                            {
                                removalState = State.Not_Started;
                            }
                        }
                    }
                    break;
                case State.Waiting:
                    if (criticalErrorFound)
                    {
                        removalState = State.Error;
                        lastStatus = "Error in Removal";
                    }
                    else
                    {
                        if (!criticalErrorFound & !(removalState == State.Completed) & disconnectedCount > 0)
                        {
                            if (disconnectedCount > 0)
                            {
                                removalState = State.Waiting;
                            }
                            else
                            {
                                removalState = State.Not_Started;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Completed applies only when leftToProcess is 0; with 2 left, an In_Progress state stays
        /// In_Progress. In_Progress never overwrites Completed. Other requested states do nothing.
        /// </summary>
        public void UpdateMigrationState(bool criticalErrorFound, State requestedState, int leftToProcess)                                  
        {
            switch (requestedState)
            {
                case State.Completed:
                    if (criticalErrorFound)
                    {
                        migrationState = State.Error;
                        lastStatus = "Error in Migration";
                    }
                    else
                    {
                        //completed
                        if (!criticalErrorFound)
                        {
                            if (leftToProcess == 0)
                            {
                                migrationState = State.Completed;
                            }
                        }
                    }
                    break;
                case State.In_Progress:

                    if (criticalErrorFound)
                    {
                        migrationState = State.Error;
                        lastStatus = "Error in Migration";
                    }
                    else
                    {
                        if (!criticalErrorFound & !(migrationState == State.Completed))
                        {
                            migrationState = State.In_Progress;
                        }
                    }
                    break;
            }
        }
    }
}
