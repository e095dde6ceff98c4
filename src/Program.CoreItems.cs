/*
 * Loads and saves this tool's persisted state, and provides the per-item and per-folder helpers
 * used while moving data out of PST stores into an archive folder. The state covers the PST file
 * list, the status message, the add-in list and the issue list. Each loader reads XML from the
 * registry through Registry and XML_Tasks, and falls back to an XML file in statusMessagePath when
 * that read throws. The results go into shared static fields such as pstFileRoot, status, addIns
 * and newOutIssues. The CheckItem overloads share one pipeline for each item: a class filter, an
 * optional hash check for duplicates, a form restriction, then a move or a copy into
 * archiveCurrentFold, with counts kept in itemCount, errorCount and UpdateTrackingStatistics.
 * CopyFolderView, RemoveViewUpdateText and GetFolder mirror folder views and locate folders, and
 * the log helpers rotate and prune the log files.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Microsoft.Office;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using Exception = System.Exception;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PST_Mover_for_Outlook
{
    partial class Program
    {

        /// <summary>
        /// Fills pstFileRoot from the XML in registry value pstFilesRegText under pstFilesRegPath.
        /// If that throws, it reads
        /// "&lt;statusMessagePath&gt;\&lt;computer&gt;.&lt;loggedInUser&gt;.PSTFiles.xml". If the
        /// file step also throws, it creates an empty PSTFiles and writes its serialized form back
        /// to the registry, so the next registry read finds a value. The method returns false on
        /// every path, so the result does not tell callers which source was used.
        /// </summary>
        private static bool LoadPSTFiles()
        {
            // Each loader builds its own Registry and XML_Tasks, and gives the registry helper
            // logFilePath so its own failures go to the same log.
            Registry reg = new Registry();
            reg.LogFilePath = logFilePath;
            XML_Tasks xmlTasks = new XML_Tasks();

            try
            {
                pstFileRoot = xmlTasks.DeSerializePSTFiles(reg.RegReadString(pstFilesRegPath, pstFilesRegText));
            }
            catch (Exception e)
            {
                try
                {
                    // CheckFSFolder runs on the status folder before the path is built and before
                    // its length is tested.
                    Program.CheckFSFolder(statusMessagePath);
                    // Example: statusMessagePath "C:\Data", computer "PC1" and loggedInUser "USER"
                    // give "C:\Data\PC1.USER.PSTFiles.xml".
                    string dataFilePath = statusMessagePath + @"\" + computer + "." + loggedInUser + ".PSTFiles" + ".xml";
                    // Only statusMessagePath is tested here. When it has zero or one character,
                    // the file read is skipped, pstFileRoot keeps whatever it held, and the
                    // composed path is logged in place of an error.
                    if (statusMessagePath.Length >= 2)
                    {
                        pstFileRoot = xmlTasks.DeSerializePSTFiles(File.ReadAllText(dataFilePath));
                    }
                    else
                    {
                        Program.WriteLogEntry(Program.logFilePath, "Tracking data file path too short.", dataFilePath, 6);
                    }
                    
                }
                catch
                {
                    // Reached when the file fallback throws, for example on a missing file or bad
                    // XML. The text logged is the message of the first, registry exception e, not
                    // of the file error.
                    Program.WriteLogEntry(Program.logFilePath, "Expected error until process has finished a complete cycle.  Error getting PSTFiles information from registry and file.", e.Message, 9);
                    try
                    {
                        // The empty object replaces pstFileRoot before the registry write. If that
                        // write throws, memory still holds the empty list and only the write error
                        // is logged.
                        pstFileRoot = new PSTFiles();
                        reg.RegWriteString(pstFilesRegPath, pstFilesRegText, xmlTasks.SerializeObject(pstFileRoot));
                    }
                    catch (Exception pe)
                    {
                        Program.WriteLogEntry(Program.logFilePath, "Error writing new PSTFiles information.", pe.Message, 8);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Serializes the shared status object and stores it under
        /// statusMessageRegPath/statusMessageRegText, the location LoadStatusMessage tries first. A
        /// failure in either serializing or writing is logged with message and stack trace, and
        /// false is returned either way.
        /// </summary>
        private static bool WriteRegStatusMessage()
        {
            try
            {
                Registry reg = new Registry();
                reg.LogFilePath = logFilePath;
                XML_Tasks xmlTasks = new XML_Tasks();
                reg.RegWriteString(statusMessageRegPath, statusMessageRegText, xmlTasks.SerializeObject(status));

            }
            catch (Exception e)
            {
                Program.WriteLogEntry(Program.logFilePath, "Error writing PST files registry information.", e.Message + e.StackTrace, 6);
            }
            return false;

        }

        /// <summary>
        /// Restores saved progress into the existing shared status instance, first from the
        /// registry and then from "&lt;statusMessagePath&gt;\&lt;primarySMTP&gt;.xml". The instance
        /// itself is never replaced: only the sixteen listed fields are copied from the temporary
        /// object, and any other member of status keeps its current value. That lets code that
        /// already holds status see the restored values.
        /// </summary>
        private static bool LoadStatusMessage()
        {

            Registry reg = new Registry();
            reg.LogFilePath = logFilePath;
            XML_Tasks xmlTasks = new XML_Tasks();

            try
            {
                // Deserializing happens into tempStatus before any assignment to status. A
                // registry value that cannot be parsed therefore throws before any field of the
                // shared object changes.
                StatusMessage tempStatus = xmlTasks.DeSerializeStatusMessage(reg.RegReadString(statusMessageRegPath, statusMessageRegText));

                status.FileSystemSearchCompleted = tempStatus.FileSystemSearchCompleted;
                status.FirstProcessCompletion = tempStatus.FirstProcessCompletion;
                status.ProcessedThrough = tempStatus.ProcessedThrough;
                status.AuditState = tempStatus.AuditState;
                status.LicenseStatus = tempStatus.LicenseStatus;
                status.LastStatus = tempStatus.LastStatus;
                status.MigrationState = tempStatus.MigrationState;
                status.RemovalState = tempStatus.RemovalState;
                status.Quota_State = tempStatus.Quota_State;
                status.ScanPSTPath = tempStatus.ScanPSTPath;
                status.CustomFormCount = tempStatus.CustomFormCount;
                status.AddInIssueCount = tempStatus.AddInIssueCount;
                status.PstsWithCCInfo = tempStatus.PstsWithCCInfo;
                status.PstsWithSSNInfo = tempStatus.PstsWithSSNInfo;
                status.OutlookVersion = tempStatus.OutlookVersion;
                status.DefaultProfileName = tempStatus.DefaultProfileName;
                

            }
            catch (Exception e)
            {
                try
                {
                    Program.CheckFSFolder(statusMessagePath);
                    // Unlike the other fallbacks, which key the file on computer and user, this
                    // one is named after primarySMTP with ".xml" appended.
                    string dataFilePath = statusMessagePath + @"\" + primarySMTP + ".xml";
                    if (statusMessagePath.Length >= 2)
                    {
                        StatusMessage tempStatus = xmlTasks.DeSerializeStatusMessage(File.ReadAllText(dataFilePath));
                        
                        status.FileSystemSearchCompleted = tempStatus.FileSystemSearchCompleted;
                        status.FirstProcessCompletion = tempStatus.FirstProcessCompletion;
                        status.ProcessedThrough = tempStatus.ProcessedThrough;
                        status.AuditState = tempStatus.AuditState;
                        status.LicenseStatus = tempStatus.LicenseStatus;
                        status.LastStatus = tempStatus.LastStatus;
                        status.MigrationState = tempStatus.MigrationState;
                        status.RemovalState = tempStatus.RemovalState;
                        status.Quota_State = tempStatus.Quota_State;
                        status.ScanPSTPath = tempStatus.ScanPSTPath;
                        status.CustomFormCount = tempStatus.CustomFormCount;
                        status.AddInIssueCount = tempStatus.AddInIssueCount;
                        status.PstsWithCCInfo = tempStatus.PstsWithCCInfo;
                        status.PstsWithSSNInfo = tempStatus.PstsWithSSNInfo;
                        status.OutlookVersion = tempStatus.OutlookVersion;
                        status.DefaultProfileName = tempStatus.DefaultProfileName;

                    }
                    else
                    {
                        // A status path of zero or one character skips the file and leaves every
                        // field of status as it was before the call.
                        Program.WriteLogEntry(Program.logFilePath, "Tracking data file path too short.", dataFilePath, 8);
                    }
                }
                catch
                {
                    // Both sources failed. The registry exception is logged, and status keeps its
                    // earlier values apart from the two fields set below.
                    Program.WriteLogEntry(Program.logFilePath, "Expected error until process has finished a complete cycle.  Error getting status message information from registry and file.", e.Message, 9);
                }
            }
            
            // These two assignments run after both loading branches, whether either source worked
            // or not. The saved record therefore carries the current machine and user, not the
            // stored ones.
            status.ComputerName = computer;
            status.UserName = loggedInUser;
            return false;
        }

        /// <summary>
        /// Loads addIns by the same registry-then-file pattern: value addinsRegText under
        /// statusMessageRegPath, then "&lt;computer&gt;.&lt;loggedInUser&gt;.AddIns.xml". Unlike
        /// LoadPSTFiles, nothing is created or written when both fail, so addIns keeps its previous
        /// value. False is returned on every path.
        /// </summary>
        private static bool LoadPreviousAddins()
        {
            Registry reg = new Registry();
            reg.LogFilePath = logFilePath;
            XML_Tasks xmlTasks = new XML_Tasks();

            try
            {
                addIns = xmlTasks.DeSerializeAddIns(reg.RegReadString(statusMessageRegPath, addinsRegText));
            }
            catch (Exception e)
            {
                try
                {
                    Program.CheckFSFolder(statusMessagePath);
                    string dataFilePath = statusMessagePath + @"\" + computer + "." + loggedInUser + ".AddIns" + ".xml";
                    if (statusMessagePath.Length >= 2)
                    {
                        addIns = xmlTasks.DeSerializeAddIns(File.ReadAllText(dataFilePath));
                    }
                    else
                    {
                        Program.WriteLogEntry(Program.logFilePath, "Addin data file path too short.", dataFilePath, 8);
                    }
                }
                catch
                {
                    Program.WriteLogEntry(Program.logFilePath, "Expected error until process has finished a complete cycle.  Error getting previous addin information from registry and file.", e.Message, 9);
                }
            }
            return false;
        }

        /// <summary>
        /// Loads newOutIssues by the same pattern from value issuesRegText under
        /// statusMessageRegPath, then from
        /// "&lt;computer&gt;.&lt;loggedInUser&gt;.NewOutlookIssues.xml". When both fail,
        /// newOutIssues is left unchanged and nothing is written back.
        /// </summary>
        private static bool LoadPreviousIssues()
        {
            Registry reg = new Registry();
            reg.LogFilePath = logFilePath;
            XML_Tasks xmlTasks = new XML_Tasks();

            try
            {
                newOutIssues = xmlTasks.DeSerializeNewOutlookIssues(reg.RegReadString(statusMessageRegPath, issuesRegText));
            }
            catch (Exception e)
            {
                try
                {
                    Program.CheckFSFolder(statusMessagePath);
                    string dataFilePath = statusMessagePath + @"\" + computer + "." + loggedInUser + ".NewOutlookIssues" + ".xml";
                    if (statusMessagePath.Length >= 2)
                    {
                        newOutIssues = xmlTasks.DeSerializeNewOutlookIssues(File.ReadAllText(dataFilePath));
                    }
                    else
                    {
                        Program.WriteLogEntry(Program.logFilePath, "New Outlook data file path too short.", dataFilePath, 8);
                    }
                }
                catch
                {
                    Program.WriteLogEntry(Program.logFilePath, "Expected error until process has finished a complete cycle.  Error getting previous addin information from registry and file.", e.Message, 9);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the store's length in bytes after FixPath has adjusted the path. Any failure,
        /// such as a missing file, a bad path or an access error, is logged and yields 0, so
        /// callers cannot tell a failed lookup from an empty file.
        /// </summary>
        private static long GetStoreFileSize(string path)
        {
            try
            {

                return (new FileInfo(FixPath(path)).Length);
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error getting file size.", e.Message + e.StackTrace, 8);
                return 0;
            }
        }

        private static bool O365MboxFound()
        {
            try
            {
                // The session is stored in the shared session field as a side effect, so later
                // code can use it after this check.
                session = OutlookApplication.Session;
                // Outlook collections are indexed from 1, so the loop runs from 1 to Count
                // inclusive. With zero accounts the loop body never runs and the method returns
                // false.
                for (int i = 1; i <= session.Accounts.Count; i++)
                {
                    try
                    {
                        //could return an error if the user has more than one account and one is set incorrectly.
                        _Account acc = session.Accounts[i];
                        // Accounts with no autodiscover XML are skipped. The rest are matched
                        // case-insensitively by upper-casing both the XML and the
                        // MicrosoftOnlineDiscoverXMLText app setting, and the first match returns
                        // true without checking later accounts. If the setting is absent, the
                        // ToUpper call on it throws, and that is logged as a per-account error.
                        if (acc.AutoDiscoverXml != null)
                        {
                            if (acc.AutoDiscoverXml.ToUpper().Contains(System.Configuration.ConfigurationManager.AppSettings["MicrosoftOnlineDiscoverXMLText"].ToUpper()))
                            {
                                WriteLogEntry(logFilePath, "Office 365 mailbox found.", "Exiting O365 check.", 0);
                                return true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Because of the try around each account, one failing account is logged
                        // and the scan goes on with the next one.
                        WriteLogEntry(logFilePath, "Error checking account for Office365 mailbox.", e.Message, 6);
                    }

                }
                return false;
            }
            catch (Exception e)
            {

                // Covers failures outside the loop, such as getting Session or reading
                // Accounts.Count. In that case the result is false, the same as when no account
                // matches.
                WriteLogEntry(logFilePath, "Error checking for Office365 mailbox.", e.Message, 4);
                return false;
            }

        }

        /// <summary>
        /// Deletes files in the log folder whose name matches the log's base name and whose last
        /// write is more than logCleanupDays days old. The match covers the timestamped copies that
        /// RenameLastLog creates, and also the current log itself once it is old enough. An
        /// exception on any file, such as a locked one, ends the loop, and the remaining files are
        /// kept.
        /// </summary>
        private static void CleanupLogs()
        {
            try
            {
                WriteLogEntry(logFilePath, "Cleaning-up logs.", @"Older than " + logCleanupDays.ToString() + @" days.", 0);
                string folder, logName;
                folder = Path.GetDirectoryName(logFilePath);
                logName = Path.GetFileNameWithoutExtension(logFilePath);
                string[] logFiles = Directory.GetFiles(folder);
                foreach (string file in logFiles)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    // logName is used as a case-insensitive regular expression, not as a prefix.
                    // For "C:\Logs\Mover.log" the pattern is "Mover", which matches
                    // "Mover-123.log" and also any other file in the folder whose name contains
                    // "mover".
                    if (Regex.IsMatch(fileInfo.Name, logName, RegexOptions.IgnoreCase))
                    {
                        // Example: with logCleanupDays 14, the cutoff is now minus 14 days, and
                        // only files last written before that moment are deleted.
                        if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-logCleanupDays))
                        {
                            fileInfo.Delete();
                        }
                    }

                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error cleaning-up log files.", e.Message, 7);
            }
        }

        /// <summary>
        /// Moves the current log aside as
        /// "&lt;folder&gt;\&lt;logName&gt;-&lt;timestamp&gt;&lt;ext&gt;", so the next run starts a
        /// fresh file, and CleanupLogs later prunes the renamed copies by name. The timestamp joins
        /// month, day, year, hour, minute and second with no separators and no zero padding.
        /// DateTime.Now is read once for each part.
        /// </summary>
        private static bool RenameLastLog()
        {
            try
            {
                string folder, logName, timeStamp, newFileName, ext;
                        folder = Path.GetDirectoryName(logFilePath);
                        logName = Path.GetFileNameWithoutExtension(logFilePath);
                        ext = Path.GetExtension(logFilePath);
                        timeStamp = DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Year.ToString() +
                            DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                        newFileName = folder + '\\' +logName + "-" + timeStamp + ext;
                     
                        // File.Move throws if the log does not exist or the target name is already
                        // taken. Either case is logged to logFilePath and false is returned.
                        File.Move(logFilePath, newFileName);
            }
            catch (Exception e)
            {
                Program.WriteLogEntry(Program.logFilePath, "Error renaming last log.", e.Message, 7);
            }
            return false;
        }

        /// <summary>
        /// The key parameter is the value name, not a registry path. The value is always written
        /// under pstFilesRegPath, and failures are logged with false returned.
        /// </summary>
        private static bool WriteRegString(string key, string value)
        {
            try
            {
                Registry r = new Registry();
                r.LogFilePath = logFilePath;
                r.RegWriteString(pstFilesRegPath, key, value);
            }
            catch (Exception e)
            {
                Program.WriteLogEntry(Program.logFilePath, "Error writing registry key.", e.Message, 7);
            }
            return false;
        }

        /// <summary>
        /// Mirrors the views of a PST folder onto the matching archive folder. For each source view
        /// it looks for an archive view with the same name, or with the folder-suffixed name
        /// "&lt;view&gt; - &lt;folder&gt;". A matched view saved for this folder only is
        /// overwritten when its XML differs. A matched shared view (all folders of the type) is
        /// left alone, and a suffixed per-folder copy is added instead. A source view with no match
        /// is added with its own save option. Returns false on every path.
        /// </summary>
        private static bool CopyFolderView(MAPIFolder pstSubFold, MAPIFolder archiveCurrentFold)
        {
            try
            {
                
                //loop through pst folder views
                bool found = false;

                // The PST folder's current view name is read once. It decides which updated or
                // added archive view gets applied, so the archive folder ends up showing the same
                // view as the source.
                string pstCurrentView = pstSubFold.CurrentView.Name;
                string archiveCurrentView = archiveCurrentFold.CurrentView.Name;

                // Each source view has its own try, so a failure on one view is logged and the
                // rest are still processed.
                foreach (Outlook.View pstView in pstSubFold.Views)
                {
                    try
                    {

                    
                    //add or update views
                    found = false;
                    //get the name and view type
                    foreach (Outlook.View archiveView in archiveCurrentFold.Views)
                    {

                        //match first on name.  this will be the test most of the time.  if not found check for modified view name
                        if (archiveView.Name.Equals(pstView.Name) || archiveView.Name.Equals(pstView.Name + " - " + pstSubFold.Name))
                        {

                            try
                            {
                                // found is set before any comparison or write. A matched view
                                // whose update then fails is still not added again as a new view
                                // further down.
                                found = true;
                                // Differences ignore the <viewtime> element through
                                // RemoveViewUpdateText. Source XML with its view name replaced by
                                // the suffixed name also counts as equal. Example: source view
                                // "Compact" in folder "Projects" matches archive view "Compact -
                                // Projects", and the two are equal when the archive XML equals the
                                // source XML with "Compact" rewritten to "Compact - Projects".
                                if ((RemoveViewUpdateText(archiveView.XML) != RemoveViewUpdateText(pstView.XML))
                                    && (RemoveViewUpdateText(archiveView.XML) != RemoveViewUpdateText(pstView.XML).Replace(pstView.Name, pstView.Name + " - " + pstSubFold.Name))
                                    && (archiveView.SaveOption == Microsoft.Office.Interop.Outlook.OlViewSaveOption.olViewSaveOptionThisFolderEveryone ||
                                    archiveView.SaveOption == Microsoft.Office.Interop.Outlook.OlViewSaveOption.olViewSaveOptionThisFolderOnlyMe))
                                {
                                    try
                                    {
                                        archiveView.XML = pstView.XML;
                                        archiveView.Save();
                                    }
                                    catch (Exception e)
                                    {
                                        WriteLogEntry(logFilePath, "Error writing XML. View Name = " + archiveView.Name , e.Message, 8);
                                    }
                                    // After overwriting, the view is applied only if it is the PST
                                    // folder's current view. Apply failures are logged only when
                                    // itemDebug is on.
                                    if (pstCurrentView == archiveView.Name)
                                    {
                                        try
                                        {
                                            archiveView.Apply();

                                        }
                                        catch (Exception e)
                                        {
                                            if (itemDebug)
                                            {
                                                WriteLogEntry(logFilePath, "Error applying view. View Name = " + archiveView.Name, e.Message, 8);
                                            }
                                        }
                                    }
                                }
                                else//add view for folder in common view area
                                {
                                    //copy the view to the archive folder with the folder name at end of view. look for only one entry
                                    //we can set individual folders to different current views, but should not have a separate OLOOK view for each folder
                                    try
                                    {
                                        // This branch handles a name match that was not
                                        // overwritten above. Only a shared view of type
                                        // olViewSaveOptionAllFoldersOfType with differing XML
                                        // leads to any action, and the shared view itself is never
                                        // modified.
                                        if (archiveView.SaveOption == Microsoft.Office.Interop.Outlook.OlViewSaveOption.olViewSaveOptionAllFoldersOfType &&
                                            ((RemoveViewUpdateText(archiveView.XML) != RemoveViewUpdateText(pstView.XML))
                                            && (RemoveViewUpdateText(archiveView.XML) != RemoveViewUpdateText(pstView.XML).Replace(pstView.Name, pstView.Name + " - " + pstSubFold.Name))))
                                        {
                                            // Scans all archive views for the suffixed name, so
                                            // repeated runs create at most one folder-specific
                                            // copy.
                                            bool exists = false;
                                            foreach (Outlook.View existingView in archiveCurrentFold.Views)
                                            {
                                                if (existingView.Name == pstView.Name + " - " + pstSubFold.Name) { exists = true; }
                                            }
                                            if (!exists)
                                            {
                                                try
                                                {
                                                    // The copy is saved for this folder only, for
                                                    // everyone, and is applied right away whether or not
                                                    // it is the source folder's current view.
                                                    Outlook.View newView = archiveCurrentFold.Views.Add(pstView.Name + " - " + pstSubFold.Name, pstView.ViewType, Microsoft.Office.Interop.Outlook.OlViewSaveOption.olViewSaveOptionThisFolderEveryone);
                                                    newView.XML = pstView.XML;
                                                    newView.Save();
                                                    newView.Apply();
                                                }
                                                catch (Exception e)
                                                {
                                                    if (itemDebug)
                                                    {
                                                        WriteLogEntry(logFilePath, "Error adding folder named view." , e.Message, 8);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        if (itemDebug)
                                        {
                                            WriteLogEntry(logFilePath, "Error updating modified base view XML.", e.Message, 8);
                                        }
                                    }


                                }
                            }
                            catch (Exception e)
                            {
                                if (itemDebug)
                                {
                                    WriteLogEntry(logFilePath, "Error updating existing view XML.", e.Message, 8);
                                }
                            }



                        }
                    }

                    // No archive view matched by either name. A new view is added with the
                    // source's name, type and save option, its XML is copied and it is saved. It
                    // is then applied only if its name equals the PST folder's current view.
                    if (!found)
                    {
                        //add
                        try
                        {
                            if (itemDebug)
                            {
                                WriteLogEntry(logFilePath, "Adding new view.", pstView.Name, 0);
                            }
                            Outlook.View newView = archiveCurrentFold.Views.Add(pstView.Name, pstView.ViewType, pstView.SaveOption);
                            newView.XML = pstView.XML;

                            newView.Save();

                            try
                            {
                                if (newView.Name == pstCurrentView)
                                {
                                    newView.Apply();
                                }
                            }
                            catch (Exception e)
                            {
                                WriteLogEntry(logFilePath, "Error setting current view after new addition.", e.Message, 8);
                            }
                        }
                        catch (Exception e)
                        {
                            WriteLogEntry(logFilePath, "Error adding new view.", e.Message, 8);
                        }

                            }
                }
                    catch (Exception e)
                    {
                        WriteLogEntry(logFilePath, "Error in view updates.", e.Message, 8);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error copying folder views.", e.Message, 8);
            }
            return false;
        }

        /// <summary>
        /// Returns the view XML without its &lt;viewtime&gt; element, so two views can be compared
        /// without that part. Example: "a&lt;viewtime&gt;5&lt;/viewtime&gt;b" splits at
        /// "&lt;viewtime&gt;" into "a" and "5&lt;/viewtime&gt;b", that second piece splits at
        /// "&lt;/viewtime&gt;" into "5" and "b", and the result is "ab". On any exception,
        /// including a null input, the input is returned unchanged.
        /// </summary>
        private static string RemoveViewUpdateText(string text)
        {
            try
            {

            
            string returnText = text;
            // Both tags must be present; otherwise the text is returned as it came in.
            if (text.Contains("<viewtime>") && text.Contains("</viewtime>"))
            {
                // These tags contain no regular-expression metacharacters, so Regex.Split here
                // works as a plain literal split.
                string[] splitAtViewTimeStart = Regex.Split(text, "<viewtime>");
                string[] splitAtViewTimeEnd = Regex.Split(splitAtViewTimeStart[1], "</viewtime>");

                // If "</viewtime>" only appears before "<viewtime>", the second split yields one
                // element and indexing [1] throws. The catch then returns the original text.
                returnText = splitAtViewTimeStart[0] + splitAtViewTimeEnd[1];
            }
            return returnText;

            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error removing Viewupdate text.", e.Message, 8);
                return text;
            }
        }

        /// <summary>
        /// Depth-first search below subFold for a descendant whose FullFolderPath exactly equals
        /// fullFolderPath, using ordinal, case-sensitive string equality. subFold itself is not
        /// compared. The result comes back through ref foundFold, so callers must pass null: a
        /// non-null value skips the search entirely. Exceptions are logged at the level where they
        /// occur, and that level's search stops.
        /// </summary>
        private static void GetFolder(MAPIFolder subFold, string fullFolderPath, ref MAPIFolder foundFold)
        {
            try
            {
                if (foundFold == null)
                {
                    // After a deeper call sets foundFold, this loop still compares the remaining
                    // siblings. The null check at the top makes their recursive calls return at
                    // once.
                    foreach (MAPIFolder childFold in subFold.Folders)
                    {
                        if (itemDebug)
                        {
                            Program.WriteLogEntry(logFilePath, "Searching Folder.", childFold.FullFolderPath, 0);
                        }
                        if (childFold.FullFolderPath == fullFolderPath)
                        {
                            foundFold = childFold;
                            return;
                        }
                        Program.GetFolder(childFold, fullFolderPath, ref foundFold);
                    }
                }
            }
            catch (Exception e)
            {
                Program.WriteLogEntry(logFilePath, "Error finding folder.", e.Message, 7);

            }

        }


        /// <summary>
        /// Processes one mail item: a class filter, an optional duplicate check, a form
        /// restriction, then a move or copy into archiveCurrentFold. Moves are tried up to three
        /// times before the item counts as an error. As the calls in this file use them, the
        /// UpdateTrackingStatistics arguments count moves, errors and copies in that order. Any
        /// other exception falls to the outer catch, which counts one error.
        /// </summary>
        private static void CheckItem(_MailItem mItem, ref MAPIFolder archiveCurrentFold, ref MAPIFolder pstSubFold, ref object item, int pstIndex)
        {
            try
            {
                if (mItem != null)
                {
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        // A class flagged by CheckClass is never moved or copied. IGNORE leaves it
                        // in place, DELETE deletes it, and any other classAction value does
                        // nothing.
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                //do nothing
                                break;
                            case "DELETE":
                                mItem.Delete();
                                break;
                        }
                    }
                    else
                    {
                        bool exists = false;
                        // Duplicate checking runs when checkForExisting is "YES" in any case, or
                        // when tempCheckForExisting is set. The archive folder's hashes are loaded
                        // through LoadCheckForExistingHashes for each item that reaches this
                        // point.
                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                        {
                            LoadCheckForExistingHashes(ref archiveCurrentFold);
                            // The key is ReceivedTime as text plus its seconds, milliseconds and
                            // ticks. Two mails with identical ReceivedTime give the same hash, and
                            // the later one is treated as already archived.
                            exists = CheckIfExists(CheckSumSHA(mItem.ReceivedTime.ToString() + mItem.ReceivedTime.Second.ToString() + mItem.ReceivedTime.Millisecond.ToString() + mItem.ReceivedTime.Ticks.ToString()));//means we just need to sleep to allow the backoffice to sync
                            if (exists)
                            {
                                // On a hit, nothing is done to the item. The sleep countdown is
                                // reset to hashItemSleepDefault, and skipCopyStatusWrite is set.
                                hashItemSleep = hashItemSleepDefault; //set hash item sleep countdonw to max
                                skipCopyStatusWrite = true;//item already exists in destination skip refreshing update status on the statusmessage history
                            }
                        }
                        if (!exists)//item skipped if it already exists.
                        {
                            // The item is processed only if CheckRestrictForms returns true.
                            // Otherwise it stays in the PST and is not counted at all.
                            if (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass))
                            {

                                try
                                {
                                    // The subject log and the currentMessageSize update both
                                    // happen only when itemDebug is on.
                                    if (itemDebug)
                                    {
                                        if (mItem.Subject != null && mItem.MessageClass != null)
                                        {
                                            Program.WriteLogEntry(Program.logFilePath, "Item Debug", mItem.Subject + @" - " + mItem.MessageClass, 0);
                                        }
                                        if (mItem.Size >= 0)
                                        {
                                            try
                                            {
                                                currentMessageSize = mItem.Size;
                                            }
                                            catch (Exception fe)
                                            {
                                                Program.WriteLogEntry(Program.logFilePath, "Error in setting current message size.", fe.Message, 8);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Program.WriteLogEntry(Program.logFilePath, "Error in reading subject or message class.", e.Message, 8);
                                }
                                // moveOrCopy is compared case-insensitively. Any value other than
                                // MOVE or COPY leaves the item in place without counting it.
                                switch (moveOrCopy.ToUpper())
                                {
                                    case "MOVE":
                                        try
                                        {
                                            // The reminder is cleared on the source before the
                                            // move, so the archived item carries no active
                                            // reminder.
                                            mItem.ReminderSet = false;
                                            // Move returns the item now in the archive folder. It
                                            // is not used further, so its COM reference is
                                            // released at once.
                                            Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold) as _MailItem);
                                            UpdateTrackingStatistics(1, 0, 0);
                                        }
                                        catch (Exception e)
                                        {
                                            WriteLogEntry(logFilePath, "Error moving item.", e.Message, 9);
                                            // For this specific security-system message, an extra
                                            // hint about renewing digital IDs is logged.
                                            if (e.Message.Contains("Your Digital ID name cannot be found by the underlying security system"))
                                            {
                                                Program.WriteLogEntry(Program.logFilePath, "Digital ID not found.", "Update / renew digital IDs and process again.", 10);
                                            }
                                            //use a second method on move failure before adding to errors
                                            try
                                            {
                                                // The second attempt repeats the same Move call. A
                                                // success still counts as one move.
                                                WriteLogEntry(logFilePath, "Attempting second move method.", mItem.Subject, 10);
                                                Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold) as _MailItem);
                                                UpdateTrackingStatistics(1, 0, 0);


                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    //could be a contact that has problems
                                                    WriteLogEntry(logFilePath, "Attempting message class rename method.", mItem.Subject, 9);
                                                    // The third attempt changes the source item's
                                                    // MessageClass to "IPM.NOTE" before moving it, so
                                                    // the item arrives in the archive with that class.
                                                    // Only a failure here is counted in errorCount and
                                                    // in the error statistic.
                                                    mItem.MessageClass = "IPM.NOTE";
                                                    Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold) as _MailItem);
                                                    UpdateTrackingStatistics(1, 0, 0);

                                                }
                                                catch (Exception e3)
                                                {
                                                    WriteLogEntry(logFilePath, e3.Message, e3.StackTrace, 10);
                                                    UpdateTrackingStatistics(0, 1, 0);
                                                    errorCount++;
                                                }
                                            }



                                        }
                                        // The hash is recorded from the object passed in as item,
                                        // not from mItem, and it is recorded after the whole move
                                        // block.
                                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                        {
                                            AddCheckForExistingHash(item);
                                        }
                                        // Releasing and nulling mItem frees the source COM
                                        // reference. The parameter is not ref, so the caller's
                                        // variable is unaffected.
                                        Marshal.ReleaseComObject(mItem);
                                        mItem = null;
                                        itemCount++;
                                        break;
                                    case "COPY":
                                        // Copy makes a duplicate in the PST folder, and Move then
                                        // sends that duplicate to the archive, leaving the
                                        // original in place. Reminders are cleared on both the
                                        // duplicate and the moved item. There is no retry here, so
                                        // a failure goes to the outer catch.
                                        _MailItem mItemCopy = mItem.Copy() as _MailItem;
                                        mItemCopy.ReminderSet = false;
                                        _MailItem mItemMoved = mItemCopy.Move(archiveCurrentFold) as _MailItem;
                                        mItemMoved.ReminderSet = false;
                                        Marshal.ReleaseComObject(mItemMoved);
                                        itemCount++;
                                        UpdateTrackingStatistics(0, 0, 1);

                                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                        {
                                            AddCheckForExistingHash(item);
                                        }
                                        Marshal.ReleaseComObject(mItemCopy);
                                        Marshal.ReleaseComObject(mItem);
                                        mItem = null;

                                        break;
                                    default:
                                        break;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error in mail item processing", e.Message, 6);
                // When the error text reports missing permission, a hint about PSTDisableGrow is
                // logged next to the error.
                if (e.Message.Contains("You don't have appropriate permission to perform this operation"))
                {
                    WriteLogEntry(logFilePath, "Possible Resolution - For this error", "If you are using PSTDisableGrow, copy operations will error.  Disable PSTDisableGrow to resolve.", 6);
                }
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }

        /// <summary>
        /// Processes one appointment the same way as mail, with these differences. The duplicate
        /// key uses LastModificationTime. A move is tried once, and its failure goes to the outer
        /// catch. Copying uses CopyTo with olCreateAppointment instead of Copy plus Move.
        /// </summary>
        private static void CheckItem(_AppointmentItem mItem, ref MAPIFolder archiveCurrentFold, ref MAPIFolder pstSubFold)
        {
            try
            {
                if (mItem != null)
                {
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                //do nothing
                                break;
                            case "DELETE":
                                mItem.Delete();
                                break;
                        }
                    }
                    else
                    {
                        bool exists = false;
                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                        {
                            LoadCheckForExistingHashes(ref archiveCurrentFold);
                            // Appointments with identical LastModificationTime, down to the tick,
                            // produce the same key, and the later one is skipped as existing.
                            exists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second.ToString() + mItem.LastModificationTime.Millisecond.ToString() + mItem.LastModificationTime.Ticks.ToString()));//means we just need to sleep to allow the backoffice to sync
                            if (exists)
                            {
                                hashItemSleep = hashItemSleepDefault; //set hash item sleep countdonw to max
                                skipCopyStatusWrite = true;//item already exists in destination skip refreshing update status on the statusmessage history
                            }
                        }
                        if (!exists)//item skipped if it already exists.
                        {
                            if (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass))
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
                                            catch (Exception fe)
                                            {
                                                WriteLogEntry(logFilePath, "Error in setting current message size.", fe.Message, 6);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    WriteLogEntry(logFilePath, "Error in reading subject or message class.", e.Message, 8);
                                }
                                switch (moveOrCopy.ToUpper())
                                {
                                    case "MOVE":
                                        mItem.ReminderSet = false;
                                        // The moved item returned by Move is released at once.
                                        // mItem keeps referring to the source reference, which is
                                        // hashed and then released.
                                        Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));

                                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                        {
                                            // The hash is computed from mItem after the move has
                                            // already happened.
                                            AddCheckForExistingHash(mItem);
                                        }
                                        Marshal.ReleaseComObject(mItem);
                                        mItem = null;
                                        itemCount++;
                                        UpdateTrackingStatistics(1, 0, 0);
                                        break;

                                    case "COPY":
                                        mItem.ReminderSet = false;
                                        // CopyTo creates a new appointment directly in the archive
                                        // folder. The returned item is neither kept nor released
                                        // here, and the original stays in the PST.
                                        mItem.CopyTo(archiveCurrentFold, OlAppointmentCopyOptions.olCreateAppointment);
                                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                        {
                                            AddCheckForExistingHash(mItem);
                                        }
                                        Marshal.ReleaseComObject(mItem);
                                        mItem = null;
                                        itemCount++;
                                        UpdateTrackingStatistics(0, 0, 1);

                                        break;
                                    default:
                                        break;
                                }


                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error in appointment item processing.", e.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }

        /// <summary>
        /// Processes one contact. The duplicate key joins FirstName, LastName, FullNameAndCompany,
        /// Email1Address and BusinessTelephoneNumber, and a null part adds nothing to the string.
        /// Unlike the other overloads, the contact's reminder is not touched, and the size is
        /// recorded even without itemDebug. Contacts in a folder named "Deleted Items" can be
        /// skipped entirely.
        /// </summary>
        private static void CheckItem(_ContactItem mItem, ref MAPIFolder archiveCurrentFold, ref MAPIFolder pstSubFold)
        {
            try
            {

                if (mItem != null)
                {
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                //do nothing
                                break;
                            case "DELETE":
                                mItem.Delete();
                                break;
                        }
                    }
                    else
                    {
                        bool exists = false;
                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                        {
                            LoadCheckForExistingHashes(ref archiveCurrentFold);
                            // Two contacts with the same five values, for example two entries with
                            // empty names and the same email, give the same key, and the second is
                            // skipped.
                            exists = CheckIfExists(CheckSumSHA(mItem.FirstName + mItem.LastName + mItem.FullNameAndCompany + mItem.Email1Address + mItem.BusinessTelephoneNumber));//means we just need to sleep to allow the backoffice to sync
                            if (exists)
                            {
                                hashItemSleep = hashItemSleepDefault; //set hash item sleep countdonw to max
                                skipCopyStatusWrite = true;//item already exists in destination skip refreshing update status on the statusmessage history
                            }
                        }
                        if (!exists)//item skipped if it already exists.
                        {
                            if (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass))
                            {
                                if (itemDebug)
                                {
                                    if (mItem.FileAs != null)
                                    {
                                        WriteLogEntry(logFilePath, "Item Debug", mItem.FileAs, 0);
                                    }
                                }
                                // The folder name is compared case-insensitively with "Deleted
                                // Items". A skipped contact is not moved, copied or counted, and
                                // is only logged when FileAs is not null.
                                if (ignoreContactsInDeletedItems && pstSubFold.Name.ToUpper() == @"Deleted Items".ToUpper())
                                {
                                    if (mItem.FileAs != null)
                                    {
                                        //do not copy contacts from deleted item folders
                                        WriteLogEntry(logFilePath, "Ignoring contact in deleted items.", mItem.FileAs, 0);
                                    }
                                }
                                else
                                {
                                    // currentMessageSize is updated for each contact that passes
                                    // the filters, whether or not itemDebug is set.
                                    if (mItem.Size >= 0)
                                    {
                                        try
                                        {
                                            currentMessageSize = mItem.Size;
                                        }
                                        catch (Exception fe)
                                        {
                                            WriteLogEntry(logFilePath, "Error in setting current message size.", fe.Message, 6);
                                        }
                                    }
                                    switch (moveOrCopy.ToUpper())
                                    {
                                        case "MOVE":
                                            Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));

                                            if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                            {
                                                AddCheckForExistingHash(mItem);
                                            }
                                            Marshal.ReleaseComObject(mItem);
                                            mItem = null;
                                            itemCount++;
                                            UpdateTrackingStatistics(1, 0, 0);
                                            break;
                                        case "COPY":
                                            // Copy makes a duplicate in the PST folder and Move
                                            // sends it to the archive. The moved result and the
                                            // duplicate are released, and the original stays in
                                            // place.
                                            _ContactItem contCopy = (_ContactItem)mItem.Copy();
                                            Marshal.ReleaseComObject(contCopy.Move(archiveCurrentFold));
                                            if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                            {
                                                AddCheckForExistingHash(mItem);
                                            }
                                            Marshal.ReleaseComObject(contCopy);
                                            Marshal.ReleaseComObject(mItem);
                                            mItem = null;
                                            itemCount++;
                                            UpdateTrackingStatistics(0, 0, 1);
                                            break;
                                        default:
                                            break;
                                    }
                                }

                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                WriteLogEntry(logFilePath, "Error processing contact item", e.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }

        /// <summary>
        /// Processes one task the same way as an appointment: the key comes from
        /// LastModificationTime, there is no retry on a move, and all failures are counted once in
        /// the outer catch. Copying uses Copy plus Move, as for contacts.
        /// </summary>
        private static void CheckItem(_TaskItem mItem, ref MAPIFolder archiveCurrentFold, ref MAPIFolder pstSubFold)
        {
            try
            {

                if (mItem != null)
                {
                    if (mItem.MessageClass != null && CheckClass(mItem.MessageClass))
                    {
                        switch (classAction.ToUpper())
                        {
                            case "IGNORE":
                                //do nothing
                                break;
                            case "DELETE":
                                mItem.Delete();
                                break;
                        }


                    }
                    else
                    {
                        bool exists = false;
                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                        {
                            LoadCheckForExistingHashes(ref archiveCurrentFold);
                            // Tasks whose LastModificationTime is identical down to the tick
                            // produce the same key, and any after the first are treated as
                            // existing.
                            exists = CheckIfExists(CheckSumSHA(mItem.LastModificationTime.ToString() + mItem.LastModificationTime.Second.ToString() + mItem.LastModificationTime.Millisecond.ToString() + mItem.LastModificationTime.Ticks.ToString()));//means we just need to sleep to allow the backoffice to sync
                            if (exists)
                            {
                                hashItemSleep = hashItemSleepDefault; //set hash item sleep countdonw to max
                                skipCopyStatusWrite = true;//item already exists in destination skip refreshing update status on the statusmessage history
                            }
                        }



                        if (!exists)//item skipped if it already exists.
                        {
                            if (mItem.MessageClass != null && CheckRestrictForms(mItem.MessageClass))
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
                                            catch (Exception fe)
                                            {
                                                WriteLogEntry(logFilePath, "Error in setting current message size.", fe.Message, 6);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    WriteLogEntry(logFilePath, "Error in reading subject or message class.", e.Message, 8);
                                }
                                switch (moveOrCopy.ToUpper())
                                {
                                    case "MOVE":
                                        // The item returned by Move is released unused, and mItem
                                        // is then hashed, released and set to null.
                                        Marshal.ReleaseComObject(mItem.Move(archiveCurrentFold));
                                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                        {
                                            AddCheckForExistingHash(mItem);
                                        }
                                        Marshal.ReleaseComObject(mItem);
                                        mItem = null;
                                        itemCount++;
                                        UpdateTrackingStatistics(1, 0, 0);
                                        break;
                                    case "COPY":
                                        // The duplicate is created in the PST folder, moved to the
                                        // archive and released, so the original task stays in the
                                        // PST.
                                        _TaskItem taskCopy = (_TaskItem)mItem.Copy();
                                        Marshal.ReleaseComObject(taskCopy.Move(archiveCurrentFold));
                                        if (checkForExisting.ToUpper() == "YES" || tempCheckForExisting)
                                        {
                                            AddCheckForExistingHash(mItem);
                                        }
                                        Marshal.ReleaseComObject(taskCopy);
                                        Marshal.ReleaseComObject(mItem);
                                        mItem = null;
                                        itemCount++;
                                        UpdateTrackingStatistics(0, 0, 1);
                                        break;
                                    default:
                                        break;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception in the task pipeline, including in Move or Copy, is logged here
                // and counted once in errorCount and in the error statistic.
                WriteLogEntry(logFilePath, "Error processing task item.", e.Message, 6);
                errorCount++;
                UpdateTrackingStatistics(0, 1, 0);
            }
        }

    }
}
