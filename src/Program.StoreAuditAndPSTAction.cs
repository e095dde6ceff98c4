/*
 * Audits Outlook stores into audit and tracking records, moves or copies data files into a storage
 * folder, checks a license file, and finds or creates the mail folders that items are written to.
 * AuditStore fills one audit record and one tracking record per store, reading each store property
 * in its own guarded step, and uses CalculateCounts for folder and item totals;
 * UpdateTrackingCounts reuses that count walk before writing state out. PSTAction names the
 * destination from the first usable address, transfers the file by robocopy or by plain
 * File.Move/File.Copy, and records the outcome on the shared tracking record it gets by reference.
 * CheckRegistration hashes address-derived text through CheckLine, CheckSum and CheckSumSHA and
 * compares it with each license line. CheckArchiveFolder and CheckPSTNameInArchiveFolder resolve
 * target folders and, on failure, add allowedErrorCount to errorCount so later work stops.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PST_Mover_for_Outlook
{
    partial class Program
    {
        /// <summary>
        /// Copies the current user, computer and Outlook store properties onto the Store record and
        /// the tracking record returned for this store's path. Each property gets its own try
        /// block, so one unreadable COM property only logs and falls back ("Not Found" or an empty
        /// string) while the rest are still read.
        /// </summary>
        private static bool AuditStore(Microsoft.Office.Interop.Outlook._Store store)
        {
            try
            {
                // Both records are looked up by the store path after it passes through FixPath; if
                // either lookup throws, the outer catch logs at level 6 and nothing else is filled
                // in.
                Store audit = CurrentStore(FixPath(store.FilePath));
                OBRARO_PST_Track trackPST = CurrentTracking(FixPath(store.FilePath));

                // Guards the identity and connection-state updates separately, so an error here,
                // such as ConnectionType being null, still lets the store properties below be
                // read.
                try
                {
                    audit.PrimarySMTP = primarySMTP;
                    audit.LoggedInUser = loggedInUser;
                    audit.Computer = computer;

                    trackPST.PrimarySMTP = primarySMTP;
                    trackPST.LoggedInUser = loggedInUser;
                    trackPST.Computer = computer;


                    // A record with no connection state yet is taken as reachable, because it was
                    // found through a store that Outlook has open.
                    if (trackPST.ConnectionType.Length == 0)
                    {
                        trackPST.ConnectionType = "Connected";
                    } //This is the beginning portion of the disconnected tracking and this is our way of determining disconnected sources originally.
                    // Only a record that is Disconnected, Excluded and excluded for
                    // "ModifiedTimeStamp too new" is reset; records excluded for any other reason
                    // stay excluded.
                    if (trackPST.ConnectionType == "Disconnected" && trackPST.Excluded && trackPST.ExcludedBy.Contains("ModifiedTimeStamp too new"))
                    {
                        trackPST.ConnectionType = "Connected"; //This item was found to meet old age requirements, so we are going to set it back to Connected and succeeded.
                        trackPST.Excluded = false;
                        // Both exclusion reasons are stripped from ExcludedBy, so a later run does
                        // not read the old text as a current exclusion.
                        trackPST.ExcludedBy = RemoveExcludedText(trackPST.ExcludedBy, "ModifiedTimeStamp too new");
                        trackPST.ExcludedBy = RemoveExcludedText(trackPST.ExcludedBy, "PST Open Error");
                        //When discovering via mailbox, this source is is making it past that check so not a disconnected data source.
                    }

                }
                catch (System.Exception ex)
                {
                    WriteLogEntry(logFilePath, "Error getting current tracking information.", ex.Message, 9);
                }

                try
                {
                    // The display name goes to both records; a null name leaves the earlier values
                    // in place instead of overwriting them.
                    if (store.DisplayName != null)
                    {
                        audit.DisplayName = store.DisplayName;
                        trackPST.Name = store.DisplayName;
                    }
                }
                catch (System.Exception ex)
                {
                    audit.DisplayName = "Not Found";
                    WriteLogEntry(logFilePath, "Error getting store display name.", ex.Message, 9);
                }
                try
                {
                    // ToString on the enum gives its member name, so a defined value is longer
                    // than two characters and is stored; an undefined value prints as a number
                    // such as "5" and is skipped, leaving the field unchanged.
                    if (store.ExchangeStoreType.ToString().Length > 2)
                    {
                        audit.ExchangeStoreType = store.ExchangeStoreType.ToString();
                    }
                }
                catch (System.Exception ex)
                {
                    audit.ExchangeStoreType = "Not Found";
                    WriteLogEntry(logFilePath, "Error getting store type.", ex.Message, 9);
                }

                try
                {
                    // The file size is read twice from the same path, once for the audit record
                    // and once as LastFileSize on the tracking record; any failure sets FilePath
                    // to "Not Found" without logging.
                    if (Program.FixPath(store.FilePath) != null)
                    {
                        audit.FilePath = Program.FixPath(store.FilePath);
                        audit.FileSize = GetStoreFileSize(FixPath(audit.FilePath));
                        trackPST.LastFileSize = GetStoreFileSize(FixPath(audit.FilePath));
                    }
                }
                catch
                {
                    audit.FilePath = "Not Found";
                }

                try
                {
                    // A bool prints as "True" or "False", both longer than two characters, so this
                    // check passes whenever the property read itself succeeds; the same holds for
                    // the three flags below.
                    if (store.IsCachedExchange.ToString().Length > 2)
                    {
                        audit.IsCachedExchange = store.IsCachedExchange.ToString();
                    }
                }
                catch (System.Exception ex)
                {
                    audit.IsCachedExchange = "";
                    WriteLogEntry(logFilePath, "Error getting cached setting.", ex.Message, 9);
                }
                try
                {
                    if (store.IsConversationEnabled.ToString().Length > 2)
                    {
                        audit.IsConversationEnabled = store.IsConversationEnabled.ToString();
                    }
                }
                catch (System.Exception ex)
                {
                    audit.IsConversationEnabled = "";
                    WriteLogEntry(logFilePath, "Error getting conversation enabled setting.", ex.Message, 9);
                }
                try
                {
                    if (store.IsDataFileStore.ToString().Length > 2)
                    {
                        audit.IsDataFileStore = store.IsDataFileStore.ToString();
                    }
                }
                catch (System.Exception ex)
                {
                    audit.IsDataFileStore = "";
                    WriteLogEntry(logFilePath, "Error getting data file store setting.", ex.Message, 9);
                }
                try
                {
                    if (store.IsOpen.ToString().Length > 2)
                    {
                        audit.IsOpen = store.IsOpen.ToString();
                    }
                }
                catch (System.Exception ex)
                {
                    audit.IsOpen = "";
                    WriteLogEntry(logFilePath, "Error getting store open status.", ex.Message, 9);
                }

                try
                {
                    // A null StoreID leaves the field unchanged; only a thrown exception writes
                    // "Not Found".
                    if (store.StoreID != null)
                    {
                        audit.StoreID = store.StoreID;
                    }
                }
                catch (System.Exception ex)
                {
                    audit.StoreID = "Not Found";
                    WriteLogEntry(logFilePath, "Error getting store ID.", ex.Message, 9);
                }

                try
                {
                    // GetRootFolder is called twice: once for this null check and again for
                    // CalculateCounts, which releases the folder it is given.
                    if (store.GetRootFolder() != null)
                    {
                        // With calculateTotalCounts off, both records keep their earlier folder
                        // and item counts.
                        if (calculateTotalCounts)
                        {
                            int foldersDiscovered = 0;
                            int itemsDiscovered = 0;
                            // The counters start at zero here, so the totals are for this store
                            // alone; if CalculateCounts fails partway, the partial totals are
                            // still stored.
                            CalculateCounts(store.GetRootFolder(), ref foldersDiscovered, ref itemsDiscovered);
                            audit.FolderCount = foldersDiscovered;
                            audit.ItemCount = itemsDiscovered;
                            trackPST.FoldersDiscovered = foldersDiscovered;
                            trackPST.ItemsDiscovered = itemsDiscovered;
                        }
                    }
                    else
                    {
                        WriteLogEntry(logFilePath, "Store does not have root folder.", "", 0);
                    }
                }
                catch (System.Exception ex)
                {
                    WriteLogEntry(logFilePath, "Error calculating counts.", ex.Message, 9);
                }
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error getting store audit information.", ex.Message + ex.StackTrace, 6);
            }



            // Every path reaches this return of false; the results of the audit live only in the
            // audit and tracking objects.
            return false;
        }
        /// <summary>
        /// Transfers the data file at filePath into pstFileStorePath and reports the result through
        /// completed and the tracking record. Both are set on success, on failure and when the
        /// source no longer exists. Neither is touched when the storage folder cannot be created or
        /// the configured action is neither MOVE nor COPY. An exception leaves tracking as it was
        /// and sets completed from the message text.
        /// </summary>
        private static void PSTAction(string filePath, ref bool completed, ref OBRARO_PST_Track trackPST)
        {
            try
            {
                // A source that is already gone counts as finished, so the caller does not keep
                // retrying a file that was moved earlier.
                if (File.Exists(filePath))
                {
                    // Both settings are upper-cased, so "move", "Move" and "MOVE" match alike, and
                    // only "YES" in any case turns on overwriting.
                    string pstAction = ConfigurationManager.AppSettings["PSTAction"].ToUpper();
                    bool overWriteDuplicate = false;
                    if (ConfigurationManager.AppSettings["Overwrite_Existing"].ToUpper() == "YES")
                    {
                        overWriteDuplicate = true;
                    }
                    else
                    {
                        overWriteDuplicate = false;
                    }

                    //Set File Names for renaming and assessing -
                    string fileName = "";
                    string[] pathParts = Regex.Split(FixPath(filePath), Regex.Escape("\\"));
                    string pstName = pathParts.Last();
                    var folderNames = pathParts.Take(pathParts.Length - 1);
                    string fileLocationPath = "";
                    foreach (var folderName in folderNames)
                    {
                        fileLocationPath = fileLocationPath + folderName + "\\";
                    }

                    // Name precedence, traced: a primary address of at least four characters wins;
                    // otherwise the secondary address, then status.Email. The tracked primary
                    // address set here survives only when all three are shorter than four
                    // characters or null. The name is address + File_Name_Separator + pstName. If
                    // nothing qualifies, fileName stays empty.
                    if ((primarySMTP == null || primarySMTP.Length < 4) && trackPST.PrimarySMTP.Length >= 4)
                    {
                        fileName = trackPST.PrimarySMTP + ConfigurationManager.AppSettings["File_Name_Separator"] + pathParts.Last();
                    }
                    if (primarySMTP != null && primarySMTP.Length >= 4)
                    {
                        fileName = primarySMTP + ConfigurationManager.AppSettings["File_Name_Separator"] + pathParts.Last();
                    }
                    else if (secondarySMTP != null && secondarySMTP.Length >= 4)
                    {
                        fileName = secondarySMTP + ConfigurationManager.AppSettings["File_Name_Separator"] + pathParts.Last();
                    }
                    else if (status.Email != null && status.Email.Length >= 4)
                    {
                        fileName = status.Email + ConfigurationManager.AppSettings["File_Name_Separator"] + pathParts.Last();
                    }


                    // CheckFolder creates the storage folder if needed; if that fails, nothing is
                    // transferred and completed keeps its incoming value.
                    if (CheckFolder(pstFileStorePath))
                    {
                        if (useRobocopy)
                        {
                            // The starting value of 99 means that if RoboPST does not set the
                            // code, the transfer is treated as failed, because only 1 counts as
                            // success below.
                            int exitCode = 99;
                            bool moveFile = false;
                            // An action other than MOVE or COPY leaves FileAction unset and
                            // moveFile false, so robocopy still runs as a copy.
                            if (pstAction.ToUpper() == "MOVE")
                            {
                                trackPST.FileAction = "MOVE";
                                moveFile = true;
                            }
                            if (pstAction.ToUpper() == "COPY")
                            {
                                trackPST.FileAction = "COPY";
                                moveFile = false;
                            }

                            // The existing destination is only removed when no robocopy run is
                            // marked in progress; a record left at RoboInProcess = true by an
                            // interrupted run skips this delete.
                            if (!trackPST.RoboInProcess && File.Exists(FixPath(filePath)))
                            {
                                if (overWriteDuplicate)
                                {
                                    // The check uses the renamed target name, since the file
                                    // robocopy writes under pstName is renamed to fileName
                                    // afterwards.
                                    if (File.Exists(pstFileStorePath + "\\" + fileName))
                                    {
                                        WriteLogEntry(Program.logFilePath, "Removing existing file.", pstFileStorePath + "\\" + fileName, 0);
                                        File.Delete(pstFileStorePath + "\\" + fileName);
                                    }
                                }
                            }

                            // The in-progress flag is set and written out through
                            // WriteOBRARO_PST_Track and WriteRegLAEPSTTrack before RoboPST starts,
                            // so the stored state shows a transfer under way if the process stops
                            // during it.
                            trackPST.RoboInProcess = true;
                            WriteLogEntry(Program.logFilePath, "Starting robocopy of file.", filePath, 0);
                            Program.runStatus = "Transfering File Using RoboCopy";
                            WriteOBRARO_PST_Track();
                            WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                            RoboPST(fileLocationPath, pstFileStorePath, pstName, ref exitCode, moveFile);
                            trackPST.RoboInProcess = false;
                            // Robocopy writes the file under its original name; it is renamed only
                            // when fileName was built (longer than four characters) and the target
                            // name is free. Otherwise it stays as pstName, and the transfer still
                            // counts as successful.
                            if (fileName.Length > 4 && exitCode == 1)
                            { // Take the existing located file and change the name to the Primary SMTP - Checking to verify primary SMTP and named PST don't already exist.
                                if (!File.Exists(pstFileStorePath + "\\" + fileName))
                                {
                                    WriteLogEntry(Program.logFilePath, "Renaming file after transfer.", "New name: " + pstFileStorePath + "\\" + fileName, 0);
                                    Program.runStatus = "Renaming File After Transfer";
                                    File.Move(pstFileStorePath + "\\" + pstName, pstFileStorePath + "\\" + fileName);
                                }
                                else
                                {
                                    WriteLogEntry(Program.logFilePath, "Cannot rename file after transfer.  File exists.", pstFileStorePath + "\\" + fileName, 5);
                                }
                            }

                            // Any exit code other than 1 marks the file as not completed and not
                            // processed, so it is picked up again later.
                            if (exitCode != 1)
                            {
                                completed = false;
                                trackPST.FileActionCompleted = false;
                                trackPST.Processed = false;
                                WriteLogEntry(Program.logFilePath, "Removing failed robocopy file.", pstFileStorePath + "\\" + pstName, 0);
                                // The partial copy in the store is only deleted while the source
                                // still exists, so a move that already removed the source keeps
                                // its only remaining copy.
                                if (File.Exists(filePath))
                                {

                                    if (File.Exists(pstFileStorePath + "\\" + pstName))
                                    {
                                        try
                                        {
                                            File.Delete(pstFileStorePath + "\\" + pstName);
                                        }
                                        catch
                                        {
                                            WriteLogEntry(Program.logFilePath, "Error removing failed robocopy file.", pstFileStorePath + "\\" + pstName, 0);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Success clears any exclusion and replaces the reason with
                                // "Exclusions Overridden", so the transfer is recorded even for a
                                // file that rules had excluded.
                                trackPST.FileActionCompleted = true;
                                trackPST.Processed = true;
                                if (trackPST.Excluded == true)
                                {
                                    trackPST.Excluded = false;
                                    trackPST.ExcludedBy = "Exclusions Overridden";
                                }
                                completed = true;
                            }
                        }
                        else
                        {
                            // Without robocopy the file goes straight to its final name in one
                            // step, so there is no rename afterwards.
                            switch (pstAction)
                            {
                                case "MOVE":
                                    trackPST.FileAction = "MOVE";
                                    if (overWriteDuplicate)
                                    {
                                        if (File.Exists(pstFileStorePath + "\\" + fileName))
                                        {
                                            File.Delete(pstFileStorePath + "\\" + fileName);
                                        }
                                    }
                                    // With overwriting off, an existing destination makes
                                    // File.Move throw, and the outer catch then sets completed to
                                    // false.
                                    File.Move(FixPath(filePath), pstFileStorePath + "\\" + fileName);
                                    completed = true;
                                    trackPST.Processed = true;
                                    if (trackPST.Excluded == true)
                                    {
                                        trackPST.Excluded = false;
                                        trackPST.ExcludedBy = "Exclusions Overridden";
                                    }
                                    trackPST.FileActionCompleted = true;
                                    break;
                                case "COPY":
                                    trackPST.FileAction = "COPY";
                                    // File.Copy takes the overwrite setting directly and throws on
                                    // an existing destination when it is false.
                                    File.Copy(FixPath(filePath), pstFileStorePath + "\\" + fileName, overWriteDuplicate);
                                    completed = true;
                                    trackPST.Processed = true;
                                    if (trackPST.Excluded == true)
                                    {
                                        trackPST.Excluded = false;
                                        trackPST.ExcludedBy = "Exclusions Overridden";
                                    }
                                    trackPST.FileActionCompleted = true;
                                    break;
                                // An unknown action leaves completed and the tracking record
                                // unchanged.
                                default:
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    completed = true;
                    trackPST.FileActionCompleted = true;
                }
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error in PST action.", ex.Message + ex.StackTrace, 4);
                // A "Could not find file" message is treated as the source having vanished, which
                // counts as done, like the missing-file branch above; any other error leaves the
                // file to be retried.
                if (Regex.IsMatch(ex.Message, "Could not find file", RegexOptions.IgnoreCase))
                {
                    completed = true;
                }
                else
                {
                    completed = false;
                }
            }
        }

        /// <summary>
        /// Fills in the discovered item and folder counts for a tracking record that has none yet,
        /// then writes the tracking, error, copy-status and status outputs. The folder is released
        /// on both paths, so the caller must not use it after this call.
        /// </summary>
        private static void UpdateTrackingCounts(MAPIFolder folder, ref OBRARO_PST_Track subTrack)
        {
            try
            {
                if (subTrack.ItemsDiscovered == 0) //Do not recalc counts if a PST contains items.  In certain circumstances items are added to the PST after open and not caught by the audit.
                {
                    Thread.Sleep(20);
                    int foldersDiscovered = 0;
                    int itemsDiscovered = 0;
                    // CalculateCounts releases folder itself, before the release at the end of
                    // this method.
                    CalculateCounts(folder, ref foldersDiscovered, ref itemsDiscovered);
                    subTrack.ItemsDiscovered = itemsDiscovered;
                    subTrack.FoldersDiscovered = foldersDiscovered;
                    // These writes only run when counts were recalculated, so a record that
                    // already has items causes no output here.
                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                    WriteErrorTracking();
                    WriteNOIDMIFErrorTracking();
                    WriteOBRAROCopyStatus();
                    WriteNOIDMIF();
                    WriteNOIDMIFPSTs();
                    WriteStatus();
                }
                Marshal.ReleaseComObject(folder);
                folder = null;
            }
            catch (System.Exception exc)
            {
                WriteLogEntry(logFilePath, "Error updating beginning counts.", exc.Message, 7);
            }
        }

        /// <summary>
        /// Adds this folder and its item count to the running totals, then recurses into every
        /// child that IgnoreFolder does not reject, adding into the same ref counters. Example: a
        /// root with 10 items, child A with 4 items and an ignored child B gives 2 folders and 14
        /// items. An exception logs and stops the walk of that subtree, but the totals already
        /// added stay.
        /// </summary>
        private static void CalculateCounts(MAPIFolder folder, ref int calcFolderCount, ref int calcItemCount)
        {
            try
            {
                // The pause runs once per folder visited, so a tree of 50 counted folders waits 50
                // × auditFolderTimeout milliseconds in total.
                Thread.Sleep(auditFolderTimeout);
                calcFolderCount = calcFolderCount + 1;
                calcItemCount = calcItemCount + folder.Items.Count;
                foreach (MAPIFolder f in folder.Folders)
                {
                    // An ignored folder's whole subtree is skipped, so none of its descendants are
                    // counted either.
                    if (!IgnoreFolder(f.Name))
                    {
                        CalculateCounts(f, ref calcFolderCount, ref calcItemCount);
                    }
                }
                // The folder is released after its children are walked, so every folder reached
                // through this walk is released, including the one passed in by the caller.
                Marshal.ReleaseComObject(folder);
                folder = null;
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error Calculating Counts", ex.Message, 5);
            }
        }

        /// <summary>
        /// Returns true when the folder exists or was created, and false only when the check or
        /// CreateDirectory throws, which is logged at level 7.
        /// </summary>
        private static bool CheckFolder(string folderPath)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                return true;

            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error creating file system folder.", ex.Message, 7);
                return false;
            }
        }
        /// <summary>
        /// Looks for a license line matching the hash of text derived from each address in
        /// emailAddresses, according to RegistrationType. It returns true at the first match, after
        /// writing LicenseFound "Yes". Errors on single lines or addresses are logged and the
        /// search goes on.
        /// </summary>
        private static bool CheckRegistration()
        {
            try
            {
                // The stored flag is reset to "No" first, so any path that does not find a match
                // leaves "No" behind.
                WriteRegString("LicenseFound", "No");

                try
                {
                    // If the file cannot be read, registrationLines keeps whatever it held before,
                    // and the search below runs over that.
                    registrationLines = File.ReadAllLines(registrationFilePath).ToList();
                }
                catch (System.Exception ex)
                {
                    WriteLogEntry(logFilePath, "Error with reading license file.", ex.Message, 4);
                }

                try
                {
                    // The type is upper-cased before matching; a missing RegistrationType setting
                    // throws here and is caught below as a failed lookup.
                    switch (ConfigurationManager.AppSettings["RegistrationType"].ToUpper())
                    {
                        case "ENTERPRISE":
                            string singleEmail = "";
                            try
                            {
                                foreach (string email in emailAddresses)
                                { //Check All Email Addressses
                                    try
                                    {
                                        if (Regex.IsMatch(email, "@"))
                                        {
                                            singleEmail = Regex.Split(email, "@")[1].ToLower();
                                        }

                                        foreach (string line in registrationLines)
                                        {
                                            try
                                            {
                                                // CheckSum upper-cases its input, so both variants
                                                // give the same MD5 value; they differ only for
                                                // lines long enough to use the case-sensitive
                                                // SHA-256 comparison.
                                                if (CheckLine(singleEmail + "PST MOVER ENTERPRISE", line) || CheckLine(singleEmail.ToLower() + "PST MOVER ENTERPRISE".ToLower(), line))
                                                {
                                                    WriteRegString("LicenseFound", "Yes");
                                                    licenseFound = "Yes";
                                                    return true;
                                                }
                                            }
                                            catch (System.Exception ex)
                                            {
                                                WriteLogEntry(logFilePath, "Error line check to email.", line + " -- " + ex.Message + " -- " + email, 8);
                                            }
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        WriteLogEntry(logFilePath, "Error with specific email check.", email + " -- " + ex.Message, 8);
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                WriteLogEntry(logFilePath, "Error with email addresses lookup.", ex.Message, 8);
                            }
                            // Reached only after every address and line has been tried without a
                            // match.
                            WriteLogEntry(logFilePath, "Registration failed for enterprise.", "License not found in file.", 5);
                            return false;

                        case "PERSONAL":
                            try
                            {
                                //Check All Email Addressses
                                foreach (string email in emailAddresses)
                                {
                                    try
                                    {
                                        foreach (string line in registrationLines)
                                        {
                                            try
                                            {
                                                // Personal and demo licenses hash the whole address
                                                // instead of the domain, with the original case
                                                // first and then fully lower-cased.
                                                if (CheckLine(email + "PST MOVER PERSONAL", line) || CheckLine(email.ToLower() + "PST MOVER PERSONAL".ToLower(), line))
                                                {
                                                    WriteRegString("LicenseFound", "Yes");
                                                    licenseFound = "Yes";
                                                    return true;
                                                }
                                            }
                                            catch (System.Exception ex)
                                            {
                                                WriteLogEntry(logFilePath, "Error checking license line.", line + " -- " + ex.Message + " -- " + email, 8);
                                            }
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        WriteLogEntry(logFilePath, "Error with specific email check.", email + " -- " + ex.Message, 8);
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                WriteLogEntry(logFilePath, "Error with email addresses lookup.", ex.Message, 8);
                            }
                            WriteLogEntry(logFilePath, "Registration failed for personal/named.", "License not found in file.", 5);
                            return false;

                        case "DEMO":
                            try
                            {
                                //Check All Email Addressses
                                foreach (string email in emailAddresses)
                                {
                                    try
                                    {
                                        foreach (string line in registrationLines)
                                        {
                                            try
                                            {
                                                if (CheckLine(email + "PST MOVER DEMO", line) || CheckLine(email.ToLower() + "PST MOVER DEMO".ToLower(), line))
                                                {
                                                    WriteRegString("LicenseFound", "Yes");
                                                    licenseFound = "Yes";
                                                    return true;
                                                }
                                            }
                                            catch (System.Exception ex)
                                            {
                                                WriteLogEntry(logFilePath, "Error line check to email.", line + " -- " + ex.Message + " -- " + email, 8);
                                            }
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        WriteLogEntry(logFilePath, "Error with specific email check.", email + " -- " + ex.Message, 8);
                                    }
                                }

                            }
                            catch (System.Exception ex)
                            {
                                WriteLogEntry(logFilePath, "Error with email addresses lookup.", ex.Message, 8);
                            }
                            WriteLogEntry(logFilePath, "Registration failed for Demo.", "License not found in file.", 5);
                            return false;
                        // Any type other than the three above fails without reading a line.
                        default:
                            WriteLogEntry(logFilePath, "Registration failed.", "License type invalid.", 5);
                            return false;
                    }
                }
                catch (System.Exception ex)
                {
                    WriteLogEntry(logFilePath, "Error with registration type lookup.", ex.Message, 5);
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error with registration", ex.Message, 5);
                return false;
            }
        }
        /// <summary>
        /// Compares the hash of text with one license line and picks the hash by line length. Lines
        /// of 1 to 42 characters use the MD5 result of CheckSum; longer lines use the SHA-256
        /// result of CheckSumSHA. The comparison is exact and case-sensitive, so surrounding
        /// whitespace on a line prevents a match.
        /// </summary>
        private static bool CheckLine(string text, string line)
        {
            bool licenseValid = false;
            try
            {
                if (line.Length >= 1)
                { //We need to make sure this is not a blank line, so we check length first.
                    // An MD5 result has 32 hex characters and a SHA-256 result has 64, so the
                    // 42-character limit puts each line in the branch whose hash length it can
                    // match.
                    if (line.Length <= 42) //MD5 Only
                    {
                        if (CheckSum(text) == line)
                        {
                            licenseValid = true;
                            return true;
                        }
                        else
                        {
                            licenseValid = false;
                            return false;
                        }
                    }
                    else //Has to be new PST code
                    {
                        if (CheckSumSHA(text) == line)
                        {
                            licenseValid = true;
                            return true;
                        }
                        else
                        {
                            licenseValid = false;
                            return false;
                        }
                    }
                }
                else
                {
                    // A blank line ends the check for this line with false; the callers' loops
                    // still go on to the remaining lines.
                    WriteLogEntry(logFilePath, "Registration line is empty.  Most likely reached end of file without finding valid license.", "", 5);

                    return false;
                }
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking license file line.", ex.Message, 8);
                // The flag is still false when the code gets here, so an exception never counts as
                // a match.
                return licenseValid;
            }
        }

        /// <summary>
        /// Returns the MD5 of the upper-cased UTF-8 text as 32 upper-case hex characters.
        /// BitConverter gives pairs such as "9F-0A-…", and the dashes are removed. On failure the
        /// empty starting value is returned, which can never equal a non-blank line.
        /// </summary>
        private static string CheckSum(string hashThis)
        {
            string md5 = "";
            try
            {
                // Upper-casing the input here makes MD5-based licenses ignore the case of the
                // address.
                using (MD5 md5Hash = MD5.Create())
                {

                    // Convert the input string to a byte array and compute the hash.
                    byte[] bytes = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(hashThis.ToUpper()));

                    // Create a new Stringbuilder to collect the bytes
                    // and create a string.
                    md5 = BitConverter.ToString(bytes).Replace("-", string.Empty);
                }
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error with checking license.", "--" + ex.Message, 8);
                return md5;
            }
            return md5;
        }

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 text, with no case change, as 64 lower-case hex
        /// characters. A line holding upper-case hex or a hash of differently cased text will not
        /// match.
        /// </summary>
        private static string CheckSumSHA(string hashThis)
        {
            string sha256 = string.Empty;
            try
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(hashThis);
                SHA256CryptoServiceProvider sHA256ManagedString = new SHA256CryptoServiceProvider();
                byte[] hash = sHA256ManagedString.ComputeHash(bytes);
                foreach (byte x in hash)
                {
                    // "x2" writes each byte as two lower-case digits, padding single digits with a
                    // zero, so byte 0x0A becomes "0a".
                    sha256 += string.Format("{0:x2}", x);
                }
                return sha256;
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error with checking license SHA256.", "--" + ex.Message, 8);
                return sha256;
            }
        }

        /// <summary>
        /// Picks the folder that items should go to: under the online archive folder when
        /// useOnlineArchive is set, otherwise under the store's root folder. It returns that root
        /// folder when subFolderName is empty, and otherwise walks or creates the configured
        /// subfolder. Returns null, after adding allowedErrorCount to errorCount, when the archive
        /// is missing or anything throws.
        /// </summary>
        private static MAPIFolder CheckArchiveFolder(Microsoft.Office.Interop.Outlook._Store store)
        {
            try
            {
                if (useOnlineArchive)
                {
                    //Write Log Entry only needed for debugging.
                    if (itemDebug)
                    {
                        WriteLogEntry(logFilePath, "Online Archive enabled.", useOnlineArchive.ToString(), 0);
                    }
                    // With archive use turned on, a missing archive folder is fatal for this run
                    // instead of falling back to the mailbox.
                    if (onlineArchiveFolder != null)
                    {
                        if (itemDebug)
                        {
                            WriteLogEntry(logFilePath, "Online archive folder text not null.", "", 0);
                        }

                        // An empty subFolderName targets the archive root itself.
                        if (subFolderName == "")
                        {
                            WriteLogEntry(logFilePath, "Target Folder Set", onlineArchiveFolder.Name, 0);
                            if (itemDebug)
                            {
                                WriteLogEntry(logFilePath, "Returning onlineArchiveFolder.", "", 0);
                            }
                            return onlineArchiveFolder;
                        }
                        else
                        {
                            //Subfolder needs to be set for this folder.  In the configuration file, use a \ to designate sub folders.
                            if (subFolderName.Contains("\\"))
                            {
                                if (itemDebug)
                                {
                                    WriteLogEntry(logFilePath, "Subfolder contains path character.", "", 0);
                                }

                                // The walk starts at the archive root and moves one level down for
                                // each segment, so "Archive\Old" finds or creates "Archive" under
                                // the root and then "Old" under it.
                                MAPIFolder currFolder = onlineArchiveFolder;
                                if (itemDebug)
                                {
                                    WriteLogEntry(logFilePath, "Current Folder set to onlineArchiveFolder.", "", 0);
                                }
                                bool foundFolder = false;
                                if (itemDebug)
                                {
                                    WriteLogEntry(logFilePath, "Splitting string into array.", "", 0);
                                }
                                // Leading, trailing or doubled backslashes make empty segments,
                                // which are logged and skipped below, so "\Archive\" resolves the
                                // same as "Archive".
                                string[] subNames = Regex.Split(subFolderName, Regex.Escape("\\"));
                                if (itemDebug)
                                {
                                    WriteLogEntry(logFilePath, "Looping through folders.", "", 0);
                                }
                                foreach (var sub in subNames)
                                {
                                    if (itemDebug)
                                    {
                                        WriteLogEntry(logFilePath, "Each folder in loop.", sub, 0);
                                    }
                                    if (sub.Length > 0)
                                    { //Prevents meaningless attempt to process value if sub is null.
                                        foundFolder = false;
                                        // This match is case-sensitive and does not stop at the
                                        // first hit, so if two children have exactly the same
                                        // name, the last one wins; a name that differs only in
                                        // case does not match and gets a new folder.
                                        foreach (MAPIFolder f in currFolder.Folders)
                                        {
                                            if (itemDebug)
                                            {
                                                WriteLogEntry(logFilePath, "Checking sub MAPI folders.", "", 0);
                                            }
                                            if (f.Name == sub)
                                            {
                                                foundFolder = true;
                                                currFolder = f;
                                            }
                                        }
                                        // A missing segment is created, and the walk then goes on
                                        // inside the new folder, so the whole path ends up
                                        // existing.
                                        if (!foundFolder)
                                        {
                                            if (itemDebug)
                                            {
                                                WriteLogEntry(logFilePath, "Creating sub folder and returning.", "", 0);
                                            }
                                            //If the Folder is Missing, let's create it.  :) This way we can explicitly write to the folder we want.
                                            currFolder = currFolder.Folders.Add(sub);
                                        }
                                    }
                                    else
                                    {
                                        WriteLogEntry(logFilePath, "SubFolderName configured value is invalid. Contains zero length value.", subFolderName, 0);
                                    }
                                }
                                WriteLogEntry(logFilePath, "Target Folder Set", currFolder.Name, 0);
                                return currFolder;
                            }
                            else
                            {

                                //Check sub folders for match
                                foreach (MAPIFolder f in onlineArchiveFolder.Folders)
                                {
                                    // A single name without a backslash is matched
                                    // case-insensitively among direct children only, unlike the
                                    // case-sensitive walk above.
                                    if (f.Name.ToUpper() == subFolderName.ToUpper())
                                    {
                                        WriteLogEntry(logFilePath, "Target Folder Set", f.Name, 0);
                                        return f;
                                    }
                                }
                                WriteLogEntry(logFilePath, "Target Folder Set", subFolderName, 0);
                                // No match: the folder is created directly under the archive root
                                // and returned.
                                return onlineArchiveFolder.Folders.Add(subFolderName);
                            }
                        }
                    }
                    else
                    {
                        WriteLogEntry(logFilePath, "Configuration set to use online archive but a valid archive was not found.", "", 3);
                        WriteLogEntry(logFilePath, "Critical Error", "Increasing error count by adding max number.", 1);
                        // Adding the full allowed count makes errorCount reach its limit, so later
                        // work that checks the limit stops.
                        errorCount = errorCount + allowedErrorCount; //This prevents us from doing any actions against a folder without valid archive if configured to use online archives.
                        return null;
                    }
                }
                else
                {
                    // Without the online archive, the same three cases apply to the mailbox root:
                    // empty name, backslash path, or single name.
                    if (subFolderName == "")
                    {
                        MAPIFolder folder = store.GetRootFolder();
                        WriteLogEntry(logFilePath, "Target Folder Set", folder.Name, 0);
                        return folder;
                    }
                    else
                    {
                        //Subfolder needs to be set for this folder.  In the configuration file, use a \ to designate sub folders.
                        if (subFolderName.Contains("\\"))
                        {
                            // Same segment walk as the archive branch, starting at the store root,
                            // with empty segments logged at level 7.
                            MAPIFolder currFolder = store.GetRootFolder();
                            bool foundFolder = false;
                            string[] subNames = Regex.Split(subFolderName, Regex.Escape("\\"));
                            foreach (var sub in subNames)
                            {
                                if (sub.Length > 0)
                                { //Prevents meaningless attempt to process value if sub is null.
                                    foundFolder = false;
                                    foreach (MAPIFolder f in currFolder.Folders)
                                    {
                                        if (f.Name == sub)
                                        {
                                            foundFolder = true;
                                            currFolder = f; //add new folder as the current folder to look in the next loop.
                                        }
                                    }
                                    if (!foundFolder)
                                    {
                                        //Create New Folder if not already created.  :)  We can now directly write to this folder programmatically if it does not exist.
                                        currFolder = currFolder.Folders.Add(sub);
                                    }
                                }
                                else
                                {
                                    WriteLogEntry(logFilePath, "SubFolderName configured value is invalid. Contains zero length value.", subFolderName, 7);
                                }
                            }
                            WriteLogEntry(logFilePath, "Target Folder Set", currFolder.Name, 0);
                            return currFolder;
                        }
                        else
                        {
                            // Single-name lookup under the store root; a child whose name cannot
                            // be read is logged and skipped, so one unreadable folder does not
                            // stop the search.
                            MAPIFolder folder = store.GetRootFolder();
                            foreach (MAPIFolder f in folder.Folders)
                            {
                                try
                                {
                                    if (itemDebug)
                                    {
                                        WriteLogEntry(logFilePath, "Folder Name.", f.Name.ToString(), 0);
                                    }
                                    if (f.Name.ToUpper() == subFolderName.ToUpper())
                                    {
                                        WriteLogEntry(logFilePath, "Target Folder Set", f.Name, 0);
                                        return f; //we found our match return it as the folder to put items into.
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    WriteLogEntry(logFilePath, "Error reading folder name.", ex.Message, 8);
                                }
                            }

                            WriteLogEntry(logFilePath, "Target Folder Set", subFolderName, 0);
                            // No child matched, so the subfolder is created under the root and
                            // returned.
                            return folder.Folders.Add(subFolderName);
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error setting target folder - Checking Archive.", ex.Message, 4);
                // The extra hint is logged only for the class-not-registered COM error, together
                // with the general error logged just above.
                if (ex.Message.Contains("Class not registered (Exception from HRESULT: 0x80040154"))
                {
                    WriteLogEntry(logFilePath, "Possible resolution - ", "This error is seen when there is a folder under the mailbox that is not accessible due to broken integration.  Commonly seen with InfoPath.  Check each mailbox sub folder to see if you can see the contents.", 9);
                }
                WriteLogEntry(logFilePath, "Critical Error", "Increasing error count by adding max number.", 1);
                // Any failure here, with or without the archive, pushes errorCount to its limit
                // and returns null.
                errorCount = errorCount + allowedErrorCount; //This prevents us from doing any actions against a folder without valid archive if configured to use online archives.
                return null;
            }
        }

        /// <summary>
        /// Returns the child of mFolder whose name matches pstName in any case, creating it when
        /// none does. On failure it still raises errorCount by allowedErrorCount, but returns
        /// mFolder instead of null, so the caller gets the parent folder back.
        /// </summary>
        private static MAPIFolder CheckPSTNameInArchiveFolder(MAPIFolder mFolder, string pstName)
        {
            try
            {
                foreach (MAPIFolder f in mFolder.Folders)
                {
                    if (f.Name.ToUpper() == pstName.ToUpper())
                    {
                        WriteLogEntry(logFilePath, "Target Folder Set", f.Name, 0);
                        return f;
                    }
                }
                WriteLogEntry(logFilePath, "Target Folder Set", pstName, 0);
                // Folders.Add runs only after no existing child matched, so repeated calls with
                // the same name reuse one folder.
                return mFolder.Folders.Add(pstName);
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error setting target folder - " + pstName, ex.Message, 4);
                WriteLogEntry(logFilePath, "Critical Error", "Increasing error count by adding max number.", 1);
                errorCount = errorCount + allowedErrorCount; //This prevents us from doing any actions against a folder without valid archive if configured to use online archives.
                // Returning the parent instead of null means a caller that does not check
                // errorCount would write into mFolder itself.
                return mFolder;

            }

        }

    }
}
