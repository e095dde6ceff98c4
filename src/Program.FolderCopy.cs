/*
 * Copies or moves the items of a PST folder tree into a target mailbox folder tree, and holds
 * helpers the migration run relies on. CopyToArchive passes each source folder's items to
 * ProcessItems, either in repeated MOVE passes or in resumable COPY blocks tracked by a CopyStatus
 * record, then finds or creates each matching target subfolder and recurses into it. Failures feed
 * the shared errorCount, criticalErrorFound and outlookProcessingError fields, which Main reads
 * afterwards to decide whether a store counts as processed. The other methods check antivirus
 * state through WMI, write the log with optional error tracking, pull values out of autodiscover
 * XML text, and save the PST file list to the registry.
 */
using Microsoft.Office.Interop.Outlook; //must reference Microsoft Outlook Object Library in Solution Explorer - solution was to browse for file and pick "Outlook.exe" manually
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Data.Odbc;
using System.Management;
using System.Windows.Forms;
using System.Diagnostics;
using System.Configuration;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace PST_Mover_for_Outlook
{
    internal partial class Program
    {
        /// <summary>
        /// Processes one source folder and then, recursively, every subfolder beneath it. The root
        /// call passes isRootFolder true so the store root can land in an archive folder with a
        /// different name; every nested call passes false. pstFilePath is used only to key the COPY
        /// progress record. Errors never propagate: they are logged and turned into counter or flag
        /// changes, and every path ends by clearing checkForExistingTargetFolder and returning
        /// false, a result the shown callers ignore.
        /// </summary>
        private static bool CopyToArchive(MAPIFolder pstSubFold, MAPIFolder archiveCurrentFold, bool isRootFolder, string pstFilePath)
        {
            try
            {
                // Runs ahead of the ignore check, so even folders that are skipped are passed to
                // it.
                UpdateCurrentFolders(pstSubFold, archiveCurrentFold);

                // Declared once for the whole call and reused for every subfolder in the loop
                // below, so it can still point at the previous subfolder's target when a lookup or
                // create fails; the name comparison further down catches that case.
                MAPIFolder archiveSubFolder = null;

                // An ignored folder skips item processing, the subfolder walk and every error
                // penalty; control falls straight to the cleanup at the end of the method.
                if (!Program.IgnoreFolder(pstSubFold.Name))
                {
                    // The non-short-circuit | still gives a plain OR: nested calls continue only
                    // when the two folder names are equal, while the root call always continues
                    // because a store root and the chosen archive folder usually differ in name.
                    if (pstSubFold.Name == archiveCurrentFold.Name | isRootFolder)
                    {
                        WriteLogEntry(logFilePath, "Starting Folder", pstSubFold.Name, 0);
                        // Copies the folder view only when the CopyFolderViews setting is on; it
                        // runs before any items are processed.
                        if (copyFolderViews) { CopyFolderView(pstSubFold, archiveCurrentFold); }

                        // Snapshot of the source item count taken before any item leaves the
                        // folder. In MOVE mode the live count shrinks as items go, so both the
                        // loop limit and the block sizes below rely on this fixed number.
                        int tempSourceCount = pstSubFold.Items.Count;

                        // The mode is upper-cased again here, so any casing of MOVE or COPY works.
                        // A value that is neither skips item processing entirely, yet the folder
                        // is still counted and its subfolders are still walked, because that code
                        // sits after the switch.
                        switch (moveOrCopy.ToUpper())
                        {
                            case "MOVE":
                                // Baseline of the process-wide item counter, used only for the
                                // loop's exit test below.
                                double startItemCount = Program.itemCount;
                                bool exit = false;
                                // MOVE repeats whole-folder passes because items leave the source
                                // as they are moved; each pass works on whatever remains.
                                do
                                {
                                    // Stops once the source folder is empty or the previous pass
                                    // set exit through its ref parameter.
                                    if (pstSubFold.Items.Count == 0 || exit)
                                        break;

                                    // A throwaway status object per pass: MOVE progress is not
                                    // recorded for resuming, unlike COPY.
                                    CopyStatus moveStatus = new CopyStatus();
                                    Program.ProcessItems(pstSubFold, archiveCurrentFold, ref exit, ref moveStatus);
                                    moveStatus = null;
                                    // After every pass the run pauses through Wait, which sleeps
                                    // at least ten seconds, and forces a garbage collection so COM
                                    // wrappers created for the pass can be released.
                                    Program.Wait();
                                    GC.Collect();
                                } while (Program.itemCount - startItemCount <= ((double)tempSourceCount) + 1);
                                break;
                            case "COPY":
                                // Fetches the stored progress record keyed by PST file path plus
                                // source folder path, so a later run can resume where an earlier
                                // one stopped.
                                CopyStatus status = Program.CurrentCopyStatus(pstFilePath, pstSubFold.FullFolderPath);
                                // Refreshes the record with the current target path and live
                                // counts on both sides before deciding where to resume.
                                status.DestinationFolderPath = archiveCurrentFold.FullFolderPath;
                                status.SourceTotalItems = pstSubFold.Items.Count;
                                status.DestinationTotalItems = archiveCurrentFold.Items.Count;
                                // A folder is skipped only when the record shows it both processed
                                // through and completed; either flag false means more work.
                                if (!status.ProcessedThrough || !status.Completed)
                                {
                                    // Small folders fit in a single ProcessItems call. Example:
                                    // with itemBlock 100, a folder of 99 items gives 99 + 1 = 100,
                                    // which passes and is handled in one call; 100 items gives 101
                                    // and takes the block path.
                                    if ((float)(tempSourceCount + 1) <= itemBlock)
                                    {
                                        // CheckLastIndex holds when the stored index agrees with
                                        // the counts, as the debug log line states; processing
                                        // then resumes right after LastIndex.
                                        if (status.CheckLastIndex)
                                        { 
                                            if (itemDebug) { Program.WriteLogEntry(Program.logFilePath, "Index matched counts.  Starting at last index.", status.LastIndex.ToString(), 0); }
                                            // The range runs from one past LastIndex to one past
                                            // the source count.
                                            Program.ProcessItems(pstSubFold, archiveCurrentFold, status.LastIndex + 1, tempSourceCount + 1, ref status);
                                        }
                                        else
                                        {
                                            // The target already holds more items than the stored
                                            // index accounts for, so some of the range may already
                                            // be copied. Example: LastIndex 40 and 55 items in the
                                            // target raise the shared tempCheckForExisting flag
                                            // for ProcessItems. An empty target never raises it.
                                            if (status.DestinationTotalItems > status.LastIndex && status.DestinationTotalItems != 0)
                                            {
                                                tempCheckForExisting = true;
                                                if (itemDebug) { Program.WriteLogEntry(Program.logFilePath, "Copy status last index did not match destination counts.  Setting check for existing until processed.", "Last Index: " + status.LastIndex.ToString(), 0); }
                                            }
                                            // Same range as the matched case; only the
                                            // tempCheckForExisting flag differs.
                                            Program.ProcessItems(pstSubFold, archiveCurrentFold, status.LastIndex + 1, tempSourceCount + 1, ref status);
                                        }

                                        // One pause and collection after the single call.
                                        Program.Wait();
                                        GC.Collect();
                                    }
                                    else
                                    {
                                        // Large folders are split into blocks of itemBlock items,
                                        // starting one past the stored index.
                                        int tempStart = 0;
                                        if (status.CheckLastIndex)
                                        { 
                                            if (itemDebug) { Program.WriteLogEntry(Program.logFilePath, "Index matched counts.  Starting at last index.", status.LastIndex.ToString(), 0); }
                                            tempStart = status.LastIndex + 1; 
                                        }
                                        else
                                        {
                                            // Same test as the small-folder path, but without the
                                            // check for an empty target.
                                            if (status.DestinationTotalItems > status.LastIndex)
                                            {
                                                tempCheckForExisting = true;
                                                if (itemDebug) { Program.WriteLogEntry(Program.logFilePath, "Copy status last index did not match destination counts.  Setting check for existing until processed.", "Last Index: " + status.LastIndex.ToString(), 0); }
                                            }
                                            tempStart = status.LastIndex + 1;
                                        }

                                        // Number of full blocks. Example: 250 source items and
                                        // itemBlock 100 give 251 / 100, which lets the loop below
                                        // run for i = 1 and i = 2 whether the quotient is whole or
                                        // fractional.
                                        double tempNumOfResets = (tempSourceCount + 1) / itemBlock;
                                        // Continuing the example with LastIndex 0, so tempStart
                                        // starts at 1: the first pass calls ProcessItems with (1,
                                        // 101), the second with (101, 201), and the tail call
                                        // after the loop covers (201, 251).
                                        for (double i = 1; i <= tempNumOfResets; i++)
                                        {
                                            // A full block fits before the end of the folder, so
                                            // the end argument is tempStart + itemBlock.
                                            if (tempStart + itemBlock < tempSourceCount + 1)
                                            {
                                                Program.ProcessItems(pstSubFold, archiveCurrentFold, tempStart, tempStart + itemBlock, ref status);
                                                // The next block starts where this one ended, so the
                                                // start and end values of consecutive calls touch.
                                                tempStart = tempStart + itemBlock;
                                                Program.Wait();
                                                GC.Collect();
                                            }
                                            else
                                            {
                                                // The remaining block is shorter than itemBlock, so
                                                // the range is capped at one past the source count.
                                                Program.ProcessItems(pstSubFold, archiveCurrentFold, tempStart, tempSourceCount + 1, ref status);
                                                // Moving tempStart to the end makes any further loop
                                                // pass and the tail call use the capped range as
                                                // well.
                                                tempStart = tempSourceCount + 1;
                                                Program.Wait();
                                                GC.Collect();
                                            }
                                            // While the check-for-existing flag is up, the target
                                            // count is reread after every block, so the flag can
                                            // drop as soon as the stored index catches up with the
                                            // target.
                                            if (tempCheckForExisting)
                                            {
                                                status.DestinationTotalItems = archiveCurrentFold.Items.Count;
                                                // Once CheckLastIndex holds against the fresh count,
                                                // the flag is cleared and later blocks are processed
                                                // without that extra check.
                                                if (status.CheckLastIndex) { tempCheckForExisting = false; if (itemDebug) { Program.WriteLogEntry(Program.logFilePath, "Index caught-up with destination counts.  Turning off check for existing.", status.LastIndex.ToString(), 0); } }
                                            }
                                        }
                                        // Picks up items past the last full block, such as the
                                        // (201, 251) range in the example above.
                                        if (tempStart <= tempSourceCount + 1)
                                        {
                                            Program.ProcessItems(pstSubFold, archiveCurrentFold, tempStart, tempSourceCount + 1, ref status);

                                            Program.Wait();
                                            GC.Collect();
                                        }
                                    }
                                    // The record is only advanced when neither a critical error
                                    // nor an Outlook processing error was raised during this
                                    // folder, so a failed folder is retried from its stored index
                                    // later.
                                    if (!criticalErrorFound && !outlookProcessingError)
                                    {
                                        try
                                        {
                                            // Both counts are reread after processing, because the
                                            // values taken before the blocks are stale.
                                            status.SourceTotalItems = pstSubFold.Items.Count;
                                            status.DestinationTotalItems = archiveCurrentFold.Items.Count;

                                            // Marked processed through before the completion test,
                                            // so that test only depends on the counts.
                                            status.ProcessedThrough = true;

                                            // Completed when source and target counts match
                                            // exactly.
                                            if (status.SourceTotalItems == status.DestinationTotalItems & status.ProcessedThrough)
                                            {
                                                status.Completed = true;
                                            }
                                            else if (status.SourceTotalItems - status.DestinationTotalItems - allowedErrorCount <= 0 && status.ProcessedThrough)
                                            {
                                                status.Completed = true;
                                            }
                                            // The shared flag is cleared so the next folder starts
                                            // without the extra check.
                                            tempCheckForExisting = false;
                                        }
                                        catch (System.Exception e)
                                        {
                                            // Failing to read counts here is treated as critical
                                            // and also marks an Outlook processing error, which
                                            // keeps Main from marking the store processed.
                                            WriteLogEntry(Program.logFilePath, "Error checking counts after folder processing.", e.Message, 7);
                                            criticalErrorFound = true;
                                            outlookProcessingError = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // The stored record says the folder is done; items are skipped
                                    // but subfolders are still walked below.
                                    WriteLogEntry(Program.logFilePath, "Copy of folder items already completed.", pstSubFold.FullFolderPath, 0);
                                }
                                break;
                        }
                        // Counts every folder that reached this point, whatever the mode and
                        // whether or not items were copied.
                        folderCount++;

                        // Each child folder is matched to a target child by name, created if
                        // missing, and processed by a recursive call.
                        foreach (Folder pstSubSubFolder in pstSubFold.Folders)
                        {
                            try
                            {
                                bool tempFoundFolder = false;
                                // Case-insensitive match against every existing target child. If
                                // more than one matches, the last one in enumeration order wins,
                                // since the loop never breaks.
                                foreach (Folder currentSubsArchiveFolder in archiveCurrentFold.Folders)
                                {
                                    if (currentSubsArchiveFolder.Name.ToUpper() == pstSubSubFolder.Name.ToUpper())
                                    {
                                        archiveSubFolder = currentSubsArchiveFolder;
                                        tempFoundFolder = true;
                                    }
                                }

                                // No existing target child matched, so one is created with the
                                // source name.
                                if (!tempFoundFolder)
                                {
                                    try
                                    {
                                        // Order of checks: calendar item type first, then
                                        // well-known folder names, then contact, journal, task,
                                        // note and post item types, and finally a plain folder.
                                        // Each typed Add is retried as a plain Add through
                                        // Type.Missing if Outlook refuses the typed one.
                                        if (pstSubSubFolder.DefaultItemType == OlItemType.olAppointmentItem)
                                        {
                                            try
                                            {
                                                // Creates the folder with the calendar default type
                                                // so appointments keep their folder kind.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderCalendar);
                                            }
                                            catch
                                            {
                                                // Fallback: a plain folder with the source name, so
                                                // the walk can continue even if the typed create
                                                // failed.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.Name.ToUpper() == "Sent Items".ToUpper())
                                        {
                                            try
                                            {
                                                // The Sent Items name gets the sent mail folder
                                                // type.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderSentMail);
                                            }
                                            catch
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.Name.ToUpper() == "Suggested Contacts".ToUpper())
                                        {
                                            try
                                            {
                                                // The Suggested Contacts name gets its own default
                                                // folder type.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderSuggestedContacts);
                                            }
                                            catch
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.Name.ToUpper() == "DRAFTS")
                                        {
                                            try
                                            {
                                                // Names are compared upper-cased, so any casing of
                                                // Drafts matches here.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderDrafts);
                                            }
                                            catch
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.Name.ToUpper() == "OUTBOX")
                                        {
                                            try
                                            {
                                                // The Outbox name gets the outbox folder type.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderOutbox);
                                            }
                                            catch
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.Name.ToUpper() == "INBOX")
                                        {
                                            try
                                            {
                                                // The Inbox name gets the inbox folder type.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderInbox);
                                            }
                                            catch
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.Name.ToUpper() == "SENT ITEMS")
                                        {
                                            try
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderSentMail);
                                            }
                                            catch
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.DefaultItemType == OlItemType.olContactItem)
                                        {
                                            try
                                            {
                                                // Contact folders that did not match a name above
                                                // are created with the contacts type.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderContacts);
                                            }
                                            catch
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.DefaultItemType == OlItemType.olJournalItem)
                                        {
                                            try
                                            {
                                                // Journal folders get the journal type.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderJournal);
                                            }
                                            catch
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.DefaultItemType == OlItemType.olTaskItem)
                                        {
                                            try
                                            {
                                                // Task folders get the tasks type.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderTasks);
                                            }
                                            catch
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.DefaultItemType == OlItemType.olNoteItem)
                                        {
                                            try
                                            {
                                                // Note folders get the notes type.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderNotes);
                                            }
                                            catch
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.DefaultItemType == OlItemType.olPostItem)
                                        {
                                            try
                                            {
                                                // Folders whose default item type is a post item are
                                                // created with the RSS feeds folder type.
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, OlDefaultFolders.olFolderRssFeeds);
                                            }
                                            catch
                                            {
                                                archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                            }
                                        }
                                        else if (pstSubSubFolder.Name.ToUpper().Contains("DELETED ITEMS".ToUpper()))
                                        {
                                            // Any name containing Deleted Items becomes a plain
                                            // folder, with no typed attempt.
                                            archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                        }
                                        else
                                        {
                                            archiveSubFolder = archiveCurrentFold.Folders.Add(pstSubSubFolder.Name, Type.Missing);
                                        }
                                    }
                                    catch (System.Exception e)
                                    {
                                        // A failed create adds allowedErrorCount + 1 to the error
                                        // count, which alone pushes the count past the allowed
                                        // limit. Example: allowedErrorCount 10 and errorCount 0
                                        // give 11, so Main's test that allowedErrorCount is
                                        // greater than errorCount fails and the PST is not marked
                                        // processed.
                                        Program.WriteLogEntry(logFilePath, "Error creating subfolder. Increasing error count by max value.", e.Message, 4);
                                        errorCount = errorCount + 1 + allowedErrorCount;
                                    }
                                }

                                // A null target means neither lookup nor create produced a folder
                                // for any subfolder so far.
                                if (!(archiveSubFolder is null))
                                {
                                    // Guards against a stale reference from an earlier iteration
                                    // or a folder created under another name: recursion happens
                                    // only when the names agree ignoring case.
                                    if (pstSubSubFolder.Name.ToUpper() == archiveSubFolder.Name.ToUpper())
                                    {
                                        if (!Program.IgnoreFolder(pstSubSubFolder.Name))
                                        {
                                            // Nested calls pass isRootFolder false, so the callee
                                            // insists on matching names.
                                            CopyToArchive(pstSubSubFolder, archiveSubFolder, false, pstFilePath);
                                        }
                                    }
                                    else
                                    {
                                        Program.WriteLogEntry(Program.logFilePath, "Folder names did not match.  Increasing error count by max value.", pstSubSubFolder.Name, 4);
                                        // Name mismatch carries the same allowedErrorCount + 1
                                        // penalty as a failed create.
                                        errorCount = errorCount + 1 + allowedErrorCount;
                                    }
                                }
                                else
                                {
                                    Program.WriteLogEntry(Program.logFilePath, "Could not create folder.  Increasing error count by max value.", pstSubSubFolder.Name, 4);
                                    // No target folder at all also carries the maximum penalty.
                                    errorCount = errorCount + 1 + allowedErrorCount;
                                }
                                // Pause after each subfolder, in milliseconds from
                                // ItemSleepMilliseconds, which Main floors at 400, or at 1200 when
                                // the online archive is used.
                                System.Threading.Thread.Sleep(itemSleep);
                            }
                            catch (System.Exception e)
                            {
                                WriteLogEntry(logFilePath, "Error processing PST folder", e.Message, 4);
                                // An unexpected error inside one subfolder costs only one error
                                // and the loop moves on to the next subfolder.
                                errorCount = errorCount + 1;
                            }
                        }
                    }
                    else
                    {
                        WriteLogEntry(logFilePath, "Folder names did not match in item processing.  Increasing error count by max value.", pstSubFold.Name, 4);
                        // Reached only for nested calls whose target name differs from the source
                        // name; carries the maximum penalty.
                        errorCount = errorCount + 1 + allowedErrorCount;
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any error not handled deeper ends processing of this folder and its subfolders.
                WriteLogEntry(logFilePath, "Error in folder processing", e.Message, 4);

                // Lost connections to Exchange or an unavailable RPC server, detected by message
                // text, are marked critical so Main can restart the run when RestartOnFailure is
                // set.
                if (e.Message.Contains("Network problems are preventing connection to Microsoft Exchange") || e.Message.Contains("The RPC server is unavailable"))
                { criticalErrorFound = true; }
                // Every failure reaching this catch stops Main from marking the current store
                // processed.
                outlookProcessingError = true;
            }
            // Cleared on every exit from the method, whatever path was taken.
            checkForExistingTargetFolder = "";
            return false;
        }


        /// <summary>
        /// Copies each immediate subfolder of the source, with its contents, into the target in one
        /// Folder.CopyTo call each, instead of item by item. Failures are counted one per folder,
        /// and the method always returns false.
        /// </summary>
        private static bool CopyToArchiveFolder(MAPIFolder pstSubFold, MAPIFolder archiveCurrentFold)
        {
            try
            {
                foreach (Folder pstSubSubFolder in pstSubFold.Folders)
                {
                    try
                    {
                        // CopyTo copies the whole subfolder tree under the target; the loop does
                        // not recurse itself.
                        pstSubSubFolder.CopyTo(archiveCurrentFold);
                        folderCount++;
                        // The same per-folder pause that CopyToArchive uses.
                        System.Threading.Thread.Sleep(itemSleep);
                    }
                    catch (System.Exception e)
                    {
                        WriteLogEntry(logFilePath, "Error copying PST folder", e.Message, 4);
                        errorCount = errorCount + 1;
                    }
                }
            }
            catch (System.Exception e)
            {
                WriteLogEntry(logFilePath, "Error processing PST folder", e.Message, 4);
                errorCount = errorCount + 1;
            }
            return false;
        }


        /// <summary>
        /// Reports whether any antivirus product registered with Windows Security Center shows
        /// up-to-date state. It checks once, waits five minutes and checks again before giving up,
        /// and records each outcome as Valid, Invalid or CheckError both in the registry and in
        /// securityCenterCheck.
        /// </summary>
        public static bool AntivirusUptoDate()
        {
            WriteLogEntry(logFilePath, "Starting AntiVirus Check.", "", 0);
            // WMI namespace on the local machine, addressed by name.
            string scope = @"\\" + Environment.MachineName + @"\root\SecurityCenter2";

            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher(scope, "SELECT * FROM AntiVirusProduct");

                // The first product that passes is enough; the rest are not examined.
                foreach (ManagementObject antivirusProduct in query.Get())
                {
                    // productState is parsed as an integer and rendered in hexadecimal, and its
                    // last two hex digits are compared. Example: 397568 renders as 61100 and
                    // passes, while 397584 renders as 61110 and fails. A value shorter than two
                    // hex digits, such as 0, makes Substring throw and lands in the CheckError
                    // branch.
                    string state = int.Parse(antivirusProduct["productState"].ToString()).ToString("X");
                    if (state.Substring(state.Length - 2, 2) == "00")
                    {
                        WriteLogEntry(logFilePath, "AntiVirus Check", "Up to date", 0);
                        WriteRegString("SecurityCenterCheck", "Valid");
                        securityCenterCheck = "Valid";
                        return true;
                    }
                }
                // No product passed, or none was listed at all; the log and registry show Invalid
                // during the wait.
                WriteLogEntry(logFilePath, "AntiVirus Check", "Not up to date.  Checking again in 5 minutes.", 0);
                WriteRegString("SecurityCenterCheck", "Invalid");
                securityCenterCheck = "Invalid";
                // 300000 ms, a single five-minute wait before the second and last check.
                System.Threading.Thread.Sleep(300000);

                // A fresh query so the second check sees current product state rather than the
                // earlier result set.
                ManagementObjectSearcher query2 = new ManagementObjectSearcher(scope, "SELECT * FROM AntiVirusProduct");

                foreach (ManagementObject antivirusProduct in query2.Get())
                {
                    string state = int.Parse(antivirusProduct["productState"].ToString()).ToString("X");
                    if (state.Substring(state.Length - 2, 2) == "00")
                    {
                        WriteLogEntry(logFilePath, "AntiVirus Check", "Up to date", 0);
                        WriteRegString("SecurityCenterCheck", "Valid");
                        securityCenterCheck = "Valid";
                        return true;
                    }
                }
                // Logged at level 7 when the second check also fails.
                WriteLogEntry(logFilePath, "AntiVirus Check", "Not up to date.", 7);
                WriteRegString("SecurityCenterCheck", "Invalid");
                securityCenterCheck = "Invalid";
                return false;
            }
            catch (System.Exception e)
            {
                // Any WMI or parse failure is reported as CheckError and returns false, the same
                // as an out-of-date result.
                WriteLogEntry(logFilePath, "AntiVirus Check", "Error - " + e.Message, 7);
                WriteRegString("SecurityCenterCheck", "CheckError");
                securityCenterCheck = "CheckError";
                return false;
            }
        }


        /// <summary>
        /// Pauses processing between item batches: one fixed ten-second sleep, then further
        /// ten-second sleeps for as long as IsSynching returns true. Errors are logged and end the
        /// wait early.
        /// </summary>
        private static void Wait()
        {
            try
            {
                int i = 0;

                System.Threading.Thread.Sleep(10000);
                while (IsSynching())
                {
                    System.Threading.Thread.Sleep(10000);
                    i++;
                    // Once more than 18000 polls have passed, a level-6 entry is written on every
                    // further poll until the loop ends.
                    if (i > 18000)
                    {
                        WriteLogEntry(logFilePath, "Waiting more than 5 hours", "Wait Count = " + i.ToString(), 6);
                    }
                }
            }
            catch (System.Exception e)
            {
                WriteLogEntry(logFilePath, "Error in wait", e.Message, 4);
            }
        }


        /// <summary>
        /// Answers Wait's question of whether processing should keep pausing; a true result also
        /// writes a log entry naming the sync state, and any exception yields false.
        /// </summary>
        private static bool IsSynching()
        {
            bool result = false;
            try
            {
                OlSyncState syncState = OlSyncState.olSyncStopped;
                if (syncState == OlSyncState.olSyncStopped)
                {
                    return false;
                }
                else if (syncState == OlSyncState.olSyncStarted)
                {
                    WriteLogEntry(Program.logFilePath, "Processing paused during sync", "Current Sync State = " + syncState.ToString(), 0);
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return result;
        }


        /// <summary>
        /// Tells whether a message class appears in the SpecialClassList setting. The list is
        /// either one class or several separated by |, and matching is whole-string and
        /// case-insensitive. A list shorter than three characters, a null list or any exception,
        /// including a null messageClass, gives false.
        /// </summary>
        private static bool CheckClass(string messageClass)
        {
            try
            {
                if (!(classList is null) && classList.Length >= 3)
                {
                    if (classList.Contains("|"))
                    {
                        // Splitting on the escaped pipe is a plain split on |. Example:
                        // IPM.Note.A|IPM.Note.B gives two entries, and ipm.note.b matches the
                        // second.
                        string[] list = System.Text.RegularExpressions.Regex.Split(classList, System.Text.RegularExpressions.Regex.Escape("|"));
                        foreach (string item in list)
                        {
                            if (messageClass.ToUpper() == item.ToUpper()) { return true; }
                        }
                        // Returns false only after every entry was compared.
                        return false;
                    }
                    else
                    {
                        // A list with no pipe is treated as one class and compared whole.
                        if (messageClass.ToUpper() == classList.ToUpper()) { return true; }
                        else { return false; }
                    }
                }
                else { return false; }
            }
            catch { return false; }
        }


        /// <summary>
        /// Returns true when the item is an Outlook recall message and false otherwise, including
        /// on any error. With OutlookRecallMsgAction set to Delete in any casing, the item at index
        /// i is removed from the source folder first; i is passed by reference but not changed
        /// here, so the caller keeps control of its position in the collection.
        /// </summary>
        private static bool CheckMessageRecall(_MailItem mItem, ref MAPIFolder pstSubFold, ref int i)
        {
            try
            {
                if (mItem.MessageClass.ToUpper() == "IPM.OUTLOOK.RECALL")
                {
                    if (outlookRecallMsgAction.ToUpper() == "DELETE")
                    {
                        // Outlook Items collections are indexed from 1, so i must be a valid
                        // 1-based position in the folder.
                        pstSubFold.Items.Remove(i);
                        return true;
                    }
                    else { return true; }
                }
                else { return false; }
            }
            catch { return false; }
        }


        /// <summary>
        /// Appends one tab-separated line to the log at path, or starts a new log when message is
        /// Header. Paths shorter than four characters are ignored. Non-header entries also update
        /// lastLogEntry and may bump a tracked error count; any failure, such as a null data
        /// string, is reported on the console only, and the method always returns false.
        /// </summary>
        public static bool WriteLogEntry(string path, string message, string data, int errorLevel = 0)
        {
            try
            {
                if (path.Length >= 4)
                {
                    // A Header call deletes the old file, so the rename of the previous log in
                    // Main must run before it.
                    if (message == "Header") { File.Delete(path); }
                    using (StreamWriter sw = File.AppendText(path))
                    {
                        if (message == "Header")
                        {
                            // For a header, data is the column title row, followed by lines naming
                            // the running assembly, its version and its location.
                            sw.WriteLine(data);
                            sw.WriteLine(DateTime.Now.ToString() + "\tRunning Process Name\t" + Assembly.GetExecutingAssembly().GetName().Name);
                            sw.WriteLine(DateTime.Now.ToString() + "\tProcess Version\t" + Assembly.GetExecutingAssembly().GetName().Version?.ToString());
                            sw.WriteLine(DateTime.Now.ToString() + "\tLocation\t" + Assembly.GetExecutingAssembly().Location);
                        }
                        else
                        {
                            // Tabs and line breaks are stripped from data so every entry stays on
                            // one line with exactly three columns.
                            sw.WriteLine(DateTime.Now.ToString() + "\t" + message + "\t" + data.Replace("\t", "").Replace("\n", "").Replace("\r", ""));
                            // The last message is kept in lastLogEntry with --- between message
                            // and data.
                            lastLogEntry = message + " --- " + data.Replace("\t", "").Replace("\n", "").Replace("\r", "");
                            // Only nonzero levels up to topErrorLevel are tracked. Example: with
                            // topErrorLevel 5, level 4 is counted and levels 0 and 7 are not; the
                            // level-10 entries used for settings errors count only when
                            // topErrorLevel is 10.
                            if (trackErrors && errorLevel <= topErrorLevel && errorLevel != 0)
                            {
                                // CurrentErrorTracking returns the record for this message and
                                // data pair, and its per-run count is incremented.
                                Program.CurrentErrorTracking(message, data.Replace("\t", "").Replace("\n", "").Replace("\r", ""), errorLevel).CurrentProcessCount++;
                            }

                            // When data contains either of two fixed identifiers, an extra line
                            // with a suggested resolution is written right after the entry.
                            if (data.Contains("0006F03A-0000-0000-C000-000000000046") == true)
                            { sw.WriteLine(DateTime.Now.ToString() + "\tPossible resolution - \tEnsure Outlook and PST Migrator processes are running as the same user and the same elevation."); }
                            if (data.Contains("00063001-0000-0000-C000-000000000046") == true)
                            { sw.WriteLine(DateTime.Now.ToString() + "\tPossible resolution - \tDLL registration missing.  Repair Microsoft Office installation or search registry for empty 00063001-0000-0000-C000-000000000046 registrations (Typically found in HKCU) overriding correct keys."); }
                        }
                    }
                }
            }
            catch
            { Console.WriteLine("Error writing log file.  There could be an issue with the configuration file."); }
            return false;
        }


        /// <summary>
        /// Returns the owner SMTP text of the first alternative mailbox in the XML whose block
        /// contains an exact Type element of Archive and an OwnerSmtpAddress element. The XML is
        /// cut apart with case-insensitive regex splits rather than parsed, so element spelling and
        /// spacing must match exactly. Returns an empty string when nothing matches or on any
        /// error.
        /// </summary>
        private static string GetArchiveFolderText(string xml)
        {
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(xml, "<AlternativeMailbox>", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    // Splitting on the opening tag leaves text before the first mailbox as the
                    // first piece; only pieces that also contain the closing tag are examined.
                    string[] mailboxParts = System.Text.RegularExpressions.Regex.Split(xml, "<AlternativeMailbox>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    foreach (var item in mailboxParts)
                    {
                        if (System.Text.RegularExpressions.Regex.IsMatch(item, "</AlternativeMailbox>", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        {
                            // The text before the closing tag is the body of one
                            // AlternativeMailbox element.
                            string[] tempAltMailbox = System.Text.RegularExpressions.Regex.Split(item, "</AlternativeMailbox>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            if (System.Text.RegularExpressions.Regex.IsMatch(tempAltMailbox[0], "<Type>Archive</Type>", System.Text.RegularExpressions.RegexOptions.IgnoreCase) && System.Text.RegularExpressions.Regex.IsMatch(tempAltMailbox[0], "<OwnerSmtpAddress>", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                            {
                                // Takes what follows the first opening OwnerSmtpAddress tag, then
                                // what precedes its closing tag.
                                string[] tempOwnerSMTP = System.Text.RegularExpressions.Regex.Split(System.Text.RegularExpressions.Regex.Split(tempAltMailbox[0], "<OwnerSmtpAddress>", System.Text.RegularExpressions.RegexOptions.IgnoreCase)[1], "</OwnerSmtpAddress>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                WriteLogEntry(logFilePath, "Found archive mailbox owner smtp.", tempOwnerSMTP[0], 0);
                                // The first qualifying mailbox wins, and the found value is
                                // logged.
                                return tempOwnerSMTP[0];
                            }
                        }
                    }
                }
                return "";
            }
            catch { return ""; }
        }


        /// <summary>
        /// Same scan as GetArchiveFolderText but returns the DisplayName text of the first
        /// archive-type alternative mailbox. Its fallback differs: Not Found instead of an empty
        /// string, whether nothing matched or an error occurred.
        /// </summary>
        private static string GetArchiveFolderDisplay(string xml)
        {
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(xml, "<AlternativeMailbox>", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    string[] mailboxParts = System.Text.RegularExpressions.Regex.Split(xml, "<AlternativeMailbox>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    foreach (var item in mailboxParts)
                    {
                        if (System.Text.RegularExpressions.Regex.IsMatch(item, "</AlternativeMailbox>", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        {
                            string[] tempAltMailbox = System.Text.RegularExpressions.Regex.Split(item, "</AlternativeMailbox>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            if (System.Text.RegularExpressions.Regex.IsMatch(tempAltMailbox[0], "<Type>Archive</Type>", System.Text.RegularExpressions.RegexOptions.IgnoreCase) && System.Text.RegularExpressions.Regex.IsMatch(tempAltMailbox[0], "<DisplayName>", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                            {
                                // Example: a block holding Type Archive and DisplayName Online
                                // Archive returns Online Archive.
                                string[] tempDisplayName = System.Text.RegularExpressions.Regex.Split(System.Text.RegularExpressions.Regex.Split(tempAltMailbox[0], "<DisplayName>", System.Text.RegularExpressions.RegexOptions.IgnoreCase)[1], "</DisplayName>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                WriteLogEntry(logFilePath, "Found archive mailbox display name.", tempDisplayName[0], 0);
                                return tempDisplayName[0];
                            }
                        }
                    }
                }
                return "Not Found";
            }
            catch { return "Not Found"; }
        }


        /// <summary>
        /// Returns the text of the first AutoDiscoverSMTPAddress element that contains an @ sign,
        /// found with the same case-insensitive split approach. Elements without @ are passed over,
        /// and an empty string comes back when none qualify or on any error.
        /// </summary>
        private static string GetAutoDiscoverSMTPText(string xml)
        {
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(xml, "<AutoDiscoverSMTPAddress>", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    string[] addressParts = System.Text.RegularExpressions.Regex.Split(xml, "<AutoDiscoverSMTPAddress>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    foreach (var item in addressParts)
                    {
                        if (System.Text.RegularExpressions.Regex.IsMatch(item, "</AutoDiscoverSMTPAddress>", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        {
                            string[] tempAutoDiscoverAddress = System.Text.RegularExpressions.Regex.Split(item, "</AutoDiscoverSMTPAddress>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            if (tempAutoDiscoverAddress[0].Contains("@"))
                            {
                                return tempAutoDiscoverAddress[0];
                            }
                        }
                    }
                }
                return "";
            }
            catch { return ""; }
        }


        /// <summary>
        /// Saves the PST file list to the registry only when this run disconnected a PST or changed
        /// the list. The list is serialized by XML_Tasks and written through a fresh Registry
        /// wrapper under pstFilesRegPath; errors, with stack trace, are logged at level 4, and the
        /// method always returns false.
        /// </summary>
        private static bool WriteRegPSTFiles()
        {
            try
            {
                if (pstDisconnected || pstListUpdated)
                {
                    Registry reg = new Registry();
                    reg.LogFilePath = Program.logFilePath;
                    XML_Tasks xmlTasks = new XML_Tasks();
                    reg.RegWriteString(pstFilesRegPath, pstFilesRegText, xmlTasks.SerializeObject(pstFileRoot));
                }
            }
            catch (System.Exception e)
            {
                Program.WriteLogEntry(Program.logFilePath, "Error writing PST files registry information.", e.Message + e.StackTrace, 4);
            }
            return false;
        }
    }
}
