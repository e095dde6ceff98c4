/*
 * Keeps a set of item fingerprints for one Outlook target folder at a time so that items already
 * present there can be recognized. It also provides several run-wide helpers: a Windows toast when
 * migration ends, a percent-done figure for the current PST, duplicate-PST exclusion, and IP and
 * Active Directory lookups. LoadCheckForExistingHashes fills the shared checkForExistingHashes
 * collection from every item of a folder and records that folder's path in
 * checkForExistingTargetFolder. AddCheckForExistingHash appends the fingerprint of a further item,
 * and CheckIfExists answers membership for a fingerprint built the same way. The methods pass
 * their results through static fields of Program rather than through return values, and errors
 * inside their try blocks are written to the log instead of being thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Linq;
using System.Text.RegularExpressions;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop;
using Microsoft.Win32;

namespace PST_Mover_for_Outlook
{
    internal partial class Program
    {
        /*NOTICE: Some sleeps and DoEvents are used throughout to prevent popup "Outlook is not responding" messages and other issues with
                  Outlook object errors like "Outlook has stopped working".*/

        static void LoadCheckForExistingHashes(ref Outlook.MAPIFolder archiveCurrentFold)
        {
            // The comparison set is rebuilt only when the folder differs from the one last loaded,
            // so repeated calls for the same target folder cost nothing after the first. Each
            // item's fingerprint is CheckSumSHA of a string built from that item's fields. The
            // same recipe must be used wherever a candidate item is checked, or CheckIfExists will
            // never match. The ref parameter is only read here.
            try
            {
                // A changed path discards every fingerprint from the previous folder, so the set
                // describes a single folder at a time.
                if (checkForExistingTargetFolder != archiveCurrentFold.FullFolderPath)
                {
                    // The start time feeds the debug timing logged after the loop; it is taken
                    // again below when debug logging is on, so the two timestamps bracket the load
                    // itself.
                    var hashStartTime = DateTime.Now;
                    WriteLogEntry(logFilePath, "Loading comparison table for check for existing.", archiveCurrentFold.FullFolderPath, 0);
                    if (itemDebug)
                    {
                        hashStartTime = DateTime.Now;
                        WriteLogEntry(logFilePath, "Hash load start time:", DateTime.Now.ToString(), 0);
                    }
                    // Clearing before filling means the set holds only this folder's items;
                    // fingerprints that AddCheckForExistingHash added for the previous folder are
                    // dropped as well.
                    checkForExistingHashes.Clear();
                    // Because the path is recorded before the loop, a later call for the same
                    // folder skips the reload even if some items failed to hash in this pass.
                    checkForExistingTargetFolder = archiveCurrentFold.FullFolderPath;
                    // Outlook's Items collection is 1-based, so i runs from 1 through Count; for
                    // example, a folder with 3 items gives i = 1, 2, 3. Count is read again on
                    // every pass.
                    for (int i = 1; i < archiveCurrentFold.Items.Count + 1; i++)
                    {
                        // The try block wraps a single item, so a COM error while reading one
                        // item's properties logs that item and moves on; only that item's
                        // fingerprint is missing from the set.
                        try
                        {
                            // The pause runs once per item, so loading a folder of N items takes
                            // at least N times hashItemSleep.
                            System.Threading.Thread.Sleep(hashItemSleep);
                            // CheckPause is called once per item, before the next item is fetched
                            // from Outlook.
                            CheckPause();
                            // Items are fetched as plain objects and tested against each Outlook
                            // item interface in turn. An item matching none of the tests adds no
                            // fingerprint but is still released after the chain.
                            object archiveItem = archiveCurrentFold.Items[i];
                            if (archiveItem is Outlook.MailItem)
                            {
                                var item = archiveItem as Outlook.MailItem;
                                // Mail items are keyed on ReceivedTime: the culture-formatted date
                                // and time, followed by its Second, Millisecond and Ticks. For
                                // example, a time of 10:15:30.250 appends "30", then "250", then
                                // its tick count to the formatted text. Ticks alone pins the time
                                // to 100 ns, so two mails match only when their received times are
                                // identical.
                                checkForExistingHashes.Add(CheckSumSHA(item.ReceivedTime.ToString() + item.ReceivedTime.Second.ToString() + item.ReceivedTime.Millisecond.ToString() + item.ReceivedTime.Ticks.ToString()));
                                // ReleaseComObject drops the COM reference now instead of waiting
                                // for garbage collection; nulling the variable keeps it from being
                                // used again in this pass.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.MeetingItem)
                            {
                                // Meeting items use the same ReceivedTime recipe as mail items, so
                                // a meeting and a mail with the same received time produce the
                                // same fingerprint.
                                var item = archiveItem as Outlook.MeetingItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.ReceivedTime.ToString() + item.ReceivedTime.Second.ToString() + item.ReceivedTime.Millisecond.ToString() + item.ReceivedTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.AppointmentItem)
                            {
                                var item = archiveItem as Outlook.AppointmentItem;
                                // Appointments, and every type after contacts in this chain, are
                                // keyed on LastModificationTime with the same four-part recipe. An
                                // item whose modification time differs from that of its
                                // counterpart therefore produces a different fingerprint.
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.ContactItem)
                            {
                                var item = archiveItem as Outlook.ContactItem;
                                // Contacts are keyed on first name, last name, name-and-company,
                                // first e-mail address and business phone, joined without
                                // separators. A null field adds nothing, because C# string
                                // concatenation treats null as empty.
                                checkForExistingHashes.Add(CheckSumSHA(item.FirstName + item.LastName + item.FullNameAndCompany + item.Email1Address + item.BusinessTelephoneNumber));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.TaskItem)
                            {
                                var item = archiveItem as Outlook.TaskItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.DistListItem)
                            {
                                var item = archiveItem as Outlook.DistListItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.DocumentItem)
                            {
                                var item = archiveItem as Outlook.DocumentItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.JournalItem)
                            {
                                var item = archiveItem as Outlook.JournalItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.MobileItem)
                            {
                                var item = archiveItem as Outlook.MobileItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.NoteItem)
                            {
                                var item = archiveItem as Outlook.NoteItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.RemoteItem)
                            {
                                var item = archiveItem as Outlook.RemoteItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.ReportItem)
                            {
                                var item = archiveItem as Outlook.ReportItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.SharingItem)
                            {
                                var item = archiveItem as Outlook.SharingItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.PostItem)
                            {
                                var item = archiveItem as Outlook.PostItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.TaskRequestAcceptItem)
                            {
                                var item = archiveItem as Outlook.TaskRequestAcceptItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.TaskRequestDeclineItem)
                            {
                                var item = archiveItem as Outlook.TaskRequestDeclineItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.TaskRequestItem)
                            {
                                var item = archiveItem as Outlook.TaskRequestItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            else if (archiveItem is Outlook.TaskRequestUpdateItem)
                            {
                                var item = archiveItem as Outlook.TaskRequestUpdateItem;
                                checkForExistingHashes.Add(CheckSumSHA(item.LastModificationTime.ToString() + item.LastModificationTime.Second.ToString() + item.LastModificationTime.Millisecond.ToString() + item.LastModificationTime.Ticks.ToString()));
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                                item = null;
                            }
                            // The untyped reference is released after whichever branch ran,
                            // including for items that matched no branch.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(archiveItem);
                            archiveItem = null;
                        }
                        catch (System.Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error creating hash for item.", ex.Message, 7);
                        }
                    }
                    // The elapsed time is measured from hashStartTime; for example, a start at
                    // 10:00:00 and an end at 10:00:42.5 logs 42.5.
                    if (itemDebug)
                    {
                        var hashEndTime = DateTime.Now;
                        WriteLogEntry(logFilePath, "Hash load end time:", DateTime.Now.ToString(), 0);
                        WriteLogEntry(logFilePath, "Hash load total seconds:", (hashEndTime - hashStartTime).TotalSeconds.ToString(), 0);
                    }
                    // The path is written again after the loop with the same value, so the folder
                    // counts as loaded whether or not any item hashed.
                    checkForExistingTargetFolder = archiveCurrentFold.FullFolderPath;
                    WriteLogEntry(logFilePath, "Comparison table for check for existing finished loading.", archiveCurrentFold.FullFolderPath, 0);
                }
                else
                {
                    // A repeat call for the loaded folder only writes a debug log entry; the set,
                    // including any fingerprints added since the load, is left unchanged.
                    if (itemDebug)
                    {
                        WriteLogEntry(logFilePath, "Check for existing hash table not loaded.", "Folder already loaded", 10);
                    }
                    //do nothing folder already loaded
                }
            }
            catch (System.Exception ex)
            {
                // Errors outside the per-item try, such as reading the folder's path or its Items
                // count, end the load here. If such an error occurs after the path was recorded,
                // later calls for this folder still skip the reload.
                WriteLogEntry(logFilePath, "Error loading target folder hashes for check for existing.", ex.Message, 5);
            }
        }
        /// <summary>
        /// Adds one item's fingerprint to the shared set so that later CheckIfExists calls can
        /// match it without reloading the folder. This happens only when checkForExisting reads
        /// "YES" in any letter case or tempCheckForExisting is true; otherwise the item is neither
        /// hashed nor released. The branches repeat the loader's recipes type for type and must
        /// stay in step with them. The caller's object is released at the end, so the caller should
        /// not use it after this call.
        /// </summary>
        static void AddCheckForExistingHash(object item)
        {
            // This test sits outside the try block, so any exception it raises goes to the caller
            // rather than to the log.
            if (checkForExisting.ToUpper() == "YES" | tempCheckForExisting == true)
            {
                try
                {
                    // Types are tested in the same order as in the loader, so an object that
                    // passes more than one test takes the first matching recipe in both places.
                    if (item is Outlook.MailItem)
                    {
                        var typedItem = item as Outlook.MailItem;
                        // Same ReceivedTime recipe as in the loader; a change to either one must
                        // be made to both.
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.ReceivedTime.ToString() + typedItem.ReceivedTime.Second.ToString() + typedItem.ReceivedTime.Millisecond.ToString() + typedItem.ReceivedTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.MeetingItem)
                    {
                        var typedItem = item as Outlook.MeetingItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.ReceivedTime.ToString() + typedItem.ReceivedTime.Second.ToString() + typedItem.ReceivedTime.Millisecond.ToString() + typedItem.ReceivedTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.AppointmentItem)
                    {
                        var typedItem = item as Outlook.AppointmentItem;
                        // From here on, types other than contacts use the LastModificationTime
                        // recipe, matching the loader branch for the same type.
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.ContactItem)
                    {
                        var typedItem = item as Outlook.ContactItem;
                        // Contact recipe, identical to the loader's, so a contact added here
                        // matches the same contact found during a load.
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.FirstName + typedItem.LastName + typedItem.FullNameAndCompany + typedItem.Email1Address + typedItem.BusinessTelephoneNumber));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.TaskItem)
                    {
                        var typedItem = item as Outlook.TaskItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.DistListItem)
                    {
                        var typedItem = item as Outlook.DistListItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.DocumentItem)
                    {
                        var typedItem = item as Outlook.DocumentItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.JournalItem)
                    {
                        var typedItem = item as Outlook.JournalItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.MobileItem)
                    {
                        var typedItem = item as Outlook.MobileItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.NoteItem)
                    {
                        var typedItem = item as Outlook.NoteItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.RemoteItem)
                    {
                        var typedItem = item as Outlook.RemoteItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.ReportItem)
                    {
                        var typedItem = item as Outlook.ReportItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.SharingItem)
                    {
                        var typedItem = item as Outlook.SharingItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.PostItem)
                    {
                        var typedItem = item as Outlook.PostItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.TaskRequestAcceptItem)
                    {
                        var typedItem = item as Outlook.TaskRequestAcceptItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.TaskRequestDeclineItem)
                    {
                        var typedItem = item as Outlook.TaskRequestDeclineItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.TaskRequestItem)
                    {
                        var typedItem = item as Outlook.TaskRequestItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    else if (item is Outlook.TaskRequestUpdateItem)
                    {
                        var typedItem = item as Outlook.TaskRequestUpdateItem;
                        checkForExistingHashes.Add(CheckSumSHA(typedItem.LastModificationTime.ToString() + typedItem.LastModificationTime.Second.ToString() + typedItem.LastModificationTime.Millisecond.ToString() + typedItem.LastModificationTime.Ticks.ToString()));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(typedItem);
                        typedItem = null;
                    }
                    // This releases the reference passed in by the caller after the typed branch
                    // has released its own. A type matching no branch adds nothing but is still
                    // released here.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                    item = null;
                }
                catch (System.Exception ex)
                {
                    // If the fingerprint was not added, a later CheckIfExists for an identical
                    // item returns false.
                    WriteLogEntry(logFilePath, "Error adding hash for check for existing.", ex.Message, 10);
                }
            }
        }
        /// <summary>
        /// Tests a fingerprint against the set loaded for checkForExistingTargetFolder plus any
        /// added since. The caller must build the hash with the same recipe as the item's type. An
        /// exception is logged and answered with false, which treats the item as not yet present.
        /// </summary>
        static bool CheckIfExists(string hash)
        {
            try
            {
                if (checkForExistingHashes.Contains(hash))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking hash for current item.", ex.Message, 7);
                return false;
            }
        }
        public static void CompleteNotification()
        {
            try
            {
                // Every fragment ends with a semicolon, so the concatenation forms one line of
                // PowerShell statements. The "> $null" redirections discard the results of the
                // type load and the AppendChild calls so they do not appear in the captured
                // output. The template is edited as PowerShell [xml] and then reloaded into a
                // Windows.Data.Xml.Dom.XmlDocument, because the ToastNotification constructor
                // takes that type.
                string toastScript =
                " [Windows.UI.Notifications.ToastNotificationManager, Windows.UI.Notifications, ContentType = WindowsRuntime] > $null; " +
                "$Template = [Windows.UI.Notifications.ToastNotificationManager]::GetTemplateContent([Windows.UI.Notifications.ToastTemplateType]::ToastText02);" +
                "$RawXml = [xml] $Template.GetXml();" +
                "$ToastTitle = \"PST Migration Complete\"; $ToastText = \"PST Migrator has finished migrating your PST files.\";" +
                "($RawXml.toast.visual.binding.text|where {$_.id -eq \"1\"}).AppendChild($RawXml.CreateTextNode($ToastTitle)) > $null;" +
                "($RawXml.toast.visual.binding.text|where {$_.id -eq \"2\"}).AppendChild($RawXml.CreateTextNode($ToastText)) > $null;" +
                "$SerializedXml = New-Object Windows.Data.Xml.Dom.XmlDocument;" +
                "$SerializedXml.LoadXml($RawXml.OuterXml); " +
                "$Toast = [Windows.UI.Notifications.ToastNotification]::new($SerializedXml);    " +
                "$Toast.Tag = \"" + "PST Migration Complete" + "\";    " +
                "$Toast.Group = \"PST Migrator\";    " +
                "$Toast.ExpirationTime = [DateTimeOffset]::Now.AddMinutes(1); " +
                "$Notifier = [Windows.UI.Notifications.ToastNotificationManager]::CreateToastNotifier(\"" + "PST Migration Complete" + "\");" +
                "$Notifier.Show($Toast);";
                // The script is rewritten on every call, replacing any file of the same name in
                // that folder.
                File.WriteAllText(executingFolder + @"\Notify.ps1", toastScript);
                ProcessStartInfo powerShellProcessInfo = new ProcessStartInfo();
                powerShellProcessInfo.FileName = @"powershell.exe";
                // The path is quoted so that a folder name containing spaces still reaches
                // PowerShell as a single argument.
                powerShellProcessInfo.Arguments = " -File \"" + executingFolder + @"\Notify.ps1" + "\"";
                powerShellProcessInfo.RedirectStandardOutput = true;
                powerShellProcessInfo.RedirectStandardError = true;
                // .NET requires UseShellExecute to be false for stream redirection; CreateNoWindow
                // keeps a console window from appearing.
                powerShellProcessInfo.UseShellExecute = false;
                powerShellProcessInfo.CreateNoWindow = true;
                Process powerShellProcess = new Process() { StartInfo = powerShellProcessInfo };
                powerShellProcess.Start();
                // ReadToEnd returns only when PowerShell closes the stream, so these reads also
                // wait for the script to finish before the file is deleted below.
                string powerShellProcessOutput = powerShellProcess.StandardOutput.ReadToEnd();
                string powerShellProcessError = powerShellProcess.StandardError.ReadToEnd();
                // Dispose releases the Process object's handle; it does not stop PowerShell, which
                // has closed its streams by this point.
                powerShellProcess.Dispose();
                if (itemDebug)
                {
                    WriteLogEntry(logFilePath, "Finished. Notification Output (if any):", powerShellProcessOutput, 0);
                    WriteLogEntry(logFilePath, "Finished. Notification Errors (if any):", powerShellProcessError, 0);
                }
                // The existence check avoids an exception when the file is already gone; a failed
                // delete falls into the catch and is only logged.
                if (File.Exists(executingFolder + @"\Notify.ps1"))
                {
                    File.Delete(executingFolder + @"\Notify.ps1");
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, from writing the script to starting PowerShell, is logged and not
                // passed on to the caller.
                WriteLogEntry(logFilePath, "Error sending notification to Windows.", ex.Message, 7);
            }
        }
        /// <summary>
        /// Recomputes currentPSTPercentDone from the counters of currentCountTrackPST, using copied
        /// items when any exist and moved items otherwise. Nothing changes when there is no tracked
        /// PST, nothing has been discovered, or nothing has been copied or moved, so the previous
        /// percentage stays in place.
        /// </summary>
        public static void UpdateProgressCounts()
        {
            try
            {
                // The ItemsDiscovered > 0 test keeps the division below from using a zero divisor.
                if ((currentCountTrackPST != null) && (currentCountTrackPST.ItemsDiscovered > 0))
                {
                    if ((currentCountTrackPST.ItemsCopied > 0) || (currentCountTrackPST.ItemsMoved > 0))
                    {
                        if (currentCountTrackPST.ItemsCopied > 0)
                        {
                            // The ratio is scaled to a percent and rounded to whole units with
                            // Math.Round's default midpoint rule, which rounds to even: 24.5
                            // becomes 24 and 25.5 becomes 26.
                            var percentDone = System.Math.Round(currentCountTrackPST.ItemsCopied / currentCountTrackPST.ItemsDiscovered * 100f, 0);
                            // Only values from 1 through 100 are accepted; a result of 0, or above
                            // 100 when more items were copied than discovered, leaves the previous
                            // percentage in place.
                            if ((percentDone > 0) && (percentDone <= 100))
                            {
                                // The rounded value has no fractional part, so its string form,
                                // such as "25", parses as an Int32.
                                currentPSTPercentDone = Int32.Parse(percentDone.ToString());
                            }

                        }
                        else if (currentCountTrackPST.ItemsMoved > 0)
                        {
                            // Moved items drive the percentage only when no items have been copied
                            // for this PST.
                            var percentDone = System.Math.Round(currentCountTrackPST.ItemsMoved / currentCountTrackPST.ItemsDiscovered * 100f, 0);
                            if ((percentDone > 0) && (percentDone <= 100))
                            {
                                currentPSTPercentDone = Int32.Parse(percentDone.ToString());
                            }
                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error updating progress counts.", ex.Message, 7);
            }
        }
        /// <summary>
        /// Marks a tracked PST as excluded with the text "Duplicate found" when another tracked PST
        /// looks like the same file. Only disconnected entries are marked here, and an entry
        /// already carrying that text is left alone. A disconnected entry is compared with
        /// connected ones by NameSizeHash and, when excludeDetachedDuplicates is true, with other
        /// disconnected ones by SizeModifiedHash.
        /// </summary>
        static void UpdateDuplicateExclusions(ref OBRARO_PST_Track dupCheckPST)
        {
            try
            {
                // Testing for the text first keeps the marker from being appended again on later
                // calls for the same entry.
                if (!dupCheckPST.ExcludedBy.Contains("Duplicate found"))
                {
                    if (dupCheckPST.ConnectionType == "Disconnected")
                    {
                        // The loop does not stop at the first match, so ExcludedText can be called
                        // once for each matching connected PST.
                        foreach (var trackedPST in pstTrack.obraroTrackPSTs)
                        {
                            // Comparing paths keeps the entry from matching itself when it is also
                            // in pstTrack.obraroTrackPSTs.
                            if (trackedPST.ConnectionType == "Connected" && trackedPST.Path != dupCheckPST.Path && trackedPST.NameSizeHash == dupCheckPST.NameSizeHash)
                            {
                                // Written once per match, with both hashes, at the moment the
                                // match is found.
                                WriteLogEntry(logFilePath, "NameSizeHashes in if.", trackedPST.NameSizeHash.ToString() + " - " + dupCheckPST.NameSizeHash.ToString(), 0);
                                dupCheckPST.Excluded = true;
                                dupCheckPST.ExcludedBy = ExcludedText(dupCheckPST.ExcludedBy, "Duplicate found");
                            }
                        }
                    }
                    // This check runs even if the connected-PST check above has already marked the
                    // entry.
                    if (excludeDetachedDuplicates == true && dupCheckPST.ConnectionType == "Disconnected")
                    {
                        foreach (var trackedPST in pstTrack.obraroTrackPSTs)
                        {
                            // Skipping candidates already marked as duplicates leaves one copy in
                            // a group unmarked. With identical disconnected files A and B,
                            // checking A first marks A, because B is unmarked. Checking B next
                            // finds only the marked A, so B stays included.
                            if (trackedPST.ConnectionType == "Disconnected" && trackedPST.Path != dupCheckPST.Path && trackedPST.SizeModifiedHash == dupCheckPST.SizeModifiedHash && !trackedPST.ExcludedBy.Contains("Duplicate found"))
                            {
                                dupCheckPST.Excluded = true;
                                dupCheckPST.ExcludedBy = ExcludedText(dupCheckPST.ExcludedBy, "Duplicate found");
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error updating duplicate exclusions.", ex.Message, 7);
            }
        }
        /// <summary>
        /// Returns the dotted text of an IPv4 address from an interface that is up and not
        /// receive-only, keeping only DNS-eligible addresses. Each match overwrites the previous
        /// one, so the result is the last match in enumeration order. An empty string means there
        /// was no match or an error occurred. The method also sets runStatus.
        /// </summary>
        public static string GetIPv4()
        {
            try
            {
                string output = "";
                WriteLogEntry(logFilePath, "Getting IP address information.", "", 0);
                runStatus = "Getting IP address information.";
                foreach (System.Net.NetworkInformation.NetworkInterface item in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (item.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && item.IsReceiveOnly == false)
                    {
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && ip.IsDnsEligible == true && ip.Address.ToString().Length >= 8)
                            {
                                output = ip.Address.ToString();
                            }
                        }
                    }
                }
                return output;
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error getting IPv4 address.", ex.Message, 7);
                return "";
            }
        }
        /// <summary>
        /// Loads the computer's Active Directory site and the current user's principal name and
        /// copies both into status. The method returns true on every path, so the log is the only
        /// sign of a failure.
        /// </summary>
        public static bool GetADData()
        {
            try
            {
                // A lookup runs when either cached value is shorter than two characters, and both
                // values are then read again. The single | evaluates both Length calls, so a null
                // in either field throws into the catch before the directory is read.
                if (activeDirectorySite.Length < 2 | userPrincipalName.Length < 2)
                {
                    WriteLogEntry(logFilePath, "Getting Active Directory information.", "", 0);
                    runStatus = "Getting Active Directory information.";
                    // The site is stored before the user lookup runs. If UserPrincipal.Current
                    // then fails, activeDirectorySite keeps its new value while userPrincipalName
                    // and status stay as they were. A later call retries only if one of the two
                    // values is still shorter than two characters.
                    activeDirectorySite = System.DirectoryServices.ActiveDirectory.ActiveDirectorySite.GetComputerSite().ToString();
                    userPrincipalName = UserPrincipal.Current.UserPrincipalName;
                    status.UserPrincipalName = userPrincipalName;
                    status.ActiveDirectorySite = activeDirectorySite;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                WriteLogEntry(logFilePath, "Error getting AD information.", ex.Message, 7);
                return true;
            }
        }
    }
}
