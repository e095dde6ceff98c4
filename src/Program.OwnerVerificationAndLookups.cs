/*
 * Decides whether a PST path is skipped by configured exclusions, infers a connected PST's owner
 * by counting addresses in its Outlook folders, and compares that inferred owner with the
 * configured addresses for connected and disconnected PSTs. Several get-or-create lookups find or
 * add records in shared static lists (PST tracking, error tracking, copy status, relocation,
 * stores), each keyed by a lowercased path resolved through GetRealPath. VerifyOwnerConnected
 * writes MatchedEmail and EmailMatched onto the tracking record. CheckOwnerConnected later reads
 * that record, so the search must run before the check for a store to match. Owner checks record
 * their result in the tracking record's Excluded flag and its ExcludedBy reason text, removing or
 * adding only their own reason.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace PST_Mover_for_Outlook
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal partial class Program
    {
        /// <summary>
        /// Returns true when the path should be skipped. If arrignorePSTFilePaths is set, it uses a
        /// case-insensitive substring test against each entry. If not, it uses ignorePSTFilePaths
        /// as a single regular expression. Each match is logged before the method returns.
        /// </summary>
        private static bool CheckIgnorePSTFilePaths(string path)
        {
            try
            {
                // With ignorePSTPaths off, no path is excluded, whatever the lists hold.
                if (ignorePSTPaths)
                {
                    // The array takes precedence: when it is non-null the regex string is never
                    // consulted, even if no array entry matches.
                    if (arrignorePSTFilePaths != null)
                    {
                        foreach (string exPath in arrignorePSTFilePaths)
                        {
                            // An empty string is contained in every path, so the Length > 1 test
                            // stops empty or one-character entries from excluding everything.
                            // Example: the entry "\archive\" matches "D:\Data\Archive\old.pst"
                            // because both sides are uppercased first.
                            if (path.ToUpper().Contains(exPath.ToUpper()) && exPath.Length > 1)
                            {
                                WriteLogEntry(logFilePath,
                                    "Path ignored due to exclusion.",
                                    path);
                                return true;
                            }
                        }
                        return false;
                    }
                    // Backslashes are doubled so Windows separators match literally: "C:\PST"
                    // becomes the pattern "C:\\PST". Other regex characters such as '.' or '('
                    // keep their regex meaning.
                    if (Regex.IsMatch(path, ignorePSTFilePaths.Replace(@"\", @"\\"), RegexOptions.IgnoreCase))
                    {
                        WriteLogEntry(logFilePath, "Path ignored due to exclusion.", path);
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any failure, such as a null pattern, is logged at level 7 and the path is
                // treated as not excluded.
                WriteLogEntry(logFilePath, "Error checking path exclusion.", ex.Message, 7);
                return false;
            }
        }

        /// <summary>
        /// Searches a connected store for the owner's address in two passes over its top-level
        /// folders. The first pass counts sender addresses in Sent Items folders. The second counts
        /// recipient SMTP addresses everywhere else. Both passes share one countExceeded flag and
        /// one foundSmtp result, so the first address to pass verifyOwnerCount stops all further
        /// searching.
        /// </summary>
        private static bool VerifyOwnerConnected(_Store subStore)
        {
            try
            {
                // Both counting lists are shared statics read by VerifyOwnerConnectedFolderSearch.
                // They are reset here so counts from a previously checked store do not carry over.
                sentFoundSMTP = new List<FoundEmail>();
                receivedFoundSMTP = new List<FoundEmail>();
                // Receives, by ref from the helper, the address whose count crossed the threshold.
                var foundSmtp = "";
                WriteLogEntry(logFilePath, "Searching connected PST to match owner.", subStore.DisplayName);
                var countExceeded = false;

                // get the root folder of the PST file.
                var rootFolder = subStore.GetRootFolder();

                // enumerate the top level folders
                try
                {
                    // ReSharper disable once PossibleNullReferenceException
                    foreach (MAPIFolder folder in rootFolder.Folders)
                    {
                        // The non-short-circuit & evaluates both sides. Once countExceeded is set,
                        // later matching folders are passed over. Only top-level folders whose
                        // name contains "SENT ITEMS" are searched in this pass.
                        if (folder.Name.ToUpper().Contains("SENT ITEMS") & !countExceeded)
                        {
                            VerifyOwnerConnectedFolderSearch(folder, ref countExceeded, "SENT", ref foundSmtp);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLogEntry(logFilePath,
                        "Error verifying owner of sent items folder.  PST might not contain Sent Items folder.",
                        ex.Message, 7);
                }

                // The second pass covers every top-level folder whose name lacks "SENT" (Inbox and
                // the like). A folder named, say, "Sent Mail" falls into neither pass. If the sent
                // pass already found the owner, every folder here is skipped.
                try
                {
                    // ReSharper disable once PossibleNullReferenceException
                    foreach (MAPIFolder folder in rootFolder.Folders)
                    {
                        if (!folder.Name.ToUpper().Contains("SENT") & !countExceeded)
                        {
                            VerifyOwnerConnectedFolderSearch(folder, ref countExceeded, "RECEIVED", ref foundSmtp);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLogEntry(logFilePath, "Error looping through folders.", ex.Message, 6);
                }


                // Releases the root folder's COM reference once both passes over its Folders
                // collection have finished.
                Marshal.ReleaseComObject(rootFolder);
                rootFolder = null;

                // Only a successful search is written to the tracking record. When no address
                // reaches the threshold, the record is left unchanged.
                if (countExceeded)
                {
                    // Gets or creates the tracking record for this store's file path, keyed as
                    // described in CurrentTracking.
                    var track = CurrentTracking(subStore.FilePath);
                    WriteLogEntry(logFilePath, "Count exceeded for owner email address.",
                        "Count exceeded: " + countExceeded);
                    track.Name = subStore.DisplayName;
                    track.Path = FixPath(subStore.FilePath);
                    // An existing connection type, for example one set earlier, is kept. Only an
                    // empty value is replaced.
                    if (track.ConnectionType == "") track.ConnectionType = "Connected";
                    track.EmailMatched = true;
                    track.MatchedEmail = foundSmtp;
                }
                else
                {
                    WriteLogEntry(logFilePath, "Not enough emails found to identify PST.", "Count: " + countExceeded);
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error verifying owner.", ex.Message, 7);
            }
            // Every path returns false. The outcome is carried only by the tracking record's
            // EmailMatched and MatchedEmail fields.
            return false;
        }

        /// <summary>
        /// Counts addresses in one folder's items, then recurses into its subfolders. SENT mode
        /// counts sender addresses into sentFoundSMTP. RECEIVED mode counts each recipient's SMTP
        /// address into receivedFoundSMTP. countExceeded and matchedEmail are shared by ref across
        /// the whole recursion and with the caller.
        /// </summary>
        private static void VerifyOwnerConnectedFolderSearch(MAPIFolder searchFolder, ref bool countExceeded,
            string foldType, ref string matchedEmail)
        {
            // Stops sibling and nested folders from being searched once any folder has found a
            // match.
            if (countExceeded)
            {
                WriteLogEntry(logFilePath, "Match count exceeded.", countExceeded.ToString());
                return;
            }
            try
            {
                // Outlook collections are 1-based, so indexes run from 1 through Count inclusive.
                // Count is re-read on every iteration.
                for (var i = 1; i <= searchFolder.Items.Count; i++)
                {
                    // ReSharper disable once JoinDeclarationAndInitializer
                    object item;

                    item = searchFolder.Items[i];
                    if (item != null)
                    {
                        try
                        {
                            // Items that are not mail items, such as meeting requests, are not
                            // counted.
                            if (item as _MailItem != null)
                            {
                                // Pauses 300 ms per mail item, so a folder holding 1,000 messages
                                // takes at least five minutes to scan.
                                Thread.Sleep(300);
                                var msg = item as MailItem;
                                switch (foldType)
                                {
                                    // SENT mode counts the sender address, but only when it
                                    // contains "@". Senders given without an '@' are not counted.
                                    case "SENT":
                                        // ReSharper disable once PossibleNullReferenceException
                                        if (msg.SenderEmailAddress != null && msg.SenderEmailAddress.Contains("@"))
                                        {
                                            try
                                            {
                                                var foundEmail =
                                                    sentFoundSMTP.Where(
                                                            // ReSharper disable once ReplaceWithSingleCallToFirstOrDefault
                                                            a =>
                                                                // ReSharper disable once PossibleNullReferenceException
                                                                a.Email == msg.SenderEmailAddress)
                                                        .FirstOrDefault();
                                                if (foundEmail != null)
                                                {
                                                    // return if we have a count
                                                    if (foundEmail.FoundCount >= verifyOwnerCount)
                                                    {
                                                        matchedEmail = foundEmail.Email;
                                                        countExceeded = true;
                                                        WriteLogEntry(logFilePath, "Sent Count Exceeded", foundEmail.Email);
                                                        // Returning here leaves the rest of this folder's
                                                        // items and all of its subfolders unvisited.
                                                        return;
                                                    }
                                                    foundEmail.FoundCount += 1;
                                                }
                                                else
                                                {
                                                    var addEmail = new FoundEmail
                                                    {
                                                        Email = msg.SenderEmailAddress,
                                                        FoundCount = 1
                                                    };
                                                    sentFoundSMTP.Add(addEmail);
                                                }
                                            }
                                            catch
                                            {
                                                // If the lookup throws, a fresh counter for this
                                                // address is added with a count of 1.
                                                var addEmail = new FoundEmail
                                                {
                                                    Email = msg.SenderEmailAddress,
                                                    FoundCount = 1
                                                };
                                                sentFoundSMTP.Add(addEmail);
                                            }
                                        }
                                        break;

                                    case "RECEIVED":
                                        // RECEIVED mode adds to a counter for every recipient of
                                        // each message. A message sent to five people moves five
                                        // counters.
                                        if (msg.Recipients.Count >= 1)
                                        {
                                            foreach (Recipient recipient in msg.Recipients)
                                            {
                                                PropertyAccessor pa = recipient.PropertyAccessor;
                                                // Reads the recipient's SMTP address through the
                                                // PropertyAccessor using the PR_SMTP_ADDRESS
                                                // property tag. An exception here goes to the
                                                // per-item catch below, so the remaining recipients
                                                // of that message are not counted.
                                                var recipientSmtpAddress = pa.GetProperty(PR_SMTP_ADDRESS).ToString();
                                                if (recipientSmtpAddress.Contains("@"))
                                                {
                                                    try
                                                    {
                                                        var foundEmail =
                                                            receivedFoundSMTP.Where(
                                                                // ReSharper disable once ReplaceWithSingleCallToFirstOrDefault
                                                                a => a.Email == recipientSmtpAddress)
                                                                .FirstOrDefault();
                                                        if (foundEmail != null)
                                                        {
                                                            // return if we have a count
                                                            if (foundEmail.FoundCount >= verifyOwnerCount)
                                                            {
                                                                matchedEmail = foundEmail.Email;
                                                                countExceeded = true;
                                                                WriteLogEntry(logFilePath, "Received Count Exceeded",
                                                                    foundEmail.Email);
                                                                // This return exits the whole method, not just the
                                                                // recipient loop, so no further items or subfolders
                                                                // are read.
                                                                return;
                                                            }
                                                            foundEmail.FoundCount += 1;
                                                        }
                                                        else
                                                        {
                                                            var addEmail = new FoundEmail
                                                            {
                                                                Email = recipientSmtpAddress,
                                                                FoundCount = 1
                                                            };
                                                            receivedFoundSMTP.Add(addEmail);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        var addEmail = new FoundEmail
                                                        {
                                                            Email = recipientSmtpAddress,
                                                            FoundCount = 1
                                                        };
                                                        receivedFoundSMTP.Add(addEmail);
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                }

                                // Releases the typed mail reference once counting for this item is
                                // done.
                                Marshal.ReleaseComObject(msg);
                                msg = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one item is logged at level 6, and the loop continues
                            // with the next index.
                            WriteLogEntry(logFilePath, "Error checking item.", ex.Message, 6);
                        }
                    }

                    // Each item fetched from the collection is released before the next index is
                    // read, whether or not it was a mail item.
                    Marshal.ReleaseComObject(item);
                    item = null;
                }
                // ReSharper disable once PossibleNullReferenceException
                foreach (MAPIFolder folder in searchFolder.Folders)
                {
                    VerifyOwnerConnectedFolderSearch(folder, ref countExceeded, foldType, ref matchedEmail);
                }
            }
            catch (Exception ex)
            {
                // A failure here ends this folder's scan, including its unvisited subfolders. The
                // caller still continues with its other folders.
                WriteLogEntry(logFilePath, "Error searching folder.", ex.Message, 5);
            }
        }

        /// <summary>
        /// Decides whether a connected PST belongs to the current user, comparing the MatchedEmail
        /// found by VerifyOwnerConnected with the configured addresses or names. It returns true on
        /// a match or a bypass. On a match it removes its "Ownership Not Matched" reason from the
        /// record, and on a mismatch it adds that reason and sets Excluded.
        /// </summary>
        private static bool CheckOwnerConnected(_Store subStore)
        {
            // This lookup sits outside the try. CurrentTracking has its own catch and creates a
            // record when one is missing.
            var track = CurrentTracking(FixPath(subStore.FilePath));
            try
            {
                // Verification switched off, or a user override on the record, counts as a match.
                // Each cause is logged separately before returning true.
                if (verifyOwner == false || track.OverrideExclusions == true)
                {
                    if (verifyOwner == false)
                    {
                        WriteLogEntry(logFilePath, "Owner verification turned off for connected PSTs.",
                            "Setting value = " + verifyOwner);
                    }
                    if (track.OverrideExclusions == true)
                    {
                        WriteLogEntry(logFilePath, "Owner verification ignored by user override.", track.Path);
                    }
                    return true;
                }
                // verifyOwnerAccount selects the comparison set. Any value other than ALL or
                // PRIMARY matches nothing and falls through to the mismatch branch.
                switch (verifyOwnerAccount.ToUpper())
                {
                    case "ALL":
                        // ALL mode matches the full address against emailAddresses when
                        // verifyOwnerTypeConnected is EMAIL. When it is NAME, it matches
                        // GetEmailName of the address against emailNames. Both comparisons ignore
                        // case. The & and | operators do not short-circuit, so GetEmailName runs
                        // in EMAIL mode too.
                        if ((emailAddresses.Contains(track.MatchedEmail, StringComparer.OrdinalIgnoreCase) &
                             verifyOwnerTypeConnected.ToUpper() == "EMAIL")
                            | (emailNames.Contains(GetEmailName(track.MatchedEmail), StringComparer.OrdinalIgnoreCase) &
                               verifyOwnerTypeConnected.ToUpper() == "NAME"))
                        {
                            WriteLogEntry(logFilePath,
                                "Email address, or Name, match found for connected PST in all addresses.",
                                track.MatchedEmail);
                            // Only this check's own reason is removed. Excluded is cleared only
                            // when fewer than four characters of reason text remain, so other
                            // reasons keep the PST excluded.
                            track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "Ownership Not Matched");
                            if (track.ExcludedBy.Length < 4) track.Excluded = false;
                            return true;
                        }
                        break;

                    case "PRIMARY":
                        // PRIMARY mode compares only against primarySMTP. Both sides are
                        // uppercased, so case is ignored in both EMAIL and NAME modes.
                        if (((primarySMTP.ToUpper() == track.MatchedEmail.ToUpper()) &
                             verifyOwnerTypeConnected.ToUpper() == "EMAIL") |
                            ((GetEmailName(primarySMTP.ToUpper()) == GetEmailName(track.MatchedEmail.ToUpper()) &
                              verifyOwnerTypeConnected.ToUpper() == "NAME")))
                        {
                            WriteLogEntry(logFilePath, "Primary email address, or Name, match found for connected PST.",
                                track.MatchedEmail);
                            track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "Ownership Not Matched");
                            if (track.ExcludedBy.Length < 4) track.Excluded = false;
                            return true;
                        }
                        break;
                }
                // Reached on a failed comparison or an unrecognised account mode. The reason is
                // appended through ExcludedText alongside any existing reasons.
                WriteLogEntry(logFilePath, "Connected owner not matched.", subStore.DisplayName);
                track.Excluded = true;
                track.ExcludedBy = ExcludedText(track.ExcludedBy, "Ownership Not Matched");
                return false;
            }
            catch (Exception ex)
            {
                // An exception, for example from a null MatchedEmail, returns false without
                // marking the record excluded.
                WriteLogEntry(logFilePath, "Error checking owner in tracking data.", ex.Message, 8);
                return false;
            }
        }

        /// <summary>
        /// Checks ownership of a disconnected PST using the MatchedEmail already stored on its
        /// tracking record, without opening the file in Outlook. Three bypasses short-circuit to
        /// true. A match removes its exclusion reason, and a mismatch adds it.
        /// </summary>
        private static bool CheckOwnerDisconnected(OBRARO_PST_Track subTrack)
        {
            try
            {
                // A fresh lookup by path. Match and mismatch updates go to this record, while the
                // error branch below updates subTrack instead.
                var track = CurrentTracking(subTrack.Path);

                // Verification off, the empty override, or the record's own override each bypass
                // the check. Every active cause is logged.
                if (verifyOwnerDisconnected == false || emptyOverride == true || subTrack.OverrideExclusions == true)
                {
                    if (verifyOwnerDisconnected == false)
                    {
                        WriteLogEntry(logFilePath, "Owner verification turned off for disconnected PSTs.",
                            subTrack.Path);
                    }
                    if (emptyOverride == true)
                    {
                        WriteLogEntry(logFilePath, "Owner check ignored by empty override.", subTrack.Path);
                    }
                    if (subTrack.OverrideExclusions == true)
                    {
                        WriteLogEntry(logFilePath, "Owner check ignored by override.", subTrack.Path);
                    }
                    return true;
                }
                // An address containing "@" must appear in emailAddresses in EMAIL mode, or its
                // name in emailNames in NAME mode. Both comparisons ignore case. The outer ||
                // short-circuits, so NonSMTPOwnerMatched runs only when that address test fails.
                if ((subTrack.MatchedEmail.Contains("@") && ((emailAddresses.Contains(subTrack.MatchedEmail, StringComparer.OrdinalIgnoreCase) &
                                                              verifyOwnerTypeDisconnected.ToUpper() == "EMAIL") ||
                                                             (emailNames.Contains(GetEmailName(subTrack.MatchedEmail),
                                                                  StringComparer.OrdinalIgnoreCase) &
                                                              verifyOwnerTypeDisconnected.ToUpper() == "NAME"))) || NonSMTPOwnerMatched(subTrack))
                {
                    // Same removal rule as for connected PSTs: Excluded clears only when fewer
                    // than four characters of reason text remain.
                    track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "Ownership Not Matched");
                    if (track.ExcludedBy.Length < 4) track.Excluded = false;
                    return true;
                }
                WriteLogEntry(logFilePath, "Disconnected owner not matched.", subTrack.Path);
                track.Excluded = true;
                track.ExcludedBy = ExcludedText(track.ExcludedBy, "Ownership Not Matched");
                return false;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking owner in tracking data for disconnected PST.",
                    ex.Message, 8);
                // A failed check still excludes the PST, but under the separate reason "Ownership
                // Verify Failure" and on subTrack.
                subTrack.Excluded = true;
                subTrack.ExcludedBy = ExcludedText(subTrack.ExcludedBy, "Ownership Verify Failure");
                return false;
            }
        }

        /// <summary>
        /// Gets or creates the tracking record for a PST path. Existing records have their file
        /// size and timestamp refreshed, date-based exclusion reasons are re-evaluated, and
        /// duplicate and network exclusions are reapplied. A missing record is created, the
        /// tracking and MIF outputs are written, and the record is fetched back by a recursive
        /// lookup.
        /// </summary>
        private static OBRARO_PST_Track CurrentTracking(string filePath)
        {
            try
            {
                // Paths are lowercased and network paths are resolved through GetRealPath before
                // keying. This keeps one record per file however the path was spelled.
                var subFilePath = filePath.ToLower();
                if (IsNetworkPath(subFilePath))
                {
                    subFilePath = GetRealPath(subFilePath);
                }
                // Also sets the shared currentPSTPath. A resolved path shorter than three
                // characters leaves the previous value in place.
                if (subFilePath.Length >= 3) currentPSTPath = subFilePath.ToLower();
                if (itemDebug) WriteLogEntry(logFilePath, "Checking path", FixPath(subFilePath));
                // Both sides use their lowercased FixPath form, so records are matched ignoring
                // case.
                var track = pstTrack.obraroTrackPSTs.Where(a => a.Path.ToLower() == FixPath(subFilePath).ToLower())
                    .FirstOrDefault();
                if (track != null)
                {
                    try
                    {
                        // FileInfo.Length throws FileNotFoundException when the file is absent.
                        // That exception is handled by the catch below.
                        FileInfo fi = new FileInfo(FixPath(subFilePath));
                        track.LastFileSize = fi.Length;
                        track.FileTimeStamp = fi.LastWriteTime;
                        // For disconnected PSTs, a "too new" reason is dropped once the file's
                        // LastWriteTime is at or before ignoreNewerDate again. The "too old" case
                        // below mirrors this with ignoreOlderDate.
                        if (track.FileTimeStamp <= ignoreNewerDate & track.ConnectionType == "Disconnected" &
                            track.Excluded && track.ExcludedBy.Contains("ModifiedTimeStamp too new"))
                        {
                            track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "ModifiedTimeStamp too new");
                            // Here Excluded clears when fewer than three characters of reason text
                            // remain, a lower threshold than the four used by the owner checks.
                            if (track.ExcludedBy.Length < 3) track.Excluded = false;
                        }
                        if (track.FileTimeStamp >= ignoreOlderDate & track.ConnectionType == "Disconnected" &
                            track.Excluded && track.ExcludedBy.Contains("ModifiedTimeStamp too old"))
                        {
                            track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "ModifiedTimeStamp too old");
                            if (track.ExcludedBy.Length < 3) track.Excluded = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error getting file information.", ex.Message, 8);
                        // A missing file is detected from the exception message text and recorded
                        // as an exclusion reason. Other file errors are only logged.
                        if (ex.Message.Contains("Could not find file"))
                        {
                            track.Excluded = true;
                            track.ExcludedBy = ExcludedText(track.ExcludedBy, "Could not find file");
                        }
                    }

                    // Computer and LoggedInUser are filled only when empty, so values already
                    // stored on the record are kept.
                    if (track.Computer == "")
                    {
                        track.Computer = computer;
                    }

                    if (track.LoggedInUser == "")
                    {
                        track.LoggedInUser = loggedInUser;
                    }
                    // Duplicate and network-share exclusions are recomputed on every lookup. They
                    // are passed by ref and may change the returned record.
                    UpdateDuplicateExclusions(ref track);
                    ExcludeNetworkPST(ref track);
                    return track;
                }
                // No record matched, so a new one keyed by the resolved FixPath form is built.
                WriteLogEntry(logFilePath, "Tracking data not found.  Adding new.", FixPath(subFilePath));
                var newTrack = new OBRARO_PST_Track
                {
                    Path = FixPath(subFilePath)
                };
                if (newTrack.Computer == "")
                {
                    newTrack.Computer = computer;
                }

                if (newTrack.LoggedInUser == "")
                {
                    newTrack.LoggedInUser = loggedInUser;
                }
                try
                {
                    FileInfo fi = new FileInfo(FixPath(subFilePath));
                    newTrack.LastFileSize = fi.Length;
                    newTrack.FileTimeStamp = fi.LastWriteTime;
                }
                catch (Exception ex)
                {
                    WriteLogEntry(logFilePath, "Error getting file information.", ex.Message, 8);
                    if (ex.Message.Contains("Could not find file"))
                    {
                        newTrack.Excluded = true;
                        newTrack.ExcludedBy = ExcludedText(newTrack.ExcludedBy, "Could not find file");
                    }
                }
                // The new record is added, then the tracking registry, error tracking and MIF
                // outputs are written.
                pstTrack.obraroTrackPSTs.Add(newTrack);
                WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                WriteErrorTracking();
                WriteNOIDMIFErrorTracking();
                WriteNOIDMIF();
                WriteNOIDMIFPSTs();
                // The recursive call takes the found branch and returns the stored record. That
                // branch already refreshes file data and runs both exclusion updates, so they run
                // a second time here.
                var newTrackerData = CurrentTracking(FixPath(subFilePath));
                UpdateDuplicateExclusions(ref newTrackerData);
                ExcludeNetworkPST(ref newTrackerData);
                return newTrackerData;
            }
            catch
            {
                // The fallback reuses filePath without lowercasing. It does not record the "Could
                // not find file" reason, and it adds a new record before the same write-and-reload
                // sequence.
                var subFilePath = filePath;
                if (IsNetworkPath(subFilePath))
                {
                    subFilePath = GetRealPath(subFilePath);
                }
                var newTrack = new OBRARO_PST_Track
                {
                    Path = FixPath(subFilePath)
                };
                if (newTrack.Computer == "")
                {
                    newTrack.Computer = computer;
                }

                if (newTrack.LoggedInUser == "")
                {
                    newTrack.LoggedInUser = loggedInUser;
                }
                try
                {
                    FileInfo fi = new FileInfo(FixPath(subFilePath));
                    newTrack.LastFileSize = fi.Length;
                    newTrack.FileTimeStamp = fi.LastWriteTime;
                }
                catch (Exception ex)
                {
                    WriteLogEntry(logFilePath, "Error getting file information.", ex.Message, 8);
                }
                pstTrack.obraroTrackPSTs.Add(newTrack);
                WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                WriteErrorTracking();
                WriteNOIDMIFErrorTracking();
                WriteNOIDMIF();
                WriteNOIDMIFPSTs();
                var newTrackerData = CurrentTracking(FixPath(subFilePath));
                UpdateDuplicateExclusions(ref newTrackerData);
                ExcludeNetworkPST(ref newTrackerData);
                return newTrackerData;
            }
        }

        /// <summary>
        /// Gets or creates an error-tracking entry matched exactly, case-sensitively, on message,
        /// detail and level. A new entry is stamped with the current user and computer, then
        /// returned by re-running the lookup.
        /// </summary>
        private static ErrorTrack CurrentErrorTracking(string errorMessage, string errorDetail, int errorLevel)
        {
            try
            {
                var found = errorTrack.errorList.Where(a => a.ErrorMessage == errorMessage
                                                             && a.ErrorDetail == errorDetail &&
                                                             a.ErrorLevel == errorLevel)
                    .FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
                if (itemDebug) WriteLogEntry(logFilePath, "Error tracking data not found.  Adding new.", errorMessage);
                var newTrack = new ErrorTrack
                {
                    ErrorMessage = errorMessage,
                    ErrorDetail = errorDetail,
                    ErrorLevel = errorLevel,
                    LoggedInUser = loggedInUser,
                    Computer = computer
                };
                errorTrack.errorList.Add(newTrack);
                // The recursive call finds the entry just added, or an earlier one with the same
                // triple, since FirstOrDefault returns the first match.
                return CurrentErrorTracking(errorMessage, errorDetail, errorLevel);
            }
            catch
            {
                // If the lookup itself threw, an entry is still added and the lookup is retried.
                if (itemDebug) WriteLogEntry(logFilePath, "Error tracking data not found.  Adding new.", errorMessage);
                var newTrack = new ErrorTrack
                {
                    ErrorMessage = errorMessage,
                    ErrorDetail = errorDetail,
                    ErrorLevel = errorLevel,
                    LoggedInUser = loggedInUser,
                    Computer = computer
                };
                errorTrack.errorList.Add(newTrack);
                return CurrentErrorTracking(errorMessage, errorDetail, errorLevel);
            }
        }

        /// <summary>
        /// Gets or creates the copy status for a PST and source folder pair. The stored PSTFilePath
        /// is the lowercased, resolved path without FixPath, unlike tracking records, which store
        /// the FixPath form.
        /// </summary>
        private static CopyStatus CurrentCopyStatus(string pstFilePath, string sourceFolder)
        {
            // Lowercased before the try, so the catch uses the lowercased path, or the resolved
            // one if GetRealPath already succeeded.
            var subFilePath = pstFilePath.ToLower();
            try
            {
                if (IsNetworkPath(subFilePath))
                {
                    subFilePath = GetRealPath(subFilePath);
                }
                if (subFilePath.Length >= 3) currentPSTPath = subFilePath.ToLower();
                if (itemDebug) WriteLogEntry(logFilePath, "Checking path", FixPath(subFilePath));
                // Both parts are compared with ordinal ==. sourceFolder is not normalized, so
                // differently cased folder paths create separate entries.
                var copyStatus = copyStatusList.statusList.Where(a => a.SourceFolderPath == sourceFolder
                                                                 && a.PSTFilePath == subFilePath).FirstOrDefault();
                if (copyStatus != null)
                {
                    return copyStatus;
                }
                WriteLogEntry(logFilePath, "Copy status not found.  Adding new.", sourceFolder);
                var newCopyStatus = new CopyStatus
                {
                    PSTFilePath = subFilePath,
                    SourceFolderPath = sourceFolder
                };

                copyStatusList.statusList.Add(newCopyStatus);
                // Re-running the lookup returns the entry just added.
                return CurrentCopyStatus(subFilePath, sourceFolder);
            }
            catch
            {
                // The fallback adds an entry for the same key and retries the lookup.
                var newCopyStatus = new CopyStatus
                {
                    SourceFolderPath = sourceFolder,
                    PSTFilePath = subFilePath,
                };

                copyStatusList.statusList.Add(newCopyStatus);
                return CurrentCopyStatus(subFilePath, sourceFolder);
            }
        }

        /// <summary>
        /// Gets or creates the relocation record for a PST, keyed only on its lowercased, resolved
        /// source path and added without any destination set.
        /// </summary>
        private static RelocatePST CurrentRelocateStatus(string pstFilePath)
        {
            var subFilePath = pstFilePath.ToLower();
            try
            {
                if (IsNetworkPath(subFilePath))
                {
                    subFilePath = GetRealPath(subFilePath);
                }
                if (subFilePath.Length >= 3) currentPSTPath = subFilePath.ToLower();
                if (itemDebug) WriteLogEntry(logFilePath, "Checking path", FixPath(subFilePath));
                // An exact ordinal comparison against the lowercased path, so SourcePath values
                // stored in other casing would not match.
                var relocate = relocateList.relocatePSTs.Where(a => a.SourcePath == subFilePath).FirstOrDefault();
                if (relocate != null)
                {
                    return relocate;
                }
                WriteLogEntry(logFilePath, "Relocate status not found.  Adding new.", subFilePath);
                var newRelocate = new RelocatePST()
                {
                    SourcePath = subFilePath,
                };

                relocateList.relocatePSTs.Add(newRelocate);
                // Re-running the lookup returns the record just added.
                return CurrentRelocateStatus(subFilePath);
            }
            catch
            {
                var newRelocate = new RelocatePST
                {
                    SourcePath = subFilePath,
                };

                relocateList.relocatePSTs.Add(newRelocate);
                return CurrentRelocateStatus(subFilePath);
            }
        }

        /// <summary>
        /// Gets or creates a Store entry keyed on the FixPath form of the lowercased, resolved
        /// path. Unlike CurrentTracking, the comparison uses case-sensitive ==.
        /// </summary>
        private static Store CurrentStore(string filePath)
        {
            var subFilePath = filePath.ToLower();
            try
            {
                if (IsNetworkPath(subFilePath))
                {
                    subFilePath = GetRealPath(subFilePath);
                }
                if (subFilePath.Length >= 3) currentPSTPath = subFilePath.ToLower();
                if (itemDebug) WriteLogEntry(logFilePath, "Checking path", FixPath(subFilePath));
                var store = storeList.Where(a => a.FilePath == FixPath(subFilePath)).FirstOrDefault();
                if (store != null) return store;
                WriteLogEntry(logFilePath, "Store not found in store list.  Adding.", FixPath(subFilePath));
                var newStore = new Store
                {
                    FilePath = FixPath(subFilePath)
                };

                storeList.Add(newStore);
                // Adding a store rewrites the tracking registry and both MIF outputs, but not the
                // error tracking files written by CurrentTracking.
                WriteRegLAEPSTTrack(obraroPSTTrackRegPath);

                WriteNOIDMIF();
                WriteNOIDMIFPSTs();
                return CurrentStore(FixPath(subFilePath));
            }
            catch
            {
                // The fallback adds the store without writing any outputs, then retries the
                // lookup.
                var newStore = new Store
                {
                    FilePath = FixPath(subFilePath)
                };
                WriteLogEntry(logFilePath, "Store not found in store list.  Adding.", FixPath(subFilePath));
                storeList.Add(newStore);
                return CurrentStore(FixPath(subFilePath));
            }
        }
    }
}
