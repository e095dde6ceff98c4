/*
 * Helper routines for the PST migrator's Program class. They maintain an error-tracking MIF kept
 * as two identical copies, write the per-user PST CSV report, and adjust exclusion reasons on
 * tracked PSTs for ownership checks, supersede paths and automatic repair. Other helpers set
 * retention properties on Outlook folders, throttle per-item processing, and write the exit-time
 * status outputs. The routines share the static state of the partial class, mainly
 * pstTrack.obraroTrackPSTs, errorTrack.errorList, the output paths and the configuration flags.
 * Exclusion reasons are stored per PST as one " & "-joined string, built by ExcludedText and taken
 * apart by RemoveExcludedText, and the Check passes pick their candidates by searching that text.
 * The bool helpers other than IgnoreFolder return false on every path and report failures only
 * through WriteLogEntry.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Media;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Exception = System.Exception;

#pragma warning disable CS8602, CS8604

namespace PST_Mover_for_Outlook
{
    internal partial class Program
    {
        /// <summary>
        /// Rebuilds the error-tracking MIF from the two on-disk copies plus errorTrack.errorList,
        /// then writes the same text back to both locations. Existing groups are parsed into
        /// MifErrorTrack entries. The logged-in user's groups are refreshed from matching tracked
        /// errors, and other groups are copied through verbatim. Tracked errors not yet present get
        /// new groups numbered after the highest existing ID.
        /// </summary>
        static bool WriteNOIDMIFErrorTracking()
        {
            try
            {
                // Nothing is read, deleted or written unless both MIF writing and error tracking
                // are enabled.
                if (writeConfigurationManagerNOIDMIF && trackErrors)
                {
                    string output = "";
                    // The whole output is wrapped in this component header and footer at the end,
                    // so the group text built below holds only Start Group to End Group blocks.
                    string mifHeader = "Start Component\r\nName = \"System_InformationInventory\"\r\n";
                    string mifFooter = "End Component";

                    string mifText = "";
                    int lastGroupNumber = 0;
                    int groupNumber = 0;
                    int groupCounter = 0;
                    bool fileExists = false;
                    bool newEntryAdded = false;

                    List<MifErrorTrack> mifErrorTrackList = new List<MifErrorTrack>();

                    //---Size check in bytes
                    long maxSize = 5 * 1024 * 1024; //5 MB

                    // A copy at or above maxSize (5 * 1024 * 1024 = 5,242,880 bytes) is deleted
                    // before reading. Its groups are therefore not carried over, and that copy is
                    // rebuilt from the other copy and the tracked errors.
                    FileInfo fi;

                    //---Check and read NOID Folder errortrack.mif if exists

                    if (File.Exists(nOIDMIFFolder + "\\ErrorTrack.mif"))
                    {
                        // A failed delete is only logged, and the oversized file is then read
                        // below like any other copy.
                        fi = new FileInfo(nOIDMIFFolder + "\\ErrorTrack.mif");
                        if (fi.Exists && fi.Length >= maxSize)
                        {
                            WriteLogEntry(logFilePath, "SCCM mif in CCM folder over 5 MB.  Deleting file", nOIDMIFFolder + "\\ErrorTrack.mif", 10);
                            try { File.Delete(nOIDMIFFolder + "\\ErrorTrack.mif"); }
                            catch { WriteLogEntry(logFilePath, "Error deleting SCCM mif.", nOIDMIFFolder + "\\ErrorTrack.mif", 10); }
                        }
                    }

                    if (File.Exists(statusMessagePath + "\\" + computer + ".ErrorTrack.mif"))
                    {
                        fi = new FileInfo(statusMessagePath + "\\" + computer + ".ErrorTrack.mif");
                        if (fi.Exists && fi.Length >= maxSize)
                        {
                            WriteLogEntry(logFilePath, "SCCM mif in PST Migrator folder over 5 MB.  Deleting file", statusMessagePath + "\\" + computer + ".ErrorTrack.mif", 10);
                            try { File.Delete(statusMessagePath + "\\" + computer + ".ErrorTrack.mif"); }
                            catch { WriteLogEntry(logFilePath, "Error deleting SCCM mif.", statusMessagePath + "\\" + computer + ".ErrorTrack.mif", 10); }

                        }
                    }

                    // Both copies are parsed into the same mifErrorTrackList, this one first.
                    // fileExists records that at least one copy was found, which decides below
                    // whether existing groups are considered at all.
                    if (File.Exists(nOIDMIFFolder + "\\ErrorTrack.mif"))
                    {
                        fileExists = true;
                        mifText = File.ReadAllText(nOIDMIFFolder + "\\ErrorTrack.mif");
                        if (mifText.Contains("Start Group"))
                        {
                            // Splitting on the group opener leaves the component header as the
                            // first segment; only segments carrying a UserName attribute are
                            // treated as groups.
                            foreach (string existingGroup in System.Text.RegularExpressions.Regex.Split(mifText, "Start Group\r\n"))
                            {
                                if (System.Text.RegularExpressions.Regex.IsMatch(existingGroup, "Name = \"UserName\""))
                                {
                                    //---Added so logic can work correctly with or without the class declaration
                                    if (System.Text.RegularExpressions.Regex.IsMatch(existingGroup, "Class = \"PSTMigratorErrorTrackClass\"") && GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorErrorTrackClass\"") > 0)
                                    {
                                        // The ID is taken only when the class line is present and
                                        // yields a positive number; otherwise groupNumber is left
                                        // unchanged.
                                        groupNumber = GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorErrorTrackClass\"");
                                    }
                                    // groupParts[0] is the group body up to its first closing
                                    // marker. Re-adding the opener and closer gives a
                                    // self-contained block that can be written back unchanged.
                                    string[] groupParts = System.Text.RegularExpressions.Regex.Split(existingGroup, "End Group\r\n");

                                    // CurrentMifErrorTrack is given the group number, the user
                                    // name and the list by reference. The fields of the entry it
                                    // returns are then overwritten from this group.
                                    MifErrorTrack mifErrorTrack = CurrentMifErrorTrack(groupNumber, GetAttributeValueFromMIFGroup(existingGroup, "Name = \"UserName\""), ref mifErrorTrackList);
                                    mifErrorTrack.GroupMIFText = "Start Group\r\n" + groupParts[0] + "End Group\r\n";
                                    mifErrorTrack.ErrorMessage = GetAttributeValueFromMIFGroup(existingGroup, "Name = \"ErrorMessage\"");
                                    mifErrorTrack.ErrorDetail = GetAttributeValueFromMIFGroup(existingGroup, "Name = \"ErrorDetail\"");
                                    // ErrorLevel must parse as an integer. An empty or non-numeric
                                    // value throws to the outer catch, so nothing is written this
                                    // run.
                                    mifErrorTrack.ErrorLevel = Int32.Parse(GetAttributeValueFromMIFGroup(existingGroup, "Name = \"ErrorLevel\""));
                                }
                            }
                        }
                    }

                    // The second copy is parsed the same way after the first, so for an entry both
                    // copies lead to, the values read here are the ones kept.
                    if (File.Exists(statusMessagePath + "\\" + computer + ".ErrorTrack.mif"))
                    {
                        fileExists = true;
                        mifText = File.ReadAllText(statusMessagePath + "\\" + computer + ".ErrorTrack.mif");
                        if (mifText.Contains("Start Group"))
                        {
                            foreach (string existingGroup in System.Text.RegularExpressions.Regex.Split(mifText, "Start Group\r\n"))
                            {
                                if (System.Text.RegularExpressions.Regex.IsMatch(existingGroup, "Name = \"UserName\""))
                                {
                                    //---Added so logic can work correctly with or without the class declaration
                                    if (System.Text.RegularExpressions.Regex.IsMatch(existingGroup, "Class = \"PSTMigratorErrorTrackClass\"") && GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorErrorTrackClass\"") > 0)
                                    {
                                        groupNumber = GetGroupNumberFromMIFGroup(existingGroup, "\r\nClass = \"PSTMigratorErrorTrackClass\"");
                                    }
                                    string[] groupParts = System.Text.RegularExpressions.Regex.Split(existingGroup, "End Group\r\n");

                                    MifErrorTrack mifErrorTrack = CurrentMifErrorTrack(groupNumber, GetAttributeValueFromMIFGroup(existingGroup, "Name = \"UserName\""), ref mifErrorTrackList);
                                    mifErrorTrack.GroupMIFText = "Start Group\r\n" + groupParts[0] + "End Group\r\n";
                                    mifErrorTrack.ErrorMessage = GetAttributeValueFromMIFGroup(existingGroup, "Name = \"ErrorMessage\"");
                                    mifErrorTrack.ErrorDetail = GetAttributeValueFromMIFGroup(existingGroup, "Name = \"ErrorDetail\"");
                                    mifErrorTrack.ErrorLevel = Int32.Parse(GetAttributeValueFromMIFGroup(existingGroup, "Name = \"ErrorLevel\""));
                                }
                            }
                        }
                    }



                    // With no existing copy, numbering of new groups starts from zero, so the
                    // first group written gets ID 1.
                    if (!fileExists) 
                    { 
                        groupCounter = 0;
                        lastGroupNumber = 0;
                    }
                    else
                    {
                        bool sameUserAll = false;
                        int groupCount = 0;
                        // UsersInErrorTrackMif reports through its ref arguments whether all
                        // parsed groups share one user and how many groups there are.
                        UsersInErrorTrackMif(mifErrorTrackList, ref sameUserAll, ref groupCount);
                        lastGroupNumber = 0;

                        // Existing groups are carried over when they all share one user and number
                        // at least two, or when users differ and there is at least one. For
                        // example, a single group of one user falls to the else branch and is not
                        // written back.
                        if ((sameUserAll && groupCount >= 2) || (!sameUserAll && groupCount >= 1))
                        {
                            // Sorting by GroupNumber writes groups in ID order and leaves
                            // lastGroupNumber at the highest ID, which the new groups continue
                            // from.
                            foreach (MifErrorTrack mifErrorTrack in mifErrorTrackList.OrderBy(m => m.GroupNumber)) //---Added to sort groups by group number
                            {
                                lastGroupNumber = mifErrorTrack.GroupNumber;

                                // Only the logged-in user's groups can be refreshed; any other
                                // user's group is written back exactly as read.
                                if (mifErrorTrack.UserName == loggedInUser)
                                {
                                    ErrorTrack currentErrorTrack = new ErrorTrack();

                                    // GetErrorTrackObject receives the stored values and
                                    // errorTrack.errorList by reference and fills
                                    // currentErrorTrack. When it returns true, the group is
                                    // regenerated under the same ID from that object; otherwise
                                    // the stored block is kept.
                                    if (GetErrorTrackObject(mifErrorTrack.UserName, mifErrorTrack.ErrorMessage, mifErrorTrack.ErrorDetail, mifErrorTrack.ErrorLevel, ref currentErrorTrack, ref errorTrack.errorList))
                                    {
                                        // Each group has six attributes with IDs 1 to 6, and the
                                        // String(255) values are cut to 254 characters by
                                        // TruncateLongString.
                                        output = output + "Start Group\r\nName = \"PST Migrator Error Track\"\r\nID = " + mifErrorTrack.GroupNumber +


                                            "\r\nClass = \"PSTMigratorErrorTrackClass\"\r\nStart Attribute\r\nName = \"ComputerName\"\r\nID = 1\r\nType = String(100)\r\nValue = \"" + computer + "\"\r\nEnd Attribute" +
                                            "\r\nStart Attribute\r\nName = \"UserName\"\r\nID = 2\r\nType = String(100)\r\nValue = \"" + loggedInUser + "\"\r\nEnd Attribute" +
                                            "\r\nStart Attribute\r\nName = \"ErrorMessage\"\r\nID = 3\r\nType = String(255)\r\nValue = \"" + TruncateLongString(currentErrorTrack.ErrorMessage, 254) + "\"\r\nEnd Attribute" +
                                            "\r\nStart Attribute\r\nName = \"ErrorDetail\"\r\nID = 4\r\nType = String(255)\r\nValue = \"" + TruncateLongString(currentErrorTrack.ErrorDetail, 254) + "\"\r\nEnd Attribute" +
                                            "\r\nStart Attribute\r\nName = \"ErrorLevel\"\r\nID = 5\r\nType = String(5)\r\nValue = \"" + currentErrorTrack.ErrorLevel.ToString() + "\"\r\nEnd Attribute" +
                                            "\r\nStart Attribute\r\nName = \"CurrentProcessCount\"\r\nID = 6\r\nType = String(5)\r\nValue = \"" + currentErrorTrack.CurrentProcessCount.ToString() + "\"\r\nEnd Attribute" +

                                            "\r\nEnd Group\r\n";
                                    }
                                    else
                                    {
                                        output = output + mifErrorTrack.GroupMIFText;
                                    }
                                }
                                else
                                {
                                    output = output + mifErrorTrack.GroupMIFText;
                                }

                            }
                        }
                        else
                        {
                            // newEntryAdded makes the loop below write every tracked error as a
                            // new group, since the existing groups were not carried over.
                            newEntryAdded = true;
                            if (itemDebug) WriteLogEntry(logFilePath, "Existing MIF entry skipped.", sameUserAll.ToString() + " - " + groupCount.ToString(), 0);
                        }
                    }

                    // New IDs continue after the last carried-over group. With existing IDs 1, 2
                    // and 4, lastGroupNumber is 4 and new groups get 5, 6 and so on; with nothing
                    // carried over it is 0.
                    groupCounter = lastGroupNumber;

                    foreach(ErrorTrack trackedError in errorTrack.errorList)
                    {
                        // A tracked error is written only when its user name is longer than one
                        // character, and only if InErrorTrackMIFList does not find it in the
                        // parsed list or the existing groups were dropped.
                        if(trackedError.LoggedInUser.Length > 1 && (!InErrorTrackMIFList(trackedError.LoggedInUser, trackedError.ErrorMessage, trackedError.ErrorDetail, trackedError.ErrorLevel, ref mifErrorTrackList) || newEntryAdded))
                        {
                            groupCounter = groupCounter + 1;
                            // Backslashes in the user name, message and detail are doubled before
                            // writing, so a value a\b is stored as a\\b. Message and detail are
                            // truncated after the doubling.
                            output = output + "Start Group\r\nName = \"PST Migrator Error Track\"\r\nID = " + groupCounter +
                                "\r\nClass = \"PSTMigratorErrorTrackClass\"\r\nStart Attribute\r\nName = \"ComputerName\"\r\nID = 1\r\nType = String(100)\r\nValue = \"" + trackedError.Computer + "\"\r\nEnd Attribute" +
                                "\r\nStart Attribute\r\nName = \"UserName\"\r\nID = 2\r\nType = String(100)\r\nValue = \"" + trackedError.LoggedInUser.Replace("\\", "\\\\") + "\"\r\nEnd Attribute" +
                                "\r\nStart Attribute\r\nName = \"ErrorMessage\"\r\nID = 3\r\nType = String(255)\r\nValue = \"" + TruncateLongString(trackedError.ErrorMessage.Replace("\\", "\\\\"), 254) + "\"\r\nEnd Attribute" +
                                "\r\nStart Attribute\r\nName = \"ErrorDetail\"\r\nID = 4\r\nType = String(255)\r\nValue = \"" + TruncateLongString(trackedError.ErrorDetail.Replace("\\", "\\\\"), 254) + "\"\r\nEnd Attribute" +
                                "\r\nStart Attribute\r\nName = \"ErrorLevel\"\r\nID = 5\r\nType = String(5)\r\nValue = \"" + trackedError.ErrorLevel.ToString() + "\"\r\nEnd Attribute" +
                                "\r\nStart Attribute\r\nName = \"CurrentProcessCount\"\r\nID = 6\r\nType = String(5)\r\nValue = \"" + trackedError.CurrentProcessCount.ToString() + "\"\r\nEnd Attribute" +
                                "\r\nEnd Group\r\n";
                        }
                    }


                    // The header and footer are added after all groups are collected, so an empty
                    // group list still yields a component with no groups.
                    output = mifHeader + output + mifFooter;

                    // Both copies are deleted and rewritten with identical text, so after a
                    // successful run the two locations match.
                    FileDelete(nOIDMIFFolder + "\\ErrorTrack.mif");
                    FileDelete(statusMessagePath + "\\" + computer + ".ErrorTrack.mif");
                    FileWriteAll(nOIDMIFFolder + "\\ErrorTrack.mif", output);
                    FileWriteAll(statusMessagePath + "\\" + computer + ".ErrorTrack.mif", output);

                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing NOIDMIF error track file.", ex.Message, 5);
            }
            return false;
        }

        /// <summary>
        /// Expands a double whose text uses exponent notation into plain digits. It splits on the
        /// current culture's decimal separator because input.ToString() also formats with the
        /// current culture. Text without an E is returned as is.
        /// </summary>
        private static string ToLongString(double input)
        {
            string originalText = input.ToString();

            string upperText = originalText.ToUpper();

            if (!upperText.Contains("E"))
            {
                return originalText;
            }

            // A leading minus is removed for the digit work and put back at the end.
            bool bNegativeNumber = false;
            if (upperText[0] == '-')
            {
                upperText = upperText.Remove(0, 1);
                bNegativeNumber = true;
            }

            char sDecimalSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray()[0];
            string[] exponentParts = upperText.Split('E');

            // A mantissa with no separator, such as 5 in 5E+20, is treated as 5 with fractional
            // part 0, giving newNumber 50.
            var decimalParts = exponentParts[0].Split(sDecimalSeparator);
            if (decimalParts.Length == 1)
            {
                decimalParts = new string[] { exponentParts[0], "0" };
            }

            int exponent = int.Parse(exponentParts[1]);
            string newNumber = decimalParts[0] + decimalParts[1];
            string res;

            // Positive exponent example: 1.5E+20 gives newNumber 15 followed by 20 - 1 = 19 zeros.
            if (exponent > 0)
            {
                res = newNumber + GetZeros(exponent - decimalParts[1].Length);
            }
            else
            {
                // Negative exponent example: 1.5E-05 gives 0, the separator, GetZeros(-5 + 1) =
                // four zeros, then 15, which is 0.000015. Trailing zeros are then trimmed, so
                // 5E-05 becomes 0.000050 and then 0.00005.
                res = "0" + sDecimalSeparator + GetZeros(exponent + decimalParts[0].Length) + newNumber;
                res = res.TrimEnd('0'); // remove tailing zeros
            }

            if (bNegativeNumber)
            {
                res = "-" + res;
            }

            return res;
        }

        /// <summary>
        /// Returns a string of zeroCount zeros and an empty string for zero. A negative count is
        /// used by its absolute value, which the negative-exponent branch of ToLongString relies
        /// on.
        /// </summary>
        private static string GetZeros(int zeroCount)
        {
            if (zeroCount < 0)
            {
                zeroCount = Math.Abs(zeroCount);
            }
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < zeroCount; i++)
            {
                sb.Append("0");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Decides whether a folder is skipped by name, compared case-insensitively. Suggested
        /// Contacts is always skipped, and Drafts only when ignoreDraftsFolder is set. Any
        /// exception, such as a null name, is logged and the folder is not ignored.
        /// </summary>
        private static bool IgnoreFolder(string folderName)
        {
            try
            {
                if (folderName.ToUpper() == "SUGGESTED CONTACTS")
                {
                    WriteLogEntry(logFilePath, "Folder ignored.", folderName, 0);
                    return true;
                }
                if (!ignoreDraftsFolder) return false;
                if (folderName.ToUpper() == "DRAFTS")
                {
                    WriteLogEntry(logFilePath, "Folder ignored due to configuration.", folderName, 0);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking for ignored folder.", ex.Message, 0);
                return false;
            }
        }

        /// <summary>
        /// Exit-time handler that stamps processEnd and the run length, then writes the tracking,
        /// MIF and status outputs unless autoDeploy is set. With autoDeploy set, only the
        /// timestamps, the two-second wait and the exit remain.
        /// </summary>
        static void OnProcessExit(object sender, EventArgs e)
        {
            try
            {
                //---Added to format string to SCCM compliant
                DateTime dt = DateTime.Now.ToUniversalTime();
                // processEnd is UTC in the layout yyyyMMddHHmmss.000000+*** with each part
                // zero-padded, the same layout FormatSCCMDateTimeString builds.
                processEnd = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second) + ".000000+***";
                // Stores the whole minutes since status.Start, rounded; for example, 90.6 minutes
                // is stored as 91.
                lastProcessRunTimeTotalMinutes = Math.Round((DateTime.Now - status.Start).TotalMinutes).ToString();

                if (!autoDeploy)
                {
                    // The registry PST track and both error-tracking outputs are written first, so
                    // the MIF written next reflects the final status, as the comment below notes.
                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                    WriteErrorTracking(); //---This is written when program exits due to status change
                    WriteNOIDMIFErrorTracking(); //---This is written when program exits due to status change
                }

                //---Write the NO ID Managed mif file after status is accurate for failed state
                if (!autoDeploy) WriteNOIDMIF();

                if (!autoDeploy) WriteNOIDMIFPSTs(); //---Write the NOID MIF results instead of Configuration Manager (When Selected)

                //---Write the current OBRARO Status
                if (!autoDeploy) WriteOBRAROCopyStatus();

                //---Summarize and write the current ReLocate Status
                if (!autoDeploy) WriteCurrentRelocateStatus();

                if (!autoDeploy) WriteAddins();
                if (!autoDeploy) WriteIssues();
                if (!autoDeploy) WriteNOIDMIFNewOutlookIssues();
                if (!autoDeploy) WriteCustomForms();

                // The pause comes before the final log entry and Application.Exit. An exception
                // anywhere above skips the remaining writers and the exit call.
                System.Threading.Thread.Sleep(2000);
                WriteLogEntry(logFilePath, "Process exited.", "", 0);
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error on process exit.", ex.Message, 4);
            }
        }

        /// <summary>
        /// Adds a reason to a " &amp; "-joined list unless the list already contains it as a
        /// substring: an empty list plus A gives A, and A plus B gives A &amp; B. A null list ends
        /// in the catch and is returned as null after logging.
        /// </summary>
        static string ExcludedText(string current, string addText)
        {
            try
            {
                if (current.Contains(addText)) return current;

                if (current == "") current = addText;
                else { current = current + " & " + addText; }
                // A list that already began with the separator loses it here.
                if (current.Substring(0, 3) == " & ") current = current.Remove(0, 3);

                return current;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error updating excluded text.", ex.Message, 9);
                return current;
            }
        }

        /// <summary>
        /// Follows the same joining rules as ExcludedText, applied to add-in reason text, with its
        /// own log message on failure.
        /// </summary>
        static string AddInReasonText(string current, string addText)
        {
            try
            {
                if (current.Contains(addText)) return current;

                if (current == "") current = addText;
                else { current = current + " & " + addText; }
                if (current.Substring(0, 3) == " & ") current = current.Remove(0, 3);

                return current;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error updating addin reason text.", ex.Message, 9);
                return current;
            }
        }


        /// <summary>
        /// Removes a reason from a " &amp; "-joined list, preferring the form with a leading
        /// separator so the neighbours stay joined. Removing B from A &amp; B gives A. Removing A
        /// leaves " &amp; B", whose leading separator is stripped to give B. Replace removes every
        /// occurrence, and a list without the reason comes back unchanged.
        /// </summary>
        static string RemoveExcludedText(string current, string removeText)
        {
            try
            {
                if (!current.Contains(removeText)) return current;
                if (current.Contains(" & " + removeText))
                {
                    current = current.Replace(" & " + removeText, "");
                }
                else
                {
                    current = current.Replace(removeText, "");
                }
                if (current.StartsWith(" & ")) current = current.Remove(0, 3);

                return current;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error updating excluded text.", ex.Message, 9);
                return current;
            }
        }
        /// <summary>
        /// Rewrites the CSV of tracked PSTs, named computer.loggedInUser.PSTList.csv in
        /// statusMessagePath. Nothing is written when the path is shorter than two characters or no
        /// PSTs are tracked, so an existing CSV is then left as it was.
        /// </summary>
        public static bool CSVTrackingReport()
        {
            try
            {
                CheckFSFolder(statusMessagePath);
                string pstListCsvPath = statusMessagePath + "\\" + computer + "." + loggedInUser + ".PSTList.csv";

                //---Write the file to the export directory
                if (statusMessagePath.Length >= 2)
                {
                    if (pstTrack.obraroTrackPSTs.Count > 0)
                    {
                        // The header call deletes the old file first, so each report holds only
                        // the current list.
                        WritePSTData("Header", "", pstListCsvPath);
                        foreach (OBRARO_PST_Track trackedPST in pstTrack.obraroTrackPSTs)
                        {
                            // Later checks overwrite earlier ones, so the status ranks Deleted,
                            // then Disconnected, Processed, Excluded and Not Started. For example,
                            // a PST that is both excluded and processed reports Processed By PST
                            // Migrator.
                            string stat = "Not Started";
                            if (trackedPST.Excluded) stat = "Excluded by " + trackedPST.ExcludedBy;
                            if (trackedPST.Processed) stat = "Processed By PST Migrator";
                            if (trackedPST.Disconnected) stat = "Disconnected By PST Migrator";
                            if (trackedPST.Deleted) stat = "Deleted By PST Migrator";
                            // Fields follow the header's column order and are joined with a comma
                            // and a space, without quoting.
                            string line = trackedPST.Path + ", " + stat + ", " + trackedPST.ConnectionType + ", " + trackedPST.MatchedEmail + ", " + trackedPST.LastFileSize.ToString() + ", " + trackedPST.FileTimeStamp.ToString() + ", " + trackedPST.Notes;
                            WritePSTData("Data", line, pstListCsvPath);
                        }
                    }
                    else
                    {
                        WriteLogEntry(logFilePath, "PSTTracking writing skipped due to list count being 0.", "", 0);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error creating PST tracking report.", ex.Message, 8);
            }
            return false;
        }

        /// <summary>
        /// Writes one line to reportPath. The message Header deletes the file and writes the column
        /// names; any other message appends data as given. Paths shorter than four characters are
        /// ignored, and AppendText creates the file when it is missing.
        /// </summary>
        public static bool WritePSTData(string message, string data, string reportPath)
        {
            try
            {
                if (reportPath.Length >= 4)
                {
                    if (message == "Header")
                    {
                        File.Delete(reportPath);
                    }
                    using (StreamWriter sw = File.AppendText(reportPath))
                    {
                        if (message == "Header")
                        {
                            sw.WriteLine("PST Path, Last Status, Discovered Connection Type, Matched Email, File Size (Bytes), Last Modified Timestamp, Notes");
                        }
                        else
                        {
                            sw.WriteLine(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing PST tracking data.", ex.Message, 8);
            }
            return false;
        }

        /// <summary>
        /// Applies the configured archive period, retention tag ID and retention flags to an
        /// Outlook folder through its PropertyAccessor, skipping the write when all three already
        /// match. Tagging runs only when enabled, with a non-null policy ID and non-zero flags.
        /// </summary>
        public static bool SetRetentionTags(MAPIFolder folder)
        {
            bool matchExisting = false;
            try
            {
                if (tagPSTImportFolderWithPolicy && retentionTagPolicyID != null && retentionFlags != 0)
                {
                    //---Added to check for existing tags and only set if not set
                    PropertyAccessor propertyAccessor = folder.PropertyAccessor;
                    // Any read failure, such as a property not yet set on the folder, counts as no
                    // match, so the folder is then tagged.
                    try
                    {
                        //---Get the Archive Period
                        string currentArchivePeriod = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x301E0003").ToString();
                        //---Get the Tag ID
                        string currentTagID = propertyAccessor.BinaryToString(propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x30180102"));
                        //---Get the Retention Flags
                        string currentRetentionFlags = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x301D0003").ToString();
                        // All three values are compared as strings: the tag ID through
                        // BinaryToString, the period and flags through ToString.
                        if (currentArchivePeriod == archivePeriod.ToString() && currentTagID == retentionTagPolicyID && currentRetentionFlags == retentionFlags.ToString())
                        {
                            matchExisting = true;
                        }
                    }
                    catch
                    {
                        matchExisting = false;
                    }

                    if (!matchExisting)
                    {
                        try
                        {
                            WriteLogEntry(logFilePath, "Setting retention tags for PST File Name.", folder.Name, 0);
                            propertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x301E0003", archivePeriod);
                            // The tag ID is stored as binary through StringToBinary, matching the
                            // BinaryToString form used in the comparison.
                            propertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x30180102", propertyAccessor.StringToBinary(retentionTagPolicyID));
                            propertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x301D0003", retentionFlags);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error setting retention tags.", ex.Message, 6);
                        }
                    }

                    // The values are read back and logged whether or not a write happened, so the
                    // log shows the folder's final state.
                    try
                    {
                        //---Check the values on the folder to verify retest results
                        WriteLogEntry(logFilePath, "Retention Archive Period", propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x301E0003").ToString(), 0);
                        WriteLogEntry(logFilePath, "Retention Archive Tag", propertyAccessor.BinaryToString(propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x30180102")), 0);
                        WriteLogEntry(logFilePath, "Retention Flag", propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x301D0003").ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error retrieving retention settings.", ex.Message, 6);
                    }

                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error in retention tagging.", ex.Message, 4);
            }
            return false;
        }
        /// <summary>
        /// Marks detached PSTs whose ownership check fails as excluded with the reason Ownership
        /// Not Matched, and only when verifyOwnerDisconnected is set. Only PSTs that are not
        /// processed, deleted or connected, and whose connection type is not Connected in any
        /// letter case, are checked.
        /// </summary>
        public static bool CheckDisconnectedOwners()
        {
            try
            {
                if (verifyOwnerDisconnected)
                {
                    WriteLogEntry(logFilePath, "Checking detached PSTs for ownership.", "", 0);
                    foreach (OBRARO_PST_Track trackedPST in pstTrack.obraroTrackPSTs.Where(d => !d.Processed && !d.Deleted && !d.Connected && d.ConnectionType.ToUpper() != "Connected".ToUpper()))
                    {
                        if (!trackedPST.Processed && !CheckOwnerDisconnected(trackedPST))
                        {
                            // The exclusion is set on the entry CurrentTracking returns for the
                            // path, with the reason appended to the iterated PST's ExcludedBy
                            // text.
                            OBRARO_PST_Track track = CurrentTracking(trackedPST.Path);
                            track.Excluded = true;
                            track.ExcludedBy = ExcludedText(trackedPST.ExcludedBy, "Ownership Not Matched");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking found PST owners.", ex.Message, 8);
            }
            return false;
        }

        /// <summary>
        /// Lets configured supersede paths override soft exclusions on detached PSTs. Candidates
        /// skip hard reasons such as duplicates, network or OneDrive locations, name rules, missing
        /// files and read or open errors. Of those left, only PSTs carrying an ownership,
        /// addressing or too-old timestamp reason are considered.
        /// </summary>
        public static bool CheckSupersedePath()
        {
            try
            {
                if (supersedeDetachedChecks)
                {
                    WriteLogEntry(logFilePath, "Checking detached PSTs for superseded paths.", "", 0);
                    foreach (OBRARO_PST_Track trackedPST in pstTrack.obraroTrackPSTs.Where(d => !d.Processed && !d.Deleted && !d.Connected && d.ConnectionType.ToUpper() != "Connected".ToUpper() && !d.ExcludedBy.Contains("ModifiedTimeStamp too new") && !d.ExcludedBy.Contains("Duplicate found") && !d.ExcludedBy.Contains("VPN Network Drive") && !d.ExcludedBy.Contains("Network PST") && !d.ExcludedBy.Contains("OneDrive Not Scannable") && !d.ExcludedBy.Contains("PST Name") && !d.ExcludedBy.Contains("Could not find file") && !d.ExcludedBy.Contains("Read Items Error") && !d.ExcludedBy.Contains("PST Open Error")))
                    {
                        if (trackedPST.ExcludedBy.Contains("Addressing not found") | trackedPST.ExcludedBy.Contains("Ownership Not Matched") | trackedPST.ExcludedBy.Contains("Ownership Verify Failure") | trackedPST.ExcludedBy.Contains("ModifiedTimeStamp too old"))
                        {
                            // The path goes through FixPath before ContainsPath checks it against
                            // supersedePaths.
                            if (ContainsPath(FixPath(trackedPST.Path), supersedePaths))
                            {
                                OBRARO_PST_Track track = CurrentTracking(trackedPST.Path);
                                // OverrideExclusions is set whether or not other reasons remain
                                // after the removals below.
                                track.OverrideExclusions = true;

                                // Each removal reads trackedPST.ExcludedBy and stores the result
                                // into track.ExcludedBy. The four removals therefore build on each
                                // other only when CurrentTracking returns the same object as
                                // trackedPST.
                                track.ExcludedBy = RemoveExcludedText(trackedPST.ExcludedBy, "Ownership Not Matched");
                                track.ExcludedBy = RemoveExcludedText(trackedPST.ExcludedBy, "Addressing not found");
                                track.ExcludedBy = RemoveExcludedText(trackedPST.ExcludedBy, "Ownership Verify Failure");
                                track.ExcludedBy = RemoveExcludedText(trackedPST.ExcludedBy, "ModifiedTimeStamp too old");

                                // When under two characters remain once spaces are removed, the
                                // PST is no longer excluded. For example, Ownership Not Matched &
                                // ModifiedTimeStamp too old first becomes ModifiedTimeStamp too
                                // old, then empty, and is cleared.
                                if (trackedPST.ExcludedBy.Replace(" ", "").Length < 2)
                                {
                                    track.Excluded = false;
                                    track.ExcludedBy = "";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking supersede paths.", ex.Message, 8);
            }
            return false;
        }

        /// <summary>
        /// Tries ScanPST on detached PSTs when autoRepair is set. Candidates skip the hard reasons
        /// of CheckSupersedePath except read and open errors, and also skip too-old timestamps. A
        /// candidate is repaired when it shows a read or open error or an ownership verify failure,
        /// was not readable while disconnected, or is flagged as likely corrupted.
        /// </summary>
        public static bool CheckRepairPSTs()
        {
            try
            {
                if (autoRepair)
                {
                    WriteLogEntry(logFilePath, "Checking detached PSTs for automatic repair.  PSTs excluded for reasons other than corruption errors will not be evaluated.", "", 0);
                    foreach (OBRARO_PST_Track trackedPST in pstTrack.obraroTrackPSTs.Where(d => !d.Processed && !d.Deleted && !d.Connected && d.ConnectionType.ToUpper() != "Connected".ToUpper() && !d.ExcludedBy.Contains("ModifiedTimeStamp too new") && !d.ExcludedBy.Contains("Duplicate found") && !d.ExcludedBy.Contains("VPN Network Drive") && !d.ExcludedBy.Contains("Network PST") && !d.ExcludedBy.Contains("OneDrive Not Scannable") && !d.ExcludedBy.Contains("PST Name") && !d.ExcludedBy.Contains("Could not find file")  && !d.ExcludedBy.Contains("ModifiedTimeStamp too old")))
                    {
                        if (trackedPST.ExcludedBy.Contains("Read Items Error") | trackedPST.ExcludedBy.Contains("PST Open Error") | trackedPST.ExcludedBy.Contains("Ownership Verify Failure") | !trackedPST.DisconnectReadable | trackedPST.LikelyCorrupted)
                        {
                            OBRARO_PST_Track track = CurrentTracking(trackedPST.Path);
                            // The tracked timestamp is captured before relocation or repair and
                            // written back afterwards in both outcomes, so a repair leaves the
                            // file's last-write time at the tracked value.
                            DateTime priorFileTimeStamp = track.FileTimeStamp;
                            // A network PST is first relocated, with RelocatePST taking the entry
                            // by reference. Repair runs only if the path is no longer a network
                            // path afterwards.
                            if (IsNetworkPath(track.Path.ToUpper()))
                            {
                                WriteLogEntry(logFilePath, "Attempting relocate of PST.", track.Path, 0);
                                RelocatePST(ref track);
                            }
                            if (!IsNetworkPath(track.Path.ToUpper()))
                            {
                                string repairResult = "";
                                bool hadIssues = true;
                                WriteLogEntry(logFilePath, "Attempting repair of PST.", track.Path, 0);
                                // ScanPST gets the executable path, the scanPSTBackup setting, a
                                // .bak path beside the PST and the rescan count. repairResult and
                                // hadIssues come back by reference.
                                bool repairSuccess = ScanPST(track.Path, status.ScanPSTPath, track.FileName(), scanPSTBackup, Path.ChangeExtension(track.Path, ".bak"), true, ref repairResult, scanPSTRescanCount, ref hadIssues);
                                track.RepairAttempted = true;

                                // Any reported issue counts as failure even when ScanPST returned
                                // true, and in that case the ScanPST Failed reason is added.
                                if (!repairSuccess | hadIssues)
                                {
                                    WriteLogEntry(logFilePath, "ScanPST appears to have failed.", track.Path, 0);
                                    track.ExcludedBy = ExcludedText(track.ExcludedBy, "ScanPST Failed");
                                    track.RepairSuccessful = false;
                                    WriteLogEntry(logFilePath, "Setting file last modified back to time before repair.", track.Path, 0);
                                    File.SetLastWriteTime(track.Path, priorFileTimeStamp);
                                }
                                else
                                {
                                    WriteLogEntry(logFilePath, "ScanPST appears to be successful.", track.Path, 0);
                                    track.RepairSuccessful = true;
                                    track.ExcludedBy = RemoveExcludedText(track.ExcludedBy, "ScanPST Failed");
                                    WriteLogEntry(logFilePath, "Setting file last modified back to time before repair.", track.Path, 0);
                                    File.SetLastWriteTime(track.Path, priorFileTimeStamp);
                                    // After a successful repair, EvaluatePST is run again on the
                                    // entry by reference.
                                    EvaluatePST(ref track);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking PSTs for automatic repair.", ex.Message, 8);
            }
            return false;
        }

        /// <summary>
        /// Formats a time as UTC yyyyMMddHHmmss.000000+***. A year below 1000, shown by a leading
        /// 000, returns DateTime.MinValue in the same layout, 00010101000000.000000+***. Any
        /// exception returns an empty string.
        /// </summary>
        private static string FormatSCCMDateTimeString(DateTime dt)
        {
            try
            {
                DateTime t = dt.ToUniversalTime();
                string ret = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second) + ".000000+***";
                if (ret.Substring(0, 3) == "000")
                {
                    return DateTime.MinValue.ToString("yyyyMMddHHmmss.000000+***");
                }
                else
                {
                    return ret;
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Per-item pause that first applies run-time restrictions and the pause check. While
        /// hashItemSleep still equals its default and check-for-existing is on, it sleeps
        /// hashItemSleep once and then sets it to 0. Unless the default is itself 0, later calls
        /// then take the size-based branch.
        /// </summary>
        private static bool ItemSleep()
        {
            try
            {
                if (restrictRunTimes) RestrictRunTimeDelay();
                CheckPause();
                if (hashItemSleep == hashItemSleepDefault)
                {
                    if (tempCheckForExisting || checkForExisting.ToUpper() == "YES")
                    {
                        System.Threading.Thread.Sleep(hashItemSleep);
                        hashItemSleep = 0;
                    }
                    else
                    {
                        if (currentMessageSize > 0)
                        {
                            // Sleep time is the item's transfer time at desiredBandwidthKbps:
                            // bytes * 8 / (kbps * 1024) * 1000 ms. For 1,048,576 bytes at 1024
                            // kbps, this is 8,388,608 / 1,048,576 = 8 s, or 8000 ms. It is used
                            // only when it exceeds itemSleep.
                            int newSleep = int.Parse(Math.Round((currentMessageSize * 8) / (desiredBandwidthKbps * 1024) * 1000, 0).ToString());
                            if (newSleep > itemSleep)
                            {
                                if (itemDebug) WriteLogEntry(logFilePath, "Timeout changed due to message size.", newSleep.ToString() + " ms", 0);
                                System.Threading.Thread.Sleep(newSleep);
                            }
                            else System.Threading.Thread.Sleep(itemSleep);
                        }
                        else System.Threading.Thread.Sleep(itemSleep);
                    }
                }
                else
                {
                    // The same size-based rule applies once the one-time hash sleep no longer
                    // matches its default.
                    if (currentMessageSize > 0)
                    {
                        int newSleep = int.Parse(Math.Round((currentMessageSize * 8) / (desiredBandwidthKbps * 1024) * 1000, 0).ToString());
                        if (newSleep > itemSleep)
                        {
                            if (itemDebug) WriteLogEntry(logFilePath, "Timeout changed due to message size.", newSleep.ToString() + " ms", 0);
                            System.Threading.Thread.Sleep(newSleep);
                        }
                        else System.Threading.Thread.Sleep(itemSleep);
                    } else System.Threading.Thread.Sleep(itemSleep);

                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error calculating and setting item sleep.", ex.Message, 8);
                // A failed calculation, such as a zero bandwidth or a result too large for int,
                // still sleeps itemSleep, so the pause is never skipped.
                System.Threading.Thread.Sleep(itemSleep);
            }
            return false;
        }

        /// <summary>
        /// Returns the Value text of the attribute whose name line matches mifAttributeText, which
        /// is used as a regular expression. The group is split at the first match, cut at the
        /// closing quote before End Attribute, and the part after Value = " is returned. For Name =
        /// "ErrorLevel" with Value = "3", this gives 3. No match, or a malformed attribute after
        /// logging, returns an empty string.
        /// </summary>
        private static string GetAttributeValueFromMIFGroup(string mifText, string mifAttributeText)
        {
            string retStr = "";
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(mifText, mifAttributeText))
                {
                    retStr = System.Text.RegularExpressions.Regex.Split(System.Text.RegularExpressions.Regex.Split(System.Text.RegularExpressions.Regex.Split(mifText, mifAttributeText)[1], "\"\r\nEnd Attribute")[0], "Value = \"")[1];
                }

                return retStr;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error getting attbribute value from SCCM mif.", ex.Message, 8);
                return "";
            }
        }

        /// <summary>
        /// Returns the group ID written just before mifClass: the text before the first class match
        /// is split on ID = and the part after its first occurrence is parsed. With mifClass
        /// starting at the line break, a group ending its header in ID = 7 just before the class
        /// line gives 7. No match or an unparsable ID returns 0, which callers treat as no ID.
        /// </summary>
        private static int GetGroupNumberFromMIFGroup(string mifText, string mifClass)
        {
            int retInt = 0;
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(mifText, mifClass))
                {
                    retInt = Int32.Parse(System.Text.RegularExpressions.Regex.Split(System.Text.RegularExpressions.Regex.Split(mifText, mifClass)[0], "ID = ")[1]);
                }
                return retInt;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error getting group number from SCCM mif.", ex.Message, 8);
                return 0;
            }
        }

    }
}
