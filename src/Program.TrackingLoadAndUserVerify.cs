/*
 * Loads per-user tracking lists into shared static fields, asks the user whether each PST may be
 * migrated, keeps running item statistics and periodically flushes all tracking data. It also
 * provides the path, form, environment-variable and folder-copy helpers the migration uses. Each
 * loader tries the registry value first, then an XML file named after the computer and logged-in
 * user under statusMessagePath, and finally falls back to a new empty list written back to the
 * registry. The loaders assign fields such as pstTrack, errorTrack and copyStatusList; the
 * verification and statistics methods then trigger the writes that persist them. Most methods
 * catch their own exceptions, log them through WriteLogEntry and return a fixed or default value
 * instead of throwing.
 */
using System;
using System.IO;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Diagnostics;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Text.RegularExpressions;
using System.Net.Mime;
using System.Windows.Forms;

namespace PST_Mover_for_Outlook
{
    partial class Program
    {
        /// <summary>
        /// Fills pstTrack from the first source that deserializes: the registry value, then the
        /// PSTTracking XML file, then a new empty OBRARO_PST_Track_List. The outer catch runs only
        /// when the inner fallback handler itself throws, for example from WriteLogEntry or
        /// WriteOBRARO_PST_Track, and it repeats the empty-list reset. The result is delivered
        /// through pstTrack; the method returns false on every path.
        /// </summary>
        static private bool LoadLAEPSTTrack()
        {
            Registry reg = new Registry();
            reg.LogFilePath = logFilePath;

            XML_Tasks xmlTasks = new XML_Tasks();

            try
            {
                try
                {
                    // Any exception from the registry read or the deserialization is swallowed by
                    // the bare catch below, which moves on to the file.
                    pstTrack = xmlTasks.DeSerializeLAEPSTTracking(reg.RegReadString(obraroPSTTrackRegPath, obraroPSTTrackRegText));
                }
                catch
                {
                    try
                    {

                        CheckFSFolder(statusMessagePath);

                        // For computer PC01 and user user1 this is
                        // statusMessagePath\PC01.user1.PSTTracking.xml. A missing or unreadable
                        // file makes File.ReadAllText throw, which lands in the catch below and
                        // resets pstTrack to an empty list.
                        string trackPath = statusMessagePath + "\\" + computer + "." + loggedInUser + ".PSTTracking.xml";
                        // When statusMessagePath is shorter than two characters nothing is read
                        // and no exception occurs. In that case pstTrack keeps whatever value it
                        // already had instead of being replaced with an empty list.
                        if(statusMessagePath.Length >= 2)
                        {
                            pstTrack = xmlTasks.DeSerializeLAEPSTTracking(File.ReadAllText(trackPath));
                        }
                        else
                        {
                            WriteLogEntry(logFilePath, "Tracking data file path too short.", trackPath, 7);
                        }
                    }
                    catch (Exception e)
                    {
                        // This is reached on a first run, before any tracking data has been saved,
                        // which is why the message calls the error expected.
                        WriteLogEntry(logFilePath, "Expected error until process has written PST tracking data.  Error getting OBRARO PST tracking information from registry and file.", e.Message, 10);

                        try
                        {
                            // The empty list is written to the registry so that the next load
                            // finds a value there. A failed write is only logged, and pstTrack
                            // still holds the empty list.
                            pstTrack = new OBRARO_PST_Track_List();
                            reg.RegWriteString(obraroPSTTrackRegPath, obraroPSTTrackRegText, xmlTasks.SerializeObject<OBRARO_PST_Track_List>(pstTrack));
                        }
                        catch (Exception error)
                        {
                            WriteLogEntry(logFilePath, "Error writing new PST tracking registry information.", error.Message, 8);
                        }

                        // WriteOBRARO_PST_Track is called whether or not the registry write above
                        // succeeded.
                        WriteOBRARO_PST_Track();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only reached if the inner fallback handler throws. The same empty-list reset and
                // write are repeated here without their own outer protection.
                WriteLogEntry(logFilePath, "Expected error until process has written PST tracking data.  Error getting OBRARO PST tracking registry information or key doesn't exist.", ex.Message, 10);

                try
                {
                    pstTrack = new OBRARO_PST_Track_List();
                    reg.RegWriteString(obraroPSTTrackRegPath, obraroPSTTrackRegText, xmlTasks.SerializeObject<OBRARO_PST_Track_List>(pstTrack));
                }
                catch (Exception writeError)
                {
                    WriteLogEntry(logFilePath, "Error writing new PST tracking registry information.", writeError.Message, 8);
                }

                WriteOBRARO_PST_Track();
            }
           
            return false;
        }

        /// <summary>
        /// Uses the same three-step fallback as LoadLAEPSTTrack, applied to errorTrack with the
        /// ErrorTracking.xml file and the obraroErrorTrackRegPath value. The empty-list path ends
        /// with WriteErrorTracking, and the method returns false on every path.
        /// </summary>
        static private bool LoadOBRAROErrorTrack()
        {
            Registry reg = new Registry();
            reg.LogFilePath = logFilePath;

            XML_Tasks xmlTasks = new XML_Tasks();

            try
            {
                try
                {
                    errorTrack = xmlTasks.DeSerializeErrorTracking(reg.RegReadString(obraroErrorTrackRegPath, obraroErrorTrackRegText));
                }
                catch
                {
                    try
                    {

                        CheckFSFolder(statusMessagePath);

                        // Example: PC01.user1.ErrorTracking.xml in statusMessagePath. The file is
                        // read only when the length check below passes.
                        string trackPath = statusMessagePath + "\\" + computer + "." + loggedInUser + ".ErrorTracking.xml";
                        if(statusMessagePath.Length >= 2)
                        {
                            errorTrack = xmlTasks.DeSerializeErrorTracking(File.ReadAllText(trackPath));
                        }
                        else
                        {
                            WriteLogEntry(logFilePath, "Error tracking data file path too short.", trackPath, 7);
                        }
                        
                    }
                    catch (Exception e)
                    {
                        WriteLogEntry(logFilePath, "Expected error until process has written PST tracking data.  Error getting OBRARO PST tracking information from registry and file.", e.Message, 10);

                        try
                        {
                            // Replacing errorTrack with an empty list drops nothing that was
                            // loaded, because both earlier sources failed.
                            errorTrack = new ErrorTrack_List();
                            reg.RegWriteString(obraroErrorTrackRegPath, obraroErrorTrackRegText, xmlTasks.SerializeObject<ErrorTrack_List>(errorTrack));
                        }
                        catch (Exception error)
                        {
                            WriteLogEntry(logFilePath, "Error writing new error tracking registry information.", error.Message, 8);
                        }

                        WriteErrorTracking();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Expected error until process has written error tracking data.  Error getting error tracking registry information or key doesn't exist.", ex.Message, 10);

                try
                {
                    errorTrack = new ErrorTrack_List();
                    reg.RegWriteString(obraroErrorTrackRegPath, obraroErrorTrackRegText, xmlTasks.SerializeObject<ErrorTrack_List>(errorTrack));
                }
                catch (Exception writeError)
                {
                    WriteLogEntry(logFilePath, "Error writing new error tracking registry information.", writeError.Message, 8);
                }

                WriteErrorTracking();
            }

            return false;
        }

        /// <summary>
        /// Loads copyStatusList in the same order: registry value, then CopyStatus.xml, then an
        /// empty CopyStatusList. Unlike the two tracking loaders, the empty-list fallback ends
        /// after the registry write, with no further write call. Returns false on every path.
        /// </summary>
        static private bool LoadCopyStatus()
        {
            Registry reg = new Registry();
            reg.LogFilePath = logFilePath;

            XML_Tasks xmlTasks = new XML_Tasks();

            try
            {
                try
                {
                    copyStatusList = xmlTasks.DeSerializeOBRAROCopyStatus(reg.RegReadString(obraroCopyStatusRegPath, obraroCopyStatusRegText));
                }
                catch
                {
                    try
                    {

                        CheckFSFolder(statusMessagePath);

                        string trackPath = statusMessagePath + "\\" + computer + "." + loggedInUser + ".CopyStatus.xml";
                        // A path that is too short is logged at a different level than in the
                        // tracking loaders, and copyStatusList is left unchanged.
                        if (statusMessagePath.Length >= 2)
                        {
                            copyStatusList = xmlTasks.DeSerializeOBRAROCopyStatus(File.ReadAllText(trackPath));
                        }
                        else
                        {
                            WriteLogEntry(logFilePath, "Copy status data file path too short.", trackPath, 8);
                        }

                    }
                    catch (Exception e)
                    {
                        WriteLogEntry(logFilePath, "Expected error until process has written copy status data.  Error getting OBRARO copy status information from registry and file.", e.Message, 10);

                        try
                        {
                            copyStatusList = new CopyStatusList();
                            reg.RegWriteString(obraroCopyStatusRegPath, obraroCopyStatusRegText, xmlTasks.SerializeObject<CopyStatusList>(copyStatusList));
                        }
                        catch (Exception error)
                        {
                            WriteLogEntry(logFilePath, "Error writing new copy status registry information.", error.Message, 8);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Expected error until process has written copy status data.  Error getting OBRARO copy status information from registry and file.", ex.Message, 10);

                try
                {
                    copyStatusList = new CopyStatusList();
                    reg.RegWriteString(obraroCopyStatusRegPath, obraroCopyStatusRegText, xmlTasks.SerializeObject<CopyStatusList>(copyStatusList));
                }
                catch (Exception writeError)
                {
                    WriteLogEntry(logFilePath, "Error writing new copy status registry information.", writeError.Message, 8);
                }
            }

            return false;
        }

        /// <summary>
        /// Loads relocateList with the same structure as LoadCopyStatus, using the
        /// RelocatePSTStatus.xml file and the relocateStatusRegPath value. The empty-list fallback
        /// only writes to the registry.
        /// </summary>
        static private bool LoadRelocatePSTStatus()
        {
            Registry reg = new Registry();
            reg.LogFilePath = logFilePath;

            XML_Tasks xmlTasks = new XML_Tasks();

            try
            {
                try
                {
                    relocateList = xmlTasks.DeSerializeRelocatePST_List(reg.RegReadString(relocateStatusRegPath, relocateStatusRegText));
                }
                catch
                {
                    try
                    {

                        CheckFSFolder(statusMessagePath);

                        string trackPath = statusMessagePath + "\\" + computer + "." + loggedInUser + ".RelocatePSTStatus.xml";
                        if (statusMessagePath.Length >= 2)
                        {
                            relocateList = xmlTasks.DeSerializeRelocatePST_List(File.ReadAllText(trackPath));
                        }
                        else
                        {
                            WriteLogEntry(logFilePath, "Relocate PST status data file path too short.", trackPath, 8);
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLogEntry(logFilePath, "Expected error until process has written copy status data.  Error getting OBRARO relocate PST status information from registry and file.", e.Message, 10);

                        try
                        {
                            relocateList = new RelocatePST_List();
                            reg.RegWriteString(relocateStatusRegPath , relocateStatusRegText, xmlTasks.SerializeObject<RelocatePST_List>(relocateList));
                        }
                        catch (Exception error)
                        {
                            WriteLogEntry(logFilePath, "Error writing new relocate PST status registry information.", error.Message, 8);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Expected error until process has written copy status data.  Error getting OBRARO copy status information from registry and file.", ex.Message, 10);

                try
                {
                    relocateList = new RelocatePST_List();
                    reg.RegWriteString(relocateStatusRegPath, relocateStatusRegText, xmlTasks.SerializeObject<RelocatePST_List>(relocateList));
                }
                catch (Exception writeError)
                {
                    WriteLogEntry(logFilePath, "Error writing new relocate PST status registry information.", writeError.Message, 8);
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether the PST at filePath may be migrated when userVerifyConnected is on; with
        /// the flag off no check is needed and true is returned. A stored TRUE or FALSE in the
        /// track's UserAccepted field is reused without asking again. Only NOT SET, with the status
        /// window off, shows a Yes/No/Cancel prompt. The answer is stored on the track, and the
        /// tracking registry and NOIDMIF data are rewritten at once. Any exception, including a
        /// null track from CurrentTracking, is logged and gives false.
        /// </summary>
        static private bool CheckUserVerifyConnected(string filePath)
        {
            try
            {
                if (userVerifyConnected)
                {
                    // runStatus is set to UserVerify whenever the flag is on, before any answer is
                    // known; this method never sets it back.
                    runStatus = "UserVerify";
                    // The path is normalized with FixPath first, so a \\?\UNC\ form of a path is
                    // looked up as the plain UNC path.
                    OBRARO_PST_Track track = CurrentTracking(FixPath(filePath));
                    switch(track.UserAccepted)
                    {
                        case "TRUE":
                            WriteLogEntry(logFilePath, "PST already accepted.", "File path: " + FixPath (filePath), 0);
                            return true;
                            
                        case "FALSE":
                            WriteLogEntry(logFilePath, "PST already denied.", "File path: " + FixPath(filePath), 0);
                            return false;

                        case "NOT SET":
                            // When the status window is in use the answer is expected from that
                            // window. No message box is shown, and the PST is not migrated for
                            // now.
                            if (showUserStatus == true)
                            {
                                WriteLogEntry(logFilePath, "User verification not yet set and UserStatus is in use.  Update import settings in user status window.", "File path: " + FixPath(filePath), 0);
                                return false;
                            }

                            // The prompt starts from the configured userValidateMessage and
                            // appends each non-empty detail followed by a blank line. For example,
                            // a track named Archive with an empty MatchedEmail and AddFoldertoList
                            // adds only the PST Name and PST Path lines.
                            string validateMessage = userValidateMessage;

                            if (track.Name.Length > 0)
                            {
                                validateMessage = validateMessage + "PST Name: " + track.Name + "\r\n\r\n";
                            }
                            // This check is on the filePath argument, but the line shows
                            // track.Path as normalized by FixPath.
                            if (filePath.Length > 0)
                            {
                                validateMessage = validateMessage + "PST Path: " + FixPath(track.Path) + "\r\n\r\n";
                            }
                            if (track.MatchedEmail.Length > 0)
                            {
                                validateMessage = validateMessage + "Matched email: " + track.MatchedEmail + "\r\n\r\n";
                            }
                            if (track.AddFoldertoList.Length > 0)
                            {
                                validateMessage = validateMessage + "Top Folder List: " + "\r\n\r\n" + track.AddFoldertoList + "\r\n\r\n";
                            }

                            string Caption = "Outlook PST Migration";
                            // The form is never shown; it only serves as a TopMost owner so the
                            // message box opens above other windows. It is disposed as soon as the
                            // box closes.
                            Form form = new Form();
                            form.TopMost = true;
                           
                            DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(form, validateMessage, Caption, System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
                            form.Dispose();
                            switch (dialogResult)
                            {
                                case DialogResult.Yes:

                                    // Yes is stored as TRUE, so later checks for this PST return
                                    // true without prompting.
                                    track.UserAccepted = "TRUE";
                                    WriteLogEntry(logFilePath, "User accepted PST.", "File path: " + FixPath(filePath), 0);
                                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                    WriteNOIDMIF();
                                    WriteNOIDMIFPSTs();

                                    return true;


                                case DialogResult.No:
                                    // No is stored as FALSE, so later checks skip this PST without
                                    // prompting.
                                    track.UserAccepted = "FALSE";
                                    WriteLogEntry(logFilePath, "User did not accept PST.", "File path: " + FixPath(filePath), 0);
                                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                    WriteNOIDMIF();
                                    WriteNOIDMIFPSTs();

                                    return false;


                                case DialogResult.Cancel:

                                    // Cancel keeps NOT SET, so the prompt appears again on the
                                    // next check. The tracking data is still rewritten, and false
                                    // is returned so the PST is not migrated this time.
                                    track.UserAccepted = "NOT SET";
                                    WriteLogEntry(logFilePath, "User choose Cancel.  User will continue to be asked for PST migration.", "File path: " + FixPath(filePath), 0);
                                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                    WriteNOIDMIF();
                                    WriteNOIDMIFPSTs();

                                    return false;

                                // With YesNoCancel buttons only these three results are expected;
                                // any other result is treated as not accepted.
                                default:
                                    return false;
                            }
                    }
                    // Reached only when UserAccepted holds a value other than exactly TRUE, FALSE
                    // or NOT SET (the comparison is case-sensitive). Such a PST is not migrated
                    // and no prompt is shown.
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error checking user validate in tracking data.", e.Message, 8);
                return false;
            }
        }

        /// <summary>
        /// Makes the same decision as CheckUserVerifyConnected, gated by userVerifyDisconnected
        /// instead. The stored answers, the prompt, the persistence calls and the exception
        /// handling are the same.
        /// </summary>
        static private bool CheckUserVerifyDisconnected(string filePath)
        {
            try
            {

                if (userVerifyDisconnected)
                {
                    runStatus = "UserVerify";
                    OBRARO_PST_Track track = CurrentTracking(FixPath(filePath));
                    switch (track.UserAccepted)
                    {
                        case "TRUE":
                            WriteLogEntry(logFilePath, "PST already accepted.", "File path: " + FixPath(filePath), 0);
                            return true;

                        case "FALSE":
                            WriteLogEntry(logFilePath, "PST already denied.", "File path: " + FixPath(filePath), 0);
                            return false;

                        case "NOT SET":
                            if (showUserStatus == true)
                            {
                                WriteLogEntry(logFilePath, "User verification not yet set and UserStatus is in use.  Update import settings in user status window.", "File path: " + FixPath(filePath), 0);
                                return false;
                            }
                            string validateMessage = userValidateMessage;

                            if (track.Name.Length > 0)
                            {
                                validateMessage = validateMessage + "PST Name: " + track.Name + "\r\n\r\n";
                            }
                            if (filePath.Length > 0)
                            {
                                validateMessage = validateMessage + "PST Path: " + FixPath(track.Path) + "\r\n\r\n";
                            }
                            if (track.MatchedEmail.Length > 0)
                            {
                                validateMessage = validateMessage + "Matched email: " + track.MatchedEmail + "\r\n\r\n";
                            }
                            if (track.AddFoldertoList.Length > 0)
                            {
                                validateMessage = validateMessage + "Top Folder List: " + "\r\n\r\n" + track.AddFoldertoList + "\r\n\r\n";
                            }
                            string Caption = "Outlook PST Migration";
                            Form form = new Form();
                            form.TopMost = true;

                            DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(form, validateMessage, Caption, System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
                            form.Dispose();
                            switch (dialogResult)
                            {
                                case DialogResult.Yes:
                                    //accepted to perform migration
                                    track.UserAccepted = "TRUE";
                                    WriteLogEntry(logFilePath, "User accepted PST.", "File path: " + FixPath(filePath), 0);
                                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                    WriteNOIDMIF();
                                    WriteNOIDMIFPSTs();
                                    return true;

                                case DialogResult.No:
                                    //user did not accept to have account migrated
                                    track.UserAccepted = "FALSE";
                                    WriteLogEntry(logFilePath, "User did not accept PST.", "File path: " + FixPath(filePath), 0);
                                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                    WriteNOIDMIF();
                                    WriteNOIDMIFPSTs();
                                    return false;

                                case DialogResult.Cancel:
                                    //user wants more time to decide if they will migrate the data
                                    track.UserAccepted = "NOT SET";
                                    WriteLogEntry(logFilePath, "User choose Cancel.  User will continue to be asked for PST migration.", "File path: " + FixPath(filePath), 0);
                                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                    WriteNOIDMIF();
                                    WriteNOIDMIFPSTs();
                                    return false;

                                default:
                                    //unknown response
                                    return false;


                            }
                    }
                    return false;
                }
                // With disconnected verification turned off, the PST passes without any check.
                return true;
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error checking user validate in tracking data.", e.Message, 8);
                return false;
            }
        }

        static private string GetEmailName(string smtpAddress)
        {
            try
            {
                if (smtpAddress.Contains("@"))
                {
                    return Regex.Split(smtpAddress, Regex.Escape("@"))[0];
                }

                WriteLogEntry(logFilePath, "SMTP doesn't contain @ symbol.", smtpAddress, 0);
                return "";
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error splitting SMTP address.", e.Message, 10);
                return "";
            }
             
        }

        /// <summary>
        /// Adds the per-call increments to currentCountTrackPST's moved, error and copied totals.
        /// regUpdateCount counts calls since the last flush: it rises until it equals
        /// updateStatsInterval, and the next call flushes all tracking, status and issue data and
        /// resets it to zero. Starting from zero with an interval of 3, the fourth call flushes.
        /// Progress counts and the Outlook connection age are checked on every call. Returns false
        /// on every path.
        /// </summary>
        static private bool UpdateTrackingStatistics(float increaseMoveCount, float increaseErrorCount, float increaseCopyCount)
        {
            try
            {
                currentCountTrackPST.ItemsMoved = currentCountTrackPST.ItemsMoved + increaseMoveCount;
                currentCountTrackPST.ErrorCount = currentCountTrackPST.ErrorCount + increaseErrorCount;
                currentCountTrackPST.ItemsCopied = currentCountTrackPST.ItemsCopied + increaseCopyCount;
                

                if (regUpdateCount >= updateStatsInterval)
                {
                    // Average seconds per counted call since the last checkpoint, rounded to four
                    // places: 50 seconds with a counter of 100 gives 0.5. The checkpoint is reset
                    // only after the writes below, so time spent flushing is not counted in any
                    // interval.
                    perItemTransferTimeStandard = Math.Round((System.DateTime.Now - itemMoveCheckPoint).TotalSeconds / regUpdateCount, 4);

                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                    WriteErrorTracking();
                    WriteNOIDMIFErrorTracking();
                    WriteOBRAROCopyStatus();
                    WriteNOIDMIF();
                    WriteNOIDMIFPSTs();
                    WriteAddins();
                    WriteIssues();
                    WriteNOIDMIFNewOutlookIssues();
                    WriteCustomForms();
                    UpdateItemSleep();

                    // The counter is reset together with the checkpoint so the next average covers
                    // only calls made after this flush.
                    regUpdateCount = 0;
                    itemMoveCheckPoint = System.DateTime.Now;
                }
                else
                {
                    regUpdateCount = regUpdateCount + 1;
                }

                // When lastOutlookConnection is more than 30 minutes in the past,
                // RefreshOutlookConnection is called. This test runs on every call, not only when
                // data is flushed.
                if (lastOutlookConnection < System.DateTime.Now.AddMinutes(-30))
                {
                    RefreshOutlookConnection();
                }
                UpdateProgressCounts();
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error updating statistics.", e.Message, 9);
            }

            return false;
        }

        /// <summary>
        /// Tells whether two paths name the same folders, ignoring the drive letter or the
        /// \\server\share prefix, so a drive path and a UNC path can match. Both are normalized
        /// with FixPath and split on backslashes. For UNC the folders start at index 4, because of
        /// two empty parts plus server and share; for a drive path they start at index 1. Only as
        /// many folders as path1 has are compared, case-sensitively; if path2 has fewer, the
        /// out-of-range index is caught and logged, and false is returned.
        /// </summary>
        static private bool CompareFolders(string path1, string path2)
        {
            try
            {
                //true if match
                //false if not

                if (path1.Length > 3 & path2.Length > 3 & path1.Contains("\\") & path2.Contains("\\"))
                {
                    string[] p1Parts = Regex.Split(FixPath(path1), Regex.Escape("\\"));
                    string[] p2Parts = Regex.Split(FixPath(path2), Regex.Escape("\\"));

                    if (p1Parts.Count() > 1 & p2Parts.Count() > 1)
                    {
                        // An empty second part means path1 began with \\; for example,
                        // \\server\share\a\b splits into empty, empty, server, share, a, b.
                        if (p1Parts[1].Length == 0)
                        {
                            //network path
                            if (p2Parts[1].Length == 0)
                            {
                                //network path

                                for (int j = 4; j < p1Parts.Count(); ++j)
                                {
                                    // Both paths are UNC. The server and share at indices 2 and 3
                                    // are skipped, so the same folders on different shares compare
                                    // equal.
                                    if (p1Parts[j] != p2Parts[j])
                                    {
                                        //no match
                                        return false;
                                    }



                                }

                                //reached end - all folders matched
                                return true;
                            }
                            else
                            {
                                // path1 is UNC and path2 is a drive path, so path1 part j lines up
                                // with path2 part j-3. For \\server\share\a\b against C:\a\b,
                                // index 4 (a) is compared with index 1 (a).
                                for (int j = 4; j < p1Parts.Count(); ++j)
                                {
                                    if (p1Parts[j] != p2Parts[j - 3])
                                    {
                                        //no match
                                        return false;
                                    }



                                }

                                //reached end - all folders matched
                                return true;
                            }

                        }
                        else
                        {
                            //local path
                            if (p1Parts[0].Length > 0)
                            {
                                // path1 is a drive path and path2 starts with a backslash, so
                                // path1 part j is compared with path2 part j+3. C:\a\b against
                                // \\server\share\a\b compares index 1 (a) with index 4 (a).
                                if (p2Parts[0].Length == 0)
                                {
                                    for (int j = 1; j < p1Parts.Count(); ++j)
                                    {
                                        if (p1Parts[j] != p2Parts[j + 3])
                                        {
                                            //no match
                                            return false;
                                        }



                                    }

                                    //reached end - all folders matched
                                    return true;
                                }
                                else
                                {
                                    // Both are drive paths. The drive letter at index 0 is never
                                    // compared, so C:\a\b and D:\a\b match.
                                    for (int j = 1; j < p1Parts.Count(); ++j)
                                    {
                                        if (p1Parts[j] != p2Parts[j])
                                        {
                                            //no match
                                            return false;
                                        }
                                    }
                                    //reached end - all folders matched
                                    return true;
                                }
                               
                            }
                           

                        }
                    }

                }

                // Reached for paths of three characters or fewer, paths without a backslash, or a
                // path1 that starts with a single backslash; none of these are compared.
                return false;
            }
            catch(Exception e)
            {
                WriteLogEntry(logFilePath, "Error comparing folder paths.", e.Message + " - " + path1 + " - " + path2, 8);
                return false;
            }
           
        }

        /// <summary>
        /// Removes the ?\UNC\ marker, ignoring case, from an extended-length UNC path so it reads
        /// as an ordinary UNC path: \\?\UNC\SERVER\share\a becomes \\SERVER\share\a. Other strings
        /// come back unchanged, and null is returned as null.
        /// </summary>
        static private string FixPath(string subPath)
        {
            try
            {      
                string newpath = "";
                if(subPath != null)
                {
                    newpath = subPath;
                    if(newpath.Length >= 2 && newpath.Contains(@"?\UNC\"))
                    {
                        //Some systems report a UNC path weird
                        // ?\UNC\SERVER\DIR\etc\etc\
                        //replace with \\SERVER\DIR\etc\etc
                        newpath = Regex.Replace(newpath, Regex.Escape("?\\UNC\\"), "", RegexOptions.IgnoreCase);
                    }
                }
                else
                {
                    return subPath;
                }
                

                return newpath;
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error correcting path.", e.Message + " - " + subPath, 8);
                return subPath;
            }
        }

        /// <summary>
        /// When calculateTotalCounts is on, recomputes the folder, item and size totals from every
        /// Store in storeList. The totals start from zero, so repeated calls do not accumulate. A
        /// store whose properties throw is logged and left out, while the rest are still summed.
        /// Returns false on every path.
        /// </summary>
        static private bool CalculateCounts()
        {
            try
            {

                if (calculateTotalCounts)
                {

                    totalFolderCount = 0;
                    totalItemCount = 0;
                    totalPSTSize = 0;

                    foreach (Store item in storeList)
                    {
                        try
                        {

                            totalFolderCount = totalFolderCount + item.FolderCount;
                            totalItemCount = totalItemCount + item.ItemCount;
                            totalPSTSize = totalPSTSize + item.FileSize;
                        }
                        catch (Exception e)
                        {
                            WriteLogEntry(logFilePath, "Error calculating counts.", e.Message + e.StackTrace, 10);
                        }
                    }
                    // Folder and item totals are logged, written to the registry and copied to
                    // status. The size is only written to the registry, formatted by ToLongString.
                    WriteLogEntry(logFilePath, "Total Currently Connected PST Folders", totalFolderCount.ToString(), 0);
                    WriteRegString("TotalPSTFolders", totalFolderCount.ToString());

                    WriteLogEntry(logFilePath, "Total Currently Connected PST Items", totalItemCount.ToString(), 0);
                    WriteRegString("TotalPSTItems", totalItemCount.ToString());

                    WriteRegString("TotalPSTSizeFound", ToLongString(totalPSTSize));

                    status.TotalFolderCount = totalFolderCount;
                    status.TotalItemCount = totalItemCount;
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error calculating counts.", e.Message, 9);
            }
           

            return false;
        }

        /// <summary>
        /// Builds formList, the message classes that CheckRestrictForms lets through, from the
        /// built-in IPM classes plus forms found under HKCU\Software\Classes\CLSID. Each form found
        /// is recorded in customForms and raised as a Custom Form issue. Every CLSID subkey is
        /// handled in its own try, so an unreadable key is logged and the scan moves on.
        /// customForms is saved with WriteCustomForms at the end.
        /// </summary>
        public static bool UpdateFormList()
        {
            try
            {
                //get list of default forms
                formList.Add("IPM.Activity");
                formList.Add("IPM.Appointment");
                formList.Add("IPM.Contact");
                formList.Add("IPM.DistList");
                formList.Add("IPM.Document");
                formList.Add("IPM.OLE.Class"); //document link
                formList.Add("IPM.Note");
                formList.Add("IPM.Note.IMC.Notification");
                formList.Add("IPM.Note.Rules.OofTemplate.Microsoft"); //oof
                formList.Add("IPM.Post");
                formList.Add("IPM.StickyNote");
                formList.Add("IPM.Recall.Report"); //recall failure
                formList.Add("IPM.Outlook.Recall"); //recall sent message
                formList.Add("IPM.Remote");
                formList.Add("IPM.Note.Rules.ReplyTemplate.Microsoft"); //reply to message
                formList.Add("IPM.Report");
                formList.Add("IPM.Resend");
                formList.Add("IPM.Schedule.Meeting.Canceled"); //meeting was canceled message
                formList.Add("IPM.Schedule.Meeting.Request");
                formList.Add("IPM.Schedule.Meeting.Resp.Neg");
                formList.Add("IPM.Schedule.Meeting.Resp.Pos");
                formList.Add("IPM.Schedule.Meeting.Resp.Tent");
                formList.Add("IPM.Note.Secure"); //encrypted message
                formList.Add("IPM.Note.Secure.Sign"); //signed message
                formList.Add("IPM.Task");
                formList.Add("IPM.TaskRequest.Accept");
                formList.Add("IPM.TaskRequest.Decline");
                formList.Add("IPM.TaskRequest");
                formList.Add("IPM.TaskRequest.Update");

                WriteLogEntry(logFilePath, "Updated default forms to list.", "", 0);

                try
                {
                    // Earlier Custom Form issues are removed first, so the scan below rebuilds
                    // them from the forms found now.
                    newOutIssues.obraroNewOutlookIssues.RemoveAll(x => x.Type == "Custom Form");
                }
                catch (Exception e)
                {
                    WriteLogEntry(logFilePath, "Error removing PSTs from issue list.", e.Message, 8);
                }

                string subKey = "Software\\Classes\\CLSID";
               

                //get forms from registry
                foreach (string item in Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subKey).GetSubKeyNames())
                {
                    try
                    {
                        if (itemDebug == true)
                        {
                            WriteLogEntry(logFilePath, "Form Search CLSID", item, 0);
                        }

                        if (item.Contains("MAPI/"))
                        {
                            // For a key name such as MAPI/IPM.Note.Example the split gives an
                            // empty part and IPM.Note.Example. The second part is taken as the
                            // installed form's message class.
                            string[] formParts = Regex.Split(item, "MAPI/");
                            if (formParts.Count() >= 2)
                            {
                                if (!formList.Contains(formParts[1]))
                                {
                                    formList.Add(formParts[1]);
                                    WriteLogEntry(logFilePath, "Added installed form.", formParts[1], 0);
                                }

                                // An existing Installed entry with the same name only gets its
                                // LastDiscovery time refreshed. A new entry is added only when no
                                // Installed entry has that name.
                                bool formExists = false;

                                foreach (OutlookForm form in customForms.obraroCustomForms)
                                {
                                    if (form.Name == formParts[1] & form.Type == "Installed")
                                    {
                                        form.LastDiscovery = System.DateTime.Now;
                                        formExists = true;
                                    }
                                }

                                if (formExists == false)
                                {
                                    OutlookForm curForm = new OutlookForm();
                                    curForm.Name = formParts[1];
                                    curForm.Type = "Installed";
                                    curForm.LastDiscovery = System.DateTime.Now;
                                    customForms.obraroCustomForms.Add(curForm);
                                    WriteLogEntry(logFilePath, "Added installed form to custom form list.", formParts[1], 0);

                                }


                                AddIssue(formParts[1], "Custom Form", "Found in Standard Forms Library");


                                // ReadyForNewOutlook is set to Issues Found unless it already
                                // contains that text, and Custom Forms is merged into the reasons
                                // through AddInReasonText.
                                if (status.ReadyForNewOutlook.Contains("Issues Found") == false)
                                {
                                    status.ReadyForNewOutlook = "Issues Found";
                                }
                                status.ReadyForNewOutlookReasons = AddInReasonText(status.ReadyForNewOutlookReasons, "Custom Forms");
                            }
                        }

                        foreach (string subKeyName in Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subKey + "\\" + item).GetSubKeyNames())
                        {
                            if (itemDebug == true)
                            {
                                WriteLogEntry(logFilePath, "Form Search CLSID subkeys", subKeyName, 0);
                            }


                            // A subkey named MSGCLS, in any letter case, holds a personal form's
                            // message class as its default value. GetValue returns null when that
                            // value is absent; ToString then throws, and the error is logged for
                            // this CLSID only.
                            if (subKeyName.ToUpper() == "MSGCLS")
                            {
                                string formNamePersonal = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subKey + "\\" + item + "\\" + subKeyName).GetValue("").ToString();
                                if (!formList.Contains(formNamePersonal))
                                {
                                    formList.Add(formNamePersonal);
                                    WriteLogEntry(logFilePath, "Added personal form.", formNamePersonal, 0);
                                }

                                bool formExists = false;

                                foreach (OutlookForm form in customForms.obraroCustomForms)
                                {
                                    if (formNamePersonal.Length > 0)
                                    {
                                        if (form.Name == formNamePersonal & form.Type == "Personal")
                                        {
                                            form.LastDiscovery = System.DateTime.Now;
                                            formExists = true;
                                        }
                                    }
                                }

                                if (formExists == false)
                                {
                                    OutlookForm curForm = new OutlookForm();
                                    curForm.Name = formNamePersonal;
                                    curForm.Type = "Personal";
                                    curForm.LastDiscovery = System.DateTime.Now;
                                    customForms.obraroCustomForms.Add(curForm);
                                    WriteLogEntry(logFilePath, "Added personal form to custom form list.", formNamePersonal, 0);

                                }

                                // Personal forms are recorded with the Personal type and their own
                                // issue note; otherwise they are handled like installed forms.
                                AddIssue(formNamePersonal, "Custom Form", "Found in Personal Forms Library");

                                if (status.ReadyForNewOutlook.Contains("Issues Found") == false)
                                {
                                    status.ReadyForNewOutlook = "Issues Found";
                                }
                                status.ReadyForNewOutlookReasons = AddInReasonText(status.ReadyForNewOutlookReasons, "Custom Forms");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        WriteLogEntry(logFilePath, "Error searching registry.", e.Message, 8);
                    }
                }

                WriteCustomForms();
                
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error updating form list.", e.Message, 9);
            }

            return false;
        }

        /// <summary>
        /// Returns true when an item of messageClass may be transferred; with restrictForms off
        /// every class passes. Otherwise the class passes if it is a substring of any formList
        /// entry. IPM.Note passes, while IPM.Note.Example passes only if a listed entry contains
        /// it. An empty messageClass passes whenever formList has any entry, an empty formList
        /// blocks every class, and exceptions give false.
        /// </summary>
        static private bool CheckRestrictForms(string messageClass)
        {

            try
            {
                if (restrictForms == false)
                {
                    return true;
                }

                foreach (string form in formList)
                {
                    if (form.Contains(messageClass))
                    {
                        //form found, return true to transfer
                        return true;
                    }
                }

                //if here item wasn't found
                WriteLogEntry(logFilePath, "Form not found and restrict forms turned on.  Message will be skipped.", messageClass, 0);
                return false;
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error checking if form is in default or personal forms.", e.Message, 9);
                return false;
            }

        }

        /// <summary>
        /// Expands a fixed set of %NAME% tokens from values held in Program, matching them in any
        /// case: %username% and %UserName% both become loggedInUser. Tokens not handled here, such
        /// as %APPDATA%, are left as typed. %ONEDRIVE% does not match inside %ONEDRIVECOMMERCIAL%,
        /// because the character after ONEDRIVE differs, so the two are replaced independently. On
        /// an exception, such as null text, the text is returned as far as it was processed.
        /// </summary>
        static private string ReplaceEnvironmentVariables(string text)
        {
            try
            {
                if (text.ToUpper().Contains("%USERNAME%"))
                {
                    text = Regex.Replace(text, "%USERNAME%", loggedInUser, RegexOptions.IgnoreCase);
                }
                if (text.ToUpper().Contains("%COMPUTERNAME%"))
                {
                    text = Regex.Replace(text, "%COMPUTERNAME%", computer, RegexOptions.IgnoreCase);
                }
                if (text.ToUpper().Contains("%WINDIR%"))
                {
                    text = Regex.Replace(text, "%WINDIR%", winDir, RegexOptions.IgnoreCase);
                }
                if (text.ToUpper().Contains("%ONEDRIVE%"))
                {
                    text = Regex.Replace(text, "%ONEDRIVE%", envOneDrive, RegexOptions.IgnoreCase);
                }
                if (text.ToUpper().Contains("%ONEDRIVECOMMERCIAL%"))
                {
                    text = Regex.Replace(text, "%ONEDRIVECOMMERCIAL%", envOneDriveCommercial, RegexOptions.IgnoreCase);
                }
                if (text.ToUpper().Contains("%USERPROFILE%"))
                {
                    text = Regex.Replace(text, "%USERPROFILE%", envUSERPROFILE, RegexOptions.IgnoreCase);
                }
                if (text.ToUpper().Contains("%USERHOMEDIRECTORY%"))
                {
                    text = Regex.Replace(text, "%USERHOMEDIRECTORY%", envUserHomeDirectory, RegexOptions.IgnoreCase);
                }
                if (text.ToUpper().Contains("%PUBLIC%"))
                {
                    text = Regex.Replace(text, "%PUBLIC%", envPUBLIC, RegexOptions.IgnoreCase);
                }

                return text;
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error checking environment variables.", e.Message, 10);
                return text;
            }
        }

        /// <summary>
        /// Compares executingFolder with deployFolderName, ignoring case only. Any other
        /// difference, such as a trailing backslash on one side, counts as a different folder. Both
        /// outcomes are logged with both values; a null value throws, is logged as an error and
        /// gives false.
        /// </summary>
        static private bool CheckExecutingFolder()
        {
            try
            {
                if (executingFolder.ToUpper() == deployFolderName.ToUpper())
                {
                    WriteLogEntry(logFilePath, "Process running from same folder as deployment folder.", "Executing Folder: " + executingFolder + " - Deployment Folder: " + deployFolderName, 0);
                    return true;
                }
                else
                {
                    WriteLogEntry(logFilePath, "Process not running from same folder as deployment folder.", "Executing Folder: " + executingFolder + " - Deployment Folder: " + deployFolderName, 0);
                    return false;
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error checking to see if process is running from deployment folder.", e.Message, 8);
                WriteLogEntry(logFilePath, "Folder data.", "Executing Folder: " + executingFolder + " - Deployment Folder: " + deployFolderName, 0);
                return false;
            }
        }

        /// <summary>
        /// Wraps the two paths in DirectoryInfo objects and passes them to CopyAll, which does the
        /// recursive work and logs its own failures. Only a failure while building the
        /// DirectoryInfo objects, such as an invalid path, is logged here. Returns false on every
        /// path.
        /// </summary>
        static private bool Copy(string sourceDirectory, string targetDirectory)
        {
            try
            {
                DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
                DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

                CopyAll(diSource, diTarget);
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error setting source and target folders for copy.", e.Message, 8);
            }
            return false;
        }

        /// <summary>
        /// Recursively copies every file and subfolder of source into target. Each file and each
        /// subfolder has its own try, so one failure is logged and the rest of the tree is still
        /// copied. If creating the target folder fails, the error is logged and the file copies are
        /// still attempted, each failing and logging separately.
        /// </summary>
        static private bool CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                if (!Directory.Exists(target.FullName))
                {
                    try
                    {
                        Directory.CreateDirectory(target.FullName);
                    }
                    catch (Exception e)
                    {
                        WriteLogEntry(logFilePath, "Error creating directory.", e.Message, 8);
                    }

                }

                // Copy each file into it's new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    try
                    {

                        WriteLogEntry(logFilePath, "Copying files..", fi.Name + " to " + target.FullName, 0);

                        // Overwrite is true, so an existing file of the same name is replaced; a
                        // file that cannot be overwritten, for example one in use, throws and is
                        // handled below.
                        fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
                        

                    }
                    catch (Exception e)
                    {
                        try
                        {
                            // When copying PST Migrator for Outlook.exe fails, the existing target
                            // file is renamed to its name plus .M-D-YYYY from the current date,
                            // without zero padding. This moves it aside so the new copy can take
                            // its name. A second rename on the same day finds that name taken, so
                            // File.Move throws and the error is logged.
                            if (fi.Name == "PST Migrator for Outlook.exe")
                            {
                                File.Move(target.FullName + "\\" + fi.Name, target.FullName + "\\" + fi.Name + "." + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + "-" + DateTime.Now.Year.ToString());
                                fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
                            } 

                            else
                            {
                                WriteLogEntry(logFilePath, "Error copying file.", e.Message, 7);
                            }
                                               
                        }
                        catch(Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error copying file.", ex.Message, 7);
                        }
                    }


                }

                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    try
                    {
                        // CreateSubdirectory also succeeds when the folder already exists. The
                        // recursive call then finds the folder present and skips its own create
                        // step.
                        DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                        CopyAll(diSourceSubDir, nextTargetSubDir);
                    }
                    catch (Exception e)
                    {
                        WriteLogEntry(logFilePath, "Error processing directory.", e.Message, 6);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error running copy all.", e.Message, 6);
            }


            return false;
        }
    }
}
