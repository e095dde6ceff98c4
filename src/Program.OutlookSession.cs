/*
 * Outlook session layer of the PST migrator: it connects to Outlook through COM interop, takes
 * stock of accounts, stores, addresses and add-ins into shared static fields, moves items out of
 * PST folders, checks the target mailbox quota and relocates PST files on disk. Most methods read
 * OutlookApplication or session, so ConnectOutlook has to have succeeded first, and
 * GetStoreInformation and UpdateTargetStores fill the store lists that later steps search. Each
 * method wraps its work in try/catch and logs failures, signalling serious ones through flags such
 * as criticalErrorFound, rpcErrorFound and outlookProcessingError instead of throwing. Outlook COM
 * collections here are indexed from 1.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace PST_Mover_for_Outlook
{
    partial class Program
    {
        /// <summary>
        /// Hands detection to Diag, which sets result by reference; the using block disposes Diag
        /// even when the check throws, and any exception forces result to false.
        /// </summary>
        private static void OutlookFound(ref bool result)
        {
            try
            {
                using (Diag diag = new Diag())
                {
                    diag.OutlookFound(ref result);
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking for Outlook.", ex.Message, 5);
                result = false;
            }
        }

        /// <summary>
        /// Creates the Outlook Application COM object, takes its Session and records the connection
        /// time. A failure here marks a critical error (and an RPC error when the message mentions
        /// the RPC server) and returns before the second block, which would otherwise use the
        /// missing application. A failure reading version and profile is only logged, and the
        /// connection still counts as made.
        /// </summary>
        private static void ConnectOutlook(string message)
        {
            try
            {
                WriteLogEntry(logFilePath, message, "", 0);
                OutlookApplication = new Microsoft.Office.Interop.Outlook.Application();
                session = OutlookApplication.Session;
                connectedToOutlook = "Yes";
                lastOutlookConnection = DateTime.Now;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error connecting to Outlook.", ex.Message, 3);
                connectedToOutlook = "No";
                criticalErrorFound = true;
                if (ex.Message.Contains("RPC server"))
                {
                    rpcErrorFound = true;
                }
                return;
            }
            try
            {
                status.OutlookVersion = OutlookApplication.Version;
                status.DefaultProfileName = session.CurrentProfileName;
                WriteLogEntry(logFilePath, "Connected to Outlook.", "Version " + status.OutlookVersion + " - Profile " + status.DefaultProfileName, 0);
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error getting Outlook version and profile.", ex.Message, 8);
            }
        }

        /// <summary>
        /// Reconnects by running ConnectOutlook again with a different log message; ConnectOutlook
        /// reports its own failures through its flags rather than throwing.
        /// </summary>
        private static void RefreshOutlookConnection()
        {
            try
            {
                WriteLogEntry(logFilePath, "Refreshing Outlook connection.", "Last connection " + lastOutlookConnection.ToString(), 0);
                ConnectOutlook("Reconnecting to Outlook.");
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error refreshing Outlook connection.", ex.Message, 5);
            }
        }

        /// <summary>
        /// Runs two passes. The first finds the first account whose AutoDiscover XML contains the
        /// configured online-discovery text (compared case-insensitively), keeps its delivery store
        /// as o365Store and extracts the archive display name and owner address from that XML. The
        /// second walks every store: non-Exchange data files whose path ends in .PST are audited
        /// and collected into stores, and one non-primary Exchange store matching the archive
        /// details becomes the online archive.
        /// </summary>
        private static void GetStoreInformation()
        {
            // While this marker value stays in place, the display-name test for the archive store
            // is skipped.
            string archiveDisplayName = "Not Found";
            string archiveOwnerSMTP = "";
            try
            {
                for (int i = 1; i <= session.Accounts.Count; i++)
                {
                    try
                    {
                        _Account acc = session.Accounts[i];
                        // Accounts without AutoDiscover XML are skipped, the break makes the first
                        // match win, and an error on one account is logged without ending the
                        // loop.
                        if (acc.AutoDiscoverXml != null && acc.AutoDiscoverXml.ToUpper().Contains(ConfigurationManager.AppSettings["MicrosoftOnlineDiscoverXMLText"].ToUpper()))
                        {
                            o365Store = acc.DeliveryStore;
                            archiveDisplayName = GetArchiveFolderDisplay(acc.AutoDiscoverXml);
                            archiveOwnerSMTP = GetArchiveFolderText(acc.AutoDiscoverXml);
                            WriteLogEntry(logFilePath, "Office 365 mailbox store found.", o365Store.DisplayName, 0);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error checking account for Office365 mailbox store.", ex.Message, 6);
                    }
                }
                // Only logged; o365Store stays null, which QuotaGood later reports as a quota
                // error when that store is the target.
                if (o365Store == null)
                {
                    WriteLogEntry(logFilePath, "Office 365 mailbox store not found.", "", 6);
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error reading accounts.", ex.Message, 4);
            }

            try
            {
                for (int i = 1; i <= session.Stores.Count; i++)
                {
                    try
                    {
                        _Store store = session.Stores[i];
                        WriteLogEntry(logFilePath, "Store found.", store.DisplayName + " - " + store.ExchangeStoreType.ToString(), 0);
                        if (store.ExchangeStoreType == OlExchangeStoreType.olNotExchange)
                        {
                            // The ?? turns a null path into an empty string so a store without a
                            // file path fails the .PST test instead of throwing; ToUpper makes the
                            // extension test case-insensitive.
                            if (store.IsDataFileStore && (FixPath(store.FilePath) ?? "").ToUpper().EndsWith(".PST"))
                            {
                                AuditStore(store);
                                // Owner verification runs only when enabled and the tracking
                                // record for this path has not already matched an email; the store
                                // is collected either way.
                                if (verifyOwner && !CurrentTracking(FixPath(store.FilePath)).EmailMatched)
                                {
                                    VerifyOwnerConnected(store);
                                }
                                stores.Add(store);
                            }
                        }
                        else if (o365ArchiveStore == null && store.ExchangeStoreType != OlExchangeStoreType.olPrimaryExchangeMailbox &&
                            ((archiveDisplayName != "Not Found" && store.DisplayName.ToUpper().Contains(archiveDisplayName.ToUpper())) ||
                            (archiveOwnerSMTP.Length > 3 && store.DisplayName.ToUpper().Contains(archiveOwnerSMTP.ToUpper()) && store.DisplayName.ToUpper().Contains("ARCHIVE"))))
                        {
                            // Chosen only while no archive is set and never for the primary
                            // mailbox. A store qualifies when its name contains the archive
                            // display name, or contains both the owner address (longer than 3
                            // characters) and the word ARCHIVE, all compared case-insensitively.
                            o365ArchiveStore = store;
                            onlineArchiveFolder = store.GetRootFolder();
                            WriteLogEntry(logFilePath, "Online archive store found.", store.DisplayName, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error getting store information.  Index number " + i.ToString() + ".", ex.Message, 6);
                    }
                }
                // The count covers the whole stores list, which this method only appends to.
                WriteLogEntry(logFilePath, "Connected PST stores found.", stores.Count.ToString(), 0);
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error reading stores.", ex.Message, 4);
                // The RPC flag is set only when reading the store collection itself fails; errors
                // on single stores above are only logged.
                if (ex.Message.Contains("RPC server"))
                {
                    rpcErrorFound = true;
                }
            }
        }

        /// <summary>
        /// Collects every address Outlook exposes for each account (SMTP address, AutoDiscover
        /// address, current user address and proxy addresses) into a scratch list, then merges new
        /// ones into the shared allAddresses, emailAddresses and emailNames lists and sets
        /// primarySMTP and secondarySMTP.
        /// </summary>
        private static void LoadAccountAddresses()
        {
            List<string> foundAddresses = new List<string>();
            string accountPrimarySMTP = "";
            string accountSecondarySMTP = "";
            try
            {
                for (int i = 1; i <= session.Accounts.Count; i++)
                {
                    try
                    {
                        _Account acc = session.Accounts[i];
                        if (acc.SmtpAddress != null)
                        {
                            foundAddresses.Add(acc.SmtpAddress);
                            // The primary address starts as the first account SMTP address
                            // containing @; any account whose AutoDiscover XML contains the
                            // online-discovery text overrides it below, and with no break the last
                            // such account wins.
                            if (accountPrimarySMTP.Length == 0 && acc.SmtpAddress.Contains("@"))
                            {
                                accountPrimarySMTP = acc.SmtpAddress;
                            }
                        }
                        if (acc.AutoDiscoverXml != null)
                        {
                            string autoDiscoverSMTP = GetAutoDiscoverSMTPText(acc.AutoDiscoverXml);
                            foundAddresses.Add(autoDiscoverSMTP);
                            if (acc.AutoDiscoverXml.ToUpper().Contains(ConfigurationManager.AppSettings["MicrosoftOnlineDiscoverXMLText"].ToUpper()))
                            {
                                accountPrimarySMTP = acc.SmtpAddress ?? "";
                                accountSecondarySMTP = autoDiscoverSMTP;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error reading account address.", ex.Message, 8);
                    }
                    // A separate try, so a failure reading the account above does not skip the
                    // current-user and proxy lookups; a missing proxy property is logged only in
                    // item debug mode.
                    try
                    {
                        Recipient currentUser = session.Accounts[i].CurrentUser;
                        foundAddresses.Add(currentUser.Address);
                        foreach (object proxyAddress in (System.Collections.IEnumerable)currentUser.AddressEntry.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x800F101F"))
                        {
                            string proxy = proxyAddress.ToString();
                            foundAddresses.Add(proxy.Substring(proxy.IndexOf(':') + 1));
                        }
                    }
                    catch (Exception ex)
                    {
                        if (itemDebug)
                        {
                            WriteLogEntry(logFilePath, "Account proxy addresses not found.", ex.Message, 0);
                        }
                    }
                }

                foreach (string address in foundAddresses)
                {
                    if (address != null && address.Length > 3 && !allAddresses.Contains(address, StringComparer.OrdinalIgnoreCase))
                    {
                        allAddresses.Add(address);
                        if (address.Contains("@"))
                        {
                            emailAddresses.Add(address);
                            string emailName = GetEmailName(address);
                            if (!emailNames.Contains(emailName, StringComparer.OrdinalIgnoreCase))
                            {
                                emailNames.Add(emailName);
                            }
                        }
                    }
                }
                // Assigned even when empty, replacing any earlier primary and secondary addresses.
                primarySMTP = accountPrimarySMTP;
                secondarySMTP = accountSecondarySMTP;
                status.Email = primarySMTP;
                WriteLogEntry(logFilePath, "Primary SMTP address.", primarySMTP, 0);
                WriteLogEntry(logFilePath, "Account addresses loaded.", string.Join("|", allAddresses), 0);
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error loading account addresses.", ex.Message, 6);
            }
        }

        /// <summary>
        /// Resets the add-in issue count, then upserts one OutlookAddin record per COM add-in keyed
        /// by ProgId, refreshing its description, GUID, connect state and discovery time. Records
        /// for add-ins no longer present stay in the list with their old LastDiscovery. Only
        /// connected add-ins are passed to EvaluateAddIn.
        /// </summary>
        private static void LoadAddins()
        {
            try
            {
                status.AddInIssueCount = 0;
                for (int i = 1; i <= OutlookApplication.COMAddIns.Count; i++)
                {
                    try
                    {
                        // COMAddIns.Item takes its index as a ref object, hence the boxed copy of
                        // i.
                        object index = i;
                        var comAddIn = OutlookApplication.COMAddIns.Item(ref index);
                        string progId = comAddIn.ProgId;
                        OutlookAddin addIn = addIns.obraroAddins.Where(a => a.Progid == progId).FirstOrDefault();
                        if (addIn == null)
                        {
                            addIn = new OutlookAddin();
                            addIns.obraroAddins.Add(addIn);
                        }
                        addIn.Progid = progId;
                        addIn.Description = comAddIn.Description;
                        addIn.Guid = comAddIn.Guid;
                        addIn.Connect = comAddIn.Connect;
                        addIn.LastDiscovery = DateTime.Now;
                        WriteLogEntry(logFilePath, "Add-in found.", addIn.Description + " - " + addIn.Progid + " - Connected " + addIn.Connect.ToString(), 0);
                        if (addIn.Connect)
                        {
                            EvaluateAddIn(addIn.Description, addIn.Progid);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error reading add-in.", ex.Message, 9);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error loading add-ins.", ex.Message, 8);
            }
        }

        /// <summary>
        /// Rebuilds accountStores and accountStoreFilePaths from scratch on each call, keeping
        /// every store whose Exchange type is anything other than olNotExchange; these are the
        /// stores CheckTargetRedirect searches. A store that fails to read is logged and skipped.
        /// </summary>
        private static void UpdateTargetStores()
        {
            try
            {
                accountStores.Clear();
                accountStoreFilePaths.Clear();
                for (int i = 1; i <= session.Stores.Count; i++)
                {
                    try
                    {
                        _Store store = session.Stores[i];
                        if (store.ExchangeStoreType != OlExchangeStoreType.olNotExchange)
                        {
                            accountStores.Add(store);
                            accountStoreFilePaths.Add(FixPath(store.FilePath));
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error reading target store.  Index number " + i.ToString() + ".", ex.Message, 8);
                    }
                }
                WriteLogEntry(logFilePath, "Target stores found.", accountStores.Count.ToString(), 0);
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error updating target stores.", ex.Message, 6);
            }
        }

        /// <summary>
        /// Redirects the target folder when the tracking record names a TargetFolderPath that
        /// differs from the current target. Each store in accountStores is searched, root first and
        /// then through GetFolder, and the first store yielding a folder wins. With no match the
        /// default target is kept, and an empty TargetFolderPath leaves it untouched. Depends on
        /// UpdateTargetStores having filled accountStores.
        /// </summary>
        private static void CheckTargetRedirect(ref MAPIFolder archiveCurrentFold, ref OBRARO_PST_Track track)
        {
            try
            {
                if (track.TargetFolderPath.Length > 0 && track.TargetFolderPath != archiveCurrentFold.FullFolderPath)
                {
                    MAPIFolder foundFold = null;
                    foreach (_Store store in accountStores)
                    {
                        MAPIFolder rootFold = store.GetRootFolder();
                        if (rootFold.FullFolderPath == track.TargetFolderPath)
                        {
                            foundFold = rootFold;
                        }
                        else
                        {
                            GetFolder(rootFold, track.TargetFolderPath, ref foundFold);
                        }
                        if (foundFold != null)
                        {
                            break;
                        }
                    }
                    if (foundFold != null)
                    {
                        WriteLogEntry(logFilePath, "Target folder redirected.", track.Path + " - " + foundFold.FullFolderPath, 0);
                        archiveCurrentFold = foundFold;
                    }
                    else
                    {
                        WriteLogEntry(logFilePath, "Target folder not found.  Using default target folder.", track.TargetFolderPath + " - " + archiveCurrentFold.FullFolderPath, 8);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking target folder redirect.", ex.Message, 8);
            }
        }

        /// <summary>
        /// Walks the source folder from its last item down to the first, handing one index at a
        /// time to the overload below; going backwards means removing an item never shifts an index
        /// still to be visited. If the folder afterwards holds at least as many items as at the
        /// start, there was no net removal and exit is set.
        /// </summary>
        private static void ProcessItems(MAPIFolder pstSubFold, MAPIFolder archiveCurrentFold, ref bool exit, ref CopyStatus copyStatus)
        {
            try
            {
                int startCount = pstSubFold.Items.Count;
                for (int i = startCount; i >= 1; i--)
                {
                    ProcessItems(pstSubFold, archiveCurrentFold, i, i + 1, ref copyStatus);
                }
                if (pstSubFold.Items.Count >= startCount)
                {
                    WriteLogEntry(logFilePath, "No more items could be moved from folder.", pstSubFold.FullFolderPath + " - Items left " + pstSubFold.Items.Count.ToString(), 0);
                    exit = true;
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error moving items.", ex.Message, 4);
                // Message text marks network and RPC failures as critical; any failure here also
                // sets outlookProcessingError and exit.
                if (ex.Message.Contains("Network problems are preventing connection to Microsoft Exchange") || ex.Message.Contains("The RPC server is unavailable"))
                { criticalErrorFound = true; }
                outlookProcessingError = true;
                exit = true;
            }
        }

        /// <summary>
        /// Processes indexes from start up to end - 1, dispatching each item by its interop type to
        /// the matching CheckItem overload; mail items first pass through CheckMessageRecall and
        /// are checked only when it returns false. When the source count drops, i and end are both
        /// decremented so the loop revisits the slot the next item moved into without running past
        /// the shrunken range. Example: start 5, end 6, item moved: i becomes 4 and end 5, i++
        /// gives 5, and 5 &lt; 5 ends the loop.
        /// </summary>
        private static void ProcessItems(MAPIFolder pstSubFold, MAPIFolder archiveCurrentFold, int start, int end, ref CopyStatus copyStatus)
        {
            try
            {
                for (int i = start; i < end; i++)
                {
                    try
                    {
                        // itemCount is a shared counter; a rise in it while this item is handled
                        // is what counts as a copy in copyStatus.
                        var countBefore = itemCount;
                        int sourceCountBefore = pstSubFold.Items.Count;
                        object item = pstSubFold.Items[i];
                        if (item is _MailItem)
                        {
                            _MailItem mItem = item as _MailItem;
                            if (!CheckMessageRecall(mItem, ref pstSubFold, ref i))
                            {
                                CheckItem(mItem, ref archiveCurrentFold, ref pstSubFold, ref item, i);
                            }
                        }
                        else if (item is _AppointmentItem) { CheckItem(item as _AppointmentItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _ContactItem) { CheckItem(item as _ContactItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _TaskItem) { CheckItem(item as _TaskItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _PostItem) { CheckItem(item as _PostItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _TaskRequestAcceptItem) { CheckItem(item as _TaskRequestAcceptItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _TaskRequestDeclineItem) { CheckItem(item as _TaskRequestDeclineItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _TaskRequestItem) { CheckItem(item as _TaskRequestItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _TaskRequestUpdateItem) { CheckItem(item as _TaskRequestUpdateItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _MeetingItem) { CheckItem(item as _MeetingItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _DistListItem) { CheckItem(item as _DistListItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _DocumentItem) { CheckItem(item as _DocumentItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _JournalItem) { CheckItem(item as _JournalItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _MobileItem) { CheckItem(item as _MobileItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _NoteItem) { CheckItem(item as _NoteItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _RemoteItem) { CheckItem(item as _RemoteItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _ReportItem) { CheckItem(item as _ReportItem, ref archiveCurrentFold, ref pstSubFold); }
                        else if (item is _SharingItem) { CheckItem(item as _SharingItem, ref archiveCurrentFold, ref pstSubFold); }
                        else
                        {
                            WriteLogEntry(logFilePath, "Item type not processed.", pstSubFold.FullFolderPath + " - Index " + i.ToString(), 8);
                        }
                        if (pstSubFold.Items.Count < sourceCountBefore)
                        {
                            i--;
                            end--;
                        }
                        copyStatus.LastIndex = i;
                        // skipCopyStatusWrite suppresses the copy count for this one item and is
                        // cleared after each item that finishes without an exception.
                        if (!skipCopyStatusWrite && itemCount > countBefore)
                        {
                            copyStatus.CopiedCount++;
                        }
                        skipCopyStatusWrite = false;
                    }
                    catch (Exception ex)
                    {
                        // A single item failure is logged and counted in errorCount, and the loop
                        // moves on to the next index.
                        WriteLogEntry(logFilePath, "Error processing item.", pstSubFold.FullFolderPath + " - Index " + i.ToString() + " - " + ex.Message, 6);
                        errorCount++;
                    }
                    // The pause runs after every index, including ones that threw.
                    ItemSleep();
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error processing items.", ex.Message, 4);
                if (ex.Message.Contains("Network problems are preventing connection to Microsoft Exchange") || ex.Message.Contains("The RPC server is unavailable"))
                { criticalErrorFound = true; }
                outlookProcessingError = true;
            }
        }

        /// <summary>
        /// Publishes the shared folder, item and error counters into status and logs the current
        /// source and target folder paths.
        /// </summary>
        private static void UpdateCurrentFolders(MAPIFolder pstSubFold, MAPIFolder archiveCurrentFold)
        {
            try
            {
                status.FolderCount = folderCount;
                status.ItemCount = itemCount;
                status.ErrorCount = errorCount;
                WriteLogEntry(logFilePath, "Current folders.", pstSubFold.FullFolderPath + " - " + archiveCurrentFold.FullFolderPath, 0);
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error updating current folders.", ex.Message, 9);
            }
        }

        /// <summary>
        /// Returns true without reading anything when quota checking is off. Otherwise it reads the
        /// target store's size, starts the quota from targetLimit and replaces it with the first of
        /// two store quota properties that is positive after scaling by 1024. A null target store
        /// or an unreadable size lands in the catch, which sets the Error state and returns false.
        /// </summary>
        private static bool QuotaGood()
        {
            try
            {
                if (!quotaCheck)
                {
                    WriteLogEntry(logFilePath, "Quota check skipped due to configuration.", "", 0);
                    return true;
                }
                _Store targetStore = useOnlineArchive ? o365ArchiveStore : o365Store;
                mailboxSize = Convert.ToDouble(targetStore.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x0E080014"));
                mailboxQuota = targetLimit;
                foreach (string quotaProperty in new string[] { "http://schemas.microsoft.com/mapi/proptag/0x666E0003", "http://schemas.microsoft.com/mapi/proptag/0x3FF50003" })
                {
                    try
                    {
                        double storeQuota = Convert.ToDouble(targetStore.PropertyAccessor.GetProperty(quotaProperty)) * 1024;
                        if (storeQuota > 0)
                        {
                            mailboxQuota = storeQuota;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (itemDebug)
                        {
                            WriteLogEntry(logFilePath, "Store quota property not found.", quotaProperty + " - " + ex.Message, 0);
                        }
                    }
                }
                // Over quota when the current size plus the PST size still to connect exceeds
                // quota times quotaCheckPercent. Example: size 40, pending 10, quota 50, percent
                // 0.9 gives 50 > 45, so the check fails.
                quotaWouldBeExceeded = mailboxSize + totalPSTSizeToConnect > mailboxQuota * quotaCheckPercent;
                WriteLogEntry(logFilePath, "Quota check.", "Mailbox size " + ToLongString(mailboxSize) + " + PST size to connect " + totalPSTSizeToConnect.ToString() + " - Quota " + ToLongString(mailboxQuota) + " x " + quotaCheckPercent.ToString(), 0);
                if (quotaWouldBeExceeded)
                {
                    status.Quota_State = StatusMessage.QuotaState.Over_Quota;
                    WriteLogEntry(logFilePath, "Quota would be exceeded.", targetStore.DisplayName, 4);
                    return false;
                }
                status.Quota_State = StatusMessage.QuotaState.Under_Quota;
                return true;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking mailbox quota.", ex.Message, 6);
                status.Quota_State = StatusMessage.QuotaState.Error;
                return false;
            }
        }

        /// <summary>
        /// Moves tracked PSTs from under relocateFrom to relocateTo. A track is skipped when
        /// processed, deleted, outside relocateFrom, already under relocateTo, missing on disk, or
        /// excluded while relocateExclude is on and no override is set. An attached PST is detached
        /// first and reattached afterwards from track.Path, which RelocatePST changes only on
        /// success; actionTaken is set only when a move completed.
        /// </summary>
        private static void CheckRelocate(ref List<OBRARO_PST_Track> tracks, ref bool actionTaken)
        {
            try
            {
                // Both paths must be at least 2 characters long; shorter values count as not
                // configured and nothing is relocated.
                if (relocateFrom.Length < 2 || relocateTo.Length < 2)
                {
                    WriteLogEntry(logFilePath, "Relocate paths not configured.", "RelocateFrom = " + relocateFrom + " - RelocateTo = " + relocateTo, 8);
                    return;
                }
                WriteLogEntry(logFilePath, "Checking PSTs for relocation.", relocateFrom + " - " + relocateTo, 0);
                for (int t = 0; t < tracks.Count; t++)
                {
                    CheckPause();
                    OBRARO_PST_Track track = tracks[t];
                    try
                    {
                        string pstPath = FixPath(track.Path);
                        if (track.Processed || track.Deleted || !ContainsPath(pstPath, relocateFrom) || ContainsPath(pstPath, relocateTo) || !File.Exists(pstPath))
                        {
                            continue;
                        }
                        if (relocateExclude && track.Excluded && !track.OverrideExclusions)
                        {
                            WriteLogEntry(logFilePath, "Relocation skipped for excluded PST.", track.Path, 0);
                            continue;
                        }
                        var relocate = CurrentRelocateStatus(pstPath);
                        _Store attachedStore = null;
                        // Network store paths are resolved with GetRealPath before a
                        // case-insensitive comparison, and if several stores match the last one is
                        // used. A null session skips the search, so the PST is treated as not
                        // attached.
                        for (int i = 1; session != null && i <= session.Stores.Count; i++)
                        {
                            _Store store = session.Stores[i];
                            string storePath = FixPath(store.FilePath);
                            if (!string.IsNullOrEmpty(storePath) && IsNetworkPath(storePath))
                            {
                                storePath = GetRealPath(storePath);
                            }
                            if (storePath != null && storePath.ToUpper() == pstPath.ToUpper())
                            {
                                attachedStore = store;
                            }
                        }
                        if (attachedStore != null)
                        {
                            relocate.FoundAttached = true;
                            WriteLogEntry(logFilePath, "Detaching PST for relocation.", track.Path, 0);
                            session.RemoveStore(attachedStore.GetRootFolder());
                            relocate.DetachCompleted = true;
                            // One-second pause between removing the store and moving its file.
                            Thread.Sleep(1000);
                        }
                        RelocatePST(ref track);
                        if (relocate.MoveCompleted)
                        {
                            actionTaken = true;
                        }
                        // Reattachment depends only on whether the PST was attached, so it also
                        // happens after a failed move, using the unchanged original path.
                        if (relocate.FoundAttached)
                        {
                            WriteLogEntry(logFilePath, "Attaching relocated PST.", track.Path, 0);
                            session.AddStore(FixPath(track.Path));
                            relocate.ReAttachedCompleted = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error relocating PST.", track.Path + " - " + ex.Message, 6);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking PSTs for relocation.", ex.Message, 6);
            }
        }

        /// <summary>
        /// Moves one PST into relocateTo under its own file name and, on success, points the
        /// tracking record at the new path and passes it to ExcludeNetworkPST. It returns without
        /// changing the record when relocateTo is not configured, the destination file already
        /// exists or the space check fails.
        /// </summary>
        private static void RelocatePST(ref OBRARO_PST_Track track)
        {
            try
            {
                if (relocateTo.Length < 2)
                {
                    WriteLogEntry(logFilePath, "RelocateTo not configured.  PST not relocated.", track.Path, 8);
                    return;
                }
                string sourcePath = FixPath(track.Path);
                string destinationPath = Path.Combine(relocateTo, Path.GetFileName(sourcePath));
                var relocate = CurrentRelocateStatus(sourcePath);
                relocate.DestinationPath = destinationPath;
                if (File.Exists(destinationPath))
                {
                    WriteLogEntry(logFilePath, "Relocate destination file already exists.", destinationPath, 8);
                    return;
                }
                CheckFSFolder(relocateTo);
                if (relocateCheckSpace)
                {
                    DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(relocateTo)));
                    // The drive must keep at least relocateKeepFreePercentage of its total size
                    // free after the file lands. Example: 100 GB drive, 0.1 keep-free, 30 GB free:
                    // a 15 GB PST leaves 15, at least 10, and proceeds; a 25 GB PST leaves 5,
                    // below 10, and is refused.
                    relocate.DriveCheck = drive.AvailableFreeSpace - new FileInfo(sourcePath).Length >= drive.TotalSize * relocateKeepFreePercentage;
                    if (!relocate.DriveCheck)
                    {
                        WriteLogEntry(logFilePath, "Not enough free space to relocate PST.", sourcePath + " - " + relocateTo, 6);
                        return;
                    }
                }
                WriteLogEntry(logFilePath, "Relocating PST.", sourcePath + " - " + destinationPath, 0);
                // Starting at 1 means the File.Move branch, which never sets exitCode, is judged
                // only by the destination existing, while the RoboPST branch must leave it at 1.
                int exitCode = 1;
                if (useRobocopy)
                {
                    RoboPST(Path.GetDirectoryName(sourcePath), relocateTo, Path.GetFileName(sourcePath), ref exitCode, true);
                }
                else
                {
                    File.Move(sourcePath, destinationPath);
                }
                relocate.MoveCompleted = exitCode == 1 && File.Exists(destinationPath);
                if (relocate.MoveCompleted)
                {
                    track.Path = destinationPath;
                    relocate.TrackingUpdated = true;
                    ExcludeNetworkPST(ref track);
                    WriteLogEntry(logFilePath, "PST relocated.", destinationPath, 0);
                }
                else
                {
                    WriteLogEntry(logFilePath, "PST relocation failed.", sourcePath + " - Exit code " + exitCode.ToString(), 6);
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error relocating PST.", track.Path + " - " + ex.Message, 6);
            }
        }
    }
}
