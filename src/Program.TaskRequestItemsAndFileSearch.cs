/*
 * Archives individual Outlook post and task-request items into an archive folder, and walks the
 * file system to find PST files or one file by name. Each CheckItem overload runs the same
 * pipeline for its item type: a message-class filter that may delete or skip the item, an optional
 * duplicate lookup keyed on the item's modification time, a form-restriction check, then a move or
 * a copy-then-move chosen by the moveOrCopy setting, with counters and tracking statistics updated
 * on each outcome. ProcessDir and ProcessOfflinePST inspect *.pst files, refresh their tracking
 * records, read the most used email address from files that are not too new, and register each
 * file in pstsInFileSystem and the store list; only ProcessDir recurses into subfolders. All
 * methods share static state of the partial Program class, such as settings strings, logFilePath
 * and the counters, and report failures through WriteLogEntry instead of throwing.
 */
using Microsoft.VisualBasic;
using Microsoft.Win32;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using Exception = System.Exception;
namespace PST_Mover_for_Outlook
{
    internal partial class Program
    {
        /// <summary>
        /// Archives one post item into archiveCurrentFold. The steps run in a fixed order: class
        /// filter, duplicate lookup, form restriction, then move or copy. An item stopped by any
        /// step is left in its source folder and adds nothing to itemCount. Every exception from
        /// the COM calls ends in the outer handler, so one failing item does not propagate to the
        /// caller.
        /// </summary>
        private static void CheckItem(Microsoft.Office.Interop.Outlook._PostItem mItem, ref Microsoft.Office.Interop.Outlook.MAPIFolder archiveCurrentFold, ref Microsoft.Office.Interop.Outlook.MAPIFolder pstSubFold)
        {
            try
            {
                if (mItem != null)
                {
                    // Items whose class CheckClass matches are decided by classAction alone: with
                    // DELETE in any letter case they are removed from the source folder, with any
                    // other value they are left alone, and in both cases nothing is archived or
                    // counted.
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        if (classAction.ToUpper() == "DELETE")
                        {
                            mItem.Delete();
                        }
                        return;
                    }
                    bool exists = false;
                    // The duplicate lookup runs when checkForExisting is YES in any letter case,
                    // or when tempCheckForExisting is set.
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        // LoadCheckForExistingHashes is given the target folder before each
                        // lookup, so the comparison below is made against that folder.
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        // The key is the SHA checksum of the modification time as text, followed
                        // by its Second, Millisecond and Ticks appended as decimal numbers; for a
                        // time with Second 7 and Millisecond 250 the string is the ToString text,
                        // then "7", then "250", then the tick count. Items with the same
                        // modification time down to the tick produce the same key.
                        exists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second + mItem.LastModificationTime.Millisecond + mItem.LastModificationTime.Ticks));
                        if (exists)
                        {
                            // On a match the item is left where it is; hashItemSleep goes back to
                            // hashItemSleepDefault and skipCopyStatusWrite is raised for code that
                            // reads these shared fields elsewhere.
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }
                    // Archiving goes ahead only for an item not found by the lookup whose class
                    // passes CheckRestrictForms; a null MessageClass also leaves the item
                    // uncounted and in place.
                    if (!exists && mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass))
                    {
                        // Reading Subject or Size can fail on an item, so this diagnostic block
                        // has its own handler; a failure here is logged and the move or copy below
                        // still runs.
                        try
                        {
                            // The subject log line and the currentMessageSize update happen only
                            // with itemDebug on; otherwise this method does not touch
                            // currentMessageSize.
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                {
                                    WriteLogEntry(logFilePath, "Item Debug", mItem.Subject + "-" + mItem.MessageClass, 0);
                                }
                                if (mItem.Size >= 0)
                                {
                                    try
                                    {
                                        currentMessageSize = mItem.Size;
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteLogEntry(logFilePath, "Error in setting current message size.", ex.Message, 6);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error in reading subject or message class.", ex.Message, 8);
                        }
                        // moveOrCopy is compared in upper case; MOVE and COPY are the only values
                        // acted on, and any other value returns with the item untouched and
                        // uncounted.
                        string action = moveOrCopy.ToUpper();
                        if (action == "MOVE")
                        {
                            // Only this post item overload clears ReminderSet; the task-request
                            // overloads move their items without changing reminders.
                            mItem.ReminderSet = false;
                            // Move returns the item object in the destination folder; that wrapper
                            // is released at once because nothing here uses it, so COM references
                            // do not build up while a large folder is processed.
                            Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                            if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                            {
                                // AddCheckForExistingHash is reached only after Move has returned
                                // without throwing, so a failed move never records a hash.
                                AddCheckForExistingHash(mItem);
                            }
                            // Releasing mItem and setting the parameter to null ends this method's
                            // use of the source item; mItem is passed by value, so the caller's
                            // variable is not changed.
                            Marshal.ReleaseComObject(mItem);
                            mItem = null;
                            // itemCount is a float that grows by one per archived item.
                            // UpdateTrackingStatistics takes three counts, used in this file as
                            // moved, errors and copied, so a move passes (1, 0, 0).
                            itemCount += 1f;
                            UpdateTrackingStatistics(1f, 0f, 0f);
                            return;
                        }
                        if (action != "COPY")
                        {
                            return;
                        }
                        // Copy makes a duplicate next to the original, and that duplicate is then
                        // moved to the archive folder, so the source item stays where it was.
                        // Should the duplicate not be a _PostItem, the as-cast gives null and the
                        // next line throws into the outer handler, which counts an error.
                        _PostItem copiedItem = (mItem.Copy() as _PostItem);
                        copiedItem.ReminderSet = false;
                        Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold));
                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                        {
                            AddCheckForExistingHash(mItem);
                        }
                        // Both the duplicate's wrapper and the source item are released, then the
                        // copy is counted as (0, 0, 1).
                        Marshal.ReleaseComObject(copiedItem);
                        Marshal.ReleaseComObject(mItem);
                        mItem = null;
                        itemCount += 1f;
                        UpdateTrackingStatistics(0f, 0f, 1f);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from the calls above, including a failed Move or Copy, lands here:
                // the message is logged, errorCount grows by one and an error is recorded as (0,
                // 1, 0). The item stays wherever the failure left it.
                WriteLogEntry(logFilePath, "Error processing PostItem item", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0f, 1f, 0f);
            }
        }

        /// <summary>
        /// Runs the same pipeline as the post item overload for task-request acceptances, without
        /// clearing ReminderSet before the move.
        /// </summary>
        private static void CheckItem(Microsoft.Office.Interop.Outlook._TaskRequestAcceptItem mItem, ref Microsoft.Office.Interop.Outlook.MAPIFolder archiveCurrentFold, ref Microsoft.Office.Interop.Outlook.MAPIFolder pstSubFold)
        {
            try
            {
                if (mItem != null)
                {
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        if (classAction.ToUpper() == "DELETE")
                        {
                            mItem.Delete();
                        }
                        return;
                    }
                    bool exists = false;
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        // Same key as in the other overloads: modification time text plus its
                        // seconds, milliseconds and ticks, hashed with CheckSumSHA.
                        exists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second + mItem.LastModificationTime.Millisecond + mItem.LastModificationTime.Ticks));
                        if (exists)
                        {
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }
                    if (!exists && mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass))
                    {
                        try
                        {
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                {
                                    WriteLogEntry(logFilePath, "Item Debug", mItem.Subject + "-" + mItem.MessageClass, 0);
                                }
                                if (mItem.Size >= 0)
                                {
                                    try
                                    {
                                        currentMessageSize = mItem.Size;
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteLogEntry(logFilePath, "Error in setting current message size.", ex.Message, 6);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error in reading subject or message class.", ex.Message, 8);
                        }
                        string action = moveOrCopy.ToUpper();
                        if (action == "MOVE")
                        {
                            // The object returned by Move is released immediately because only the
                            // side effect of the move is needed.
                            Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                            if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                            {
                                AddCheckForExistingHash(mItem);
                            }
                            Marshal.ReleaseComObject(mItem);
                            mItem = null;
                            itemCount += 1f;
                            UpdateTrackingStatistics(1f, 0f, 0f);
                            return;
                        }
                        if (action != "COPY")
                        {
                            return;
                        }
                        // The duplicate is created in the source folder first and then moved, so
                        // in COPY mode the original acceptance remains untouched.
                        _TaskRequestAcceptItem copiedItem = (mItem.Copy() as _TaskRequestAcceptItem);
                        Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold));
                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                        {
                            AddCheckForExistingHash(mItem);
                        }
                        Marshal.ReleaseComObject(copiedItem);
                        Marshal.ReleaseComObject(mItem);
                        mItem = null;
                        itemCount += 1f;
                        UpdateTrackingStatistics(0f, 0f, 1f);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, counted in errorCount and reported as (0, 1, 0), and the
                // method returns normally.
                WriteLogEntry(logFilePath, "Error processing TaskRequestAcceptItem item", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0f, 1f, 0f);
            }
        }

        /// <summary>
        /// Runs the same pipeline for task-request declines; here Move's result is cast to
        /// _TaskRequestDeclineItem before it is released.
        /// </summary>
        private static void CheckItem(Microsoft.Office.Interop.Outlook._TaskRequestDeclineItem mItem, ref Microsoft.Office.Interop.Outlook.MAPIFolder archiveCurrentFold, ref Microsoft.Office.Interop.Outlook.MAPIFolder pstSubFold)
        {
            try
            {
                if (mItem != null)
                {
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        if (classAction.ToUpper() == "DELETE")
                        {
                            mItem.Delete();
                        }
                        return;
                    }
                    bool exists = false;
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        foreach (object folderItem in archiveCurrentFold.Items)
                        {
                            LoadCheckForExistingHashes(ref archiveCurrentFold);
                            exists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second + mItem.LastModificationTime.Millisecond + mItem.LastModificationTime.Ticks));
                            if (exists)
                            {
                                hashItemSleep = hashItemSleepDefault;
                                skipCopyStatusWrite = true;
                            }
                        }
                    }
                    if (!exists && mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass))
                    {
                        try
                        {
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                {
                                    WriteLogEntry(logFilePath, "Item Debug", mItem.Subject + "-" + mItem.MessageClass, 0);
                                }
                                if (mItem.Size >= 0)
                                {
                                    try
                                    {
                                        currentMessageSize = mItem.Size;
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteLogEntry(logFilePath, "Error in setting current message size.", ex.Message, 6);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error in reading subject or message class.", ex.Message, 8);
                        }
                        // MOVE and COPY are matched after ToUpper; any other setting leaves the
                        // decline in place without counting it.
                        string action = moveOrCopy.ToUpper();
                        if (action == "MOVE")
                        {
                            Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold) as _TaskRequestDeclineItem);
                            if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                            {
                                AddCheckForExistingHash(mItem);
                            }
                            Marshal.ReleaseComObject(mItem);
                            mItem = null;
                            itemCount += 1f;
                            UpdateTrackingStatistics(1f, 0f, 0f);
                            return;
                        }
                        if (action != "COPY")
                        {
                            return;
                        }
                        // In this copy path the counters are updated before the hash is recorded
                        // and the wrappers released, so if one of those later calls throws, the
                        // copy has already been counted and the outer handler adds an error count
                        // as well.
                        _TaskRequestDeclineItem copiedItem = (mItem.Copy() as _TaskRequestDeclineItem);
                        Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold) as _TaskRequestDeclineItem);
                        itemCount += 1f;
                        UpdateTrackingStatistics(0f, 0f, 1f);
                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                        {
                            AddCheckForExistingHash(mItem);
                        }
                        Marshal.ReleaseComObject(copiedItem);
                        Marshal.ReleaseComObject(mItem);
                        mItem = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // The source item is not released on this path; the exception message is logged
                // and errorCount and the error statistic each grow by one.
                WriteLogEntry(logFilePath, "Error in TaskRequestDeclineItem item processing", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0f, 1f, 0f);
            }
        }

        /// <summary>
        /// Runs the same pipeline for task requests; unlike the other overloads, the object
        /// returned by Move is kept in movedItem and released only after the hash step.
        /// </summary>
        private static void CheckItem(Microsoft.Office.Interop.Outlook._TaskRequestItem mItem, ref Microsoft.Office.Interop.Outlook.MAPIFolder archiveCurrentFold, ref Microsoft.Office.Interop.Outlook.MAPIFolder pstSubFold)
        {
            try
            {
                if (mItem != null)
                {
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        if (classAction.ToUpper() == "DELETE")
                        {
                            mItem.Delete();
                        }
                        return;
                    }
                    bool exists = false;
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        exists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second + mItem.LastModificationTime.Millisecond + mItem.LastModificationTime.Ticks));
                        if (exists)
                        {
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }
                    if (!exists && mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass))
                    {
                        try
                        {
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                {
                                    WriteLogEntry(logFilePath, "Item Debug", mItem.Subject + "-" + mItem.MessageClass, 0);
                                }
                                if (mItem.Size >= 0)
                                {
                                    try
                                    {
                                        currentMessageSize = mItem.Size;
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteLogEntry(logFilePath, "Error in setting current message size.", ex.Message, 6);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error in reading subject or message class.", ex.Message, 8);
                        }
                        string action = moveOrCopy.ToUpper();
                        if (action == "MOVE")
                        {
                            // Holding the moved object until after AddCheckForExistingHash keeps
                            // its wrapper alive during that call; both wrappers are released
                            // before the counters change.
                            _TaskRequestItem movedItem = mItem.Move(archiveCurrentFold) as _TaskRequestItem;
                            if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                            {
                                AddCheckForExistingHash(mItem);
                            }
                            Marshal.ReleaseComObject(movedItem);
                            Marshal.ReleaseComObject(mItem);
                            mItem = null;
                            itemCount += 1f;
                            UpdateTrackingStatistics(1f, 0f, 0f);
                            return;
                        }
                        if (action != "COPY")
                        {
                            return;
                        }
                        // As with declines, the copy is counted right after its move, before the
                        // hash is recorded.
                        _TaskRequestItem copiedItem = mItem.Copy() as _TaskRequestItem;
                        Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold) as _TaskRequestItem);
                        itemCount += 1f;
                        UpdateTrackingStatistics(0f, 0f, 1f);
                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                        {
                            AddCheckForExistingHash(mItem);
                        }
                        Marshal.ReleaseComObject(copiedItem);
                        Marshal.ReleaseComObject(mItem);
                        mItem = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in the steps above is logged with the item type, counted in
                // errorCount and reported as (0, 1, 0).
                WriteLogEntry(logFilePath, "Error in TaskRequestItem item processing", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0f, 1f, 0f);
            }
        }

        /// <summary>
        /// Runs the same pipeline for task-request updates, with Move's result cast to
        /// _TaskRequestUpdateItem before release.
        /// </summary>
        private static void CheckItem(Microsoft.Office.Interop.Outlook._TaskRequestUpdateItem mItem, ref Microsoft.Office.Interop.Outlook.MAPIFolder archiveCurrentFold, ref Microsoft.Office.Interop.Outlook.MAPIFolder pstSubFold)
        {
            try
            {
                if (mItem != null)
                {
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        if (classAction.ToUpper() == "DELETE")
                        {
                            mItem.Delete();
                        }
                        return;
                    }
                    bool exists = false;
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        exists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second + mItem.LastModificationTime.Millisecond + mItem.LastModificationTime.Ticks));
                        if (exists)
                        {
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }
                    if (!exists && mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass))
                    {
                        try
                        {
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                {
                                    WriteLogEntry(logFilePath, "Item Debug", mItem.Subject + "-" + mItem.MessageClass, 0);
                                }
                                if (mItem.Size >= 0)
                                {
                                    try
                                    {
                                        currentMessageSize = mItem.Size;
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteLogEntry(logFilePath, "Error in setting current message size.", ex.Message, 6);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error in reading subject or message class.", ex.Message, 8);
                        }
                        string action = moveOrCopy.ToUpper();
                        if (action == "MOVE")
                        {
                            Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold) as _TaskRequestUpdateItem);
                            if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                            {
                                AddCheckForExistingHash(mItem);
                            }
                            Marshal.ReleaseComObject(mItem);
                            mItem = null;
                            itemCount += 1f;
                            UpdateTrackingStatistics(1f, 0f, 0f);
                            return;
                        }
                        if (action != "COPY")
                        {
                            return;
                        }
                        // Copy then Move leaves the original update in its folder and places the
                        // duplicate in archiveCurrentFold; the counters are updated before the
                        // hash is recorded.
                        _TaskRequestUpdateItem copiedItem = mItem.Copy() as _TaskRequestUpdateItem;
                        Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold) as _TaskRequestUpdateItem);
                        itemCount += 1f;
                        UpdateTrackingStatistics(0f, 0f, 1f);
                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                        {
                            AddCheckForExistingHash(mItem);
                        }
                        Marshal.ReleaseComObject(copiedItem);
                        Marshal.ReleaseComObject(mItem);
                        mItem = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions do not propagate: the message is logged and one error is added to
                // errorCount and the statistics.
                WriteLogEntry(logFilePath, "Error in TaskRequestUpdateItem item processing", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0f, 1f, 0f);
            }
        }

        /// <summary>
        /// Shows the CustomMessage window as a modal, topmost dialog after CompleteNotification has
        /// run. disconnectClosed is set both after the dialog closes and when showing it fails, so
        /// the flag is raised on the normal and the error path alike.
        /// </summary>
        public static void DisplayDisconnect()
        {
            try
            {
                CompleteNotification();
                // SetCompatibleTextRenderingDefault throws InvalidOperationException once any
                // window has been created in the process, so on a later call this setup can fail;
                // the empty handler lets the dialog still be shown.
                try
                {
                    System.Windows.Forms.Application.EnableVisualStyles();
                    System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                }
                catch
                {
                }
                CustomMessage customMessage = new CustomMessage();
                customMessage.TopMost = true;
                // ShowDialog blocks this thread until the window is closed, so disconnectClosed is
                // set only afterwards.
                customMessage.ShowDialog();
                disconnectClosed = true;
            }
            catch (Exception ex)
            {
                disconnectClosed = true;
                WriteLogEntry(logFilePath, "Error displaying custom message", ex.Message, 5);
            }
        }

        /// <summary>
        /// Creates the folder at path when it is missing; Directory.CreateDirectory also creates
        /// any missing parent folders. A failure such as an invalid path or denied access is logged
        /// and not rethrown.
        /// </summary>
        private static bool CheckFSFolder(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking folder " + path + ".", ex.Message, 5);
            }
            return false;
        }

        /// <summary>
        /// Scans a folder tree for PST files, depth first. For each qualifying file it refreshes
        /// the tracking record, and for files not yet processed and not ignored by name it builds a
        /// FoundPST entry, reads the most used email address when the file is not too new, applies
        /// the date exclusions and fills in a store entry. A failure on one file is logged and the
        /// loop moves on; a failure listing a folder, such as denied access, ends only that
        /// folder's call, so sibling folders are still searched.
        /// </summary>
        private static bool ProcessDir(string path)
        {
            try
            {
                // CheckPause runs once per folder visited, before its files are listed.
                CheckPause();
                // A folder matched by CheckIgnorePSTFilePaths is skipped together with everything
                // below it, because the recursion happens inside this branch.
                if (!CheckIgnorePSTFilePaths(path))
                {
                    DirectoryInfo dirPath = new DirectoryInfo(path);
                    // On Windows a pattern with a three-letter extension also matches longer
                    // extensions that begin with it, so *.pst can return a name such as
                    // archive.pstx; the length check below keeps only four-character extensions
                    // such as .pst.
                    FileInfo[] files = dirPath.GetFiles("*.pst");
                    foreach (FileInfo fileInfo in files)
                    {
                        try
                        {
                            if (fileInfo.Extension.Length == 4)
                            {
                                bool samePath = false;
                                // With checkForSamePathPSTs on, CheckForSamePathPST decides
                                // whether the file is skipped entirely, before any tracking record
                                // is read or changed.
                                if (checkForSamePathPSTs)
                                {
                                    samePath = CheckForSamePathPST(fileInfo);
                                }
                                if (!samePath)
                                {
                                    // CurrentTracking supplies the record for this full path;
                                    // user, computer, size, time stamp and attributes are
                                    // refreshed on every scan, including for records already
                                    // marked Processed.
                                    OBRARO_PST_Track track = CurrentTracking(fileInfo.FullName);
                                    track.LoggedInUser = loggedInUser;
                                    track.Computer = computer;
                                    track.LastFileSize = fileInfo.Length;
                                    track.FileTimeStamp = fileInfo.LastWriteTime;
                                    track.FAttributes = fileInfo.Attributes;
                                    track.SetAttributeList();
                                    // Reasons that depend on the file's current state are stripped
                                    // first so the checks below, or later steps, can add them
                                    // again; reasons not listed here stay in ExcludedBy.
                                    track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "ModifiedTimeStamp too new");
                                    track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "ModifiedTimeStamp too old");
                                    track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "Addressing not found");
                                    track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "Read Items Error");
                                    track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "PST Open Error");
                                    track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "PST Name");
                                    track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "Network PST");
                                    // If fewer than four characters remain, for example an empty
                                    // string once every reason is removed, the record counts as
                                    // having no reason left: it is re-included and ExcludedBy is
                                    // cleared.
                                    if (track.ExcludedBy.Length < 4)
                                    {
                                        track.Excluded = false;
                                        track.ExcludedBy = "";
                                    }
                                    // A record with no connection type yet is marked Disconnected;
                                    // the too-new exclusion below applies only to records of that
                                    // type.
                                    if (track.ConnectionType == "")
                                    {
                                        track.ConnectionType = "Disconnected";
                                    }
                                    // Only .pst in any letter case passes. CheckIgnorePSTFileNames
                                    // receives the record by ref, and records already marked
                                    // Processed get no further work.
                                    if (fileInfo.Extension.ToUpper() == ".PST" && !CheckIgnorePSTFileNames(fileInfo.Name, ref track) && !track.Processed)
                                    {
                                        string pstPath = fileInfo.FullName;
                                        // When IsNetworkPath reports a network path, the path
                                        // returned by GetRealPath is used for logging, the
                                        // FoundPST entry and the store lookup.
                                        if (IsNetworkPath(pstPath))
                                        {
                                            pstPath = GetRealPath(pstPath);
                                        }
                                        WriteLogEntry(logFilePath, "Scanning PST", pstPath, 0);
                                        FoundPST foundPST = new FoundPST();
                                        foundPST.CreatedTimeStamp = fileInfo.CreationTime;
                                        foundPST.ModifiedTimeStamp = fileInfo.LastWriteTime;
                                        foundPST.LastAccessTimeStamp = fileInfo.LastAccessTime;
                                        foundPST.Size = fileInfo.Length;
                                        foundPST.FilePath = pstPath;
                                        // The file is opened to read its most used email address
                                        // only when last written at or before ignoreNewerDate; a
                                        // read failure leaves MostUsedEmail empty and the scan
                                        // continues.
                                        if (fileInfo.LastWriteTime <= ignoreNewerDate)
                                        {
                                            try
                                            {
                                                string mostUsedEmail = "";
                                                GetEmailFromPST(pstPath, ref mostUsedEmail, ref track);
                                                foundPST.MostUsedEmail = mostUsedEmail;
                                            }
                                            catch (Exception ex)
                                            {
                                                foundPST.MostUsedEmail = "";
                                                WriteLogEntry(logFilePath, "Error Getting Email from PST", ex.Message, 8);
                                            }
                                        }
                                        else
                                        {
                                            WriteLogEntry(logFilePath, "PST offline scan skipped due to file being too new.", fileInfo.FullName, 0);
                                        }
                                        // Example: with ignoreNewerDate one day back, a file
                                        // written an hour ago skips the email read and, if
                                        // Disconnected, gains the too-new reason; a file written
                                        // at or before ignoreOlderDate gains the too-old reason
                                        // whatever its connection type. When ignoreOlderDate is
                                        // later than ignoreNewerDate, one record can gain both
                                        // reasons.
                                        if (fileInfo.LastWriteTime > ignoreNewerDate && track.ConnectionType == "Disconnected")
                                        {
                                            track.Excluded = true;
                                            track.ExcludedBy = ExcludedText(track.ExcludedBy, "ModifiedTimeStamp too new");
                                        }
                                        if (fileInfo.LastWriteTime <= ignoreOlderDate)
                                        {
                                            track.Excluded = true;
                                            track.ExcludedBy = ExcludedText(track.ExcludedBy, "ModifiedTimeStamp too old");
                                        }
                                        if (itemDebug)
                                        {
                                            WriteLogEntry(logFilePath, "Adding PST information to file system list.", track.Path, 0);
                                        }
                                        // The entry is added whether or not the record was just
                                        // excluded, so pstsInFileSystem holds every qualifying
                                        // file that reached this point.
                                        pstsInFileSystem.Add(foundPST);
                                        if (itemDebug)
                                        {
                                            WriteLogEntry(logFilePath, "Adding PST to store list.", track.Path, 0);
                                        }
                                        // The store is looked up by the FixPath form of the path,
                                        // and its computer, user and file size are overwritten on
                                        // each scan.
                                        Store store = CurrentStore(FixPath(pstPath));
                                        store.Computer = computer;
                                        store.LoggedInUser = loggedInUser;
                                        store.FileSize = fileInfo.Length;
                                    }
                                }
                            }
                            else
                            {
                                // Reached for files such as .pstx that the *.pst pattern returned;
                                // they are only logged.
                                WriteLogEntry(logFilePath, "File extension longer than 3 characters.", fileInfo.FullName, 10);
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error Processing File.", ex.Message, 8);
                        }
                    }
                    // Subfolders are searched by a recursive call after this folder's files are
                    // done, using one stack frame per level of depth.
                    DirectoryInfo[] directories = dirPath.GetDirectories("*.*");
                    foreach (DirectoryInfo directoryInfo in directories)
                    {
                        if (directoryInfo.FullName.Length >= 1)
                        {
                            if (itemDebug)
                            {
                                WriteLogEntry(logFilePath, "Searching directory.", directoryInfo.FullName, 0);
                            }
                            ProcessDir(directoryInfo.FullName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error Processing Folder", ex.Message, 5);
                Console.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Depth-first search for the first file named fileName below path, writing its full path
        /// into foundPath. An empty foundPath marks "not found yet", so the caller must pass an
        /// empty string for subfolders to be searched; once it is set, each level stops scanning
        /// further subfolders and the search unwinds.
        /// </summary>
        private static void FindFilePath(string path, string fileName, ref string foundPath)
        {
            try
            {
                CheckPause();
                DirectoryInfo dirPath = new DirectoryInfo(path);
                // fileName is used as the search pattern; the exact, case-insensitive name
                // comparison below drops any extra names the pattern matches, such as longer
                // extensions.
                FileInfo[] files = dirPath.GetFiles(fileName);
                foreach (FileInfo fileInfo in files)
                {
                    try
                    {
                        if (fileInfo.Name.ToUpper() == fileName.ToUpper())
                        {
                            WriteLogEntry(logFilePath, "File found: ", fileInfo.FullName, 0);
                            foundPath = fileInfo.FullName;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error searching for file.", ex.Message, 8);
                    }
                }
                // Subfolders are searched only while nothing has been found in this folder or
                // earlier ones.
                if (foundPath == "")
                {
                    DirectoryInfo[] directories = dirPath.GetDirectories("*.*");
                    foreach (DirectoryInfo directoryInfo in directories)
                    {
                        if (directoryInfo.FullName.Length >= 1)
                        {
                            if (itemDebug)
                            {
                                WriteLogEntry(logFilePath, "Searching directory for ScanPST.", directoryInfo.FullName, 0);
                            }
                            FindFilePath(directoryInfo.FullName, fileName, ref foundPath);
                            // Stops after the first subfolder that produced a match, so a match in
                            // an earlier subfolder in listing order wins.
                            if (foundPath != "") break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A folder that cannot be listed is logged and treated as holding no match, and
                // the caller continues with its remaining subfolders.
                WriteLogEntry(logFilePath, "Error Processing Folder", ex.Message, 5);
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Applies the per-file steps of ProcessDir to the *.pst files directly in path. It does
        /// not descend into subfolders and does not call CheckForSamePathPST, so every
        /// four-character .pst file here reaches the tracking update.
        /// </summary>
        private static void ProcessOfflinePST(string path)
        {
            try
            {
                CheckPause();
                if (!CheckIgnorePSTFilePaths(path))
                {
                    DirectoryInfo dirPath = new DirectoryInfo(path);
                    FileInfo[] files = dirPath.GetFiles("*.pst");
                    foreach (FileInfo fileInfo in files)
                    {
                        try
                        {
                            if (fileInfo.Extension.Length == 4)
                            {
                                // The tracking record's user, computer, size, time stamp and
                                // attributes are refreshed before any exclusion is decided.
                                OBRARO_PST_Track track = CurrentTracking(fileInfo.FullName);
                                track.LoggedInUser = loggedInUser;
                                track.Computer = computer;
                                track.LastFileSize = fileInfo.Length;
                                track.FileTimeStamp = fileInfo.LastWriteTime;
                                track.FAttributes = fileInfo.Attributes;
                                track.SetAttributeList();
                                // Six state-dependent reasons are stripped here; any Network PST
                                // reason stays and counts toward the four-character test below.
                                track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "ModifiedTimeStamp too new");
                                track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "ModifiedTimeStamp too old");
                                track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "Addressing not found");
                                track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "Read Items Error");
                                track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "PST Open Error");
                                track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "PST Name");
                                // A remainder under four characters re-includes the record.
                                if (track.ExcludedBy.Length < 4)
                                {
                                    track.Excluded = false;
                                }
                                if (track.ConnectionType == "")
                                {
                                    track.ConnectionType = "Disconnected";
                                }
                                // Files ignored by name or already marked Processed keep their
                                // refreshed record but get no FoundPST or store entry.
                                if (fileInfo.Extension.ToUpper() == ".PST" && !CheckIgnorePSTFileNames(fileInfo.Name, ref track) && !track.Processed)
                                {
                                    string pstPath = fileInfo.FullName;
                                    if (IsNetworkPath(pstPath))
                                    {
                                        pstPath = GetRealPath(pstPath);
                                    }
                                    WriteLogEntry(logFilePath, "Scanning PST", pstPath, 0);
                                    FoundPST foundPST = new FoundPST();
                                    foundPST.CreatedTimeStamp = fileInfo.CreationTime;
                                    foundPST.ModifiedTimeStamp = fileInfo.LastWriteTime;
                                    foundPST.LastAccessTimeStamp = fileInfo.LastAccessTime;
                                    foundPST.Size = fileInfo.Length;
                                    foundPST.FilePath = pstPath;
                                    // The email read is attempted only for files last written at
                                    // or before ignoreNewerDate; on failure MostUsedEmail is left
                                    // empty.
                                    if (fileInfo.LastWriteTime <= ignoreNewerDate)
                                    {
                                        try
                                        {
                                            string mostUsedEmail = "";
                                            GetEmailFromPST(pstPath, ref mostUsedEmail, ref track);
                                            foundPST.MostUsedEmail = mostUsedEmail;
                                        }
                                        catch (Exception ex)
                                        {
                                            foundPST.MostUsedEmail = "";
                                            WriteLogEntry(logFilePath, "Error Getting Email from PST", ex.Message, 8);
                                        }
                                    }
                                    else
                                    {
                                        WriteLogEntry(logFilePath, "PST offline scan skipped due to file being too new.", fileInfo.FullName, 0);
                                    }
                                    if (fileInfo.LastWriteTime > ignoreNewerDate && track.ConnectionType == "Disconnected")
                                    {
                                        track.Excluded = true;
                                        track.ExcludedBy = ExcludedText(track.ExcludedBy, "ModifiedTimeStamp too new");
                                    }
                                    // At or before ignoreOlderDate the record is excluded as too
                                    // old, regardless of connection type, but the file is still
                                    // listed below.
                                    if (fileInfo.LastWriteTime <= ignoreOlderDate)
                                    {
                                        track.Excluded = true;
                                        track.ExcludedBy = ExcludedText(track.ExcludedBy, "ModifiedTimeStamp too old");
                                    }
                                    if (itemDebug)
                                    {
                                        WriteLogEntry(logFilePath, "Adding PST information to file system list.", track.Path, 0);
                                    }
                                    pstsInFileSystem.Add(foundPST);
                                    if (itemDebug)
                                    {
                                        WriteLogEntry(logFilePath, "Adding PST to store list.", track.Path, 0);
                                    }
                                    // The store entry is keyed by the FixPath form of the resolved
                                    // path and gets this scan's computer, user and size.
                                    Store store = CurrentStore(FixPath(pstPath));
                                    store.Computer = computer;
                                    store.LoggedInUser = loggedInUser;
                                    store.FileSize = fileInfo.Length;
                                }
                            }
                            else
                            {
                                WriteLogEntry(logFilePath, "File extension longer than 3 characters.", fileInfo.FullName, 10);
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error Processing File.", ex.Message, 8);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error Processing Folder", ex.Message, 5);
                Console.WriteLine(ex.Message);
            }
        }
    }
}
