/*
 * Builds two inventory text files in a MIF-style component, group and attribute layout, one from
 * the program's PST tracking data and one from saved New Outlook issue XML. Each file is written
 * twice: once to nOIDMIFFolder and once to statusMessagePath with the computer name as a prefix.
 * The issues writer rebuilds its file from scratch on every run. The PST writer instead merges: it
 * parses any earlier PST files back into MifPSTDetail entries keyed by group number, keeps or
 * regenerates those groups, and then appends groups for tracked PSTs not yet present. Both writers
 * run only when writeConfigurationManagerNOIDMIF is set, log exceptions instead of throwing, and
 * return false.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PST_Mover_for_Outlook
{
    internal partial class Program
    {
        /// <summary>
        /// Gathers every issue from each *NewOutlookIssues.xml in statusMessagePath, writes one
        /// group per issue, and overwrites both issue files. When no XML file or no issue is found,
        /// the output is only the component header followed by "End Component", and that empty
        /// component is still written.
        /// </summary>
        private static bool WriteNOIDMIFNewOutlookIssues()
        {
            try
            {
                // When the flag is off, nothing is read, deleted or written, and the method
                // returns false as on every other path.
                if (writeConfigurationManagerNOIDMIF)
                {
                    XML_Tasks xmlTasks = new XML_Tasks();
                    string output = "";
                    string start = "Start Component\r\nName = \"System_InformationInventory\"\r\n";
                    string end = "End Component";
                    // The counter runs across all files, so two files holding 2 and 3 issues
                    // produce group IDs 1 to 5, with no ID repeated in one output.
                    int groupNumber = 0;
                    foreach (string issuesFile in Directory.GetFiles(statusMessagePath, "*NewOutlookIssues.xml"))
                    {
                        // Each file is deserialized by XML_Tasks. A file that can't be read or
                        // parsed throws to the catch, which abandons the whole run before the
                        // deletes, so both old issue files stay as they were.
                        foreach (NewOutlookIssue issue in xmlTasks.DeSerializeNewOutlookIssues(File.ReadAllText(issuesFile)).obraroNewOutlookIssues)
                        {
                            groupNumber += 1;
                            // Backslashes in Name and Notes are doubled inside the quoted values,
                            // so C:\Temp is written as C:\\Temp. Type, computer and loggedInUser
                            // are inserted as they are. Attribute IDs 1 to 5 are the same in every
                            // group; only the group ID comes from the counter.
                            output += "Start Group\r\n" +
                            "Name = \"PST Migrator New Outlook Issues\"\r\n" +
                            "ID = " + groupNumber + "\r\n" +
                            "Class = \"PSTMigratorNewOutlookIssuesClass\"\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"ComputerName\"\r\n" + "ID = 1\r\n" + "Type = String(100)\r\n" + "Value = \"" + computer + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"UserName\"\r\n" + "ID = 2\r\n" + "Type = String(100)\r\n" + "Value = \"" + loggedInUser + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"IssueName\"\r\n" + "ID = 3\r\n" + "Type = String(150)\r\n" + "Value = \"" + issue.Name.Replace("\\", "\\\\") + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"IssueType\"\r\n" + "ID = 4\r\n" + "Type = String(25)\r\n" + "Value = \"" + issue.Type + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"Notes\"\r\n" + "ID = 5\r\n" + "Type = String(100)\r\n" + "Value = \"" + issue.Notes.Replace("\\", "\\\\") + "\"\r\n" + "End Attribute\r\n" +
                        "End Group\r\n";
                        }
                    }
                    //Add in the start and end
                    output = start + output + end;
                    // Both copies are deleted first and then written with identical text. An
                    // exception in any of these four calls skips the remaining ones, so a failure
                    // part way through can leave one copy written and the other deleted.
                    FileDelete(nOIDMIFFolder + "\\PSTMigratorNewOutlookIssues.mif");
                    FileDelete(statusMessagePath + "\\" + computer + ".PSTMigratorNewOutlookIssues.mif");
                    FileWriteAll(nOIDMIFFolder + "\\PSTMigratorNewOutlookIssues.mif", output);
                    FileWriteAll(statusMessagePath + "\\" + computer + ".PSTMigratorNewOutlookIssues.mif", output);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, at level 5, and nothing is rethrown.
                WriteLogEntry(logFilePath, "Error writing NOIDMIF New Outlook Issues file.", e.Message, 5);
            }
            // The result is false whether or not the files were written, so a caller can't use it
            // to detect success.
            return false;
        }
        /// <summary>
        /// Find-or-create lookup by group number. It returns the first entry in the list with that
        /// GroupNumber; otherwise it appends a new entry carrying groupNumber and userName and
        /// returns that. The list is changed in place, so the caller's list holds the added entry.
        /// When an entry already exists, userName is ignored and the stored UserName stays.
        /// </summary>
        private static MifPSTDetail CurrentPSTDetails(int groupNumber, string userName, ref List<MifPSTDetail> mifPSTDetailList)
        {
            try
            {
                // Duplicate numbers resolve to the first match. Two parsed groups with the same ID
                // therefore share one entry, and the later group's fields overwrite the earlier
                // group's fields.
                MifPSTDetail m = mifPSTDetailList.Where(a => a.GroupNumber == groupNumber).FirstOrDefault();
                if (m != null)
                {
                    return m;
                }
                else
                {
                    MifPSTDetail c = new MifPSTDetail() { GroupNumber = groupNumber, UserName = userName };
                    mifPSTDetailList.Add(c);
                    // The recursive call finds the entry just appended, because no earlier entry
                    // matched. Recursion therefore goes only one level deep and returns that same
                    // object.
                    return CurrentPSTDetails(c.GroupNumber, c.UserName, ref mifPSTDetailList);
                }
            }
            catch
            {
                // Any exception from the lookup takes the same append-then-look-up path.
                MifPSTDetail c = new MifPSTDetail() { GroupNumber = groupNumber, UserName = userName };
                mifPSTDetailList.Add(c);
                return CurrentPSTDetails(c.GroupNumber, c.UserName, ref mifPSTDetailList);
            }
        }
        /// <summary>
        /// Same find-or-create pattern as CurrentPSTDetails, but for MifErrorTrack entries. The
        /// first entry with the given GroupNumber is returned. Otherwise a new entry with
        /// groupNumber and userName is appended and returned through a one-level recursive call.
        /// </summary>
        private static MifErrorTrack CurrentMifErrorTrack(int groupNumber, string userName, ref List<MifErrorTrack> mifList)
        {
            try
            {
                MifErrorTrack m = mifList.Where(a => a.GroupNumber == groupNumber).FirstOrDefault();
                if (m != null)
                {
                    return m;
                }
                else
                {
                    MifErrorTrack c = new MifErrorTrack() { GroupNumber = groupNumber, UserName = userName };
                    mifList.Add(c);
                    return CurrentMifErrorTrack(c.GroupNumber, c.UserName, ref mifList);
                }
            }
            catch
            {
                MifErrorTrack c = new MifErrorTrack() { GroupNumber = groupNumber, UserName = userName };
                mifList.Add(c);
                return CurrentMifErrorTrack(c.GroupNumber, c.UserName, ref mifList);
            }
        }
        /// <summary>
        /// Rebuilds the PST detail files by merging the groups written earlier with the current
        /// pstTrack.obraroTrackPSTs. It parses both existing copies into mifPSTDetailList and
        /// decides whether to keep them. Kept groups are emitted in GroupNumber order, and groups
        /// for loggedInUser that still match a tracked PST are regenerated. Finally it appends a
        /// new group for each tracked PST not already present, numbered after the highest kept ID.
        /// </summary>
        private static bool WriteNOIDMIFPSTs()
        {
            try
            {
                if (writeConfigurationManagerNOIDMIF)
                {
                    string output = "";
                    string start = "Start Component\r\nName = \"System_InformationInventory\"\r\n";
                    string end = "End Component";
                    string mifText = "";
                    // groupNumber carries over between parsed groups. A group whose Class line
                    // yields no positive ID reuses the previous group's number (0 before any), so
                    // CurrentPSTDetails merges it into that earlier entry.
                    int groupNumber = 0;
                    // Ends as the highest kept group ID, or 0 when nothing is kept, and becomes
                    // the base for numbering new groups.
                    int lastGroupNumber = 0;
                    bool existingMIF = false;
                    // When set, no existing group reaches the output, and every tracked PST with a
                    // user name is written as a new group.
                    bool wipeOut = false;
                    // Holds one entry per group ID, shared by both file readers and by the
                    // keep-or-rebuild step below.
                    List<MifPSTDetail> mifPSTDetailList = new List<MifPSTDetail>();
                    // The nOIDMIFFolder copy is read first and the statusMessagePath copy second,
                    // into the same list. For a group ID found in both, the second copy's text and
                    // path replace the first's.
                    if (File.Exists(nOIDMIFFolder + "\\PSTMigratorPSTs.mif"))
                    {
                        existingMIF = true;
                        mifText = File.ReadAllText(nOIDMIFFolder + "\\PSTMigratorPSTs.mif");
                        // Without any group the split is skipped, but existingMIF stays true, so
                        // the keep-or-rebuild check below still runs.
                        if (mifText.Contains("Start Group"))
                        {
                            // Splitting on the group opener leaves the component header as the
                            // first piece. Only pieces holding a UserName attribute are handled,
                            // so that header piece is skipped.
                            foreach (string existingGroup in Regex.Split(mifText, "Start Group\r\n"))
                            {
                                if (Regex.IsMatch(existingGroup, "Name = \"UserName\""))
                                {
                                    // GetGroupNumberFromMIFGroup is called twice with the same
                                    // arguments: once to test for a positive ID, and once to take
                                    // it.
                                    if (Regex.IsMatch(existingGroup, "Class = \"PSTMigratorPSTDetailClass\"") &&
                                        GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorPSTDetailClass\"") > 0)
                                    {
                                        groupNumber = GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorPSTDetailClass\"");
                                    }
                                    // groupParts[0] is the group body up to its own End Group.
                                    // This drops trailing text such as End Component after the
                                    // last group, and re-adding the opener and closer gives a
                                    // self-contained block that can be emitted verbatim later.
                                    string[] groupParts = Regex.Split(existingGroup, "End Group\r\n");
                                    var currentPSTDetail = CurrentPSTDetails(groupNumber, GetAttributeValueFromMIFGroup(existingGroup, "Name = \"UserName\""), ref mifPSTDetailList);
                                    currentPSTDetail.GroupMIFText = "Start Group\r\n" + groupParts[0] + "End Group\r\n";
                                    currentPSTDetail.PstPath = GetAttributeValueFromMIFGroup(existingGroup, "Name = \"FilePath\"");
                                }
                            }
                        }
                    }
                    // Same parsing as above for the statusMessagePath copy. existingMIF is set
                    // even when only this copy exists.
                    if (File.Exists(statusMessagePath + "\\" + computer + ".PSTMigratorPSTs.mif"))
                    {
                        existingMIF = true;
                        mifText = File.ReadAllText(statusMessagePath + "\\" + computer + ".PSTMigratorPSTs.mif");
                        if (mifText.Contains("Start Group"))
                        {
                            foreach (string existingGroup in Regex.Split(mifText, "Start Group\r\n"))
                            {
                                if (Regex.IsMatch(existingGroup, "Name = \"UserName\""))
                                {
                                    if (Regex.IsMatch(existingGroup, "Class = \"PSTMigratorPSTDetailClass\"") &&
                                        GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorPSTDetailClass\"") > 0)
                                    {
                                        groupNumber = GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorPSTDetailClass\"");
                                    }
                                    string[] groupParts = Regex.Split(existingGroup, "End Group\r\n");
                                    var currentPSTDetail = CurrentPSTDetails(groupNumber, GetAttributeValueFromMIFGroup(existingGroup, "Name = \"UserName\""), ref mifPSTDetailList);
                                    currentPSTDetail.GroupMIFText = "Start Group\r\n" + groupParts[0] + "End Group\r\n";
                                    currentPSTDetail.PstPath = GetAttributeValueFromMIFGroup(existingGroup, "Name = \"FilePath\"");
                                }
                            }
                        }
                    }

                    // With no earlier file, the list is empty and both counters are zero, so new
                    // groups are numbered from 1.
                    if (!existingMIF)
                    {
                        groupNumber = 0;
                        lastGroupNumber = 0;
                    }
                    else
                    {
                        //We survived all the file reading, but now have to check we didn't wind up with
                        // a MIF file with one entry for user X and another entry for user Y, but the loggedInUser
                        // is Z.  That is until we add this section!  Check for that and wind up deleting the whole
                        // damn thing and starting all over
                        bool sameUserAll = false;
                        int groupCount = 0;
                        // UsersInPSTDetailMif fills sameUserAll and groupCount from the parsed
                        // entries. The test below turns those two values into keep or rebuild.
                        UsersInPSTDetailMif(mifPSTDetailList, ref sameUserAll, ref groupCount);

                        lastGroupNumber = 0;
                        // Traced cases: sameUserAll true with 2 or more groups, or false with at
                        // least 1, keeps the parsed groups. sameUserAll true with groupCount 0 or
                        // 1, or false with 0, sets wipeOut instead.
                        if ((sameUserAll && groupCount >= 2) || (!sameUserAll && groupCount >= 1))
                        {
                            // Sorting makes groups come out in ascending ID order, and the last
                            // assignment in the loop leaves lastGroupNumber at the largest ID. For
                            // example, entries 3, 1 and 2 are written as 1, 2, 3 and leave
                            // lastGroupNumber at 3.
                            foreach (var m in mifPSTDetailList.OrderBy(m => m.GroupNumber))
                            {
                                lastGroupNumber = m.GroupNumber;
                                //Write the MIF Data as it was since it's not loggedInUser's.
                                if (m.UserName == loggedInUser)
                                {
                                    //Get the OBRARO_PST_Track object
                                    OBRARO_PST_Track pst = new OBRARO_PST_Track();
                                    // When GetTrackObject returns true, pst's current fields are
                                    // written under the group's existing ID, so the ID stays
                                    // stable across runs. ComputerName and UserName come from
                                    // computer and loggedInUser here. The FilePath is escaped
                                    // before it is passed to TruncateLongString with 254, so the
                                    // doubled backslashes count toward that limit.
                                    if (GetTrackObject(m.UserName, m.PstPath, ref pst, ref pstTrack.obraroTrackPSTs))
                                    {
                                        //Newer configuration manager versions take extra attributes
                                        string version1806Update = "";
                                        // Below version 2, attributes 26 and 27 are left out and
                                        // the group ends at UserAccepted (ID 25).
                                        if (nOIDMIFVersion >= 2)
                                        {
                                            // TimeKey is the time of writing, not a tracked value,
                                            // so it changes on every run even when nothing else
                                            // does.
                                            version1806Update = "Start Attribute\r\nName = \"ItemsDiscoveredPostProcess\"\r\nID = 26\r\nType = String(25)\r\nValue = \"" + pst.ItemsDiscoveredAfterProcessed + "\"\r\nEnd Attribute\r\n" +
                                                    "Start Attribute\r\nName = \"TimeKey\"\r\nID = 27\r\nType = Date\r\nValue = \"" + FormatSCCMDateTimeString(DateTime.Now) + "\"\r\nEnd Attribute\r\n";
                                        }

                                        //We Write PST updates here
                                        output += "Start Group\r\n" +
                                        "Name = \"PST Migrator PST Detail\"\r\n" +
                                        "ID = " + m.GroupNumber + "\r\n" +
                                        "Class = \"PSTMigratorPSTDetailClass\"\r\n" +
                                        "Start Attribute\r\n" +
                                        "Name = \"ComputerName\"\r\n" + "ID = 1\r\n" + "Type = String(100)\r\n" + "Value = \"" + computer + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"UserName\"\r\n" + "ID = 2\r\n" + "Type = String(100)\r\n" + "Value = \"" + loggedInUser + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"FilePath\"\r\n" + "ID = 3\r\n" + "Type = String(255)\r\n" + "Value = \"" + TruncateLongString(pst.Path.Replace("\\", "\\\\"), 254) + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"ConnectionType\"\r\n" + "ID = 4\r\n" + "Type = String(25)\r\n" + "Value = \"" + pst.ConnectionType + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"Processed\"\r\n" + "ID = 5\r\n" + "Type = String(5)\r\n" + "Value = \"" + pst.Processed + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"Disconnected\"\r\n" + "ID = 6\r\n" + "Type = String(5)\r\n" + "Value = \"" + pst.Disconnected + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"DisconnectTimeStamp\"\r\n" + "ID = 7\r\n" + "Type = Date\r\n" + "Value = \"" + FormatSCCMDateTimeString(pst.DisconnectTimeStamp) + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"Deleted\"\r\n" + "ID = 8\r\n" + "Type = String(5)\r\n" + "Value = \"" + pst.Deleted + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"DeleteTimeStamp\"\r\n" + "ID = 9\r\n" + "Type = Date\r\n" + "Value = \"" + FormatSCCMDateTimeString(pst.DeleteTimeStamp) + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"Name\"\r\n" + "ID = 10\r\n" + "Type = String(125)\r\n" + "Value = \"" + pst.Name + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"DisconnectedElementCount\"\r\n" + "ID = 11\r\n" + "Type = String(25)\r\n" + "Value = \"" + pst.DisconnectedElementCount + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"DisconnectReadable\"\r\n" + "ID = 12\r\n" + "Type = String(5)\r\n" + "Value = \"" + pst.DisconnectReadable + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"EmailMatched\"\r\n" + "ID = 13\r\n" + "Type = String(5)\r\n" + "Value = \"" + pst.EmailMatched + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"MatchedEmail\"\r\n" + "ID = 14\r\n" + "Type = String(125)\r\n" + "Value = \"" + pst.MatchedEmail + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"Excluded\"\r\n" + "ID = 15\r\n" + "Type = String(5)\r\n" + "Value = \"" + pst.Excluded + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"ExcludedBy\"\r\n" + "ID = 16\r\n" + "Type = String(125)\r\n" + "Value = \"" + pst.ExcludedBy + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"FileTimeStamp\"\r\n" + "ID = 17\r\n" + "Type = Date\r\n" + "Value = \"" + FormatSCCMDateTimeString(pst.FileTimeStamp) + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"InitialFileSize\"\r\n" + "ID = 18\r\n" + "Type = String(25)\r\n" + "Value = \"" + pst.InitialFileSize + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"LastFileSize\"\r\n" + "ID = 19\r\n" + "Type = String(25)\r\n" + "Value = \"" + pst.LastFileSize + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"ItemsDiscovered\"\r\n" + "ID = 20\r\n" + "Type = String(25)\r\n" + "Value = \"" + pst.ItemsDiscovered + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"ItemsCopied\"\r\n" + "ID = 21\r\n" + "Type = String(25)\r\n" + "Value = \"" + pst.ItemsCopied + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"ItemsMoved\"\r\n" + "ID = 22\r\n" + "Type = String(25)\r\n" + "Value = \"" + pst.ItemsMoved + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"ItemsToGo\"\r\n" + "ID = 23\r\n" + "Type = String(25)\r\n" + "Value = \"" + pst.ItemsToGo + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"Notes\"\r\n" + "ID = 24\r\n" + "Type = String(125)\r\n" + "Value = \"" + pst.Notes + "\"\r\n" + "End Attribute\r\n" +
                                        "Start Attribute\r\n" + "Name = \"UserAccepted\"\r\n" + "ID = 25\r\n" + "Type = String(10)\r\n" + "Value = \"" + pst.UserAccepted + "\"\r\n" + "End Attribute\r\n" +
                                        version1806Update +
                                        "End Group\r\n";
                                    }
                                    else
                                    {
                                        // No tracking entry matched this user and path, so the
                                        // group text read from the file is reused unchanged.
                                        output += m.GroupMIFText;
                                    }
                                }
                                else
                                {
                                    // Groups for other users are passed through exactly as they
                                    // were read, under their old IDs.
                                    output += m.GroupMIFText;
                                }
                            }
                        }
                        else
                        {
                            //Wipe it clean.
                            wipeOut = true;
                        }
                    }
                    //See there, it will wipe it out now
                    groupNumber = lastGroupNumber;
                    // groupNumber now starts at lastGroupNumber, so new groups get IDs after every
                    // kept one. Kept IDs 1, 2 and 5 make the next new group 6, while after wipeOut
                    // or with no earlier file they start at 1.
                    foreach (var trackedPST in pstTrack.obraroTrackPSTs)
                    {
                        // User names of zero or one character are skipped. The non-short-circuit |
                        // makes InDetailMIFList run even when wipeOut is set. With wipeOut set,
                        // every remaining tracked PST is written, since the output holds no kept
                        // groups.
                        if (trackedPST.LoggedInUser.Length > 1 && (!InDetailMIFList(trackedPST.LoggedInUser, trackedPST.Path, mifPSTDetailList) | wipeOut))
                        {
                            //Newer configuration manager versions take extra attributes
                            string version1806Update = "";
                            // Same version rule as for regenerated groups: attributes 26 and 27
                            // appear only from version 2 on.
                            if (nOIDMIFVersion >= 2)
                            {
                                version1806Update = "Start Attribute\r\nName = \"ItemsDiscoveredPostProcess\"\r\nID = 26\r\nType = String(25)\r\nValue = \"" + trackedPST.ItemsDiscoveredAfterProcessed + "\"\r\nEnd Attribute\r\n" +
                                                        "Start Attribute\r\nName = \"TimeKey\"\r\nID = 27\r\nType = Date\r\nValue = \"" + FormatSCCMDateTimeString(DateTime.Now) + "\"\r\nEnd Attribute\r\n";
                            }

                            //We Write PST updates here
                            groupNumber += 1;
                            // New groups take ComputerName and UserName from the tracked PST
                            // itself, not from computer and loggedInUser. FilePath gets the same
                            // escaping and 254 limit as in regenerated groups.
                            output += "Start Group\r\n" +
                            "Name = \"PST Migrator PST Detail\"\r\n" +
                            "ID = " + groupNumber + "\r\n" +
                            "Class = \"PSTMigratorPSTDetailClass\"\r\n" +
                            "Start Attribute\r\n" +
                            "Name = \"ComputerName\"\r\n" + "ID = 1\r\n" + "Type = String(100)\r\n" + "Value = \"" + trackedPST.Computer + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"UserName\"\r\n" + "ID = 2\r\n" + "Type = String(100)\r\n" + "Value = \"" + trackedPST.LoggedInUser + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"FilePath\"\r\n" + "ID = 3\r\n" + "Type = String(255)\r\n" + "Value = \"" + TruncateLongString(trackedPST.Path.Replace("\\", "\\\\"), 254) + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"ConnectionType\"\r\n" + "ID = 4\r\n" + "Type = String(25)\r\n" + "Value = \"" + trackedPST.ConnectionType + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"Processed\"\r\n" + "ID = 5\r\n" + "Type = String(5)\r\n" + "Value = \"" + trackedPST.Processed + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"Disconnected\"\r\n" + "ID = 6\r\n" + "Type = String(5)\r\n" + "Value = \"" + trackedPST.Disconnected + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"DisconnectTimeStamp\"\r\n" + "ID = 7\r\n" + "Type = Date\r\n" + "Value = \"" + FormatSCCMDateTimeString(trackedPST.DisconnectTimeStamp) + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"Deleted\"\r\n" + "ID = 8\r\n" + "Type = String(5)\r\n" + "Value = \"" + trackedPST.Deleted + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"DeleteTimeStamp\"\r\n" + "ID = 9\r\n" + "Type = Date\r\n" + "Value = \"" + FormatSCCMDateTimeString(trackedPST.DeleteTimeStamp) + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"Name\"\r\n" + "ID = 10\r\n" + "Type = String(125)\r\n" + "Value = \"" + trackedPST.Name + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"DisconnectedElementCount\"\r\n" + "ID = 11\r\n" + "Type = String(25)\r\n" + "Value = \"" + trackedPST.DisconnectedElementCount + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"DisconnectReadable\"\r\n" + "ID = 12\r\n" + "Type = String(5)\r\n" + "Value = \"" + trackedPST.DisconnectReadable + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"EmailMatched\"\r\n" + "ID = 13\r\n" + "Type = String(5)\r\n" + "Value = \"" + trackedPST.EmailMatched + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"MatchedEmail\"\r\n" + "ID = 14\r\n" + "Type = String(125)\r\n" + "Value = \"" + trackedPST.MatchedEmail + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"Excluded\"\r\n" + "ID = 15\r\n" + "Type = String(5)\r\n" + "Value = \"" + trackedPST.Excluded + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"ExcludedBy\"\r\n" + "ID = 16\r\n" + "Type = String(125)\r\n" + "Value = \"" + trackedPST.ExcludedBy + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"FileTimeStamp\"\r\n" + "ID = 17\r\n" + "Type = Date\r\n" + "Value = \"" + FormatSCCMDateTimeString(trackedPST.FileTimeStamp) + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"InitialFileSize\"\r\n" + "ID = 18\r\n" + "Type = String(25)\r\n" + "Value = \"" + trackedPST.InitialFileSize + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"LastFileSize\"\r\n" + "ID = 19\r\n" + "Type = String(25)\r\n" + "Value = \"" + trackedPST.LastFileSize + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"ItemsDiscovered\"\r\n" + "ID = 20\r\n" + "Type = String(25)\r\n" + "Value = \"" + trackedPST.ItemsDiscovered + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"ItemsCopied\"\r\n" + "ID = 21\r\n" + "Type = String(25)\r\n" + "Value = \"" + trackedPST.ItemsCopied + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"ItemsMoved\"\r\n" + "ID = 22\r\n" + "Type = String(25)\r\n" + "Value = \"" + trackedPST.ItemsMoved + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"ItemsToGo\"\r\n" + "ID = 23\r\n" + "Type = String(25)\r\n" + "Value = \"" + trackedPST.ItemsToGo + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"Notes\"\r\n" + "ID = 24\r\n" + "Type = String(125)\r\n" + "Value = \"" + trackedPST.Notes + "\"\r\n" + "End Attribute\r\n" +
                            "Start Attribute\r\n" + "Name = \"UserAccepted\"\r\n" + "ID = 25\r\n" + "Type = String(10)\r\n" + "Value = \"" + trackedPST.UserAccepted + "\"\r\n" + "End Attribute\r\n" +
                            version1806Update +
                            "End Group\r\n";
                        }
                    }
                    //Add in the start and end
                    output = start + output + end;
                    // Both copies are replaced with the same merged text, so the next run reads
                    // back exactly what this run wrote.
                    FileDelete(nOIDMIFFolder + "\\PSTMigratorPSTs.mif");
                    FileDelete(statusMessagePath + "\\" + computer + ".PSTMigratorPSTs.mif");
                    // The header and footer wrap whatever groups were built. If no group was
                    // built, an empty component is still written.
                    FileWriteAll(nOIDMIFFolder + "\\PSTMigratorPSTs.mif", output);
                    FileWriteAll(statusMessagePath + "\\" + computer + ".PSTMigratorPSTs.mif", output);
                }
            }
            catch (Exception e)
            {
                // An exception anywhere before the deletes, including while parsing the old files,
                // leaves both earlier copies untouched. Only the message is logged, at level 5.
                WriteLogEntry(logFilePath, "Error writing NOIDMIF PST detail file.", e.Message, 5);
            }
            // Returns false on success and on failure alike.
            return false;
        }
    }
}
