/*
 * Builds a plain-text MIF inventory document that describes the logged-in user's PST tracking
 * state, and writes the same text to two locations. WriteNOIDMIF first estimates the remaining
 * transfer time for connected PSTs and stores it in the shared timeLeft field. It then reads any
 * existing copies from nOIDMIFFolder and statusMessagePath and splits them into per-group text,
 * held in a list of MifPSTStats that CurrentPSTStats fills. Groups whose UserName differs from
 * loggedInUser are copied back unchanged. The matching group is rebuilt from shared static state
 * such as pstTrack, status and the mailbox fields, or a new group is appended with the next free
 * number. The groups are wrapped in one component header and footer, and both files are replaced
 * with the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PST_Mover_for_Outlook {
    internal partial class Program {
        /// <summary>
        /// Everything happens through shared static fields: it reads fields such as pstTrack,
        /// status, computer and loggedInUser, and assigns timeLeft. Every path returns false,
        /// including a successful write, so the return value carries no success signal and callers
        /// learn of failures only through the log.
        /// </summary>
        private static bool WriteNOIDMIF() {
            // Any exception from reading the existing files, building the text or writing the
            // output falls through to the outer catch at the end. That catch logs the error and
            // then reaches the same return false as a normal run.
            try {
                // When this flag is false, nothing is estimated, read or written, and control goes
                // straight to the final return.
                if (writeConfigurationManagerNOIDMIF) {
                    // Determine estimated time remaining from last process run for PSTs to be connected
                    IEnumerable<OBRARO_PST_Track> connectedPsts = pstTrack.obraroTrackPSTs.Where(a => a.ConnectionType == "Connected");
                    // Both filters are deferred LINQ queries, so every Sum below re-enumerates
                    // pstTrack.obraroTrackPSTs. ConnectionType is compared with ordinal,
                    // case-sensitive equality, so an entry whose value is anything other than
                    // exactly "Connected" or "Disconnected" falls in neither set and in none of
                    // the per-set totals.
                    IEnumerable<OBRARO_PST_Track> disconnectedPsts = pstTrack.obraroTrackPSTs.Where(a => a.ConnectionType == "Disconnected");
                    // Declared outside the inner try so that the catch can put the value reached
                    // so far into its log message. It stays 0 if the failure happens before the
                    // rounded product is assigned.
                    double secondsLeft = 0;

                    // This inner try keeps the estimate separate from the rest. If it throws, the
                    // error is logged and the MIF is still built, with timeLeft keeping whatever
                    // value it held before this call.
                    try {
                        // Seconds per remaining item. It is multiplied by the total ItemsToGo of
                        // connected PSTs, and the product is passed to TimeSpan.FromSeconds.
                        double timePerItem;
                        // This is an exact floating-point equality, so only a value equal to the
                        // literal 2.26 takes the scaled branch. Any other configured value, even
                        // one that differs only in a far decimal place, is used directly as
                        // seconds per item.
                        if (perItemTransferTimeStandard == 2.26) {
                            // itemSleep is turned into a double through its string form, divided
                            // by 1000 and multiplied by 2.26. For example, an itemSleep of 500
                            // gives 500 / 1000 * 2.26 = 1.13 seconds per item.
                            timePerItem = double.Parse(itemSleep.ToString()) / 1000 * perItemTransferTimeStandard;
                        } else {
                            // Any other setting is taken as the per-item time itself, so a
                            // configured 0.5 means half a second for each connected item still to
                            // go.
                            timePerItem = perItemTransferTimeStandard;
                        }
                        // Sum over an empty sequence is 0. Having no connected PSTs, or none with
                        // items left, therefore takes the else branch and reports zero remaining
                        // time.
                        if (connectedPsts.Sum(x => x.ItemsToGo) > 0) {
                            // Rounding to zero decimals makes the result whole seconds, so the
                            // milliseconds part of the formatted string is always 000 on this
                            // path. For example, 1,000 items at 1.13 seconds each gives 1,130
                            // seconds.
                            secondsLeft = Math.Round(connectedPsts.Sum(x => x.ItemsToGo) * timePerItem, 0);
                            // The bounds keep the value above zero and below 3,153,600,000
                            // seconds, which is 100 × 365 × 86,400. Outside that range timeLeft is
                            // not assigned, so a product that rounds to 0 from a very small
                            // per-item time leaves the previous estimate in place. The single &
                            // evaluates both comparisons before combining them.
                            if (secondsLeft > 0 & secondsLeft < 3153600000) { // 100 years
                                // TimeSpan splits the whole seconds into hour, minute, second and
                                // millisecond components for the format string below.
                                TimeSpan t = TimeSpan.FromSeconds(secondsLeft);
                                // Hours come from (int)TotalHours rather than Hours, so whole days
                                // are folded into the hour count instead of wrapping at 24. For
                                // example, 100,000 seconds becomes 27h:46m:40s:000ms. D2 pads to
                                // at least two digits, but larger hour counts simply grow wider,
                                // such as 100h.
                                timeLeft = string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms", (int)t.TotalHours, t.Minutes, t.Seconds, t.Milliseconds);
                            }
                        } else {
                            // Uses the same layout as the computed string, so anything reading the
                            // attribute sees one uniform format even when nothing remains.
                            timeLeft = "00h:00m:00s:000ms";
                        }
                    } catch (Exception ex) {
                        // Logged at level 10 with the seconds value reached so far. Execution then
                        // continues into the MIF build rather than leaving the method.
                        WriteLogEntry(logFilePath, "Error estimating time left.  Seconds value: " + secondsLeft.ToString(), ex.Message, 10);
                    }

                    // Build the Configuration Manager Hardware Inventory mif file (PSTMigrator.mif)
                    string newMIFString = "";
                    // Header placed in front of the assembled groups at the end. It has no Start
                    // Group marker, so when an existing file is split on that marker the header
                    // lands in the first piece, which has no UserName attribute and is skipped.
                    string mifTop = "Start Component\r\n" + "Name = \"System_InformationInventory\"\r\n";
                    // Footer appended after the last group with no trailing line break, so every
                    // written file ends with this exact text. When the file is read back, it
                    // becomes the tail of the last split piece and is cut off by the End Group
                    // split.
                    string mifBottom = "End Component";
                    // Holds the raw text of whichever existing file was read last. It is only used
                    // as the input to the group split.
                    string existingNOIDMIFString = "";
                    // Group number taken from an existing group through
                    // GetGroupNumberFromMIFGroup. A result is stored here only when it is above 0.
                    int matchingGroupNumber = 0;
                    // Stays 0 unless the merge loop finds an entry whose UserName equals
                    // loggedInUser. A value of 0 after the loop is what triggers appending a new
                    // group for this user.
                    int existingGroupNumber = 0;
                    // Collects entries for existing groups. CurrentPSTStats receives the list by
                    // reference and returns the entry whose GroupMIFText is set. GroupNumber,
                    // UserName and GroupMIFText of these entries drive the ordering, matching and
                    // copying in the merge loop.
                    var mifStats = new List<MifPSTStats>();
                    // Set when either existing file is present, even one with no parsable groups.
                    // It chooses between writing one fresh group numbered 1 and merging with what
                    // was read.
                    bool existingMIF = false;

                    // Read the current NOIDMIF file and save group for this computer to List for replacement
                    string path = nOIDMIFFolder + "\\PSTMigrator.mif";
                    // The shared copy is read before the per-computer copy. Any entry that
                    // CurrentPSTStats returns in both passes therefore ends up holding the group
                    // text from the per-computer file, which is read second.
                    if (System.IO.File.Exists(path)) {
                        // Set as soon as the file exists, before any parsing, so an empty or
                        // malformed file still sends the method down the merge path.
                        existingMIF = true;
                        // The whole file is read into memory. A read failure throws to the outer
                        // catch, and nothing is deleted or written for that run.
                        existingNOIDMIFString = System.IO.File.ReadAllText(path);
                        // A file without any group marker adds nothing to mifStats but still
                        // counts as existing.
                        if (existingNOIDMIFString.Contains("Start Group")) {
                            // Regex.Split removes the marker itself, so each piece after the first
                            // begins at the group's Name line. The first piece is whatever
                            // precedes the first group, normally the component header.
                            string[] existingGroups = Regex.Split(existingNOIDMIFString, @"Start Group\r\n");
                            // Each piece is checked on its own; pieces lacking a UserName
                            // attribute, such as the header, never reach CurrentPSTStats.
                            foreach (string existingGroup in existingGroups) {
                                // The pattern contains no regex metacharacters, so this acts as a
                                // case-sensitive substring test for the UserName attribute name.
                                if (Regex.IsMatch(existingGroup, "Name = \"UserName\"")) {
                                    // The number is taken only when the PSTMigratorClass line is
                                    // present and GetGroupNumberFromMIFGroup returns a value above
                                    // 0. The helper runs twice, once for the test and once to keep
                                    // the result.
                                    if (Regex.IsMatch(existingGroup, "Class = \"PSTMigratorClass\"") && GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorClass\"") > 0) {
                                        // The value found here is passed to CurrentPSTStats on the
                                        // next lines, together with the user name, to pick the
                                        // list entry.
                                        matchingGroupNumber = GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorClass\"");
                                    }
                                    // A piece can run past its own group; the last one, for
                                    // example, ends with End Group followed by the footer.
                                    // Splitting on End Group and keeping element 0 keeps only the
                                    // group body.
                                    string[] getOnlyFirstGroup = Regex.Split(existingGroup, @"End Group\r\n");
                                    // Re-wraps the body in the Start Group and End Group markers
                                    // that both splits removed, giving a complete group that can
                                    // be copied into the new file unchanged.
                                    // GetAttributeValueFromMIFGroup supplies the UserName value,
                                    // which CurrentPSTStats uses with the group number to return
                                    // the entry whose text is set.
                                    CurrentPSTStats(matchingGroupNumber, GetAttributeValueFromMIFGroup(existingGroup, "Name = \"UserName\""), ref mifStats).GroupMIFText = "Start Group\r\n" + getOnlyFirstGroup[0] + "End Group\r\n";
                                }
                            }
                        }
                    }

                    // Read the current NOIDMIF file for this computer and save group and PST counts for this computer for replacement
                    path = statusMessagePath + "\\" + computer + ".PSTMigrator.mif";
                    // The per-computer copy under statusMessagePath is parsed into the same
                    // mifStats list, so groups recorded in either copy take part in the merge.
                    if (System.IO.File.Exists(path)) {
                        // Either file alone is enough to choose the merge path.
                        existingMIF = true;
                        // Replaces the text kept from the shared copy; that copy's groups are
                        // already held in mifStats, so nothing from it is lost here.
                        existingNOIDMIFString = System.IO.File.ReadAllText(path);
                        // As in the first pass, a file without group markers counts as existing
                        // but adds no entries.
                        if (existingNOIDMIFString.Contains("Start Group")) {
                            // Same split as the first pass, so the header piece is skipped and
                            // each remaining piece holds one group plus possibly the footer.
                            string[] existingGroups = Regex.Split(existingNOIDMIFString, @"Start Group\r\n");
                            // Pieces are visited in file order. Each one with a UserName attribute
                            // updates or adds an entry through CurrentPSTStats.
                            foreach (string existingGroup in existingGroups) {
                                // A case-sensitive substring test, as in the first pass.
                                if (Regex.IsMatch(existingGroup, "Name = \"UserName\"")) {
                                    // Only a positive number from GetGroupNumberFromMIFGroup is
                                    // kept.
                                    if (Regex.IsMatch(existingGroup, "Class = \"PSTMigratorClass\"") && GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorClass\"") > 0) {
                                        // The stored number goes to CurrentPSTStats on the next
                                        // lines, together with the user name, to select the list
                                        // entry.
                                        matchingGroupNumber = GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorClass\"");
                                    }
                                    // Element 0 holds the group body without the footer that
                                    // follows the last group.
                                    string[] getOnlyFirstGroup = Regex.Split(existingGroup, @"End Group\r\n");
                                    // Stores the rebuilt group text on the entry CurrentPSTStats
                                    // returns. If that entry also came from the shared copy, this
                                    // text replaces the earlier one.
                                    CurrentPSTStats(matchingGroupNumber, GetAttributeValueFromMIFGroup(existingGroup, "Name = \"UserName\""), ref mifStats).GroupMIFText = "Start Group\r\n" + getOnlyFirstGroup[0] + "End Group\r\n";
                                }
                            }
                        }
                    }

                    // If there was no existing MIF file, then create a single group for this user
                    if (!existingMIF) {
                        // Attributes 40 to 43 appear only from format version 2 upward. For lower
                        // versions this stays empty and adds nothing to the group.
                        string version2Attributes = "";
                        // The version checks are cumulative, so version 3 output carries the
                        // version 2 attributes as well as its own.
                        if (nOIDMIFVersion >= 2) {
                            // TimeKey is stamped with DateTime.Now, in local time, through
                            // FormatSCCMDateTimeString when the group is built. ProcessStart and
                            // ProcessEnd, by contrast, are concatenated straight from their
                            // fields.
                            version2Attributes =
                                "Start Attribute\r\n" +
                                "Name = \"ActiveDirectorySite\"\r\n" +
                                "ID = 40\r\n" +
                                "Type = String(100)\r\n" +
                                "Value = \"" + activeDirectorySite + "\"\r\n" +
                                "End Attribute\r\n" +
                                "Start Attribute\r\n" +
                                "Name = \"UserPrincipalName\"\r\n" +
                                "ID = 41\r\n" +
                                "Type = String(100)\r\n" +
                                "Value = \"" + userPrincipalName + "\"\r\n" +
                                "End Attribute\r\n" +
                                "Start Attribute\r\n" +
                                "Name = \"TopIPv4\"\r\n" +
                                "ID = 42\r\n" +
                                "Type = String(25)\r\n" +
                                "Value = \"" + topIPv4 + "\"\r\n" +
                                "End Attribute\r\n" +
                                "Start Attribute\r\n" +
                                "Name = \"TimeKey\"\r\n" +
                                "ID = 43\r\n" +
                                "Type = Date\r\n" +
                                "Value = \"" + FormatSCCMDateTimeString(DateTime.Now) + "\"\r\n" +
                                "End Attribute\r\n";
                        }

                        // Attributes 44 to 50 are added only for version 3 and above; otherwise
                        // this stays empty.
                        string version3Attributes = "";
                        // Checked after the version 2 block, so version 3 groups list IDs 40 to 43
                        // before 44 to 50.
                        if (nOIDMIFVersion >= 3) {
                            // Each status value is concatenated with its default string
                            // conversion, so counts appear as plain digits and text values as they
                            // are.
                            version3Attributes =
                                "Start Attribute\r\n" +
                                "Name = \"ReadyForNewOutlook\"\r\n" +
                                "ID = 44\r\n" +
                                "Type = String(25)\r\n" +
                                "Value = \"" + status.ReadyForNewOutlook + "\"\r\n" +
                                "End Attribute\r\n" +
                                "Start Attribute\r\n" +
                                "Name = \"CustomFormCount\"\r\n" +
                                "ID = 45\r\n" +
                                "Type = String(25)\r\n" +
                                "Value = \"" + status.CustomFormCount + "\"\r\n" +
                                "End Attribute\r\n" +
                                "Start Attribute\r\n" +
                                "Name = \"AddInIssueCount\"\r\n" +
                                "ID = 46\r\n" +
                                "Type = String(25)\r\n" +
                                "Value = \"" + status.AddInIssueCount + "\"\r\n" +
                                "End Attribute\r\n" +
                                "Start Attribute\r\n" +
                                "Name = \"PstsWithCCInfo\"\r\n" +
                                "ID = 47\r\n" +
                                "Type = String(25)\r\n" +
                                "Value = \"" + status.PstsWithCCInfo + "\"\r\n" +
                                "End Attribute\r\n" +
                                "Start Attribute\r\n" +
                                "Name = \"PstsWithSSNInfo\"\r\n" +
                                "ID = 48\r\n" +
                                "Type = String(25)\r\n" +
                                "Value = \"" + status.PstsWithSSNInfo + "\"\r\n" +
                                "End Attribute\r\n" +
                                "Start Attribute\r\n" +
                                "Name = \"OutlookVersion\"\r\n" +
                                "ID = 49\r\n" +
                                "Type = String(25)\r\n" +
                                "Value = \"" + status.OutlookVersion + "\"\r\n" +
                                "End Attribute\r\n" +
                                "Start Attribute\r\n" +
                                "Name = \"DefaultProfileName\"\r\n" +
                                "ID = 50\r\n" +
                                "Type = String(25)\r\n" +
                                "Value = \"" + status.DefaultProfileName + "\"\r\n" +
                                "End Attribute\r\n";
                        }

                        // With no prior file, the group number is fixed at 1. Attribute IDs 1 to
                        // 39 are always present, and the statistics are computed inline from
                        // pstTrack.obraroTrackPSTs at this moment. FileSystemTotalSize sums Size
                        // over pstsInFileSystem, while the WithExclusions size sums LastFileSize
                        // over tracked entries. A pending entry is one that is either not Excluded
                        // or has OverrideExclusions, is not Processed, and is Disconnected. The
                        // exclusion breakdowns require Excluded, no override and not Processed,
                        // then test ExcludedBy for a substring. LikelyEmpty counts an entry once
                        // even when both read errors appear.
                        newMIFString =
                            "Start Group\r\n" +
                            "Name = \"PST Migrator\"\r\n" +
                            "ID = 1\r\n" +
                            "Class = \"PSTMigratorClass\"\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"ComputerName\"\r\n" +
                            "ID = 1\r\n" +
                            "Type = String(100)\r\n" +
                            "Value = \"" + computer + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"UserName\"\r\n" +
                            "ID = 2\r\n" +
                            "Type = String(100)\r\n" +
                            "Value = \"" + loggedInUser + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"SMTPAddress\"\r\n" +
                            "ID = 3\r\n" +
                            "Type = String(150)\r\n" +
                            "Value = \"" + primarySMTP + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"ConnectedToOutlook\"\r\n" +
                            "ID = 4\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + connectedToOutlook + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"EstimatedRemainingRunTimeConnected\"\r\n" +
                            "ID = 5\r\n" +
                            "Type = String(100)\r\n" +
                            "Value = \"" + timeLeft + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"FileSystemPSTsCount\"\r\n" +
                            "ID = 6\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(d => d.ConnectionType == "Disconnected").Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"FileSystemPSTsCountWithExclusions\"\r\n" +
                            "ID = 7\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(d => (d.Excluded == false || d.OverrideExclusions == true) && d.Processed == false && d.ConnectionType == "Disconnected").Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"FileSystemTotalSize\"\r\n" +
                            "ID = 8\r\n" +
                            "Type = String(50)\r\n" +
                            "Value = \"" + pstsInFileSystem.Sum(item => item.Size) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"FileSystemTotalSizeWithExclusions\"\r\n" +
                            "ID = 9\r\n" +
                            "Type = String(50)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(d => (d.Excluded == false || d.OverrideExclusions == true) && d.Processed == false && d.ConnectionType == "Disconnected").Sum(item => item.LastFileSize).ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"LastProcessRunTimeTotalMinutes\"\r\n" +
                            "ID = 10\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + lastProcessRunTimeTotalMinutes + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"LicenseFound\"\r\n" +
                            "ID = 11\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + licenseFound + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"MailboxQuota\"\r\n" +
                            "ID = 12\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + mailboxQuota + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"MailboxSize\"\r\n" +
                            "ID = 13\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + mailboxSize + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"PerItemTransferTime\"\r\n" +
                            "ID = 14\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + perItemTransferTimeStandard.ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"ProcessEnd\"\r\n" +
                            "ID = 15\r\n" +
                            "Type = Date\r\n" +
                            "Value = \"" + processEnd + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"ProcessStart\"\r\n" +
                            "ID = 16\r\n" +
                            "Type = Date\r\n" +
                            "Value = \"" + processStart + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"QuotaWouldBeExceeded\"\r\n" +
                            "ID = 17\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + quotaWouldBeExceeded + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"SecurityCenterCheck\"\r\n" +
                            "ID = 18\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + securityCenterCheck + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalErrorsConnected\"\r\n" +
                            "ID = 19\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + connectedPsts.Sum(x => x.ErrorCount) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalErrorsDisconnected\"\r\n" +
                            "ID = 20\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + disconnectedPsts.Sum(x => x.ErrorCount) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsDiscoveredConnected\"\r\n" +
                            "ID = 21\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + connectedPsts.Sum(x => x.ItemsDiscovered) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsDiscoveredDisconnected\"\r\n" +
                            "ID = 22\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + disconnectedPsts.Sum(x => x.ItemsDiscovered) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsMovedConnected\"\r\n" +
                            "ID = 23\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + connectedPsts.Sum(x => x.ItemsMoved) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsMovedDisconnected\"\r\n" +
                            "ID = 24\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + disconnectedPsts.Sum(x => x.ItemsMoved) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsToGoConnected\"\r\n" +
                            "ID = 25\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + connectedPsts.Sum(x => x.ItemsToGo) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsToGoDisconnected\"\r\n" +
                            "ID = 26\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + disconnectedPsts.Sum(x => x.ItemsToGo) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalPSTFolders\"\r\n" +
                            "ID = 27\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + totalFolderCount.ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalPSTItems\"\r\n" +
                            "ID = 28\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + totalItemCount.ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalPSTSize\"\r\n" +
                            "ID = 29\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + ToLongString(totalPSTSize) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_Found\"\r\n" +
                            "ID = 30\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_Processed\"\r\n" +
                            "ID = 31\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Processed == true).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_Disconnected\"\r\n" +
                            "ID = 32\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Disconnected == true).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_Deleted\"\r\n" +
                            "ID = 33\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Deleted == true).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_Excluded_Total\"\r\n" +
                            "ID = 34\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_ExcludedByTimestamp\"\r\n" +
                            "ID = 35\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("TimeStamp")).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_ExcludedByOwnerMismatch\"\r\n" +
                            "ID = 36\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("Owner")).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_ExcludedByName\"\r\n" +
                            "ID = 37\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("PST Name")).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                           "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_ExcludedByReadIssue\"\r\n" +
                            "ID = 38\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("PST Open Error")).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_ExcludedByLikelyEmpty\"\r\n" +
                            "ID = 39\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => (x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("Read Count Error")) | (x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("Read Items Error"))).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                        version2Attributes +
                        version3Attributes +
                        "End Group\r\n";
                    } else {

                        // Loop through the list converting to an aggregated MIF string
                        int largestGroupNumber = 0;
                        // Sorted ascending by GroupNumber, so the output keeps the groups in
                        // number order and largestGroupNumber ends holding the highest number
                        // seen. With an empty list the loop body never runs and largestGroupNumber
                        // stays 0.
                        foreach (var groupStats in mifStats.OrderBy(m => m.GroupNumber)) {
                            // Overwritten on every pass. After the loop it holds the last, and
                            // therefore the largest, group number, which is used to number a group
                            // appended for a new user.
                            largestGroupNumber = groupStats.GroupNumber;
                            // Let's see if it is the version of this group matching the logged in user
                            if (groupStats.UserName == loggedInUser) {
                                // Records that this user already has a group, which stops a second
                                // one being appended. If several entries share the user name, each
                                // is rebuilt, and this ends as the highest matching number.
                                existingGroupNumber = groupStats.GroupNumber;
                                // Rebuilt inside the loop, so each matching group gets its own
                                // TimeKey stamp.
                                string version2Attributes = "";
                                // The same version rule applies as for a fresh file: version 2 and
                                // above adds IDs 40 to 43.
                                if (nOIDMIFVersion >= 2) {
                                    // TimeKey again uses the current local time, so a rebuilt
                                    // group always shows the time of this run.
                                    version2Attributes =
                                        "Start Attribute\r\n" +
                                        "Name = \"ActiveDirectorySite\"\r\n" +
                                        "ID = 40\r\n" +
                                        "Type = String(100)\r\n" +
                                        "Value = \"" + activeDirectorySite + "\"\r\n" +
                                        "End Attribute\r\n" +
                                        "Start Attribute\r\n" +
                                        "Name = \"UserPrincipalName\"\r\n" +
                                        "ID = 41\r\n" +
                                        "Type = String(100)\r\n" +
                                        "Value = \"" + userPrincipalName + "\"\r\n" +
                                        "End Attribute\r\n" +
                                        "Start Attribute\r\n" +
                                        "Name = \"TopIPv4\"\r\n" +
                                        "ID = 42\r\n" +
                                        "Type = String(25)\r\n" +
                                        "Value = \"" + topIPv4 + "\"\r\n" +
                                        "End Attribute\r\n" +
                                        "Start Attribute\r\n" +
                                        "Name = \"TimeKey\"\r\n" +
                                        "ID = 43\r\n" +
                                        "Type = Date\r\n" +
                                        "Value = \"" + FormatSCCMDateTimeString(DateTime.Now) + "\"\r\n" +
                                        "End Attribute\r\n";
                                }

                                // Stays empty below version 3, leaving the rebuilt group with IDs
                                // 1 to 43 at most.
                                string version3Attributes = "";
                                // Cumulative with the version 2 block, as in the fresh-file case.
                                if (nOIDMIFVersion >= 3) {
                                    // Values come from the current status object, so the rebuilt
                                    // group shows only current figures and none of the old group's
                                    // values.
                                    version3Attributes =
                                        "Start Attribute\r\n" +
                                        "Name = \"ReadyForNewOutlook\"\r\n" +
                                        "ID = 44\r\n" +
                                        "Type = String(25)\r\n" +
                                        "Value = \"" + status.ReadyForNewOutlook + "\"\r\n" +
                                        "End Attribute\r\n" +
                                        "Start Attribute\r\n" +
                                        "Name = \"CustomFormCount\"\r\n" +
                                        "ID = 45\r\n" +
                                        "Type = String(25)\r\n" +
                                        "Value = \"" + status.CustomFormCount + "\"\r\n" +
                                        "End Attribute\r\n" +
                                        "Start Attribute\r\n" +
                                        "Name = \"AddInIssueCount\"\r\n" +
                                        "ID = 46\r\n" +
                                        "Type = String(25)\r\n" +
                                        "Value = \"" + status.AddInIssueCount + "\"\r\n" +
                                        "End Attribute\r\n" +
                                        "Start Attribute\r\n" +
                                        "Name = \"PstsWithCCInfo\"\r\n" +
                                        "ID = 47\r\n" +
                                        "Type = String(25)\r\n" +
                                        "Value = \"" + status.PstsWithCCInfo + "\"\r\n" +
                                        "End Attribute\r\n" +
                                        "Start Attribute\r\n" +
                                        "Name = \"PstsWithSSNInfo\"\r\n" +
                                        "ID = 48\r\n" +
                                        "Type = String(25)\r\n" +
                                        "Value = \"" + status.PstsWithSSNInfo + "\"\r\n" +
                                        "End Attribute\r\n" +
                                        "Start Attribute\r\n" +
                                        "Name = \"OutlookVersion\"\r\n" +
                                        "ID = 49\r\n" +
                                        "Type = String(25)\r\n" +
                                        "Value = \"" + status.OutlookVersion + "\"\r\n" +
                                        "End Attribute\r\n" +
                                        "Start Attribute\r\n" +
                                        "Name = \"DefaultProfileName\"\r\n" +
                                        "ID = 50\r\n" +
                                        "Type = String(25)\r\n" +
                                        "Value = \"" + status.DefaultProfileName + "\"\r\n" +
                                        "End Attribute\r\n";
                                }

                                // The rebuilt group keeps its existing ID, so the user's row keeps
                                // its position. Every attribute is regenerated from the current
                                // state, and the whole old text is discarded. For example, with
                                // group 1 for another user and group 2 for the logged-in user,
                                // group 1 is copied unchanged and group 2 is rebuilt here.
                                newMIFString = newMIFString +
                                    "Start Group\r\n" +
                                    "Name = \"PST Migrator\"\r\n" +
                                    "ID = " + groupStats.GroupNumber + "\r\n" +
                                    "Class = \"PSTMigratorClass\"\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"ComputerName\"\r\n" +
                                    "ID = 1\r\n" +
                                    "Type = String(100)\r\n" +
                                    "Value = \"" + computer + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"UserName\"\r\n" +
                                    "ID = 2\r\n" +
                                    "Type = String(100)\r\n" +
                                    "Value = \"" + loggedInUser + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"SMTPAddress\"\r\n" +
                                    "ID = 3\r\n" +
                                    "Type = String(150)\r\n" +
                                    "Value = \"" + primarySMTP + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"ConnectedToOutlook\"\r\n" +
                                    "ID = 4\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + connectedToOutlook + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"EstimatedRemainingRunTimeConnected\"\r\n" +
                                    "ID = 5\r\n" +
                                    "Type = String(100)\r\n" +
                                    "Value = \"" + timeLeft + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"FileSystemPSTsCount\"\r\n" +
                                    "ID = 6\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(d => d.ConnectionType == "Disconnected").Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"FileSystemPSTsCountWithExclusions\"\r\n" +
                                    "ID = 7\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(d => (d.Excluded == false || d.OverrideExclusions == true) && d.Processed == false && d.ConnectionType == "Disconnected").Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"FileSystemTotalSize\"\r\n" +
                                    "ID = 8\r\n" +
                                    "Type = String(50)\r\n" +
                                    "Value = \"" + pstsInFileSystem.Sum(item => item.Size) + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"FileSystemTotalSizeWithExclusions\"\r\n" +
                                    "ID = 9\r\n" +
                                    "Type = String(50)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(d => (d.Excluded == false || d.OverrideExclusions == true) && d.Processed == false && d.ConnectionType == "Disconnected").Sum(item => item.LastFileSize).ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"LastProcessRunTimeTotalMinutes\"\r\n" +
                                    "ID = 10\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + lastProcessRunTimeTotalMinutes + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"LicenseFound\"\r\n" +
                                    "ID = 11\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + licenseFound + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"MailboxQuota\"\r\n" +
                                    "ID = 12\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + mailboxQuota + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"MailboxSize\"\r\n" +
                                    "ID = 13\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + mailboxSize + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"PerItemTransferTime\"\r\n" +
                                    "ID = 14\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + perItemTransferTimeStandard.ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"ProcessEnd\"\r\n" +
                                    "ID = 15\r\n" +
                                    "Type = Date\r\n" +
                                    "Value = \"" + processEnd + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"ProcessStart\"\r\n" +
                                    "ID = 16\r\n" +
                                    "Type = Date\r\n" +
                                    "Value = \"" + processStart + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"QuotaWouldBeExceeded\"\r\n" +
                                    "ID = 17\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + quotaWouldBeExceeded + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"SecurityCenterCheck\"\r\n" +
                                    "ID = 18\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + securityCenterCheck + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TotalErrorsConnected\"\r\n" +
                                    "ID = 19\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + connectedPsts.Sum(x => x.ErrorCount) + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TotalErrorsDisconnected\"\r\n" +
                                    "ID = 20\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + disconnectedPsts.Sum(x => x.ErrorCount) + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TotalItemsDiscoveredConnected\"\r\n" +
                                    "ID = 21\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + connectedPsts.Sum(x => x.ItemsDiscovered) + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TotalItemsDiscoveredDisconnected\"\r\n" +
                                    "ID = 22\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + disconnectedPsts.Sum(x => x.ItemsDiscovered) + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TotalItemsMovedConnected\"\r\n" +
                                    "ID = 23\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + connectedPsts.Sum(x => x.ItemsMoved) + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TotalItemsMovedDisconnected\"\r\n" +
                                    "ID = 24\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + disconnectedPsts.Sum(x => x.ItemsMoved) + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TotalItemsToGoConnected\"\r\n" +
                                    "ID = 25\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + connectedPsts.Sum(x => x.ItemsToGo) + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TotalItemsToGoDisconnected\"\r\n" +
                                    "ID = 26\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + disconnectedPsts.Sum(x => x.ItemsToGo) + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TotalPSTFolders\"\r\n" +
                                    "ID = 27\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + totalFolderCount.ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TotalPSTItems\"\r\n" +
                                    "ID = 28\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + totalItemCount.ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TotalPSTSize\"\r\n" +
                                    "ID = 29\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + ToLongString(totalPSTSize) + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"Stats_PSTs_Found\"\r\n" +
                                    "ID = 30\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"Stats_PSTs_Processed\"\r\n" +
                                    "ID = 31\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Processed == true).Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"Stats_PSTs_Disconnected\"\r\n" +
                                    "ID = 32\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Disconnected == true).Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"Stats_PSTs_Deleted\"\r\n" +
                                    "ID = 33\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Deleted == true).Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"Stats_PSTs_Excluded_Total\"\r\n" +
                                    "ID = 34\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false).Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"Stats_PSTs_ExcludedByTimestamp\"\r\n" +
                                    "ID = 35\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("TimeStamp")).Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"Stats_PSTs_ExcludedByOwnerMismatch\"\r\n" +
                                    "ID = 36\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("Owner")).Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"Stats_PSTs_ExcludedByName\"\r\n" +
                                    "ID = 37\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("PST Name")).Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"Stats_PSTs_ExcludedByReadIssue\"\r\n" +
                                    "ID = 38\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("PST Open Error")).Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"Stats_PSTs_ExcludedByLikelyEmpty\"\r\n" +
                                    "ID = 39\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => (x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("Read Count Error")) | (x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("Read Items Error"))).Count().ToString() + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    version2Attributes +
                                    version3Attributes +
                                    "End Group\r\n";
                            } else {
                                // Groups for other users are copied exactly as captured while
                                // reading, including the Start and End Group markers added back
                                // there. Their values therefore stay as they were until that
                                // user's own run rebuilds them.
                                newMIFString = newMIFString + groupStats.GroupMIFText;
                            }
                        }

                        // If we did not find a group where the username matched the logged in user, then create one
                        if (existingGroupNumber == 0) {
                            // It wasn't found, so append a new record for this user
                            string version2Attributes = "";
                            // Reached when no entry's UserName equals loggedInUser exactly, which
                            // includes the case where the existing files held no groups at all.
                            if (nOIDMIFVersion >= 2)
                            {
                                // Version 2 attributes for the appended group follow the same rule
                                // as in the other two cases.
                                version2Attributes =
                                    "Start Attribute\r\n" +
                                    "Name = \"ActiveDirectorySite\"\r\n" +
                                    "ID = 40\r\n" +
                                    "Type = String(100)\r\n" +
                                    "Value = \"" + activeDirectorySite + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"UserPrincipalName\"\r\n" +
                                    "ID = 41\r\n" +
                                    "Type = String(100)\r\n" +
                                    "Value = \"" + userPrincipalName + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TopIPv4\"\r\n" +
                                    "ID = 42\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + topIPv4 + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"TimeKey\"\r\n" +
                                    "ID = 43\r\n" +
                                    "Type = Date\r\n" +
                                    "Value = \"" + FormatSCCMDateTimeString(DateTime.Now) + "\"\r\n" +
                                    "End Attribute\r\n";
                            }

                            // Empty below version 3.
                            string version3Attributes = "";
                            // Version 3 adds IDs 44 to 50 after the version 2 ones.
                            if (nOIDMIFVersion >= 3)
                            {
                                // Filled from the current status object, the same as when a group
                                // is rebuilt.
                                version3Attributes =
                                    "Start Attribute\r\n" +
                                    "Name = \"ReadyForNewOutlook\"\r\n" +
                                    "ID = 44\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + status.ReadyForNewOutlook + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"CustomFormCount\"\r\n" +
                                    "ID = 45\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + status.CustomFormCount + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"AddInIssueCount\"\r\n" +
                                    "ID = 46\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + status.AddInIssueCount + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"PstsWithCCInfo\"\r\n" +
                                    "ID = 47\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + status.PstsWithCCInfo + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"PstsWithSSNInfo\"\r\n" +
                                    "ID = 48\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + status.PstsWithSSNInfo + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"OutlookVersion\"\r\n" +
                                    "ID = 49\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + status.OutlookVersion + "\"\r\n" +
                                    "End Attribute\r\n" +
                                    "Start Attribute\r\n" +
                                    "Name = \"DefaultProfileName\"\r\n" +
                                    "ID = 50\r\n" +
                                    "Type = String(25)\r\n" +
                                    "Value = \"" + status.DefaultProfileName + "\"\r\n" +
                                    "End Attribute\r\n";
                            }

                            // The new group takes one past the highest existing number: with
                            // groups 1 and 2 present it becomes 3. An existing file that yielded
                            // no groups gives largestGroupNumber 0, so the new group becomes 1.
                            // The group is appended after all the copied groups, and its
                            // attributes match the ones generated for a fresh file.
                            newMIFString = newMIFString +
                            "Start Group\r\n" +
                            "Name = \"PST Migrator\"\r\n" +
                            "ID = " + (largestGroupNumber + 1).ToString() + "\r\n" +
                            "Class = \"PSTMigratorClass\"\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"ComputerName\"\r\n" +
                            "ID = 1\r\n" +
                            "Type = String(100)\r\n" +
                            "Value = \"" + computer + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"UserName\"\r\n" +
                            "ID = 2\r\n" +
                            "Type = String(100)\r\n" +
                            "Value = \"" + loggedInUser + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"SMTPAddress\"\r\n" +
                            "ID = 3\r\n" +
                            "Type = String(150)\r\n" +
                            "Value = \"" + primarySMTP + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"ConnectedToOutlook\"\r\n" +
                            "ID = 4\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + connectedToOutlook + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"EstimatedRemainingRunTimeConnected\"\r\n" +
                            "ID = 5\r\n" +
                            "Type = String(100)\r\n" +
                            "Value = \"" + timeLeft + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"FileSystemPSTsCount\"\r\n" +
                            "ID = 6\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(d => d.ConnectionType == "Disconnected").Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"FileSystemPSTsCountWithExclusions\"\r\n" +
                            "ID = 7\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(d => (d.Excluded == false || d.OverrideExclusions == true) && d.Processed == false && d.ConnectionType == "Disconnected").Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"FileSystemTotalSize\"\r\n" +
                            "ID = 8\r\n" +
                            "Type = String(50)\r\n" +
                            "Value = \"" + pstsInFileSystem.Sum(item => item.Size) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"FileSystemTotalSizeWithExclusions\"\r\n" +
                            "ID = 9\r\n" +
                            "Type = String(50)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(d => (d.Excluded == false || d.OverrideExclusions == true) && d.Processed == false && d.ConnectionType == "Disconnected").Sum(item => item.LastFileSize).ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"LastProcessRunTimeTotalMinutes\"\r\n" +
                            "ID = 10\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + lastProcessRunTimeTotalMinutes + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"LicenseFound\"\r\n" +
                            "ID = 11\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + licenseFound + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"MailboxQuota\"\r\n" +
                            "ID = 12\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + mailboxQuota + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"MailboxSize\"\r\n" +
                            "ID = 13\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + mailboxSize + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"PerItemTransferTime\"\r\n" +
                            "ID = 14\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + perItemTransferTimeStandard.ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"ProcessEnd\"\r\n" +
                            "ID = 15\r\n" +
                            "Type = Date\r\n" +
                            "Value = \"" + processEnd + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"ProcessStart\"\r\n" +
                            "ID = 16\r\n" +
                            "Type = Date\r\n" +
                            "Value = \"" + processStart + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"QuotaWouldBeExceeded\"\r\n" +
                            "ID = 17\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + quotaWouldBeExceeded + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"SecurityCenterCheck\"\r\n" +
                            "ID = 18\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + securityCenterCheck + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalErrorsConnected\"\r\n" +
                            "ID = 19\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + connectedPsts.Sum(x => x.ErrorCount) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalErrorsDisconnected\"\r\n" +
                            "ID = 20\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + disconnectedPsts.Sum(x => x.ErrorCount) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsDiscoveredConnected\"\r\n" +
                            "ID = 21\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + connectedPsts.Sum(x => x.ItemsDiscovered) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsDiscoveredDisconnected\"\r\n" +
                            "ID = 22\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + disconnectedPsts.Sum(x => x.ItemsDiscovered) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsMovedConnected\"\r\n" +
                            "ID = 23\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + connectedPsts.Sum(x => x.ItemsMoved) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsMovedDisconnected\"\r\n" +
                            "ID = 24\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + disconnectedPsts.Sum(x => x.ItemsMoved) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsToGoConnected\"\r\n" +
                            "ID = 25\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + connectedPsts.Sum(x => x.ItemsToGo) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalItemsToGoDisconnected\"\r\n" +
                            "ID = 26\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + disconnectedPsts.Sum(x => x.ItemsToGo) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalPSTFolders\"\r\n" +
                            "ID = 27\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + totalFolderCount.ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalPSTItems\"\r\n" +
                            "ID = 28\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + totalItemCount.ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"TotalPSTSize\"\r\n" +
                            "ID = 29\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + ToLongString(totalPSTSize) + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +

                            "Name = \"Stats_PSTs_Found\"\r\n" +
                            "ID = 30\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_Processed\"\r\n" +
                            "ID = 31\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Processed == true).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_Disconnected\"\r\n" +
                            "ID = 32\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Disconnected == true).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_Deleted\"\r\n" +
                            "ID = 33\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Deleted == true).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_Excluded_Total\"\r\n" +
                            "ID = 34\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_ExcludedByTimestamp\"\r\n" +
                            "ID = 35\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("TimeStamp")).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_ExcludedByOwnerMismatch\"\r\n" +
                            "ID = 36\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("Owner")).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_ExcludedByName\"\r\n" +
                            "ID = 37\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("PST Name")).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_ExcludedByReadIssue\"\r\n" +
                            "ID = 38\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("PST Open Error")).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"Stats_PSTs_ExcludedByLikelyEmpty\"\r\n" +
                            "ID = 39\r\n" +
                            "Type = String(25)\r\n" +
                            "Value = \"" + pstTrack.obraroTrackPSTs.Where(x => (x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("Read Count Error")) | (x.Excluded == true && x.OverrideExclusions == false && x.Processed == false && x.ExcludedBy.Contains("Read Items Error"))).Count().ToString() + "\"\r\n" +
                            "End Attribute\r\n" +
                            version2Attributes +
                            version3Attributes +
                            "End Group\r\n";
                        }
                    }
                    // The header and footer are added only once here, around all groups, so
                    // however many groups were merged the file contains exactly one component.
                    newMIFString = mifTop + newMIFString + mifBottom;
                    // Write the NOIDMIF file
                    FileDelete(nOIDMIFFolder + "\\PSTMigrator.mif");
                    // Both paths are handed to FileDelete only after both files were read above,
                    // so their earlier content is carried forward only through mifStats and the
                    // rebuilt groups.
                    FileDelete(statusMessagePath + "\\" + computer + ".PSTMigrator.mif");
                    // The same text is written to both locations, so after a run where both writes
                    // succeed the shared copy and the per-computer copy hold identical content.
                    FileWriteAll(nOIDMIFFolder + "\\PSTMigrator.mif", newMIFString);
                    // The per-computer copy is written last. On the next run it is also read last,
                    // so its group text is the one kept when the two copies yield the same entry.
                    FileWriteAll(statusMessagePath + "\\" + computer + ".PSTMigrator.mif", newMIFString);
                }
            } catch (Exception ex) {
                // Logged at level 5 with only the exception message. Execution then continues to
                // the shared return below.
                WriteLogEntry(logFilePath, "Error writing NOIDMIF file.", ex.Message, 5);
            }
            // Reached after success, after a caught failure, and when the feature flag is off; the
            // same false is returned in every case.
            return false;
        }
    }
}
