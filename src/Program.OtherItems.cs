/*
 * Archives Outlook items of nine non-mail kinds (meeting, distribution list, document, journal,
 * mobile, note, remote, report and sharing items) into a destination folder, with one CheckItem
 * overload per item interface. Each overload runs the same gates in the same order: a
 * message-class filter that can ignore or delete the item, an optional duplicate check against a
 * hash of one of the item's timestamps, a form-restriction test, optional debug logging, and
 * finally a move or a copy into archiveCurrentFold chosen by the moveOrCopy setting. The overloads
 * share the partial class's static state: setting strings such as classAction, moveOrCopy and
 * checkForExisting, the itemCount and errorCount counters, and the hashItemSleep and
 * skipCopyStatusWrite fields that the duplicate check sets. An exception escaping an overload's
 * main body is logged, added to errorCount and reported through UpdateTrackingStatistics rather
 * than rethrown.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using Outlook = Microsoft.Office.Interop.Outlook;
using System.Diagnostics;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Security.Cryptography;
using Microsoft.Office;
using System.Drawing;
using System.Data.SqlClient;
using System.Management;
using Microsoft.VisualBasic;

namespace PST_Mover_for_Outlook
{
    partial class Program
    {
        #region Process Items Methods

        /// <summary>
        /// Processes one meeting item: runs the class filter, optionally skips it when the hash of
        /// its received time is already known, then moves or copies it into archiveCurrentFold and
        /// updates the counters. It is the only overload that clears the reminder, and the only one
        /// whose duplicate key uses ReceivedTime instead of LastModificationTime.
        /// </summary>
        static void CheckItem(Outlook._MeetingItem mItem, ref Outlook.MAPIFolder archiveCurrentFold, ref Outlook.MAPIFolder pstSubFold)
        {
            // Wraps the whole body so that a COM failure, a failed cast, or a null setting string
            // ends in the catch at the bottom. Calling ToUpper on a null string throws. The catch
            // logs the failure and counts one error.
            try
            {
                // A null item is skipped silently, with nothing logged or counted.
                if (mItem != null)
                {

                    // A null MessageClass bypasses this filter. The restrict-forms gate below also
                    // needs a non-null class, so such an item is never archived either.
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        // classAction is compared after ToUpper, so the case of its letters does
                        // not matter. Any value other than IGNORE or DELETE leaves the item
                        // untouched. In every case the return below ends processing, so a
                        // class-matched item is never archived or counted.
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                break;
                            case "DELETE":
                                // Deletes the item in place. No counter or statistic is updated
                                // for a deletion.
                                mItem.Delete();
                                break;
                        }
                        return;
                    }

                    // itemExists stays false when the duplicate check is off, so the item always
                    // reaches the restrict-forms gate.
                    bool itemExists = false;
                    // The duplicate check runs when checkForExisting equals YES in any case of
                    // letters, or when the shared tempCheckForExisting flag is true.
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        // The destination folder's hashes are loaded before CheckIfExists is
                        // consulted. This call happens for every item that reaches this point, so
                        // any repeat-loading cost depends on what LoadCheckForExistingHashes does
                        // with a folder it has already seen.
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        // The key comes from ReceivedTime alone: its culture-dependent ToString()
                        // text, then its Second, Millisecond and Ticks values as decimal strings,
                        // hashed by CheckSumSHA. For a time with 7 seconds and 250 milliseconds,
                        // the input is the formatted date-time, then "7", then "250", then the
                        // tick count. Two meetings received at the same tick therefore give the
                        // same input.
                        itemExists = CheckIfExists(CheckSumSHA(mItem.ReceivedTime.ToString() + mItem.ReceivedTime.Second.ToString() 
                            + mItem.ReceivedTime.Millisecond.ToString() + mItem.ReceivedTime.Ticks.ToString()));
                        // On a hit the item stays where it is and is not counted. The two field
                        // writes below are the only effect of the skip.
                        if (itemExists)
                        {
                            // This method only ever sets these two shared fields and never clears
                            // them. Resetting skipCopyStatusWrite is left to whatever reads it.
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }
                    // An item is archived only when it was not found as a duplicate, has a message
                    // class, and CheckRestrictForms accepts that class. Otherwise it falls through
                    // with no log entry and no count.
                    if (!itemExists && (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass)))
                    {
                        // This inner try isolates the debug block. A failure reading Subject,
                        // MessageClass or Size is logged at level 8, and execution still continues
                        // to the move or copy.
                        try
                        {
                            // Debug output and the currentMessageSize update happen only when
                            // itemDebug is on. With debugging off, currentMessageSize keeps
                            // whatever value it held before.
                            if (itemDebug)
                            {
                                // Logs "Subject-MessageClass" at level 0. A null Subject skips the
                                // entry without an error.
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                    WriteLogEntry(logFilePath, "Item Debug", (mItem.Subject + "-" + mItem.MessageClass), 0);

                                // A negative Size skips the assignment and leaves
                                // currentMessageSize at its previous value.
                                if (mItem.Size >= 0)
                                {
                                    // A failure here is logged at level 6 and does not abort the
                                    // rest of the debug block.
                                    try
                                    { currentMessageSize = mItem.Size; }
                                    catch (System.Exception exSetCurrentMes)
                                    { WriteLogEntry(logFilePath, "Error in setting current message size.", exSetCurrentMes.Message, 6); }
                                }
                            }

                        }
                        catch (System.Exception exSubject)
                        { WriteLogEntry(logFilePath, "Error in reading subject or message class.", exSubject.Message, 8); }

                        // moveOrCopy is compared after ToUpper. Any value other than MOVE or COPY
                        // leaves the item in place without touching itemCount or the statistics.
                        switch (moveOrCopy.ToUpper())
                        {

                            case "MOVE":
                                // The reminder is cleared on the source item before it moves, so
                                // the meeting arrives in the archive with no active reminder.
                                mItem.ReminderSet = false;
                                // Move returns the item object in its new folder. Only that
                                // returned COM wrapper is released here, because nothing in this
                                // method uses it.
                                Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                                // The hash is recorded only after Move has returned. If the move
                                // throws, control jumps to the outer catch and nothing is added.
                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    AddCheckForExistingHash(mItem);
                                }

                                // Releases this method's reference to the source wrapper. Nulling
                                // the local keeps any later line in this method from touching the
                                // released object.
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                // itemCount counts archived items of every kind and rises only on
                                // a completed move or copy.
                                itemCount = itemCount + 1;
                                // Going by every call in this file, the three arguments count
                                // moves, errors and copies in that order: (1,0,0) for a move,
                                // (0,1,0) for an error and (0,0,1) for a copy.
                                UpdateTrackingStatistics(1, 0, 0);

                                break;

                            case "COPY":
                                // Outlook's Copy creates a duplicate in the source folder. The
                                // direct cast throws InvalidCastException when the result is not a
                                // meeting item, and the outer catch then counts it as an error.
                                Outlook._MeetingItem copiedItem = (Outlook._MeetingItem)mItem.Copy();
                                // The reminder is cleared on the copy only, so the original keeps
                                // its reminder setting.
                                copiedItem.ReminderSet = false;
                                // Moving the copy means the original stays in its folder and only
                                // the duplicate ends up in archiveCurrentFold.
                                Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold));

                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    // The hash is taken from the original item, which is still in
                                    // its source folder after a copy.
                                    AddCheckForExistingHash(mItem);
                                }

                                // Both wrappers are released, the copy that this method created
                                // and the source item it was handed.
                                Marshal.ReleaseComObject(copiedItem);
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                // Copies go into the third statistics slot, so moves and copies
                                // are tallied apart while itemCount covers both.
                                UpdateTrackingStatistics(0, 0, 1);
                                break;

                        }



                    }
                }
            }
            catch (System.Exception ex)
            {
                // The message names the item kind, which is the only way the log tells the nine
                // overloads' failures apart.
                WriteLogEntry(logFilePath, "Error processing meeting item", ex.Message, 6);
                // errorCount and the error statistic rise together for any exception thrown by the
                // steps above.
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }

        

        /// <summary>
        /// Handles a distribution list with the same gate sequence as the meeting overload. It
        /// builds its duplicate key from LastModificationTime and leaves reminders alone.
        /// </summary>
        static void CheckItem(Outlook._DistListItem mItem, ref Outlook.MAPIFolder archiveCurrentFold, ref Outlook.MAPIFolder pstSubFold)
        {
            // Any failure below, including a null setting string, is caught at the bottom and
            // counted as one error.
            try
            {
                if (mItem != null)
                {

                    // The class filter runs first, so an ignored or deleted list never reaches the
                    // hash lookup or the statistics.
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                break;
                            case "DELETE":
                                // Deletion is not counted and ends processing through the return
                                // below.
                                mItem.Delete();
                                break;
                        }
                        return;
                    }
                        
                    
                    bool itemExists = false;
                    // Same switch as the other overloads: YES in any case of letters, or the
                    // shared temporary flag.
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        // The key input is LastModificationTime's text followed by its Second,
                        // Millisecond and Ticks. Editing a list changes this time, so an edited
                        // list yields a different input string from the one it had before the
                        // edit.
                        itemExists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second.ToString() 
                            + mItem.LastModificationTime.Millisecond.ToString() + mItem.LastModificationTime.Ticks.ToString()));
                        // A match leaves the list unarchived and only updates the two shared
                        // fields.
                        if (itemExists)
                        {
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }
                    // Archiving still needs no duplicate hit, a non-null class, and
                    // CheckRestrictForms approval.
                    if (!itemExists && (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass)))
                    {
                        // Debug-time read failures are logged at level 8 here and do not stop the
                        // archive step.
                        try
                        {
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                    WriteLogEntry(logFilePath, "Item Debug", (mItem.Subject + "-" + mItem.MessageClass), 0);

                                // The size is captured only in debug mode and only when it is not
                                // negative.
                                if (mItem.Size >= 0)
                                {
                                    try
                                    { currentMessageSize = mItem.Size; }
                                    catch (System.Exception exSetCurrentMes)
                                    { WriteLogEntry(logFilePath, "Error in setting current message size.", exSetCurrentMes.Message, 6); }
                                }
                            }

                        }
                        catch (System.Exception exSubject)
                        { WriteLogEntry(logFilePath, "Error in reading subject or message class.", exSubject.Message, 8); }

                        // An unrecognised moveOrCopy value does nothing here and counts nothing.
                        switch (moveOrCopy.ToUpper())
                        {

                            case "MOVE":
                                // The returned object for the list in its new folder is released
                                // at once.
                                Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    AddCheckForExistingHash(mItem);
                                }

                                // The source wrapper is released after the hash step has used it.
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                UpdateTrackingStatistics(1, 0, 0);

                                break;

                            case "COPY":
                                // The copy is cast with as, so an unexpected type yields null. The
                                // Move on the next line then throws NullReferenceException, which
                                // the outer catch logs and counts as an error.
                                Outlook._DistListItem copiedItem = mItem.Copy() as Outlook._DistListItem;
                                // Only the duplicate is moved, so the original list stays in its
                                // folder.
                                Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold));

                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    // As in the other copy paths, the hash is taken from the
                                    // original list.
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(copiedItem);
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                // Counted as a copy, not a move.
                                UpdateTrackingStatistics(0, 0, 1);
                                break;

                        }



                    }

                }

            }
            catch (System.Exception ex)
            {
                // Logged and counted the same way as a failure in any other overload.
                WriteLogEntry(logFilePath, "Error processing distribution group.", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }

        /// <summary>
        /// Handles a document item with the distribution-list flow: class filter,
        /// LastModificationTime-based duplicate check, restrict-forms gate, then a move or copy.
        /// </summary>
        static void CheckItem(Outlook._DocumentItem mItem, ref Outlook.MAPIFolder archiveCurrentFold, ref Outlook.MAPIFolder pstSubFold)
        {
            try
            {

                // Null documents are skipped with no log entry.
                if (mItem != null)
                {

                    // A matched class ends processing after the ignore or delete action, with no
                    // count.
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                break;
                            case "DELETE":
                                mItem.Delete();
                                break;
                        }
                        return;
                    }
                        
                    
                    // Defaults to not existing, so turning the duplicate check off always lets the
                    // document through to the next gate.
                    bool itemExists = false;
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        // The key is built from LastModificationTime's text, seconds, milliseconds
                        // and ticks before hashing, the same recipe as every overload except the
                        // meeting one.
                        itemExists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second.ToString() 
                            + mItem.LastModificationTime.Millisecond.ToString() + mItem.LastModificationTime.Ticks.ToString()));
                        if (itemExists)
                        {
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }
                    // Documents without a class, or with a class CheckRestrictForms rejects, are
                    // left untouched and uncounted.
                    if (!itemExists && (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass)))
                    {
                        try
                        {
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                    WriteLogEntry(logFilePath, "Item Debug", (mItem.Subject + "-" + mItem.MessageClass), 0);

                                // Size feeds currentMessageSize only when itemDebug is on.
                                if (mItem.Size >= 0)
                                {
                                    try
                                    { currentMessageSize = mItem.Size; }
                                    catch (System.Exception exSetCurrentMes)
                                    { WriteLogEntry(logFilePath, "Error in setting current message size.", exSetCurrentMes.Message, 6); }
                                }
                            }

                        }
                        catch (System.Exception exSubject)
                        { WriteLogEntry(logFilePath, "Error in reading subject or message class.", exSubject.Message, 8); }

                        // Case of letters in moveOrCopy does not matter, because of ToUpper.
                        switch (moveOrCopy.ToUpper())
                        {

                            case "MOVE":
                                // Releases the returned moved-document object. The hash and the
                                // release of mItem follow.
                                Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                UpdateTrackingStatistics(1, 0, 0);

                                break;

                            case "COPY":
                                // The as cast yields null for an unexpected type, and the Move
                                // below then fails into the outer catch.
                                Outlook._DocumentItem copiedItem = mItem.Copy() as Outlook._DocumentItem;
                                Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold));

                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    // The original document supplies the hash, because it remains
                                    // in its source folder.
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(copiedItem);
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                // Third slot for copies.
                                UpdateTrackingStatistics(0, 0, 1);
                                break;

                        }



                    }
                }
            }
            catch (System.Exception ex)
            {
                // The error is logged at level 6 and counted in errorCount and in the error slot
                // of the statistics.
                WriteLogEntry(logFilePath, "Error processing document", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }

        
        /// <summary>
        /// Handles a journal item with the shared gate sequence, using LastModificationTime for its
        /// duplicate key.
        /// </summary>
        static void CheckItem(Outlook._JournalItem mItem, ref Outlook.MAPIFolder archiveCurrentFold, ref Outlook.MAPIFolder pstSubFold)
        {
            try
            {
                // A null journal item produces no work and no counts.
                if (mItem != null)
                {

                    // The class filter precedes everything else and returns in both action cases.
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                break;
                            case "DELETE":
                                // Deleted without being counted, and never archived.
                                mItem.Delete();
                                break;
                        }
                        return;
                    }
                        
                    
                    // Stays false unless the check is enabled and a matching hash is found.
                    bool itemExists = false;
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        // Editing a journal entry changes LastModificationTime and therefore the
                        // text being hashed.
                        itemExists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second.ToString() 
                            + mItem.LastModificationTime.Millisecond.ToString() + mItem.LastModificationTime.Ticks.ToString()));
                        if (itemExists)
                        {
                            // The two shared fields are set on a duplicate hit, and the entry is
                            // left where it is.
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }
                    // Only non-duplicate entries whose class passes CheckRestrictForms reach the
                    // archive step.
                    if (!itemExists && (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass)))
                    {
                        try
                        {
                            // Subject logging and size capture are debug-only side effects.
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                    WriteLogEntry(logFilePath, "Item Debug", (mItem.Subject + "-" + mItem.MessageClass), 0);

                                if (mItem.Size >= 0)
                                {
                                    try
                                    { currentMessageSize = mItem.Size; }
                                    catch (System.Exception exSetCurrentMes)
                                    { WriteLogEntry(logFilePath, "Error in setting current message size.", exSetCurrentMes.Message, 6); }
                                }
                            }

                        }
                        catch (System.Exception exSubject)
                        { WriteLogEntry(logFilePath, "Error in reading subject or message class.", exSubject.Message, 8); }

                        // Only MOVE and COPY are acted on, after ToUpper.
                        switch (moveOrCopy.ToUpper())
                        {

                            case "MOVE":
                                // Move throws on failure, which skips the hash and counters below
                                // and goes straight to the outer catch.
                                Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                // itemCount is only updated after the move and the hash step have
                                // completed.
                                itemCount = itemCount + 1;
                                UpdateTrackingStatistics(1, 0, 0);

                                break;

                            case "COPY":
                                // Copy duplicates the entry in its source folder, and the as cast
                                // returns null for any other type.
                                Outlook._JournalItem copiedItem = mItem.Copy() as Outlook._JournalItem;
                                Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold));

                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    // The hash comes from the source entry, not the moved
                                    // duplicate.
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(copiedItem);
                                // The source wrapper is released after both the copy and the hash
                                // step are done.
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                UpdateTrackingStatistics(0, 0, 1);
                                break;

                        }



                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures for journal items are reported under their own message at level 6.
                WriteLogEntry(logFilePath, "Error processing journal item", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }

        /// <summary>
        /// Handles a mobile item with the same gate sequence as the distribution list overload.
        /// </summary>
        static void CheckItem(Outlook._MobileItem mItem, ref Outlook.MAPIFolder archiveCurrentFold, ref Outlook.MAPIFolder pstSubFold)
        {
            try
            {
                // Skips a null mobile item silently.
                if (mItem != null)
                {
                    // A null MessageClass skips the class filter, and the restrict-forms gate then
                    // blocks archiving as well.
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                break;
                            case "DELETE":
                                mItem.Delete();
                                break;
                        }
                        return;
                    }
                        
                    
                    // Remains false when duplicate checking is disabled.
                    bool itemExists = false;
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        // The destination folder's hashes are loaded ahead of each lookup.
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        // The key is LastModificationTime rendered as text, then seconds,
                        // milliseconds and ticks, then passed through CheckSumSHA.
                        itemExists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second.ToString() 
                            + mItem.LastModificationTime.Millisecond.ToString() + mItem.LastModificationTime.Ticks.ToString()));
                        if (itemExists)
                        {
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }
                    // All three conditions must hold before the item is archived.
                    if (!itemExists && (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass)))
                    {
                        try
                        {
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                    WriteLogEntry(logFilePath, "Item Debug", (mItem.Subject + "-" + mItem.MessageClass), 0);

                                // A negative Size leaves the shared size value unchanged.
                                if (mItem.Size >= 0)
                                {
                                    try
                                    { currentMessageSize = mItem.Size; }
                                    catch (System.Exception exSetCurrentMes)
                                    { WriteLogEntry(logFilePath, "Error in setting current message size.", exSetCurrentMes.Message, 6); }
                                }
                            }

                        }
                        catch (System.Exception exSubject)
                        { WriteLogEntry(logFilePath, "Error in reading subject or message class.", exSubject.Message, 8); }

                        // Unrecognised actions leave the item in place and uncounted.
                        switch (moveOrCopy.ToUpper())
                        {

                            case "MOVE":
                                // The moved-item wrapper returned by Move is released immediately.
                                Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    // The hash is recorded only when the move call returned
                                    // without throwing.
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                UpdateTrackingStatistics(1, 0, 0);

                                break;

                            case "COPY":
                                // An unexpected type from Copy becomes null through as, and the
                                // Move below then throws into the outer catch.
                                Outlook._MobileItem copiedItem = mItem.Copy() as Outlook._MobileItem;
                                Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold));

                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    // The source item's hash is recorded, as in the other copy
                                    // paths.
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(copiedItem);
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                // Counted as a copy.
                                UpdateTrackingStatistics(0, 0, 1);
                                break;

                        }



                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures are logged at level 6 and counted once.
                WriteLogEntry(logFilePath, "Error processing mobile item", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }

        /// <summary>
        /// Handles a note item. In its move branch a failed Move is caught locally: it is logged at
        /// level 6, not counted as an error, and the hash and release steps still run afterwards.
        /// </summary>
        static void CheckItem(Outlook._NoteItem mItem, ref Outlook.MAPIFolder archiveCurrentFold, ref Outlook.MAPIFolder pstSubFold)
        {
            try
            {
                // A null note is ignored.
                if (mItem != null)
                {

                    // Class-matched notes are ignored or deleted, then processing returns.
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                break;
                            case "DELETE":
                                mItem.Delete();
                                break;
                        }
                        return;
                    }
                        
                    

                    // Stays false when the check is off, so the note goes on to the restrict-forms
                    // gate.
                    bool itemExists = false;
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        // The note's LastModificationTime text, seconds, milliseconds and ticks
                        // form the hash input.
                        itemExists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second.ToString() 
                            + mItem.LastModificationTime.Millisecond.ToString() + mItem.LastModificationTime.Ticks.ToString()));
                        // A duplicate hit sets the two shared fields and leaves the note
                        // uncounted.
                        if (itemExists)
                        {
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }

                    // The note is archived only when it has a class that CheckRestrictForms
                    // accepts and is not a duplicate.
                    if (!itemExists && (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass)))
                    {
                        try
                        {
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                    WriteLogEntry(logFilePath, "Item Debug", (mItem.Subject + "-" + mItem.MessageClass), 0);

                                // Captures the note's size only in debug mode.
                                if (mItem.Size >= 0)
                                {
                                    try
                                    { currentMessageSize = mItem.Size; }
                                    catch (System.Exception exSetCurrentMes)
                                    { WriteLogEntry(logFilePath, "Error in setting current message size.", exSetCurrentMes.Message, 6); }
                                }
                            }

                        }
                        catch (System.Exception exSubject)
                        { WriteLogEntry(logFilePath, "Error in reading subject or message class.", exSubject.Message, 8); }

                        // MOVE has its own local error handling. COPY relies on the outer catch.
                        switch (moveOrCopy.ToUpper())
                        {

                            case "MOVE":
                                // Because of this local try, a failed note move never reaches the
                                // outer catch. itemCount and the move statistic rise only when
                                // Move succeeds, errorCount stays unchanged, and execution goes on
                                // to the hash step.
                                try
                                {
                                    Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                                    itemCount = itemCount + 1;
                                    UpdateTrackingStatistics(1, 0, 0);
                                }
                                catch (System.Exception exMove)
                                { WriteLogEntry(logFilePath, "Error with Note move mitigation.", exMove.Message, 6); }

                                // This runs whether or not the move succeeded, so with duplicate
                                // checking on, a note whose move failed still has its hash added.
                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    AddCheckForExistingHash(mItem);
                                }

                                // The source wrapper is released in both outcomes of the move
                                // attempt.
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;


                                break;

                            case "COPY":
                                // The direct cast throws InvalidCastException for a non-note
                                // result, and the outer catch counts that as an error.
                                Outlook._NoteItem copiedItem = (Outlook._NoteItem)mItem.Copy();
                                // Only the duplicate goes to the archive, and the original note
                                // stays in place.
                                Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold));

                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    // The hash comes from the original note.
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(copiedItem);
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                // Counted in the copy slot.
                                UpdateTrackingStatistics(0, 0, 1);
                                break;
                        }



                    }


                }

            }
            catch (System.Exception ex)
            {
                // Reached by copy-path failures and by errors in the earlier gates, not by a
                // failed note move.
                WriteLogEntry(logFilePath, "Error processing note item", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }


        /// <summary>
        /// Handles a remote item with the shared gate sequence, keyed on LastModificationTime.
        /// </summary>
        static void CheckItem(Outlook._RemoteItem mItem, ref Outlook.MAPIFolder archiveCurrentFold, ref Outlook.MAPIFolder pstSubFold)
        {
            try
            {
                // No work is done for a null remote item.
                if (mItem != null)
                {

                    // The class filter returns after the ignore or delete action, so a matched
                    // item is never archived.
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                break;
                            case "DELETE":
                                mItem.Delete();
                                break;
                        }
                        return;
                    }
                        
                    

                    // itemExists defaults to false, so with checking off the item proceeds.
                    bool itemExists = false;
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        // The hash input is the LastModificationTime text followed by its seconds,
                        // milliseconds and ticks.
                        itemExists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second.ToString() 
                            + mItem.LastModificationTime.Millisecond.ToString() + mItem.LastModificationTime.Ticks.ToString()));
                        if (itemExists)
                        {
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }
                    // Remote items without a class, or rejected by CheckRestrictForms, are left in
                    // place.
                    if (!itemExists && (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass)))
                    {
                        try
                        {
                            // Debug logging and size capture happen only when itemDebug is set.
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                    WriteLogEntry(logFilePath, "Item Debug", (mItem.Subject + "-" + mItem.MessageClass), 0);

                                if (mItem.Size >= 0)
                                {
                                    try
                                    { currentMessageSize = mItem.Size; }
                                    catch (System.Exception exSetCurrentMes)
                                    { WriteLogEntry(logFilePath, "Error in setting current message size.", exSetCurrentMes.Message, 6); }
                                }
                            }

                        }
                        catch (System.Exception exSubject)
                        { WriteLogEntry(logFilePath, "Error in reading subject or message class.", exSubject.Message, 8); }

                        // ToUpper makes the action match regardless of the case of its letters.
                        switch (moveOrCopy.ToUpper())
                        {

                            case "MOVE":
                                // A failed Move skips everything after it and goes to the outer
                                // catch.
                                Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                UpdateTrackingStatistics(1, 0, 0);

                                break;

                            case "COPY":
                                // A non-matching Copy result becomes null through as, and the next
                                // line then throws.
                                Outlook._RemoteItem copiedItem = mItem.Copy() as Outlook._RemoteItem;
                                Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold));

                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    // The original remote item's hash is recorded, not the
                                    // duplicate's.
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(copiedItem);
                                // Both the copy and the source wrappers are released before
                                // counting.
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                UpdateTrackingStatistics(0, 0, 1);
                                break;
                        }

                    }


                }

            }
            catch (System.Exception ex)
            {
                // Logged at level 6, with the error counters incremented.
                WriteLogEntry(logFilePath, "Error processing remote item", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }

        
        /// <summary>
        /// Handles a report item with the shared gate sequence. Its copy path uses a direct cast,
        /// as the meeting and note overloads do.
        /// </summary>
        static void CheckItem(Outlook._ReportItem mItem, ref Outlook.MAPIFolder archiveCurrentFold, ref Outlook.MAPIFolder pstSubFold)
        {
            try
            {
                // Null report items are skipped.
                if (mItem != null)
                {

                    // Matched classes are ignored or deleted and never counted.
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                break;
                            case "DELETE":
                                mItem.Delete();
                                break;
                        }
                        return;
                    }
                        
                    
                    // Stays false unless a matching hash is found with checking enabled.
                    bool itemExists = false;
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        // The report's LastModificationTime text, seconds, milliseconds and ticks
                        // are concatenated and hashed.
                        itemExists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second.ToString() 
                            + mItem.LastModificationTime.Millisecond.ToString() + mItem.LastModificationTime.Ticks.ToString()));
                        if (itemExists)
                        {
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }
                    // The report is archived only after passing the duplicate and restrict-forms
                    // gates.
                    if (!itemExists && (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass)))
                    {
                        try
                        {
                            // The subject log and size capture run only in debug mode.
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                    WriteLogEntry(logFilePath, "Item Debug", (mItem.Subject + "-" + mItem.MessageClass), 0);

                                if (mItem.Size >= 0)
                                {
                                    try
                                    { currentMessageSize = mItem.Size; }
                                    catch (System.Exception exSetCurrentMes)
                                    { WriteLogEntry(logFilePath, "Error in setting current message size.", exSetCurrentMes.Message, 6); }
                                }
                            }

                        }
                        catch (System.Exception exSubject)
                        { WriteLogEntry(logFilePath, "Error in reading subject or message class.", exSubject.Message, 8); }

                        // Any action other than MOVE or COPY does nothing.
                        switch (moveOrCopy.ToUpper())
                        {

                            case "MOVE":
                                // The object returned by Move is released because it is not used
                                // afterwards.
                                Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                UpdateTrackingStatistics(1, 0, 0);

                                break;

                            case "COPY":
                                // The direct cast throws InvalidCastException if Copy returns a
                                // different type, and the outer catch counts it.
                                Outlook._ReportItem copiedItem = (Outlook._ReportItem)mItem.Copy();
                                // Only the duplicate is moved, leaving the original report in its
                                // folder.
                                Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold));

                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    // The hash comes from the original report.
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(copiedItem);
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                // Counted as a copy.
                                UpdateTrackingStatistics(0, 0, 1);
                                break;
                        }


                    }
                }
            }
            catch (System.Exception ex)
            {
                // Report failures are logged at level 6 and counted.
                WriteLogEntry(logFilePath, "Error processing report item", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }


        /// <summary>
        /// Handles a sharing item with the shared gate sequence, keyed on LastModificationTime.
        /// </summary>
        static void CheckItem(Outlook._SharingItem mItem, ref Outlook.MAPIFolder archiveCurrentFold, ref Outlook.MAPIFolder pstSubFold)
        {
            try
            {
                // A null sharing item is skipped without logging.
                if (mItem != null)
                {

                    // Class-matched sharing items are ignored or deleted, then the method returns.
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                break;
                            case "DELETE":
                                mItem.Delete();
                                break;
                        }
                        return;
                    }
                        
                    

                    // Defaults to false so that, when checking is off, the item goes on to the
                    // next gate.
                    bool itemExists = false;
                    if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                    {
                        LoadCheckForExistingHashes(ref archiveCurrentFold);
                        // The hash input is the LastModificationTime text, then seconds,
                        // milliseconds and ticks.
                        itemExists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second.ToString() 
                            + mItem.LastModificationTime.Millisecond.ToString() + mItem.LastModificationTime.Ticks.ToString()));
                        if (itemExists)
                        {
                            hashItemSleep = hashItemSleepDefault;
                            skipCopyStatusWrite = true;
                        }
                    }

                    // A duplicate, classless or restricted sharing item is left untouched and
                    // uncounted.
                    if (!itemExists && (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass)))
                    {
                        try
                        {
                            // Debug-only subject log and size capture.
                            if (itemDebug)
                            {
                                if (mItem.Subject != null && mItem.MessageClass != null)
                                    WriteLogEntry(logFilePath, "Item Debug", (mItem.Subject + "-" + mItem.MessageClass), 0);

                                if (mItem.Size >= 0)
                                {
                                    try
                                    { currentMessageSize = mItem.Size; }
                                    catch (System.Exception exSetCurrentMes)
                                    { WriteLogEntry(logFilePath, "Error in setting current message size.", exSetCurrentMes.Message, 6); }
                                }
                            }

                        }
                        catch (System.Exception exSubject)
                        { WriteLogEntry(logFilePath, "Error in reading subject or message class.", exSubject.Message, 8); }

                        // Only MOVE and COPY act, after ToUpper.
                        switch (moveOrCopy.ToUpper())
                        {
                            case "MOVE":
                                // A failed Move throws to the outer catch, skipping the hash and
                                // the counters.
                                Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                UpdateTrackingStatistics(1, 0, 0);

                                break;

                            case "COPY":
                                // The as cast returns null for an unexpected type, and the
                                // following Move then throws into the outer catch.
                                Outlook._SharingItem copiedItem = mItem.Copy() as Outlook._SharingItem;
                                Marshal.ReleaseComObject(copiedItem.Move(archiveCurrentFold));

                                if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                {
                                    // The original sharing item supplies the recorded hash.
                                    AddCheckForExistingHash(mItem);
                                }

                                Marshal.ReleaseComObject(copiedItem);
                                Marshal.ReleaseComObject(mItem);
                                mItem = null;
                                itemCount = itemCount + 1;
                                // Counted in the copy slot.
                                UpdateTrackingStatistics(0, 0, 1);
                                break;
                        }

                    }


                }

            }
            catch (System.Exception ex)
            {
                // Sharing item failures are logged at level 6 and counted once.
                WriteLogEntry(logFilePath, "Error processing sharing item", ex.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }


        #endregion
    }
}
