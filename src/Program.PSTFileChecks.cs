/*
 * Helpers for a tool that tracks Outlook PST files. Robocopy and scanpst run as hidden child
 * processes, and their output and exit codes feed the log and the results that callers get back.
 * The helpers also wait for a folder to appear, detect a VPN or a network path and mark tracked
 * PSTs as excluded, and turn mapped drive letters into remote paths. Other helpers recycle small
 * PSTs, re-evaluate tracked records, drop records that reach one physical file by two paths, and
 * record New Outlook readiness issues. Everything shares the static fields of Program, such as
 * pstTrack, status, vpnFound and the configuration flags. Most methods catch their own exceptions,
 * log them, and return a fallback value instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Configuration = System.Configuration;

using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using Microsoft.VisualBasic.FileIO;
using SearchOption = System.IO.SearchOption;
using System.Management;

namespace PST_Mover_for_Outlook
{
    partial class Program
    {
        /*
        Exit Codes Exit codes are defined as follows :
        	
        0 No files were copied. No failure was met. No files were mismatched. The files already exist in the destination directory; therefore the copy operation was skipped.
        1 All files were copied successfully.
        2 There are some additional files in the destination directory that are not present in the source directory. No files were copied.
        3 Some files were copied. Additional files were present. No failure was met.
        5 Some files were copied. Some files were mismatched. No failure was met.
        6 Additional files and mismatched files exist. No files were copied and no failures were met. This means that the files already exist in the destination directory
        7 Files were copied, a file mismatch was present, and additional files were present.
        101 and up Copy process was not successful
        100's plus Is this above 100 and up were not succesfull    
        */
        public static bool RoboPST(string srcPath, string dstPath, string fileName, ref int exitCode, bool move)
        {
            // Runs robocopy for a single file name from srcPath to dstPath and waits for it to
            // finish. The exit code comes back through the ref parameter, and 99 means no usable
            // result.
            try
            {
                // 99 is the "no result" marker. It stays in place if starting the process throws,
                // and the "100%" check below sets it again.
                exitCode = 99;

                #region New Way
                // The arguments are source folder, destination folder, file name and then the
                // configured options, each path in quotes. For example, src "C:\A", dst "D:\B" and
                // "x.pst" give ` "C:\A " "D:\B " "x.pst" ` followed by roboCopyOptions.
                string roboCommand = " \"" + srcPath + " \" \"" + dstPath + " \" \"" + fileName + "\" " + roboCopyOptions;
                if (rcLimitBandwidth)
                {
                    // Robocopy's /IPG adds an inter-packet gap, in milliseconds, between blocks to
                    // limit bandwidth. rcIPG is passed through as it is.
                    roboCommand = roboCommand + " /IPG:" + rcIPG.ToString();
                }

                if (itemDebug)
                {
                    WriteLogEntry(logFilePath, "Robocopy command line.", roboCommand, 0);
                }

                // /MOV is added after the debug log entry, so the logged command line does not
                // include it.
                if (move) { roboCommand = roboCommand + " /MOV"; }

                // Turning off shell execute is required to redirect output. No console window is
                // shown.
                ProcessStartInfo procRobocopy = new ProcessStartInfo
                {
                    FileName = "robocopy.exe",
                    Arguments = roboCommand,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                Process process = new Process();
                process.StartInfo = procRobocopy;
                process.Start();
                // Both redirected streams are read to the end before WaitForExit. Draining the
                // pipes keeps the child from blocking on a full output buffer.
                string notificationOutput = process.StandardOutput.ReadToEnd();
                string notificationError = process.StandardError.ReadToEnd();
                if (itemDebug)
                {
                    WriteLogEntry(logFilePath, "Finished Notification Output.", notificationOutput, 0);
                    WriteLogEntry(logFilePath, "Finished Notification Errors.", notificationError, 0);
                }
                process.WaitForExit();
                exitCode = process.ExitCode;

                while (exitCode == 99)
                {
                    if (itemDebug) { WriteLogEntry(logFilePath, "Exit Code", process.ExitCode.ToString(), 0); }
                    exitCode = process.ExitCode;
                    Thread.Sleep(10000);

                }

                if (itemDebug)
                {
                    WriteLogEntry(logFilePath, "Exit Code", process.ExitCode.ToString(), 0);
                }
                process.Dispose();

                // A completed copy is recognised by "100%" in the captured output. Without it, the
                // exit code is replaced by 99 even if robocopy reported success.
                if (notificationOutput.Contains("100%"))
                {
                    if (itemDebug) { WriteLogEntry(logFilePath, "Robocopy contains 100%", "", 0); }
                }
                else
                {
                    WriteLogEntry(logFilePath, "Error - robocopy output does not contain 100%.  Process may have been terminated.", "", 0);
                    exitCode = 99;
                }
                #endregion
                // The method returns true here and also from the catch, so callers have to judge
                // the outcome from exitCode.
                return true;
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error robocopying files.", e.Message, 5);
                return true;
            }
        }

        //5.0 New function
        public static bool CheckFolderDelay(string path)
        {
            // Returns true as soon as the directory exists. Otherwise it polls for up to
            // checkFolderRetryMin minutes and shows a waiting message in runStatus, which it puts
            // back before returning.
            try
            {
                //5.2.1 Code improvement
                string lastRunStatus = runStatus;


                #region Check directory if available else wait
                if (Directory.Exists(path))
                {
                    return true;
                }
                else
                {
                    
                    WriteLogEntry(logFilePath, "Folder does not exist.", path, 7);

                    // When the retry window is zero or negative, the method logs the missing
                    // folder and returns false without waiting.
                    if (checkFolderRetryMin > 0)
                    {
                        WriteLogEntry(logFilePath, "Retrying folder path for " + checkFolderRetryMin.ToString() + " minutes.", path, 7);
                        
                        //5.2.1 Status message added
                        runStatus = "Waiting for available path.  Connect VPN to search network paths.";

                        // The loop wakes every 5 seconds but tests the folder only after
                        // checkFolderDelayMin minutes have passed since the last test. For
                        // example, a retry of 10 and a delay of 2 test roughly every two minutes
                        // until ten minutes have passed.
                        DateTime dtRetryStart = DateTime.Now;
                        DateTime dtNextCheck = DateTime.Now;
                        while (DateTime.Now < dtRetryStart.AddMinutes(checkFolderRetryMin))
                        {
                            // CheckPause is called on each 5-second tick, including the ticks
                            // where the folder is not tested.
                            CheckPause();

                            Thread.Sleep(5000);
                            if (DateTime.Now > dtNextCheck.AddMinutes(checkFolderDelayMin))
                            {
                                
                                if (Directory.Exists(path))
                                {
                                    //5.2.1 return status to last status
                                    runStatus = lastRunStatus;
                                    return true;
                                }
                                else
                                {
                                    // The next test is timed from this failed check, not from the
                                    // start of the retry window.
                                    dtNextCheck = DateTime.Now;
                                }
                            }
                        }

                        WriteLogEntry(logFilePath, "File system scan retry check exceeded.  Folder is not accessible.  Process will continue.", path, 7);
                    }
                }
                #endregion

                //5.2.1 return status to last status
                runStatus = lastRunStatus;
                // A folder that is still missing after the window, or was never retried, gives
                // false, and the caller carries on without it.
                return false;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error accessing folder.", ex.Message, 7);
                return false;
            }
        }

        /// <summary>
        /// Paths that start with a slash or backslash, such as UNC paths, count as network paths.
        /// Any other path is judged by the drive type of its root. An exception also gives true, so
        /// a path that cannot be checked is treated as a network path.
        /// </summary>
        public static bool IsNetworkPath(string path)
        {
            try
            {
                if (!path.StartsWith("/") && !path.StartsWith("\\"))
                {
                    // For "Z:\Mail\a.pst" the root is "Z:\". The result is true only if Windows
                    // reports that drive as DriveType.Network.
                    DriveInfo di = new DriveInfo(Path.GetPathRoot(path));
                    return (di.DriveType == DriveType.Network);
                }
                else
                {
                    return true;
                }
            }
            catch(Exception ex)
            {
                WriteLogEntry(logFilePath, "Error checking if path is network drive.", ex.Message, 7);
                return true;
            }
        }

        //5.0 new function
        public static bool DetectVPN(string descriptionSearch)
        {
            // Decides whether a VPN-like connection is up. It looks first at the interface type
            // and then at a description search text, where several terms are separated by "|".
            try
            {
                // Once vpnFound is true, the method returns true without enumerating again.
                // Callers that assign its result back to vpnFound therefore keep it true for the
                // rest of the run.
                if (!vpnFound)
                {

                    //5.2 Optimization
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
                        {
                            // Only interfaces that are operationally Up are considered.
                            if (netInterface.OperationalStatus == OperationalStatus.Up)
                            {
                                // PPP, tunnel, SLIP and Unknown interface types count as a VPN
                                // whatever their description.
                                if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Ppp ||
                                    netInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel ||
                                    netInterface.NetworkInterfaceType == NetworkInterfaceType.Slip ||
                                    (netInterface.NetworkInterfaceType == NetworkInterfaceType.Unknown &&
                                    netInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                                {

                                    WriteLogEntry(logFilePath, "VPN connection found.", netInterface.Description, 0);
                                    return true;
                                }
                                else
                                {

                                    // For other interface types, the description is searched only
                                    // when the search text is longer than 2 characters. The match
                                    // is a case-insensitive substring test.
                                    if (descriptionSearch.Length > 2)
                                    {
                                        if (Regex.IsMatch(descriptionSearch, Regex.Escape("|")))
                                        {
                                            // The search text "abc|xy" becomes the terms "abc" and
                                            // "xy". Either one found in the description counts as
                                            // a match.
                                            string[] descSearchVals = Regex.Split(descriptionSearch, Regex.Escape("|"));
                                            foreach (string val in descSearchVals)
                                            {
                                                // Terms of one character or less, including the
                                                // empty pieces left by "||" or by a "|" at either
                                                // end, are skipped.
                                                if (val.Length > 1)
                                                {
                                                    if (netInterface.Description.ToUpper().Contains(val.ToUpper()))
                                                    {
                                                        WriteLogEntry(logFilePath, "VPN connection found.", netInterface.Description, 0);
                                                        return true;
                                                    }
                                                }
                                            }

                                        }
                                        else
                                        {
                                            if (netInterface.Description.ToUpper().Contains(descriptionSearch.ToUpper()))
                                            {
                                                WriteLogEntry(logFilePath, "VPN connection found.", netInterface.Description, 0);
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // No network available, or no interface matched, gives false. An error also
                    // gives false.
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error checking if VPN is connected.", e.Message, 7);
                return false;
            }
        }

        //5.0 New function
        public static bool VPNExclusions()
        {
            // When ignoreNetworkAttachVPN is set, it refreshes vpnFound. If a VPN is up, every
            // tracked PST that is neither excluded nor processed and sits on a network path is
            // marked as excluded for the reason "VPN Network Drive".
            try
            {
                //Added in v1.6.1
                if (ignoreNetworkAttachVPN)
                {
                    //5.0 changed variable passing
                    vpnFound = DetectVPN(vpnDescriptionSearch);

                    if (vpnFound)
                    {
                        // Records that are already excluded or processed are left alone, so their
                        // ExcludedBy text does not get this reason added again.
                        foreach (OBRARO_PST_Track d in pstTrack.obraroTrackPSTs.Where(p => p.Excluded == false && p.Processed == false))
                        {
                            if (IsNetworkPath(d.Path))
                            {
                                //5.0 Changed to variable passing
                                d.Excluded = true;
                                d.ExcludedBy = ExcludedText(d.ExcludedBy, "VPN Network Drive");
                            }
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error updating VPN network drive exclusions.", e.Message, 8);
                return false;
            }

            // Both this path and the catch return false. The result of the method lies in the
            // changes it makes to vpnFound and to the track records.
            return false;
        }

        /// <summary>
        /// Resolves a mapped drive letter to its remote name. For example, "Z:\Data\a.pst" with Z:
        /// mapped to "\\srv\share" becomes "\\srv\share\Data\a.pst". Paths that are not mapped, and
        /// any error, return the input unchanged.
        /// </summary>
        private static string GetRealPath(string srcPath)
        {
            #region Convert Mapped paths
            try
            {
                // 512 characters of buffer are passed to WNetGetConnection together with that
                // size, by reference.
                StringBuilder sb = new StringBuilder(512);
                int size = sb.Capacity;


                //make sure has drive letter and colon
                if (srcPath.Length > 2)
                {
                    // Only a form of letter, colon and at least one more character is tried, so
                    // UNC and relative paths skip the lookup.
                    if (srcPath[1] == ':')
                    {
                        char c = srcPath[0];
                        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                        {
                            // the path is at least driveletter: and something, so it can
                            // possibly be a mapped drive
                            string driveletter = srcPath.Substring(0, 2);
                            // WNetGetConnection returns 0 when the drive letter is a network
                            // connection and fills sb with its remote name.
                            if (WNetGetConnection(driveletter, sb, ref size) == 0)
                            {
                                DirectoryInfo di = new DirectoryInfo(srcPath);
                                // rest is the full path without its root. "Z:\Data\a.pst" has the
                                // root "Z:\" (3 characters), which leaves "Data\a.pst".
                                string rest = Path.GetFullPath(srcPath).Substring(
                                    Path.GetPathRoot(srcPath).Length);
                                return Path.Combine(sb.ToString().TrimEnd(), rest);
                            }
                        }
                    }
                }
                return srcPath;
            }
            catch(Exception e)
            {
                WriteLogEntry(logFilePath, "Error getting real path.", e.Message, 9);
                return srcPath;
            }
            #endregion
        }

        //5.0 New Function
        private static void RecycleFile(string filePath, string localTemp, ref OBRARO_PST_Track tPST)
        {
            // Sends a tracked PST to the Recycle Bin once and stamps Deleted and DeleteTimeStamp.
            // A record that is already marked as deleted is skipped.
            try
            {
                if (!tPST.Deleted)
                {
                    WriteLogEntry(logFilePath, "Recycling file.", filePath, 0);

                    //5.2.1 Updated to correct move and copy and delete
                    if (!IsNetworkPath(tPST.Path))
                    {
                        // A local file is first moved into localTemp under its own file name and
                        // recycled from there. If the recycle step throws after the move, the file
                        // stays in localTemp and Deleted stays false.
                        System.IO.File.Move(tPST.Path, localTemp + @"\" + tPST.FileName());
                        FileSystem.DeleteFile(localTemp + @"\" + tPST.FileName(), UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                        tPST.Deleted = true;
                        tPST.DeleteTimeStamp = DateTime.Now;
                    }
                    else
                    {
                        // A network file is recycled straight from filePath. The flags are set
                        // only after DeleteFile returns, so a failure leaves the record unchanged.
                        FileSystem.DeleteFile(filePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                        tPST.Deleted = true;
                        tPST.DeleteTimeStamp = DateTime.Now;
                    }
                }
                else
                {
                    if (itemDebug)
                    {
                        WriteLogEntry(logFilePath, "File not recycled because it is already deleted.", filePath, 0);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error recycling file.", e.Message, 7);
            }
        }

        //5.0 New function
        private static void RunInstantCleanup()
        {
            // When instantCleanup is on, it recycles tracked PSTs that still exist, match a size
            // rule and have not been written since the in-use protection cutoff.
            try
            {
                if (instantCleanup)
                {
                    CheckFSFolder(instantCleanupTempFolder);
                    // The temp folder must be local, because RecycleFile moves local PSTs into it
                    // before recycling. A network temp folder stops the whole cleanup.
                    if(!IsNetworkPath(instantCleanupTempFolder))
                    {
                        // Cutoff example: with inUseProtectionDays = 7, a file last written 3 days
                        // ago is skipped, and one written 10 days ago qualifies.
                        DateTime dtInUseProt = DateTime.Now.AddDays(-inUseProtectionDays);

                        foreach (OBRARO_PST_Track d in pstTrack.obraroTrackPSTs)
                        {
                            // The size and flag checks use the record returned by CurrentTracking
                            // for this path, and RecycleFile updates that record.
                            OBRARO_PST_Track tPST = CurrentTracking(d.Path);
                            System.IO.FileInfo fiTPST = new System.IO.FileInfo(tPST.Path);
                            if (fiTPST.Exists)
                            {
                                if (emptyPSTs)
                                {
                                    // With emptyPSTs on, a file qualifies only if both its first
                                    // and its last recorded size are exactly 271360 bytes.
                                    if (tPST.InitialFileSize == 271360 & tPST.LastFileSize == 271360)
                                    {
                                        //Check last write time to ensure process not running on PST.
                                        if (fiTPST.LastWriteTime <= dtInUseProt)
                                        {
                                            RecycleFile(tPST.Path, instantCleanupTempFolder, ref tPST);
                                        }
                                    }
                                }

                                // The integration-name rule runs only when the configured name
                                // text is longer than 5 characters. It allows sizes up to 271360
                                // rather than exactly that size.
                                if (integrationPSTNames.Length > 5)
                                {
                                    if (CheckIntegrationPSTNames(tPST.FileName()))
                                    {
                                        if (tPST.InitialFileSize <= 271360 & tPST.LastFileSize <= 271360)
                                        {
                                            //Check last write time to ensure process not running on PST.
                                            if (fiTPST.LastWriteTime <= dtInUseProt)
                                            {
                                                // Both rules can match the same file. The second
                                                // RecycleFile call then only logs, because Deleted
                                                // is already set.
                                                RecycleFile(tPST.Path, instantCleanupTempFolder, ref tPST);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        WriteLogEntry(logFilePath, "Instant Cleanup temp folder is a network path.  Instant Cleanup cannot continue.", instantCleanupTempFolder, 7);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error running instant cleanup.", e.Message, 7);
            }
        }

        //5.0 New function
        private static bool CheckIntegrationPSTNames(string fileName)
        {
            // Tells whether a file name matches one of the configured integration PST name
            // patterns. The patterns are regular expressions, matched without regard to case. The
            // result is always false while instantCleanup is off.
            try
            {

                if (instantCleanup)
                {
                    // When the split array exists, each of its entries is tried as a separate
                    // pattern. Otherwise the whole integrationPSTNames text is used as one
                    // pattern.
                    if (arrintegrationPSTNames != null)
                    {
                        foreach (string s in arrintegrationPSTNames)
                        {
                            if (Regex.IsMatch(fileName, s, RegexOptions.IgnoreCase))
                            {

                                // Patterns of 0 or 1 characters do not count even when they match.
                                // An empty pattern matches every name.
                                if (s.Length > 1)
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                    else
                    {
                        if (Regex.IsMatch(fileName, integrationPSTNames, RegexOptions.IgnoreCase))
                        {
                            return true;
                        }
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // Any exception, such as an invalid regular expression, is reported as no match.
                return false;
            }
        }

        /// <summary>
        /// Keeps the "Network PST" reason in line with the current setting and path. It adds the
        /// reason and sets Excluded for network paths while excludeNetworkPSTs is on. It removes
        /// the reason when the path is no longer on the network or the setting is off.
        /// </summary>
        private static void ExcludeNetworkPST(ref OBRARO_PST_Track tPST)
        {
            try
            {
                if (excludeNetworkPSTs)
                {
                    // The reason is added only once. A record that is already tagged goes to the
                    // removal check instead.
                    if (tPST.ExcludedBy.Contains("Network PST") == false)
                    {
                        if (IsNetworkPath(tPST.Path))
                        {
                            WriteLogEntry(logFilePath, "Excluding network PST.", tPST.Path, 0);
                            tPST.Excluded = true;
                            tPST.ExcludedBy = ExcludedText(tPST.ExcludedBy, "Network PST");
                        }
                    }
                    else
                    {
                        if (IsNetworkPath(tPST.Path) == false)
                        {
                            WriteLogEntry(logFilePath, "Removing network exclusion from PST.", tPST.Path, 0);
                            tPST.ExcludedBy = RemoveExcludedText(tPST.ExcludedBy, "Network PST");
                            // Once the reason is removed, fewer than 4 characters left in
                            // ExcludedBy counts as no remaining reason, and Excluded is cleared.
                            if (tPST.ExcludedBy.Length < 4)
                            {
                                tPST.Excluded = false;
                            }
                        }
                    }
                }
                else
                {
                    // With the setting off, any earlier "Network PST" tag is removed. Other
                    // exclusion reasons on the record stay as they are.
                    if (tPST.ExcludedBy.Contains("Network PST") == true)
                    {
                        WriteLogEntry(logFilePath, "Removing network exclusion from PST due to configuration.", tPST.Path, 0);
                        tPST.ExcludedBy = RemoveExcludedText(tPST.ExcludedBy, "Network PST");
                        if (tPST.ExcludedBy.Length < 4)
                        {
                            tPST.Excluded = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error excluding network file.", e.Message, 7);
            }
        }

        //5.0 New function to consolidate reading PSTs
        private static void EvaluatePSTs()
        {
            // Refreshes vpnFound and then re-evaluates every tracked PST that has not been
            // processed. It fills in missing user and computer, captures attributes and resets
            // transient exclusion reasons. Files that are not ignored by name and are old enough
            // are scanned for email addresses.
            try
            {
                if (itemDebug) { WriteLogEntry(logFilePath, "Checking for VPN.", "", 0); }
                // Assigning the result to vpnFound keeps the flag latched once a VPN has been
                // seen, because DetectVPN returns true right away while it is set.
                vpnFound = DetectVPN(vpnDescriptionSearch);
                if (itemDebug) { WriteLogEntry(logFilePath, "Finished VPN check.", "", 0); }


                WriteLogEntry(logFilePath, "Evaluating already discovered PSTs.", "", 0);
                foreach (OBRARO_PST_Track d in pstTrack.obraroTrackPSTs)
                {
                    // The work is done on the record returned by CurrentTracking for each path,
                    // not on the loop variable.
                    OBRARO_PST_Track tPST = CurrentTracking(d.Path);

                    if (!tPST.Processed)
                    {
                        // User and computer are filled in only when the stored user name has fewer
                        // than 2 characters, so an existing owner is kept.
                        if(tPST.LoggedInUser.Length < 2)
                        {
                            tPST.LoggedInUser = Program.loggedInUser;
                            tPST.Computer = Program.computer;
                        }

                        try
                        {
                            // If the file no longer exists, reading its attributes throws. The
                            // inner catch logs that and moves on to the next record.
                            System.IO.FileInfo fi = new System.IO.FileInfo(tPST.Path);
                            //5.2 Capture attributes
                            tPST.FAttributes = fi.Attributes;
                            tPST.SetAttributeList();

                            //5.3 Clean up inline exclusion list
                            tPST.ExcludedBy = RemoveExcludedText(tPST.ExcludedBy, "Addressing not found");
                            // Together with the line above, five transient reasons are removed on
                            // every pass, so a record keeps them only if something adds them again
                            // after this point.
                            tPST.ExcludedBy = RemoveExcludedText(tPST.ExcludedBy, "Read Items Error");
                            tPST.ExcludedBy = RemoveExcludedText(tPST.ExcludedBy, "PST Open Error");
                            tPST.ExcludedBy = RemoveExcludedText(tPST.ExcludedBy, "PST Name");
                            tPST.ExcludedBy = RemoveExcludedText(tPST.ExcludedBy, "Network PST");
                            // If fewer than 4 characters are left, no real reason remains.
                            // Excluded is cleared and ExcludedBy is reset to empty.
                            if (tPST.ExcludedBy.Length < 4)
                            {
                                tPST.Excluded = false;
                                tPST.ExcludedBy = "";
                            }

                            //5.3.1 Temp Fix for blanks
                            if (tPST.ConnectionType == "")
                            {
                                // A blank connection type is stored as "Disconnected".
                                tPST.ConnectionType = "Disconnected";
                            }

                            // CheckIgnorePSTFileNames returning false lets the file go on to be
                            // scanned.
                            if (!CheckIgnorePSTFileNames(fi.Name, ref tPST))
                            {
                                // Only files last written on or before ignoreNewerDate go to
                                // GetEmailFromPST. Newer files are logged and skipped on this
                                // pass.
                                WriteLogEntry(logFilePath, "Scanning PST", tPST.Path, 0);

                                //4.3.9.5.2.17 Add delay ignore younger PSTs
                                if (fi.LastWriteTime <= ignoreNewerDate)
                                {
                                    try
                                    {
                                        string mostUsedEmail = "";
                                        //4.3.9.5.2.25 Change to pass by ref
                                        GetEmailFromPST(tPST.Path, ref mostUsedEmail, ref tPST);
                                    }
                                    catch (Exception e)
                                    {
                                        // A failed email scan is logged on its own, so the
                                        // attribute and exclusion updates above are kept.
                                        WriteLogEntry(logFilePath, "Error Getting Email from PST", e.Message, 8);
                                    }
                                }
                                else
                                {
                                    WriteLogEntry(logFilePath, "PST offline scan skipped due to file being too new.", fi.FullName, 0);
                                }
                            }

                        }
                        catch (Exception e)
                        {
                            // This inner catch keeps one bad record from stopping the loop over
                            // the rest.
                            WriteLogEntry(logFilePath, "Error evaluating PST.", e.Message, 9);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error evaluating PSTs.", e.Message, 9);
            }
            
        }

        //5.0 New function to consolidate reading PSTs
        private static void EvaluatePST(ref OBRARO_PST_Track dPSTTrack)
        {
            // Does the same evaluation as EvaluatePSTs for a single record passed by reference,
            // without the VPN refresh. It logs on entry even when the record has already been
            // processed.
            try
            {
                WriteLogEntry(logFilePath, "Evaluating already discovered PST.", dPSTTrack.Path, 0);

                if (!dPSTTrack.Processed)
                {
                    if (dPSTTrack.LoggedInUser.Length<2)
                    {
                        dPSTTrack.LoggedInUser = Program.loggedInUser;
                        dPSTTrack.Computer = Program.computer;
                    }

                    try
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(dPSTTrack.Path);
                        //5.2 Capture attributes
                        dPSTTrack.FAttributes = fi.Attributes;
                        dPSTTrack.SetAttributeList();

                        //5.3 Clean up inline exclusion list
                        dPSTTrack.ExcludedBy = RemoveExcludedText(dPSTTrack.ExcludedBy, "Addressing not found");
                        dPSTTrack.ExcludedBy = RemoveExcludedText(dPSTTrack.ExcludedBy, "Read Items Error");
                        dPSTTrack.ExcludedBy = RemoveExcludedText(dPSTTrack.ExcludedBy, "PST Open Error");
                        dPSTTrack.ExcludedBy = RemoveExcludedText(dPSTTrack.ExcludedBy, "PST Name");
                        dPSTTrack.ExcludedBy = RemoveExcludedText(dPSTTrack.ExcludedBy, "Network PST");
                        // This version also removes "Ownership Verify Failure", which the loop
                        // over all records does not remove.
                        dPSTTrack.ExcludedBy = RemoveExcludedText(dPSTTrack.ExcludedBy, "Ownership Verify Failure");
                        if (dPSTTrack.ExcludedBy.Length < 4)
                        {
                            dPSTTrack.Excluded = false;
                            dPSTTrack.ExcludedBy = "";
                        }

                        //5.3.1 Temp Fix for blanks
                        if(dPSTTrack.ConnectionType=="")
                        {
                            dPSTTrack.ConnectionType = "Disconnected";
                        }

                        // The name-ignore check gets the record by reference, so it can change the
                        // record before the scan decision.
                        if (!CheckIgnorePSTFileNames(fi.Name, ref dPSTTrack))
                        {
                            WriteLogEntry(logFilePath, "Scanning PST", dPSTTrack.Path, 0);
                            
                            //4.3.9.5.2.17 Add delay ignore younger PSTs
                            if (fi.LastWriteTime <= ignoreNewerDate)
                            {
                                try
                                {
                                    string mostUsedEmail = "";
                                    //4.3.9.5.2.25 Change to pass by ref
                                    GetEmailFromPST(dPSTTrack.Path, ref mostUsedEmail, ref dPSTTrack);
                                }
                                catch (Exception e)
                                {
                                    WriteLogEntry(logFilePath, "Error Getting Email from PST", e.Message, 8);
                                }
                            }
                            else
                            {
                                WriteLogEntry(logFilePath, "PST offline scan skipped due to file being too new.", fi.FullName, 0);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Errors from file access or the email scan are logged, and the record
                        // keeps whatever was set before the failure.
                        WriteLogEntry(logFilePath, "Error evaluating PST.", e.Message, 9);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error evaluating PST.", e.Message, 9);
            }

        }

        //5.0 New function
        private static void CheckForSamePathPSTs()
        {
            // Drops duplicate records that reach the same physical file through two different path
            // strings, such as a drive letter and a UNC path. The candidates are collected first
            // and removed afterwards.
            try
            {
                WriteLogEntry(logFilePath, "Checking for PSTs with different paths to same file.", "", 0);
                // Records marked for removal are collected here, because taking items out of a
                // List while a foreach runs over it throws InvalidOperationException.
                List<OBRARO_PST_Track> rmPSTTrack = new List<OBRARO_PST_Track>();
                foreach (OBRARO_PST_Track d in pstTrack.obraroTrackPSTs)
                {
                    // Only records that are neither processed nor deleted act as the kept side d.
                    // The compared side e can be any record.
                    if (!d.Processed & !d.Deleted)
                    {
                        foreach (OBRARO_PST_Track e in pstTrack.obraroTrackPSTs)
                        {
                            // A pair is a candidate only when the file names match without regard
                            // to case and the path strings differ.
                            if (d.FileName().ToUpper() == e.FileName().ToUpper() && d.Path.ToUpper() != e.Path.ToUpper())
                            {
                                try
                                {
                                    FileInfo fi1 = new System.IO.FileInfo(d.Path);
                                    FileInfo fi2 = new System.IO.FileInfo(e.Path);
                                    // The same length and last write time must both hold, and then
                                    // the marker-file test has to confirm the folder. The marker
                                    // test writes to disk, so it runs last.
                                    if (fi1.Length == fi2.Length && fi1.LastWriteTime == fi2.LastWriteTime && IsSameFolder(fi1, fi2))
                                    {
                                        // Which record goes: e is dropped if d is connected and e
                                        // is not. Otherwise e is dropped if only e carries
                                        // "Duplicate found". Otherwise e is dropped if only e is
                                        // excluded. Otherwise the fallback below applies.
                                        if (itemDebug) { WriteLogEntry(logFilePath, "Same folder detected.", "", 0); }
                                        //Found looks like same PST
                                        //Check if bad PST with known issues
                                        if (d.Connected == true && e.Connected == false)
                                        {
                                            //Remove e as d is connected
                                            if (rmPSTTrack.Contains(e) == false)
                                            {
                                                if (itemDebug) { WriteLogEntry(logFilePath, "Removing PST from tracking.", e.Path, 0); }
                                                rmPSTTrack.Add(e);
                                            }
                                        }
                                        else if (!d.ExcludedBy.ToUpper().Contains("Duplicate found".ToUpper()) & e.ExcludedBy.ToUpper().Contains("Duplicate found".ToUpper()))
                                        {
                                            //Remove e as d was previously removed as duplicate.
                                            if (rmPSTTrack.Contains(e) == false)
                                            {
                                                if (itemDebug) { WriteLogEntry(logFilePath, "Removing PST from tracking.", e.Path, 0); }
                                                rmPSTTrack.Add(e);
                                            }
                                        }
                                        else if (d.Excluded == false & e.Excluded == true)
                                        {
                                            //Remove e as it has been excluded
                                            if (rmPSTTrack.Contains(e) == false)
                                            {
                                                if (itemDebug) { WriteLogEntry(logFilePath, "Removing PST from tracking.", e.Path, 0); }
                                                rmPSTTrack.Add(e);
                                            }
                                        }
                                        else if (!rmPSTTrack.Contains(d) && !rmPSTTrack.Contains(e))
                                        {
                                            //Remove e and use d from list
                                            if (itemDebug) { WriteLogEntry(logFilePath, "Removing PST from tracking.", e.Path, 0); }
                                            // Fallback: each pair is visited twice, as (d, e) and
                                            // (e, d). Dropping e only while neither record is
                                            // already listed means just one copy of a plain pair
                                            // is removed.
                                            rmPSTTrack.Add(e);
                                        }

                                    }
                                }
                                catch (Exception e2)
                                {
                                    WriteLogEntry(logFilePath, "Error checking paths.", e2.Message, 9);
                                }
                            }
                        }
                    }

                }

                //5.3 Split to new loop to prevent error removing from list
                foreach(OBRARO_PST_Track rPST in rmPSTTrack)
                {
                    // All listed records are removed at this point. A record listed from more than
                    // one pair appears once, because each addition checked Contains first.
                    WriteLogEntry(logFilePath, "Removing same path PST from tracking.", rPST.Path, 0);
                    pstTrack.obraroTrackPSTs.Remove(rPST);
                }
            }
            catch(Exception e)
            {
                WriteLogEntry(logFilePath, "Error checking for same path PSTs.", e.Message, 9);
            }
        }

        //5.0 New function
        private static bool CheckForSamePathPST(System.IO.FileInfo fi1)
        {
            // Tells whether a newly found file is already tracked under a different path string
            // that leads to the same file, using the same name, size, time and folder tests as the
            // bulk check.
            try
            {
                WriteLogEntry(logFilePath, "Checking for PST with different paths to same file.", "", 0);

                foreach (OBRARO_PST_Track d in pstTrack.obraroTrackPSTs)
                {
                    // The match is on file name without regard to case, and an identical path
                    // string does not count.
                    if (d.FileName().ToUpper() == fi1.Name.ToUpper() && d.Path.ToUpper() != fi1.FullName.ToUpper())
                    {
                        try
                        {
                            FileInfo fi2 = new System.IO.FileInfo(d.Path);
                            if (fi1.Length == fi2.Length && fi1.LastWriteTime == fi2.LastWriteTime && IsSameFolder(fi1, fi2))
                            {
                                WriteLogEntry(logFilePath, "Same path PST ignored.", fi1.FullName, 9);
                                return true;
                            }
                        }
                        catch(Exception e2)
                        {
                            WriteLogEntry(logFilePath, "Error checking paths.", e2.Message, 9);
                            // An exception on any tracked record ends the search with false.
                            // Records after it are not checked.
                            return false;
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error checking for same path PST.", e.Message, 9);
                return false;
            }
        }

        //5.0 New function
        private static bool IsSameFolder(FileInfo f1, FileInfo f2)
        {
            // Tells whether two FileInfo objects sit in the same physical folder, even when their
            // path strings differ. It creates a marker file in the first folder and checks whether
            // it can be seen through the second path.
            try
            {
                DirectoryInfo di1 = f1.Directory;
                DirectoryInfo di2 = f2.Directory;

                // CreateText overwrites any existing SameFolder.txt, and creating it needs write
                // access to f1's folder. Without that access the catch returns false.
                using (System.IO.StreamWriter file = System.IO.File.CreateText(di1.FullName + "\\SameFolder.txt"))
                {
                    file.WriteLine("This file is used to test if folder path is identical.");
                    file.WriteLine("If found, it is safe to delete.");
                    file.WriteLine("File created: {0}", DateTime.Now.ToString());

                }
                // If the marker shows up under di2, both paths lead to one directory. The marker
                // is deleted in both outcomes.
                if (System.IO.File.Exists(di2.FullName + "\\SameFolder.txt"))
                {
                    System.IO.File.Delete(di1.FullName + "\\SameFolder.txt");
                    return true;
                }
                else
                {
                    System.IO.File.Delete(di1.FullName + "\\SameFolder.txt");
                    return false;
                }

            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error same path checking folder.", e.Message, 9);
                return false;
            }

        }

        /// <summary>
        /// Tests whether a file is in use by trying to open it for read and write with no sharing.
        /// If the open throws, the file counts as in use. As a fallback, a last write time older
        /// than 20 minutes counts as not in use.
        /// </summary>
        private static bool IsFileInUse(string fileName, string filePath)
        {
            try
            {
                if (itemDebug)
                {
                    WriteLogEntry(logFilePath, "Checking if file is in use.", filePath, 0);
                }

                try
                {
                    // FileShare.None fails if any other handle is open. A successful open is
                    // closed at once and means the file is free.
                    using (FileStream readFile = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        readFile.Close();
                    }
                    return false;
                }
                catch (Exception)
                {

                    // Every open failure, including a missing file or denied access, is reported
                    // as in use.
                    return true;
                }
            }
            catch (Exception e1)
            {
                WriteLogEntry(logFilePath, "Error checking if file is in use.  Attempting modified timestamp check.", e1.Message, 9);
                try
                {
                    FileInfo fi1 = new System.IO.FileInfo(filePath);
                    // Example: a file last written 25 minutes ago gives false, and one written 5
                    // minutes ago gives true. If the timestamp cannot be read, the method logs the
                    // error and returns false.
                    if (fi1.LastWriteTime < DateTime.Now.AddMinutes(-20))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch(Exception e2)
                {
                    WriteLogEntry(logFilePath, "Error checking modified timestamp check.", e2.Message, 9);
                }
                return false;

            }

        }

        /// <summary>
        /// Looks for scanpst.exe only while status.ScanPSTPath is empty. It searches Program Files,
        /// then Program Files (x86), then the whole of C:\, and stores the first accepted result
        /// and returns.
        /// </summary>
        private static void FindScanPST()
        {

            try
            {
                // If a path is already stored, no search is done.
                if (status.ScanPSTPath == "")
                {
                    WriteLogEntry(logFilePath, "Starting file system search for ScanPST.", "", 0);
                    if (System.IO.Directory.Exists(@"C:\Program Files"))
                    {
                        string result = "";
                        FindFilePath(@"C:\Program Files", "scanpst.exe", ref result);
                        // A result is accepted only if it is longer than 3 characters and contains
                        // "scanpst.exe" without regard to case. An empty or partial result moves
                        // on to the next root.
                        if (result.Length > 3 & result.ToUpper().Contains("scanpst.exe".ToUpper()) == true)
                        {
                            status.ScanPSTPath = result;
                            return;
                        }
                    }

                    if (System.IO.Directory.Exists(@"C:\Program Files (x86)"))
                    {
                        string result = "";
                        FindFilePath(@"C:\Program Files (x86)", "scanpst.exe", ref result);
                        if (result.Length > 3 & result.ToUpper().Contains("scanpst.exe".ToUpper()) == true)
                        {
                            status.ScanPSTPath = result;
                            return;
                        }
                    }

                    if (System.IO.Directory.Exists(@"C:\"))
                    {
                        string result = "";
                        FindFilePath(@"C:\", "scanpst.exe", ref result);
                        if (result.Length > 3 & result.ToUpper().Contains("scanpst.exe".ToUpper()) == true)
                        {
                            status.ScanPSTPath = result;
                            return;
                        }
                    }

                }
                WriteLogEntry(logFilePath, "Completed file system search and did not find ScanPST.", "", 0);

            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error searching file system for ScanPST.", e.Message, 5);
            }
        }

        //4.3.9.5.2.24 New function
        private static bool ScanPST(string pstPath, string scanPSTPath, string fileName, bool backup, string backupFilePath, bool log, ref string results, int rescanCount, ref bool repairIssues)
        {

            // Runs scanpst silently on one PST and waits for it to exit. On exit codes up to 10 it
            // reads the .log written next to the PST into results, sets repairIssues from it and
            // returns true. Higher codes and errors return false.
            try
            {
                results = "";
                int exitCode = 99;

                string scanPSTArgs = "";
                if (backup == true)
                {
                    // Example: backup true gives ` -file "C:\a.pst" -backupfile "C:\a.bak"`.
                    // Without backup only the -file part is added.
                    scanPSTArgs = scanPSTArgs + " -file \"" + pstPath + "\" -backupfile \"" + backupFilePath + "\"";
                }
                else
                {
                    scanPSTArgs = scanPSTArgs + " -file \"" + pstPath + "\"";
                }
                // For example, rescanCount 2 with log true gives ` -silent -rescan 2 -log replace`
                // after the file arguments.
                scanPSTArgs = scanPSTArgs + " -silent -rescan " + rescanCount.ToString();
                if (log == true)
                {
                    scanPSTArgs = scanPSTArgs + " -log replace";
                }

                WriteLogEntry(logFilePath, "ScanPST command line.", scanPSTArgs, 0);

                ProcessStartInfo procScanPST = new ProcessStartInfo
                {
                    FileName = scanPSTPath,
                    Arguments = scanPSTArgs,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                Process process = new Process();
                process.StartInfo = procScanPST;
                process.Start();
                // Both streams are drained before WaitForExit so that the child cannot block on a
                // full pipe. Both are logged without a debug check.
                string notificationOutput = process.StandardOutput.ReadToEnd();
                string notificationError = process.StandardError.ReadToEnd();
                WriteLogEntry(logFilePath, "Finished Notification Output.", notificationOutput, 0);
                WriteLogEntry(logFilePath, "Finished Notification Errors.", notificationError, 0);
                process.WaitForExit();
                exitCode = process.ExitCode;

                while (exitCode == 99)
                {
                    exitCode = process.ExitCode;
                    Thread.Sleep(2000);
                }

                WriteLogEntry(logFilePath, "ScanPST Exit Code", process.ExitCode.ToString(), 0);
                process.Dispose();

                /*
                0: - There is no error that needed fix.
                1: - Errors detected and scanpst can fix them.
                2: - Errors detected and scanpst cannot fix them.
                11: - You don’t have write permissions for the .pst file.
                1020: - scanpst experienced an internal error.
                */
                if (exitCode <= 10)
                {
                    //5.1 track if repair required - confirmed output
                    WriteLogEntry(logFilePath, "File Exists", File.Exists(Path.ChangeExtension(pstPath, ".log")).ToString(), 0);
                    // Reaching this point means an exit code of 10 or less, which covers the "no
                    // error", "fixable" and "cannot fix" codes listed above. The 5-second pause
                    // comes before the log file is checked.
                    System.Threading.Thread.Sleep(5000);
                    if (File.Exists(Path.ChangeExtension(pstPath, ".log")))
                    {
                        try
                        {
                            // The log path is the PST path with its extension changed to ".log",
                            // so "C:\a.pst" is read from "C:\a.log".
                            string[] logLines = File.ReadAllLines(Path.ChangeExtension(pstPath, ".log"));
                            if (logLines.Count() > 0)
                            {
                                foreach (string rawLine in logLines)
                                {
                                    //5.1.1 Fix to ignore weird extra write characters
                                    string lineInput = new string(Array.FindAll(rawLine.ToCharArray(), ch =>
                                        char.IsLetterOrDigit(ch) || char.IsWhiteSpace(ch) || char.IsPunctuation(ch) ||
                                        char.IsSeparator(ch) || ch == '\r' || ch == '\n' || ch == '-'));

                                    // Each line is first filtered down to letters, digits,
                                    // whitespace, punctuation and separators. repairIssues becomes
                                    // true at "Start Repairing" and false again at a later
                                    // "Finished Repairing", so it ends true only when a start has
                                    // no finish after it. If neither appears, the caller's value
                                    // is left unchanged.
                                    if (lineInput.ToUpper().Contains("Start Repairing".ToUpper()))
                                    {
                                        repairIssues = true;
                                    }
                                    if (lineInput.ToUpper().Contains("Finished Repairing".ToUpper()))
                                    {
                                        repairIssues = false;
                                    }
                                    // The filtered lines are joined with a carriage return after
                                    // each one.
                                    results = results + lineInput + "\r";
                                }
                            }
                        }
                        catch
                        {
                            // A log that cannot be read, or a missing log, still returns true,
                            // with a placeholder text in results.
                            results = "Results not found.";
                        }
                    }
                    else
                    {
                        results = "log not found.";
                    }

                    WriteLogEntry(logFilePath, "ScanPST Results", results, 0);
                    return true;
                }
                else
                {
                    WriteLogEntry(logFilePath, "ScanPST exit code > 10.", "", 0);
                }

                // Exit codes above 10 return false, and results stays empty.
                return false;
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error running ScanPST.", e.Message, 5);
                return false;
            }
        }

        //5.0 new function to consolidate adding new issues
        private static void AddIssue(string name, string type, string notes)
        {
            // Records a New Outlook issue for the current computer and user, with the given name,
            // type and notes.
            try
            {
                NewOutlookIssue noItem = new NewOutlookIssue();
                noItem.Computer = computer;
                noItem.LoggedInUser = loggedInUser;
                noItem.Name = name;
                noItem.Type = type;
                noItem.Notes = notes;
                // Duplicates are filtered by the collection's Contains, which depends on how
                // NewOutlookIssue defines equality.
                if (newOutIssues.obraroNewOutlookIssues.Contains(noItem) == false)
                {
                    newOutIssues.obraroNewOutlookIssues.Add(noItem);
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error updaing New Outlook Issues list.", e.Message, 9);
            }
        }

        //5.0 New function to evaluate addins for New Outlook compatibility.
        private static void EvaluateAddIn(string description, string progID)
        {
            // Counts a connected COM add-in as a New Outlook issue unless its description is on
            // the ignore list. It also marks readiness as "Issues Found" and adds the "Connected
            // COM AddIns" reason.
            try
            {
                bool ignoredAddInFound = false;
                // An empty ignore list ignores nothing. A list with "|" is split into names, and a
                // list without "|" is one name.
                if (ignoreAddIns.Length >= 1)
                {
                    if (ignoreAddIns.Contains("|"))
                    {
                        string[] ignoreAddInNames = Regex.Split(ignoreAddIns, Regex.Escape("|"));
                        foreach (string s in ignoreAddInNames)
                        {
                            // Matching is exact equality without regard to case, not substring.
                            // With "Alpha|Beta", the description "beta" is ignored but "Beta
                            // Tools" is not.
                            if (description.ToUpper() == s.ToUpper())
                            {
                                ignoredAddInFound = true;
                            }
                        }
                    }
                    else
                    {
                        if (description.ToUpper() == ignoreAddIns.ToUpper())
                        {
                            ignoredAddInFound = true;
                        }
                    }
                }

                if (ignoredAddInFound == false)
                {
                    // AddInIssueCount goes up for every call that is not ignored, even if AddIssue
                    // finds the issue already present.
                    status.AddInIssueCount += 1;
                    AddIssue(description, "Connected COM AddIn", progID);

                    //Update outlook readyness state from statusClass
                    if (status.ReadyForNewOutlook.Contains("Issues Found") == false)
                    {
                        //5.0.1 Add updated verbiage
                        status.ReadyForNewOutlook = "Issues Found";
                    }
                    //Reason
                    status.ReadyForNewOutlookReasons = AddInReasonText(status.ReadyForNewOutlookReasons, "Connected COM AddIns");
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error evaluating addin - " + description, e.Message, 9);
            }

        }

        //5.0 New function
        private static void EvaluatePSTForNewOutlook(string pstPath, string pstName)
        {
            // Every call records the PST as an issue, with its path as notes, and sets readiness
            // to "Issues Found" with the "PSTs Found" reason. There is no ignore list for PSTs.
            try
            {
                AddIssue(pstName, "PST", pstPath);

                //Update outlook readyness state from statusClass
                if (status.ReadyForNewOutlook.Contains("Issues Found") == false)
                {
                    //5.0.1 Add updated verbiage
                    status.ReadyForNewOutlook = "Issues Found";
                }

                //Reason
                status.ReadyForNewOutlookReasons = AddInReasonText(status.ReadyForNewOutlookReasons, "PSTs Found");
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error evaluating PST for New Outlook - " + pstPath, e.Message, 9);
            }
        }
        /// <summary>
        /// Returns at most the first length characters of input. For example, "abcdef" with length
        /// 3 gives "abc", and "ab" comes back unchanged. A null input or a negative length throws.
        /// </summary>
        private static string TruncateLongString(string input, int length)
        {
            if (input.Length > length)
            {
                return input.Substring(0, length);
            }
            else
            {
                return input;
            }
        }

    }

}
