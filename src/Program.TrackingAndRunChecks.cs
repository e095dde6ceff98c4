/*
 * Holds the run-gating checks and tracking helpers for a PST discovery and move process, all
 * sharing the static state of the partial Program class, such as status, pstTrack, paused and
 * formClosed. The file-system search builds a list of roots, skips some of them, and records
 * completion only when every root was searched. The pause, exit, run-window and duplicate-instance
 * checks let the main flow wait or stop. The writers serialize status, PST, tracking and audit
 * objects to XML files named by computer and user. The MIF helpers match stored records back to
 * tracking entries, and the PST reader opens a disconnected PST and picks the owner address it
 * uses most.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using pstExtract = pst;

namespace PST_Mover_for_Outlook
{
    partial class Program
    {
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        /// <summary>
        /// Roots come from the pipe-separated searchPath, or from all drives when it is unset.
        /// FileSystemSearchCompleted is set only if no root was skipped for VPN or folder delay, so
        /// with SingleSearchFileSystem a later run searches again. Roots skipped for OneDrive leave
        /// allSearched true, so they still count as done.
        /// </summary>
        private static void FindFileSystemPSTs()
        {
            try
            {
                if (singleSearchFileSystem && status.FileSystemSearchCompleted)
                {
                    WriteLogEntry(logFilePath, "File system already searched.  Search skipped due to SingleSearchFileSystem.", "", 0);
                    return;
                }
                List<string> searchRoots = new List<string>();
                // A searchPath shorter than 2 characters counts as unset. "|" must be escaped
                // because an unescaped pattern is an empty alternation that splits at every
                // character. For example, "C:\|D:\Data|" gives "C:\" and "D:\Data", and the
                // trailing empty piece is dropped by the length check.
                if (searchPath.Length >= 2)
                {
                    foreach (string path in Regex.Split(searchPath, Regex.Escape("|")))
                    {
                        if (path.Length > 1) { searchRoots.Add(path); }
                    }
                }
                else
                {
                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        // This is a case-insensitive substring match on the drive type name, so
                        // "Fixed|Network" keeps Fixed and Network drives. A driveTypes value
                        // shorter than 2 characters keeps every drive.
                        if (driveTypes.Length < 2 || driveTypes.ToUpper().Contains(drive.DriveType.ToString().ToUpper()))
                        {
                            searchRoots.Add(drive.RootDirectory.FullName);
                        }
                    }
                }
                if (ignoreNetworkSearchVPN)
                {
                    // The VPN state is read once per search, before the loop, and not again for
                    // each root.
                    vpnFound = DetectVPN(vpnDescriptionSearch);
                }
                bool allSearched = true;
                foreach (string root in searchRoots)
                {
                    // A pause is honored before each root starts.
                    CheckPause();
                    if (ignoreNetworkSearchVPN && vpnFound && IsNetworkPath(root))
                    {
                        WriteLogEntry(logFilePath, "Network path not searched while VPN is connected.", root, 0);
                        allSearched = false;
                        continue;
                    }
                    if (disableOneDriveScan && ((envOneDrive != null && envOneDrive.Length > 2 && root.ToUpper().StartsWith(envOneDrive.ToUpper())) || (envOneDriveCommercial != null && envOneDriveCommercial.Length > 2 && root.ToUpper().StartsWith(envOneDriveCommercial.ToUpper()))))
                    {
                        WriteLogEntry(logFilePath, "OneDrive path not searched due to DisableOneDriveScan.", root, 0);
                        continue;
                    }
                    // A root refused by CheckFolderDelay is not searched this run and blocks the
                    // completion flag.
                    if (CheckFolderDelay(root))
                    {
                        WriteLogEntry(logFilePath, "Searching for PSTs.", root, 0);
                        ProcessDir(root);
                    }
                    else
                    {
                        allSearched = false;
                    }
                }
                if (allSearched)
                {
                    status.FileSystemSearchCompleted = true;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the search for all remaining roots and leaves
                // FileSystemSearchCompleted unchanged.
                WriteLogEntry(logFilePath, "Error searching file system for PSTs.", ex.Message, 5);
            }
        }

        /// <summary>
        /// Polls once a second. Closing the status window (formClosed) also ends the wait, so a
        /// closed window never leaves the worker stuck in a pause.
        /// </summary>
        private static void CheckPause()
        {
            try
            {
                while (paused && !formClosed)
                {
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking for pause.", ex.Message, 9);
            }
        }

        /// <summary>
        /// The process exits only when the window is closed and allowExit is set. Environment.Exit
        /// ends the whole process at once with code 0, so nothing after the call runs.
        /// </summary>
        private static void CheckExit()
        {
            try
            {
                if (formClosed && allowExit)
                {
                    WriteLogEntry(logFilePath, "User status window closed.  Exiting process.", "", 0);
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking for exit.", ex.Message, 9);
            }
        }

        /// <summary>
        /// Any other process with the same name as this one counts, whatever its session or user.
        /// If enumeration fails, the result is false, so the run goes on.
        /// </summary>
        private static bool CheckProcessRunning()
        {
            try
            {
                Process current = Process.GetCurrentProcess();
                foreach (Process p in Process.GetProcessesByName(current.ProcessName))
                {
                    if (p.Id != current.Id)
                    {
                        WriteLogEntry(logFilePath, "Process already running.", p.Id.ToString(), 0);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking for running process.", ex.Message, 8);
                return false;
            }
        }

        /// <summary>
        /// Returns true if any explorer process in this session started at least `seconds` ago.
        /// Example: with seconds = 300 and explorer started at 10:00, the check passes from 10:05
        /// on. With no explorer in the session, or on an error, the result is false. SessionId is
        /// tested before StartTime, so StartTime is read only for processes in this session.
        /// </summary>
        private static bool CheckUserProcessStartTime(int seconds)
        {
            try
            {
                int sessionId = Process.GetCurrentProcess().SessionId;
                foreach (Process p in Process.GetProcessesByName("explorer"))
                {
                    if (p.SessionId == sessionId && p.StartTime.AddSeconds(seconds) <= DateTime.Now)
                    {
                        WriteLogEntry(logFilePath, "User session started before the start delay.", p.StartTime.ToString(), 0);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking user process start time.", ex.Message, 9);
                return false;
            }
        }

        private static void CheckUserInteraction()
        {
            try
            {
                // A PST needs the user only when it is unprocessed, not excluded, its UserAccepted
                // is still exactly "NOT SET", and verification is switched on for its connection
                // type. For example, a "Disconnected" PST is ignored when userVerifyDisconnected
                // is false.
                needUserInteraction = pstTrack.obraroTrackPSTs.Any(x => !x.Processed && !x.Excluded && x.UserAccepted == "NOT SET"
                    && ((userVerifyConnected && x.ConnectionType == "Connected") || (userVerifyDisconnected && x.ConnectionType == "Disconnected")));
                if (needUserInteraction)
                {
                    WriteLogEntry(logFilePath, "PSTs waiting for user verification.", "", 0);
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking for user interaction.", ex.Message, 8);
            }
        }

        /// <summary>
        /// Blocks the calling thread, checking again every 60 seconds until the schedule allows
        /// running. CheckPause runs inside the loop, so a pause can add to the wait.
        /// </summary>
        private static void RestrictRunTimeDelay()
        {
            try
            {
                AllowedRunTime art = new AllowedRunTime();
                if (restrictRunTimes && !art.IsAllowed(allowedRunTimeList))
                {
                    WriteLogEntry(logFilePath, "Outside allowed run times.  Waiting.", allowedRunSchedule, 0);
                    while (!art.IsAllowed(allowedRunTimeList))
                    {
                        CheckPause();
                        Thread.Sleep(60000);
                    }
                    WriteLogEntry(logFilePath, "Inside allowed run times.  Continuing.", allowedRunSchedule, 0);
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking allowed run times.", ex.Message, 8);
            }
        }

        /// <summary>
        /// Each pipe-separated entry is matched as a case-insensitive substring anywhere in path.
        /// So "D:\Temp" matches both "d:\temp\a.pst" and "D:\Temp2\b.pst". Entries under 2
        /// characters are ignored, and a null argument ends up in the catch and returns false.
        /// </summary>
        private static bool ContainsPath(string path, string pathList)
        {
            try
            {
                foreach (string listPath in Regex.Split(pathList, Regex.Escape("|")))
                {
                    if (listPath.Length > 1 && path.ToUpper().Contains(listPath.ToUpper()))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking path list.", ex.Message, 8);
                return false;
            }
        }

        /// <summary>
        /// Returns true when the file is already absent, and false only when the delete throws.
        /// </summary>
        private static bool FileDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error deleting file " + path + ".", ex.Message, 8);
                return false;
            }
        }

        /// <summary>
        /// Replaces any existing file with text. A write failure is logged and returned as false
        /// rather than thrown.
        /// </summary>
        private static bool FileWriteAll(string path, string text)
        {
            try
            {
                File.WriteAllText(path, text);
                return true;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing file " + path + ".", ex.Message, 8);
                return false;
            }
        }

        /// <summary>
        /// The registry status is written first, then the status XML, named after primarySMTP, is
        /// written into statusMessagePath. CheckFSFolder runs before the write so that the target
        /// folder exists.
        /// </summary>
        private static bool WriteStatus()
        {
            try
            {
                WriteRegStatusMessage();
                var xmlTasks = new XML_Tasks();
                CheckFSFolder(statusMessagePath);
                File.WriteAllText(statusMessagePath + "\\" + primarySMTP + ".xml", xmlTasks.SerializeObject(status));
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing status message information.", ex.Message, 7);
            }
            return false;
        }

        private static bool WritePSTFiles()
        {
            try
            {
                var xmlTasks = new XML_Tasks();
                CheckFSFolder(statusMessagePath);
                // pstFilesWritten is set only after the file write succeeds.
                File.WriteAllText(statusMessagePath + "\\" + computer + "." + loggedInUser + ".PSTFiles.xml", xmlTasks.SerializeObject(pstFileRoot));
                pstFilesWritten = true;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing PST files information.", ex.Message, 7);
            }
            return false;
        }

        private static bool WriteOBRARO_PST_Track()
        {
            try
            {
                var xmlTasks = new XML_Tasks();
                CheckFSFolder(statusMessagePath);
                File.WriteAllText(statusMessagePath + "\\" + computer + "." + loggedInUser + ".PSTTracking.xml", xmlTasks.SerializeObject(pstTrack));
                // The CSV report runs only after the XML write succeeds, because an exception on
                // the write skips it.
                CSVTrackingReport();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing OBRARO PST tracking file.", ex.Message, 7);
            }
            return false;
        }

        private static bool WriteAudit()
        {
            try
            {
                // Auditing is on when auditEnabled contains "YES" in any case, for example "yes".
                // storeList is copied into storeListObj so the serialized object holds the current
                // stores.
                if (auditEnabled.ToUpper().Contains("YES"))
                {
                    storeListObj.stores = storeList;
                    var xmlTasks = new XML_Tasks();
                    CheckFSFolder(auditLogFolder);
                    File.WriteAllText(auditLogFolder + "\\" + computer + "." + loggedInUser + ".Audit.xml", xmlTasks.SerializeObject(storeListObj));
                    auditWritten = true;
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing audit file.", ex.Message, 7);
            }
            return false;
        }

        //MIF values are written with \ doubled and cut to 254 characters.
        private static bool MIFValueMatches(string mifValue, string value)
        {
            // The first argument is the MIF side. The first test undoes the doubling, so MIF
            // "C:\\P\\a.pst" matches "C:\P\a.pst". The second covers long values: a 300-character
            // path is stored as the first 254 characters of its doubled form. The third covers a
            // value that was cut to 254 characters without doubling.
            return value == mifValue.Replace("\\\\", "\\") || mifValue == TruncateLongString(value.Replace("\\", "\\\\"), 254) || mifValue == TruncateLongString(value, 254);
        }

        private static bool GetTrackObject(string userName, string pstPath, ref OBRARO_PST_Track track, ref List<OBRARO_PST_Track> trackList)
        {
            try
            {
                // Only the first match is used, and track keeps its old value when nothing
                // matches. The list is searched but never changed.
                OBRARO_PST_Track found = trackList.Where(a => MIFValueMatches(userName, a.LoggedInUser) && MIFValueMatches(pstPath, a.Path)).FirstOrDefault();
                if (found != null)
                {
                    track = found;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error finding tracking entry for MIF group.", ex.Message, 8);
                return false;
            }
        }

        private static bool InDetailMIFList(string userName, string pstPath, List<MifPSTDetail> mifPSTDetailList)
        {
            try
            {
                // True if any MIF detail group matches both user and path under the doubling and
                // 254-character rules.
                return mifPSTDetailList.Any(m => MIFValueMatches(m.UserName, userName) && MIFValueMatches(m.PstPath, pstPath));
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking PST detail MIF list.", ex.Message, 8);
                return false;
            }
        }

        private static bool GetErrorTrackObject(string userName, string errorMessage, string errorDetail, int errorLevel, ref ErrorTrack error, ref List<ErrorTrack> errorList)
        {
            try
            {
                // The error level must be equal, while the text fields allow doubling and
                // truncation.
                ErrorTrack found = errorList.Where(a => MIFValueMatches(userName, a.LoggedInUser) && MIFValueMatches(errorMessage, a.ErrorMessage) && MIFValueMatches(errorDetail, a.ErrorDetail) && a.ErrorLevel == errorLevel).FirstOrDefault();
                if (found != null)
                {
                    error = found;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error finding error tracking entry for MIF group.", ex.Message, 8);
                return false;
            }
        }

        private static bool InErrorTrackMIFList(string userName, string errorMessage, string errorDetail, int errorLevel, ref List<MifErrorTrack> mifErrorTrackList)
        {
            try
            {
                return mifErrorTrackList.Any(m => MIFValueMatches(m.UserName, userName) && MIFValueMatches(m.ErrorMessage, errorMessage) && MIFValueMatches(m.ErrorDetail, errorDetail) && m.ErrorLevel == errorLevel);
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking error track MIF list.", ex.Message, 8);
                return false;
            }
        }

        //sameUserAll: every group in the MIF has the same user.  count: groups of the logged in user.
        private static bool UsersInPSTDetailMif(List<MifPSTDetail> mifPSTDetailList, ref bool sameUserAll, ref int count)
        {
            try
            {
                // An empty list gives a distinct count of 0, so sameUserAll is false. count uses
                // exact, case-sensitive equality, not MIFValueMatches.
                sameUserAll = mifPSTDetailList.Select(m => m.UserName).Distinct().Count() == 1;
                count = mifPSTDetailList.Count(m => m.UserName == loggedInUser);
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking users in PST detail MIF.", ex.Message, 8);
            }
            return false;
        }

        private static bool UsersInErrorTrackMif(List<MifErrorTrack> mifErrorTrackList, ref bool sameUserAll, ref int count)
        {
            try
            {
                sameUserAll = mifErrorTrackList.Select(m => m.UserName).Distinct().Count() == 1;
                // The same rules as the PST detail version: the result is false for an empty list
                // and the name comparison is exact.
                count = mifErrorTrackList.Count(m => m.UserName == loggedInUser);
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking users in error track MIF.", ex.Message, 8);
            }
            return false;
        }

        private static bool NonSMTPOwnerMatched(OBRARO_PST_Track subTrack)
        {
            try
            {
                // The Length > 2 guards skip the empty strings that GetMostUsedEmail returns when
                // it finds nothing. allAddresses is compared case-insensitively.
                if ((subTrack.PrimaryNonSMTP.Length > 2 && allAddresses.Contains(subTrack.PrimaryNonSMTP, StringComparer.OrdinalIgnoreCase)) ||
                    (subTrack.Primaryx500.Length > 2 && allAddresses.Contains(subTrack.Primaryx500, StringComparer.OrdinalIgnoreCase)))
                {
                    WriteLogEntry(logFilePath, "Non SMTP address match found for disconnected PST.", subTrack.Path, 0);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking non SMTP owner.", ex.Message, 8);
                return false;
            }
        }

        /// <summary>
        /// The lists are in priority order, and the first non-empty list decides even if a later
        /// list has a higher count. Example: sent {a:2} and received {b:50} give "a". On equal
        /// counts the earlier entry wins, because OrderByDescending is stable. If every list is
        /// empty, the result is "".
        /// </summary>
        private static string GetMostUsedEmail(params List<FoundEmail>[] lists)
        {
            foreach (List<FoundEmail> list in lists)
            {
                FoundEmail most = list.OrderByDescending(a => a.FoundCount).FirstOrDefault();
                if (most != null) { return most.Email; }
            }
            return "";
        }

        /// <summary>
        /// The shared found-email lists are replaced at the start, so counts from a previously read
        /// PST do not carry over. If the PST cannot be opened, it is marked unreadable and
        /// excluded, and the address results are left untouched.
        /// </summary>
        private static void GetEmailFromPST(string pstPath, ref string mostUsedEmail, ref OBRARO_PST_Track dPSTTrack)
        {
            sentFoundSMTP = new List<FoundEmail>();
            sentFoundx500 = new List<FoundEmail>();
            sentFoundNonSMTP = new List<FoundEmail>();
            sentFoundNonSentItemsFolder = new List<FoundEmail>();
            receivedFoundSMTP = new List<FoundEmail>();
            receivedFoundx500 = new List<FoundEmail>();
            receivedFoundNonSMTP = new List<FoundEmail>();
            // countExceeded and elementCount are shared by every folder walk below. Once the limit
            // is reached, no further top-level folder is started.
            bool countExceeded = false;
            int elementCount = 0;
            pstExtract.Folder root;
            try
            {
                root = new pstExtract.PSTFile(pstPath).TopOfPST;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error opening PST.", pstPath + " - " + ex.Message, 7);
                dPSTTrack.DisconnectReadable = false;
                dPSTTrack.Excluded = true;
                dPSTTrack.ExcludedBy = ExcludedText(dPSTTrack.ExcludedBy, "PST Open Error");
                return;
            }
            try
            {
                if (searchForSensitiveInformation)
                {
                    // The sensitive-information counters are reset only when that search is on, so
                    // other runs keep the earlier values.
                    dPSTTrack.SSNMessagesDiscovered = 0;
                    dPSTTrack.CCPatternMessagesDiscovered = 0;
                }
                List<pstExtract.Folder> topFolders = root.GetSubFolders();
                foreach (pstExtract.Folder folder in topFolders)
                {
                    // Top-level folders whose names contain "SENT ITEMS" are walked first, in any
                    // case, so "Sent Items (old)" also qualifies. This lets sent mail fill the
                    // counts before the item limit can stop the read.
                    if (folder.DisplayName.ToUpper().Contains("SENT ITEMS") && !countExceeded)
                    {
                        ProcessEmailFolder(folder, true, ref countExceeded, ref elementCount, true, ref dPSTTrack);
                    }
                }
                foreach (pstExtract.Folder folder in topFolders)
                {
                    if (!folder.DisplayName.ToUpper().Contains("SENT ITEMS") && !countExceeded)
                    {
                        ProcessEmailFolder(folder, false, ref countExceeded, ref elementCount, true, ref dPSTTrack);
                    }
                }
                // The SMTP owner is taken from sent addresses when there are any, and from
                // received addresses otherwise. EmailMatched is true only for a non-empty result.
                mostUsedEmail = GetMostUsedEmail(sentFoundSMTP, receivedFoundSMTP);
                dPSTTrack.MatchedEmail = mostUsedEmail;
                dPSTTrack.EmailMatched = mostUsedEmail.Length > 0;
                dPSTTrack.Primaryx500 = GetMostUsedEmail(sentFoundx500, receivedFoundx500);
                // Each field takes the top address of the first non-empty list, in the order
                // given.
                dPSTTrack.PrimaryNonSMTP = GetMostUsedEmail(sentFoundx500, sentFoundNonSMTP, receivedFoundx500, receivedFoundNonSMTP);
                dPSTTrack.DisconnectedElementCount = elementCount;
                dPSTTrack.DisconnectedElementCountReached = countExceeded;
                dPSTTrack.DisconnectReadable = true;
                WriteLogEntry(logFilePath, "Most used email found in PST.", pstPath + " - " + mostUsedEmail + " - Items read: " + elementCount.ToString(), 0);
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error reading items in PST.", pstPath + " - " + ex.Message, 7);
                // The number of items read before the failure is kept. The PST is then marked
                // unreadable and excluded with its own reason text.
                dPSTTrack.DisconnectedElementCount = elementCount;
                dPSTTrack.DisconnectReadable = false;
                dPSTTrack.Excluded = true;
                dPSTTrack.ExcludedBy = ExcludedText(dPSTTrack.ExcludedBy, "Read Items Error");
            }
        }
    }
}
