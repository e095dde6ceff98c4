/*
 * Runs the migration as a long-lived loop: each pass resets shared static state, rereads every
 * appSettings key into static fields, then works through a fixed series of stages. Early stages
 * may end the process for deployment, deployment removal, a duplicate instance or an unaccepted
 * EULA. Later ones delete or move PSTs disconnected earlier, search the file system, wait for
 * Outlook and the target mailbox, then either copy selected PSTs into the archive folder through
 * CopyToArchive before disconnecting them, or disconnect PSTs for file moves. Tracking is saved
 * after most steps, and the end of each pass decides whether to loop again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using System.DirectoryServices;
using Exception = System.Exception;
using Application = System.Windows.Forms.Application;

namespace PST_Mover_for_Outlook
{
    partial class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The log path is not known yet, so the earliest messages go to the console only.
            Console.WriteLine("Starting PST Migrator");
            try
            {
                Console.WriteLine("Checking configuration file.");
                // VerboseLogPath is the one required key: without it nothing else can be logged,
                // so the process exits with code 1 before any other work.
                if (ConfigurationManager.AppSettings["VerboseLogPath"] == null)
                {
                    Console.WriteLine("Log file setting not found.  Exiting.");
                    Environment.Exit(1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting configuration information.\r\n\r\n" + ex.Message);
                // A configuration file that cannot be read at all also ends the process with code
                // 1.
                Environment.Exit(1);
            }
            // Registered once, outside the main loop, so later passes do not add the handler
            // again.
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);
            try
            {
                // Both calls must come before the first window is created; the status form is only
                // started later, on its own thread.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
            }
            catch { }

            // Each pass is a full run from settings to migration; the bottom of the loop, or a
            // relocation that took action, starts the next one.
            while (mainLoop)
            {
                // Everything found on the previous pass is discarded here: Outlook objects, store
                // lists, tracking lists and counters start empty so a restarted pass does not
                // reuse stale COM references or double-count.
                runStatus = "Stopped";
                criticalErrorFound = false;
                rpcErrorFound = false;
                outlookProcessingError = false;
                o365Store = null;
                o365ArchiveStore = null;
                archiveFolder = null;
                onlineArchiveFolder = null;
                connectedToOutlook = "Not Yet Evaluated";
                OutlookApplication = null;
                session = null;
                accountStores = new List<_Store>();
                accountStoreFilePaths = new List<string>();
                pstPaths = new List<string>();
                emailAddresses = new List<string>();
                emailNames = new List<string>();
                registrationLines = new List<string>();
                stores = new List<_Store>();
                pstDisconnected = false;
                pstProcessed = false;
                // errorCount starts each pass at zero and then accumulates across every store
                // processed in the pass; CopyToArchive's penalties and the allowedErrorCount tests
                // rely on this.
                errorCount = 0;
                folderCount = 0;
                itemCount = 0;
                totalFolderCount = 0;
                totalItemCount = 0;
                totalPSTSize = 0;
                storeListObj = new Stores();
                storeList = new List<Store>();
                pstFileRoot = new PSTFiles();
                pstsInFileSystem = new List<FoundPST>();
                sentFoundSMTP = new List<FoundEmail>();
                receivedFoundSMTP = new List<FoundEmail>();
                sentFromCount = 0;
                receivedByCount = 0;
                totalPSTSizeToConnect = 0;
                pstTrack = new OBRARO_PST_Track_List();
                allAddresses = new List<string>();
                try
                {
                    try
                    {
                        // Start time of the pass, used at the end for the run-time minutes written
                        // to the registry.
                        status.Start = DateTime.Now;
                        computer = Environment.MachineName;
                        loggedInUser = Environment.UserName;
                        winDir = Environment.GetEnvironmentVariable("windir");
                        envOneDrive = Environment.GetEnvironmentVariable("OneDrive");
                        envOneDriveCommercial = Environment.GetEnvironmentVariable("OneDriveCommercial");
                        envUserHomeDirectory = Environment.GetEnvironmentVariable("UserHomeDirectory");
                        envUSERPROFILE = Environment.GetEnvironmentVariable("USERPROFILE");
                        envPUBLIC = Environment.GetEnvironmentVariable("PUBLIC");
                        executingFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Replace("file:\\", string.Empty);
                        if (!executingFolder.Contains(":"))
                        {
                            executingFolder = @"\\" + executingFolder;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failure here is console-only because the log path is not set yet; the
                        // affected fields keep earlier values.
                        Console.WriteLine("Error getting environment variables. - " + ex.Message);
                    }
                    try
                    {
                        Console.WriteLine("Configuring log.");
                        if (ConfigurationManager.AppSettings["VerboseLogPath"] != null)
                        {
                            // Environment variables in the configured path are expanded before
                            // use.
                            logFilePath = ConfigurationManager.AppSettings["VerboseLogPath"];
                            logFilePath = ReplaceEnvironmentVariables(logFilePath);
                            // The log's directory is handed to CheckFSFolder before any entry is
                            // written to it.
                            CheckFSFolder(Path.GetDirectoryName(logFilePath));
                            // The shared registry helper logs to the same file.
                            oReg.LogFilePath = logFilePath;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error getting configuration information.\r\n\r\n" + ex.Message);
                        Environment.Exit(1);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["CheckForProcess"] != null)
                        {
                            // Any value containing YES in any casing turns the check on; a missing
                            // key leaves the previous value, and a read error turns it on.
                            if (ConfigurationManager.AppSettings["CheckForProcess"].ToUpper().Contains(@"YES"))
                            {
                                checkForProcess = true;
                            }
                            else
                            {
                                checkForProcess = false;
                            }
                        }
                    }
                    catch
                    {
                        checkForProcess = true;
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["AutoDeploy"] != null)
                        {
                            // Exact match only: yes in any casing works, but anything else leaves
                            // autoDeploy unchanged rather than clearing it. A missing key clears
                            // it.
                            if (ConfigurationManager.AppSettings["AutoDeploy"].ToUpper() == @"YES")
                            {
                                autoDeploy = true;
                            }
                        }
                        else
                        {
                            autoDeploy = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        autoDeploy = false;
                        // This catch can already log because the log path is set above.
                        WriteLogEntry(logFilePath, @"Error Setting AutoDeploy. Defaulting to NO.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RunAfterDeploy"] != null)
                        {
                            // Same exact-match rule as AutoDeploy: only YES in any casing turns it
                            // on, and a missing key turns it off.
                            if (ConfigurationManager.AppSettings["RunAfterDeploy"].ToUpper() == @"YES")
                            {
                                runAfterDeploy = true;
                            }
                        }
                        else
                        {
                            runAfterDeploy = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        runAfterDeploy = false;
                        Console.WriteLine("Error Setting RunAfterDeploy. Defaulting to NO. - " + ex.Message);
                        WriteLogEntry(logFilePath, @"Error Setting RunAfterDeploy. Defaulting to NO.", ex.Message, 10);
                    }
                    // Single-instance guard, active when CheckForProcess is on.
                    if (checkForProcess)
                    {
                        if (CheckProcessRunning())
                        {
                            // The new instance exits unless auto deployment is on and
                            // CheckExecutingFolder is false; that one case continues so it can
                            // copy itself into the deployment folder despite another instance
                            // running.
                            if (!autoDeploy || CheckExecutingFolder())
                            {
                                Console.WriteLine("Process already running.  Exiting.....");
                                // Exit code 0, since a running instance is not an error.
                                Environment.Exit(0);
                            }
                        }
                    }
                    // Wall-clock start time of the pass kept in the registry beside the PST file
                    // data.
                    oReg.RegWriteString(pstFilesRegPath, @"ProcessStart", DateTime.Now.ToString());
                    DateTime processStartTimeUTC = DateTime.Now.ToUniversalTime();
                    // UTC start time as fourteen digits, year, month, day, hour, minute and
                    // second, with a fixed .000000+*** suffix, the DMTF datetime layout used by
                    // WMI.
                    processStart = String.Format(@"{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", processStartTimeUTC.Year, processStartTimeUTC.Month, processStartTimeUTC.Day, processStartTimeUTC.Hour, processStartTimeUTC.Minute, processStartTimeUTC.Second) + @".000000+***";
                    // The previous log must be renamed before the Header call below deletes the
                    // file and starts a new one.
                    RenameLastLog();
                    WriteLogEntry(logFilePath, @"Header", @"DateTimeStamp" + "\t" + "Message" + "\t" + "Data", 0);
                    WriteLogEntry(logFilePath, @"Process Started", @"", 0);
                    try
                    {
                        if (ConfigurationManager.AppSettings["LogCleanupDays"] != null)
                        {
                            // An empty value gives 30 days; a value that does not parse also gives
                            // 30 through the catch; a missing key keeps the earlier value.
                            if (ConfigurationManager.AppSettings["LogCleanupDays"].Length >= 1)
                            {
                                logCleanupDays = Int32.Parse(ConfigurationManager.AppSettings["LogCleanupDays"]);
                            }
                            else
                            {
                                logCleanupDays = 30;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logCleanupDays = 30;
                        WriteLogEntry(logFilePath, @"Error setting LogCleanupDays. Default value of 30 will be used.", ex.Message, 10);
                    }
                    // Old logs are cleaned up using the retention just read.
                    CleanupLogs();
                    try
                    {
                        if (ConfigurationManager.AppSettings["DeployFolderName"] != null)
                        {
                            deployFolderName = ConfigurationManager.AppSettings["DeployFolderName"];
                            // Environment variables in the folder name are expanded, and the
                            // folder goes through CheckFSFolder before it is used.
                            deployFolderName = ReplaceEnvironmentVariables(deployFolderName);
                            CheckFSFolder(deployFolderName);
                            WriteLogEntry(logFilePath, "DeployFolderName set.", deployFolderName, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A fixed public folder is the fallback when the configured name cannot be
                        // used.
                        deployFolderName = @"c:\users\public\PST Migrator";
                        CheckFSFolder(deployFolderName);
                        WriteLogEntry(logFilePath, @"Error setting DeployFolderName. Default value of c:\users\public\PST Migrator will be used.", ex.Message, 10);
                    }
                    try
                    {
                        // AutoDeploy is read a second time now that logging works, so its value
                        // reaches the log.
                        if (ConfigurationManager.AppSettings["AutoDeploy"] != null)
                        {
                            if (ConfigurationManager.AppSettings["AutoDeploy"].ToUpper() == @"YES")
                            {
                                autoDeploy = true;
                                WriteLogEntry(logFilePath, @"AutoDeploy", "TRUE", 0);
                            }
                        }
                        else
                        {
                            autoDeploy = false;
                        }
                        WriteLogEntry(logFilePath, "AutoDeploy set.", @"value = " + autoDeploy.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        autoDeploy = false;
                        WriteLogEntry(logFilePath, @"Error Setting AutoDeploy. Defaulting to NO.", ex.Message, 10);
                    }
                    // Deploys when auto deployment is on and CheckExecutingFolder is false; the
                    // non-short-circuit & still calls CheckExecutingFolder when deployment is off.
                    if (autoDeploy & !CheckExecutingFolder())
                    {
                        // Copies the whole executing folder into the deployment folder.
                        Copy(executingFolder, deployFolderName);
                        try
                        {
                            // An HKCU Run value makes Windows start the deployed copy at each user
                            // logon; the path is quoted because it contains spaces.
                            oReg.RegWriteStringHKCU(@"Software\Microsoft\Windows\CurrentVersion\Run", "PSTMigrator", "\"" + deployFolderName + @"\PST Migrator for Outlook.exe" + "\"");
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error creating run registry key.", ex.Message, 5);
                        }
                        WriteLogEntry(logFilePath, @"AutoDeploy finished copying files and creating registry keys.  Exiting process.", @"", 0);
                        // With RunAfterDeploy on, the deployed copy is launched at once, hidden,
                        // before this instance exits.
                        if (runAfterDeploy)
                        {
                            WriteLogEntry(logFilePath, @"Starting process from deployment folder.", @"", 0);
                            Process proc = new Process();
                            ProcessStartInfo procInfo = new ProcessStartInfo();
                            procInfo.UseShellExecute = true;
                            procInfo.FileName = deployFolderName + @"\PST Migrator for Outlook.exe";
                            procInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            procInfo.CreateNoWindow = true;
                            proc.StartInfo = procInfo;
                            proc.Start();
                        }
                        // The deploying instance never migrates anything itself.
                        Environment.Exit(0);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RemoveDeployment"] != null)
                        {
                            // Only YES in any casing enables removal; a missing key disables it.
                            if (ConfigurationManager.AppSettings["RemoveDeployment"].ToUpper() == @"YES")
                            {
                                removeDeployment = true;
                                WriteLogEntry(logFilePath, @"RemoveDeployment", @"TRUE", 0);
                            }
                        }
                        else
                        {
                            removeDeployment = false;
                        }
                        WriteLogEntry(logFilePath, "RemoveDeployment set.", @"value = " + removeDeployment.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        removeDeployment = false;
                        WriteLogEntry(logFilePath, @"Error Setting RemoveDeployment. Defaulting to NO.", ex.Message, 10);
                    }
                    if (removeDeployment)
                    {
                        try
                        {
                            // Removing the Run value stops automatic starts at logon; a failure is
                            // logged at level 8 and the process still exits.
                            oReg.RegDeleteValue(@"Software\Microsoft\Windows\CurrentVersion\Run", "PSTMigrator");
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error deleting registry key.", ex.Message, 8);
                        }
                        WriteLogEntry(logFilePath, @"RemoveDeployment finished removing registry key.  Exiting process.", @"", 0);
                        Console.WriteLine();
                        // Removal runs instead of migration: the process exits with code 0.
                        Environment.Exit(0);
                    }
                    try
                    {
                        // Directory data and the top IPv4 address are gathered before the rest of
                        // the settings; failures are logged at level 9 and the run continues.
                        GetADData();
                        topIPv4 = GetIPv4();
                        status.TopIPv4 = topIPv4;
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error getting AD information.", ex.Message, 9);
                    }
                    try
                    {
                        // ToUpper is called before the null test, so a missing key throws and the
                        // catch logs a level-10 entry; copyTrackingRegistry keeps its earlier
                        // value. The same pattern applies to the other keys read this way below.
                        if (ConfigurationManager.AppSettings["CopyTrackingRegistry"].ToUpper() != null && ConfigurationManager.AppSettings["CopyTrackingRegistry"].ToUpper() == @"YES")
                        {
                            copyTrackingRegistry = true;
                        }
                        WriteLogEntry(logFilePath, @"CopyTrackingRegistry configured.", @"Set to " + copyTrackingRegistry.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting CopyTrackingRegistry. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["CopyTrackingRegistryPath"].ToUpper() != null)
                        {
                            // The path is taken as written, without environment variable
                            // expansion.
                            copyTrackingRegistryPath = ConfigurationManager.AppSettings["CopyTrackingRegistryPath"];
                        }
                        WriteLogEntry(logFilePath, @"CopyTrackingRegistryPath configured.", @"Set to " + copyTrackingRegistryPath, 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting CopyTrackingRegistryPath. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["AcceptEULA"] != null)
                        {
                            // Case-insensitive match anywhere in the value accepts the EULA.
                            if (Regex.IsMatch(ConfigurationManager.AppSettings["AcceptEULA"], @"YES", RegexOptions.IgnoreCase))
                            {
                                acceptEULA = true;
                                WriteLogEntry(logFilePath, "EULA accepted.", acceptEULA.ToString(), 0);
                            }
                            else
                            {
                                acceptEULA = false;
                                WriteLogEntry(logFilePath, "EULA not accepted.  Exiting...", "Setting value = " + acceptEULA.ToString(), 0);
                                // Any other value ends the process with code 1; a missing key
                                // leaves acceptEULA unchanged, and that field later decides
                                // whether any Outlook work happens.
                                Environment.Exit(1);
                            }
                        }
                        if (ConfigurationManager.AppSettings["MigrationType"] != null)
                        {
                            // Kept both in the status record and in migrationType, but the
                            // processing switch further down reads the raw setting again instead
                            // of either copy.
                            status.MigrationType = ConfigurationManager.AppSettings["MigrationType"];
                            migrationType = ConfigurationManager.AppSettings["MigrationType"];
                        }
                        WriteLogEntry(logFilePath, "Migration Type", status.MigrationType, 0);
                        if (ConfigurationManager.AppSettings["CheckForExisting"] != null)
                        {
                            // Stored as the raw string; it is not interpreted here.
                            checkForExisting = ConfigurationManager.AppSettings["CheckForExisting"];
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error getting settings from configuration file.  Exiting....", ex.Message, 1);
                        // Any failure in this block is treated as fatal: logged at level 1 and
                        // exit code 1.
                        Environment.Exit(1);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["TrackErrors"] != null)
                        {
                            // Enabled by any value containing YES; a missing key keeps the earlier
                            // value. WriteLogEntry counts tracked errors only while this is on.
                            if (ConfigurationManager.AppSettings["TrackErrors"].ToUpper().Contains(@"YES"))
                            {
                                trackErrors = true;
                            }
                            else
                            {
                                trackErrors = false;
                            }
                        }
                        WriteLogEntry(logFilePath, "TrackErrors set.", @"value = " + trackErrors.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        trackErrors = false;
                        WriteLogEntry(logFilePath, @"Error setting TrackErrors. Default values will be used.", ex.Message, 10);
                    }
                    // Loads the stored error tracking before its per-run counts are reset.
                    LoadOBRAROErrorTrack();
                    try
                    {
                        // Zeroes only the per-run count of each tracked error, so counts raised by
                        // WriteLogEntry during this pass describe this pass alone.
                        foreach (ErrorTrack et in errorTrack.errorList)
                        {
                            et.CurrentProcessCount = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error in resetting error tracking counts.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["TopErrorLevel"] != null)
                        {
                            if (ConfigurationManager.AppSettings["TopErrorLevel"].Length >= 1)
                            {
                                // Must be 1 to 10. Example: 12 is logged and replaced by 5; an
                                // empty value also gives 5, and a non-numeric one gives 5 through
                                // the catch.
                                topErrorLevel = Int32.Parse(ConfigurationManager.AppSettings["TopErrorLevel"]);
                                if (topErrorLevel < 1 || topErrorLevel > 10)
                                {
                                    WriteLogEntry(logFilePath, "TopErrorLevel not in allowed values. Setting to 5.", @"value = " + topErrorLevel.ToString(), 0);
                                    topErrorLevel = 5;
                                }
                            }
                            else
                            {
                                topErrorLevel = 5;
                            }
                        }
                        WriteLogEntry(logFilePath, "TopErrorLevel set.", @"value = " + topErrorLevel.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        topErrorLevel = 5;
                        WriteLogEntry(logFilePath, @"Error setting TopErrorLevel. Default value of 5 will be used.", ex.Message, 10);
                    }
                    // Defaults set before parsing, so a failed parse below leaves these values in
                    // place.
                    loopMaxCount = 5000;
                    loopCount = 0;
                    sleepTime = 60000;

                    try
                    {
                        try
                        {
                            if (ConfigurationManager.AppSettings["MaxLoops"] != null)
                            {
                                // Upper bound for the wait-for-Outlook loop; with the default
                                // 60-second sleep and 5000 loops, the wait can last several days.
                                loopMaxCount = Int32.Parse(ConfigurationManager.AppSettings["MaxLoops"]);
                            }
                            WriteLogEntry(logFilePath, "Maximum Loops Configured", loopMaxCount.ToString(), 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error setting MaxLoops. Default values will be used.", ex.Message, 10);
                        }
                        WriteLogEntry(logFilePath, "Computer Name Discovered", computer, 0);
                        WriteLogEntry(logFilePath, "User Name Discovered", loggedInUser, 0);
                        try
                        {
                            // Turns on extra per-item and per-step debug lines; the checks further
                            // down read this flag.
                            if (ConfigurationManager.AppSettings["ItemDebug"] != null && ConfigurationManager.AppSettings["ItemDebug"].ToUpper().Contains(@"YES"))
                            {
                                itemDebug = true;
                            }
                            else
                            {
                                itemDebug = false;
                            }
                            WriteLogEntry(logFilePath, "Item Debug Setting", itemDebug.ToString(), 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error setting ItemDebug. Default values will be used.", ex.Message, 10);
                        }
                        try
                        {
                            if (ConfigurationManager.AppSettings["AuditEnabled"] != null)
                            {
                                // Stored as text and logged; it is not parsed here.
                                auditEnabled = ConfigurationManager.AppSettings["AuditEnabled"];
                            }
                            WriteLogEntry(logFilePath, "Audit Setting", auditEnabled, 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error setting AuditEnabled. Default values will be used.", ex.Message, 10);
                        }
                        try
                        {
                            if (ConfigurationManager.AppSettings["AuditLogFolder"] != null)
                            {
                                auditLogFolder = ConfigurationManager.AppSettings["AuditLogFolder"];
                                // Environment variables are expanded and the folder goes through
                                // CheckFSFolder.
                                auditLogFolder = ReplaceEnvironmentVariables(auditLogFolder);
                                CheckFSFolder(auditLogFolder);
                            }
                            WriteLogEntry(logFilePath, "Audit Folder Path", auditLogFolder, 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error setting AuditLogFolder. Default values will be used.", ex.Message, 10);
                        }
                        try
                        {
                            if (ConfigurationManager.AppSettings["SpecialClassList"] != null)
                            {
                                // The pipe-separated class list that CheckClass matches message
                                // classes against.
                                classList = ConfigurationManager.AppSettings["SpecialClassList"];
                            }
                            WriteLogEntry(logFilePath, "Special class list configured", classList, 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error setting SpecialClassList. Default values will be used.", ex.Message, 10);
                        }
                        try
                        {
                            if (ConfigurationManager.AppSettings["SpecialClassAction"] != null)
                            {
                                // The action text paired with the special class list; stored as
                                // text.
                                classAction = ConfigurationManager.AppSettings["SpecialClassAction"];
                            }
                            WriteLogEntry(logFilePath, "Special class action configured", classAction, 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error setting SpecialClassAction. Default values will be used.", ex.Message, 10);
                        }
                        try
                        {
                            // Read before ItemSleepMilliseconds because the minimum sleep depends
                            // on it. A missing key throws on ToUpper, and that error is logged
                            // only when ItemDebug is on.
                            if (ConfigurationManager.AppSettings["UseOnlineArchive"].ToUpper() != null && ConfigurationManager.AppSettings["UseOnlineArchive"].ToUpper() == @"YES")
                            {
                                useOnlineArchive = true;
                            }
                            WriteLogEntry(logFilePath, @"Use Online Archive configured.", @"Set to " + useOnlineArchive.ToString(), 0);
                        }
                        catch (Exception ex)
                        {
                            if (itemDebug)
                            {
                                WriteLogEntry(logFilePath, @"Error setting UseOnlineArchive. Default values will be used.", ex.Message, 10);
                            }
                        }
                        try
                        {
                            if (ConfigurationManager.AppSettings["DelayStartSeconds"] != null)
                            {
                                // Seconds to milliseconds. Example: 90 gives 90000; the
                                // delayed-start step below acts only when the value is at least
                                // 1000.
                                startDelay = Int32.Parse(ConfigurationManager.AppSettings["DelayStartSeconds"]) * 1000;
                            }
                            WriteLogEntry(logFilePath, "Migration Delay Configured", startDelay.ToString(), 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error setting DelayStartSeconds. Default values will be used.", ex.Message, 10);
                        }
                        try
                        {
                            if (ConfigurationManager.AppSettings["LoopSleepSeconds"] != null)
                            {
                                // Seconds to milliseconds for the wait between Outlook checks.
                                // Example: 30 gives 30000.
                                sleepTime = Int32.Parse(ConfigurationManager.AppSettings["LoopSleepSeconds"]) * 1000;
                            }
                            WriteLogEntry(logFilePath, "Loop Sleep Configured", (sleepTime / 1000).ToString(), 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error setting LoopSleepSeconds. Default values will be used.", ex.Message, 10);
                        }
                        try
                        {
                            if (ConfigurationManager.AppSettings["ItemSleepMilliseconds"] != null)
                            {
                                // Minimum pause in milliseconds: 1200 when the online archive is
                                // used, 400 otherwise. Example: 500 becomes 1200 with the online
                                // archive and stays 500 without it. A missing key keeps the
                                // earlier value.
                                itemSleep = Int32.Parse(ConfigurationManager.AppSettings["ItemSleepMilliseconds"]);
                                if (useOnlineArchive)
                                {
                                    if (itemSleep < 1200)
                                    {
                                        itemSleep = 1200;
                                        WriteLogEntry(logFilePath, "Item Sleep Configured - Setting too high using online archive migration value.", itemSleep.ToString(), 0);
                                    }
                                    else
                                    {
                                        WriteLogEntry(logFilePath, "Item Sleep Configured", itemSleep.ToString(), 0);
                                    }
                                }
                                else
                                {
                                    if (itemSleep < 400)
                                    {
                                        itemSleep = 400;
                                        WriteLogEntry(logFilePath, "Item Sleep Configured - Setting too high using default value.", itemSleep.ToString(), 0);
                                    }
                                    else
                                    {
                                        WriteLogEntry(logFilePath, "Item Sleep Configured", itemSleep.ToString(), 0);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, "Error setting ItemSleepMilliseconds. Default values will be used.", ex.Message, 10);
                        }
                        try
                        {
                            if (ConfigurationManager.AppSettings["AllowedErrorCount"] != null)
                            {
                                if (ConfigurationManager.AppSettings["AllowedErrorCount"].Length >= 1)
                                {
                                    // An empty value gives 10 and an unparsable one gives 10
                                    // through the catch. CopyToArchive penalties add this value
                                    // plus one, so any single penalty exceeds the limit.
                                    allowedErrorCount = Int32.Parse(ConfigurationManager.AppSettings["AllowedErrorCount"]);
                                }
                                else
                                {
                                    allowedErrorCount = 10;
                                }
                                WriteLogEntry(logFilePath, @"AllowedErrorCount set.", @"value = " + allowedErrorCount.ToString(), 0);
                            }
                        }
                        catch (Exception ex)
                        {
                            allowedErrorCount = 10;
                            WriteLogEntry(logFilePath, @"Error setting AllowedErrorCount. Default value of 10  will be used.", ex.Message, 10);
                        }
                        try
                        {
                            // Missing keys throw on ToUpper and are logged; the flag keeps its
                            // earlier value.
                            if (ConfigurationManager.AppSettings["ExcludeNetworkPSTs"].ToUpper() != null && ConfigurationManager.AppSettings["ExcludeNetworkPSTs"].ToUpper() == @"YES")
                            {
                                excludeNetworkPSTs = true;
                            }
                            WriteLogEntry(logFilePath, @"ExcludeNetworkPSTs configured.", @"Set to " + excludeNetworkPSTs.ToString(), 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error setting ExcludeNetworkPSTs. Default values will be used.", ex.Message, 10);
                        }
                        try
                        {
                            // Same pattern: enabled only by an exact YES in any casing.
                            if (ConfigurationManager.AppSettings["AutoCorrectRegistry"].ToUpper() != null && ConfigurationManager.AppSettings["AutoCorrectRegistry"].ToUpper() == @"YES")
                            {
                                autoCorrectRegistry = true;
                            }
                            WriteLogEntry(logFilePath, @"AutoCorrectRegistry configured.", @"Set to " + autoCorrectRegistry.ToString(), 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error setting AutoCorrectRegistry. Default values will be used.", ex.Message, 10);
                        }
                        try
                        {
                            // Same pattern as the flags above.
                            if (ConfigurationManager.AppSettings["RelocateExclude"].ToUpper() != null && ConfigurationManager.AppSettings["RelocateExclude"].ToUpper() == @"YES")
                            {
                                relocateExclude = true;
                            }
                            WriteLogEntry(logFilePath, @"RelocateExclude configured.", @"Set to " + relocateExclude.ToString(), 0);
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error setting RelocateExclude. Default values will be used.", ex.Message, 10);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting values. Default values will be used.", ex.Message, 10);
                        // Reached only when an exception escapes the inner blocks; the item pause
                        // is forced to 1200 ms.
                        itemSleep = 1200;
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["FileActionSleep"] != null)
                        {
                            // Minutes to milliseconds. Example: 5 gives 300000. The retry loops
                            // for file moves sleep this long between attempts.
                            fileMoveSleep = Int32.Parse(ConfigurationManager.AppSettings["FileActionSleep"]) * 60 * 1000;
                        }
                        WriteLogEntry(logFilePath, "File Action Sleep Configured", fileMoveSleep.ToString() + " milliseconds", 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error setting FileActionSleep.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["PST_File_Store"] != null)
                        {
                            // Environment variables are expanded and the folder goes through
                            // CheckFSFolder.
                            pstFileStorePath = ConfigurationManager.AppSettings["PST_File_Store"];
                            pstFileStorePath = ReplaceEnvironmentVariables(pstFileStorePath);
                            CheckFSFolder(pstFileStorePath);
                        }
                        else
                        {
                            // With no key, the store path defaults to the user's Documents folder
                            // from USERPROFILE.
                            pstFileStorePath = envUSERPROFILE + @"\Documents";
                        }
                        WriteLogEntry(logFilePath, "PST_File_Store Configured", pstFileStorePath, 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, "Error setting PST_File_Store.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["UseRobocopy"].ToUpper() != null)
                        {
                            // Any value other than YES turns it off; a missing key throws on
                            // ToUpper and keeps the earlier value.
                            if (ConfigurationManager.AppSettings["UseRobocopy"].ToUpper() == @"YES")
                            {
                                useRobocopy = true;
                            }
                            else
                            {
                                useRobocopy = false;
                            }
                            WriteLogEntry(logFilePath, @"UseRobocopy configured.", @"Set to " + useRobocopy.ToString(), 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting UseRobocopy. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RCLimitBandwidth"].ToUpper() != null)
                        {
                            // Bandwidth limiting is off unless the value is exactly YES in any
                            // casing.
                            if (ConfigurationManager.AppSettings["RCLimitBandwidth"].ToUpper() == @"YES")
                            {
                                rcLimitBandwidth = true;
                            }
                            else
                            {
                                rcLimitBandwidth = false;
                            }
                            WriteLogEntry(logFilePath, @"RCLimitBandwidth configured.", @"Set to " + rcLimitBandwidth.ToString(), 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting RCLimitBandwidth. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RCAvailableBandwidth"] != null && ConfigurationManager.AppSettings["RCAvailableBandwidth"].Length >= 1)
                        {
                            // Parsed as a double; an empty or missing value keeps the previous
                            // figure, which is also what the error message reports.
                            rcAvailableBandwidth = double.Parse(ConfigurationManager.AppSettings["RCAvailableBandwidth"]);
                        }
                        WriteLogEntry(logFilePath, @"RCAvailableBandwidth set.", @"value = " + rcAvailableBandwidth.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting RCAvailableBandwidth. Default value of " + rcAvailableBandwidth.ToString() + " will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RCDesiredBandwidth"] != null && ConfigurationManager.AppSettings["RCDesiredBandwidth"].Length >= 1)
                        {
                            // Same rule as the available bandwidth.
                            rcDesiredBandwidth = double.Parse(ConfigurationManager.AppSettings["RCDesiredBandwidth"]);
                        }
                        WriteLogEntry(logFilePath, @"RCDesiredBandwidth set.", @"value = " + rcDesiredBandwidth.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting RCDesiredBandwidth. Default value of " + rcDesiredBandwidth.ToString() + " will be used.", ex.Message, 10);
                    }
                    try
                    {
                        // The gap is computed only when limiting is on, both figures are positive
                        // and the desired rate is below the available one.
                        if (rcLimitBandwidth && rcAvailableBandwidth > 0 && rcDesiredBandwidth > 0 && rcAvailableBandwidth > rcDesiredBandwidth)
                        {
                            // Gap from the two rates. Example: available 1000 and desired 250 give
                            // (1 - 0.25) * 1000 / (250 / 512) = 750 / 0.48828125 = 1536, rounded
                            // to a whole number.
                            rcIPG = Math.Round((1 - rcDesiredBandwidth / rcAvailableBandwidth) * 1000 / (rcDesiredBandwidth / 512), 0); 
                            WriteLogEntry(logFilePath, @"IPG configured.", @"value = " + rcIPG.ToString(), 0);
                            if (rcIPG < 0)
                            {
                                // A negative gap switches bandwidth limiting off for the rest of
                                // the pass.
                                rcLimitBandwidth = false;
                                WriteLogEntry(logFilePath, @"Calculated value for IPG is lower than 0.", @"Disabling bandwidth restriction for Robocopy.", 0);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error calculating IPG.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RoboCopyOptions"] != null)
                        {
                            // Extra copy options are stored as given, with no checking.
                            roboCopyOptions = ConfigurationManager.AppSettings["RoboCopyOptions"];
                        }
                    }
                    catch
                    {
                        WriteLogEntry(logFilePath, @"Error setting RoboCopyOptions.", @"", 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["DisconnectMessagePath"] != null)
                        {
                            // Path to the disconnect message, stored without environment variable
                            // expansion.
                            disconnectMessagePath = ConfigurationManager.AppSettings["DisconnectMessagePath"];
                        }
                    }
                    catch
                    {
                        WriteLogEntry(logFilePath, @"Error setting disconnect message path.", @"", 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["SubFolderName"] != null)
                        {
                            subFolderName = ConfigurationManager.AppSettings["SubFolderName"];
                            // Environment variables in the subfolder name are expanded; an error
                            // clears the name.
                            subFolderName = ReplaceEnvironmentVariables(subFolderName);
                        }
                    }
                    catch
                    {
                        subFolderName = "";
                        WriteLogEntry(logFilePath, @"Error setting SubFolderName.", @"", 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RegistrationFilePath"] != null)
                        {
                            registrationFilePath = ConfigurationManager.AppSettings["RegistrationFilePath"];
                            // A bare file name longer than four characters is resolved against the
                            // executing folder. Example: reg.txt becomes the executing folder plus
                            // \reg.txt; a value containing a backslash is used as written.
                            if (!registrationFilePath.Contains(@"\") && registrationFilePath.Length > 4)
                            {
                                registrationFilePath = executingFolder + @"\" + registrationFilePath;
                            }
                            WriteLogEntry(logFilePath, "Registration file path set.", registrationFilePath, 0);
                        }
                    }
                    catch
                    {
                        WriteLogEntry(logFilePath, @"Error setting registration file path.", @"", 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["DeleteDisconnectedPSTs"] != null && ConfigurationManager.AppSettings["DeleteDisconnectedPSTs"].ToUpper().Contains(@"YES"))
                        {
                            // Enabled by any value containing YES; the day count below decides
                            // when a disconnected PST is deleted.
                            deleteDisconnected = true;
                        }
                        WriteLogEntry(logFilePath, @"Delete disconnected PST set.", @"value = " + deleteDisconnected.ToString(), 0);
                        if (ConfigurationManager.AppSettings["DeleteDisconnectedDays"] != null)
                        {
                            // Days after disconnection before deletion, parsed as a double.
                            // Example: 30 means a PST disconnected 31 days ago qualifies.
                            deleteDisconnectedDays = double.Parse(ConfigurationManager.AppSettings["DeleteDisconnectedDays"]);
                        }
                        WriteLogEntry(logFilePath, @"Delete disconnected days set.", @"value = " + deleteDisconnectedDays.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting disconnected PST values. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["UsePSTNameAsSubFolder"] != null)
                        {
                            // Places each PST's items under a subfolder named after the store's
                            // display name.
                            if (ConfigurationManager.AppSettings["UsePSTNameAsSubFolder"].ToUpper().Contains(@"YES"))
                            {
                                usePSTNameAsSubFolder = true;
                            }
                            else
                            {
                                usePSTNameAsSubFolder = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"UsePSTNameAsSubFolder set.", @"value = " + usePSTNameAsSubFolder.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        usePSTNameAsSubFolder = false;
                        WriteLogEntry(logFilePath, @"Error setting UsePSTNameAsSubFolder. Default value of disabled will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["UsePSTFileNameAsSubFolder"] != null)
                        {
                            // Places items under a subfolder named after the PST file name without
                            // extension; with both options on, this folder is created inside the
                            // display-name folder.
                            if (ConfigurationManager.AppSettings["UsePSTFileNameAsSubFolder"].ToUpper().Contains(@"YES"))
                            {
                                usePSTFileNameAsSubFolder = true;
                            }
                            else
                            {
                                usePSTFileNameAsSubFolder = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"UsePSTFileNameAsSubFolder set.", @"value = " + usePSTFileNameAsSubFolder.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        usePSTFileNameAsSubFolder = false;
                        WriteLogEntry(logFilePath, @"Error setting UsePSTFileNameAsSubFolder. Default value of disabled will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IgnoreContactsInDeletedItems"] != null)
                        {
                            // Note the catch defaults this to enabled, unlike a missing key, which
                            // keeps the earlier value.
                            if (ConfigurationManager.AppSettings["IgnoreContactsInDeletedItems"].ToUpper().Contains(@"YES"))
                            {
                                ignoreContactsInDeletedItems = true;
                            }
                            else
                            {
                                ignoreContactsInDeletedItems = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"IgnoreContactsInDeletedItems set.", @"value = " + ignoreContactsInDeletedItems.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        ignoreContactsInDeletedItems = true;
                        WriteLogEntry(logFilePath, @"Error setting IgnoreContactsInDeletedItems. Default value of enabled will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IgnoreDraftsFolder"] != null)
                        {
                            // On a read error the flag is set to true.
                            if (ConfigurationManager.AppSettings["IgnoreDraftsFolder"].ToUpper().Contains(@"YES"))
                            {
                                ignoreDraftsFolder = true;
                            }
                            else
                            {
                                ignoreDraftsFolder = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"IgnoreDraftsFolder set.", @"value = " + ignoreDraftsFolder.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        ignoreDraftsFolder = true;
                        WriteLogEntry(logFilePath, @"Error setting IgnoreDraftsFolder. Default value of disabled will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["OutlookRecallMsgAction"] != null)
                        {
                            // Values of three characters or fewer fall back to Ignore;
                            // CheckMessageRecall deletes recall messages only when the action
                            // reads Delete in any casing.
                            if (ConfigurationManager.AppSettings["OutlookRecallMsgAction"].Length > 3)
                            {
                                outlookRecallMsgAction = ConfigurationManager.AppSettings["OutlookRecallMsgAction"];
                            }
                            else
                            {
                                outlookRecallMsgAction = "Ignore";
                            }
                        }
                        WriteLogEntry(logFilePath, @"OutlookRecallMsgAction set.", @"value = " + outlookRecallMsgAction, 0);
                    }
                    catch (Exception ex)
                    {
                        outlookRecallMsgAction = "Ignore";
                        WriteLogEntry(logFilePath, @"Error setting OutlookRecallMsgAction. Default value of Ignore will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["QuotaCheck"] != null)
                        {
                            if (ConfigurationManager.AppSettings["QuotaCheck"].ToUpper().Contains(@"YES"))
                            {
                                // On a read error the quota check defaults to on.
                                quotaCheck = true;
                            }
                            else
                            {
                                quotaCheck = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"QuotaCheck set.", @"value = " + quotaCheck.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        quotaCheck = true;
                        WriteLogEntry(logFilePath, @"Error setting QuotaCheck. Default value of true will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["QuotaCheckPercent"] != null)
                        {
                            if (ConfigurationManager.AppSettings["QuotaCheckPercent"].Length >= 1)
                            {
                                // Percent to fraction rounded to two places. Example: 85 gives
                                // 0.85; an empty value gives 0.9.
                                quotaCheckPercent = double.Parse(ConfigurationManager.AppSettings["QuotaCheckPercent"]);
                                quotaCheckPercent = Math.Round(quotaCheckPercent / 100, 2);
                            }
                            else
                            {
                                quotaCheckPercent = .9;
                            }
                        }
                        WriteLogEntry(logFilePath, @"QuotaCheckPercent set.", @"value = " + quotaCheckPercent.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        quotaCheckPercent = .9;
                        WriteLogEntry(logFilePath, @"Error setting QuotaCheckPercent. Default value of .90 will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["QuotaCheckManualSize"] != null)
                        {
                            if (ConfigurationManager.AppSettings["QuotaCheckManualSize"].Length >= 1)
                            {
                                // A manual target size given as a double; empty values and read
                                // errors use the fixed default.
                                targetLimit = double.Parse(ConfigurationManager.AppSettings["QuotaCheckManualSize"]);
                            }
                            else
                            {
                                targetLimit = double.Parse("107374182400");
                            }
                        }
                        WriteLogEntry(logFilePath, @"QuotaCheckManualSize set.", @"value = " + targetLimit.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        targetLimit = double.Parse("107374182400");
                        WriteLogEntry(logFilePath, @"Error setting QuotaCheckManualSize. Default value of 107374182400 will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["LoopUntil365Found"] != null)
                        {
                            if (ConfigurationManager.AppSettings["LoopUntil365Found"].ToUpper().Contains(@"YES"))
                            {
                                // When on, the pass waits indefinitely for the target mailbox
                                // further down.
                                loopUntil365Found = true;
                            }
                            else
                            {
                                loopUntil365Found = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"LoopUntil365Found set.", @"value = " + loopUntil365Found.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        loopUntil365Found = true;
                        WriteLogEntry(logFilePath, @"Error setting LoopUntil365Found. Default value of true will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["LoopUntil365FoundSleepMin"] != null)
                        {
                            if (ConfigurationManager.AppSettings["LoopUntil365FoundSleepMin"].Length >= 1)
                            {
                                // Minutes between mailbox checks; an empty or bad value gives 10.
                                loopUntil365FoundSleepMin = Int32.Parse(ConfigurationManager.AppSettings["LoopUntil365FoundSleepMin"]);
                            }
                            else
                            {
                                loopUntil365FoundSleepMin = 10;
                            }
                        }
                        WriteLogEntry(logFilePath, @"LoopUntil365FoundSleepMin set.", @"value = " + loopUntil365FoundSleepMin.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        loopUntil365FoundSleepMin = 10;
                        WriteLogEntry(logFilePath, @"Error setting LoopUntil365FoundSleepMin. Default value of 10 will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["CopyFolderViews"] != null)
                        {
                            // Read by CopyToArchive before each folder's items are copied.
                            if (ConfigurationManager.AppSettings["CopyFolderViews"].ToUpper().Contains(@"YES"))
                            {
                                copyFolderViews = true;
                            }
                            else
                            {
                                copyFolderViews = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"CopyFolderViews set.", @"value = " + copyFolderViews.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        copyFolderViews = true;
                        WriteLogEntry(logFilePath, @"Error setting CopyFolderViews. Default value of true will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["SearchForDisconnectedPSTs"] != null)
                        {
                            // Controls the file-system search for PSTs that are not connected to
                            // Outlook.
                            if (ConfigurationManager.AppSettings["SearchForDisconnectedPSTs"].ToUpper().Contains(@"YES"))
                            {
                                searchForDisconnectedPSTs = true;
                            }
                            else
                            {
                                searchForDisconnectedPSTs = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"SearchForDisconnectedPSTs set.", @"value = " + searchForDisconnectedPSTs.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        searchForDisconnectedPSTs = false;
                        WriteLogEntry(logFilePath, @"Error setting SearchForDisconnectedPSTs. Default value of false will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["SingleSearchFileSystem"] != null)
                        {
                            // When on, previously found PSTs are evaluated even though the
                            // file-system search also runs.
                            if (ConfigurationManager.AppSettings["SingleSearchFileSystem"].ToUpper().Contains(@"YES"))
                            {
                                singleSearchFileSystem = true;
                            }
                            else
                            {
                                singleSearchFileSystem = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"SingleSearchFileSystem set.", @"value = " + singleSearchFileSystem.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        singleSearchFileSystem = true;
                        WriteLogEntry(logFilePath, @"Error setting SingleSearchFileSystem. Default value of true will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["CheckFolderRetryMin"] != null)
                        {
                            // Retry minutes; a missing key or read error gives 0.
                            checkFolderRetryMin = Int32.Parse(ConfigurationManager.AppSettings["CheckFolderRetryMin"]);
                        }
                        else
                        {
                            checkFolderRetryMin = 0;
                        }
                        WriteLogEntry(logFilePath, @"CheckFolderRetryMin set.", checkFolderRetryMin.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        checkFolderRetryMin = 0;
                        WriteLogEntry(logFilePath, @"Error setting CheckFolderRetryMin. Default value of 0 will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["StatusMessagePath"] != null)
                        {
                            // Values shorter than two characters clear the path; longer ones have
                            // environment variables expanded.
                            if (ConfigurationManager.AppSettings["StatusMessagePath"].Length >= 2)
                            {
                                statusMessagePath = ConfigurationManager.AppSettings["StatusMessagePath"];
                                statusMessagePath = ReplaceEnvironmentVariables(statusMessagePath);
                            }
                            else
                            {
                                statusMessagePath = "";
                            }
                            WriteLogEntry(logFilePath, @"StatusMessagePath set.", @"value = " + statusMessagePath, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        statusMessagePath = "";
                        WriteLogEntry(logFilePath, @"Error setting StatusMessagePath", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["SearchPath"] != null)
                        {
                            // Same rule as StatusMessagePath: short values clear the search path.
                            if (ConfigurationManager.AppSettings["SearchPath"].Length >= 2)
                            {
                                searchPath = ConfigurationManager.AppSettings["SearchPath"];
                                searchPath = ReplaceEnvironmentVariables(searchPath);
                            }
                            else
                            {
                                searchPath = "";
                            }
                            WriteLogEntry(logFilePath, @"SearchPath set.", @"value = " + searchPath, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        searchPath = "";
                        WriteLogEntry(logFilePath, @"Error setting SearchPath. Logical drives will be searched", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["DriveTypes"] != null)
                        {
                            // Stored as text; a missing key clears it.
                            driveTypes = ConfigurationManager.AppSettings["DriveTypes"];
                        }
                        else
                        {
                            driveTypes = "";
                        }
                        WriteLogEntry(logFilePath, @"DriveTypes set.", @"value = " + driveTypes, 0);
                    }
                    catch (Exception ex)
                    {
                        driveTypes = "";
                        WriteLogEntry(logFilePath, @"Error Setting DriveTypes", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IgnorePSTFiles"] != null)
                        {
                            // Exact YES in any casing turns this on; anything else, a missing key
                            // or an error turns it off.
                            if (ConfigurationManager.AppSettings["IgnorePSTFiles"].ToUpper() == @"YES")
                            {
                                ignorePSTFiles = true;
                            }
                            else
                            {
                                ignorePSTFiles = false;
                            }
                        }
                        else
                        {
                            ignorePSTFiles = false;
                        }
                        WriteLogEntry(logFilePath, @"IgnorePSTFiles set.", @"value = " + ignorePSTFiles.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        ignorePSTFiles = false;
                        WriteLogEntry(logFilePath, @"Error Setting IgnorePSTFiles", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IgnorePSTFileNames"] != null)
                        {
                            // Kept as the raw string as well as split below.
                            ignorePSTFileNames = ConfigurationManager.AppSettings["IgnorePSTFileNames"];
                        }
                        else
                        {
                            ignorePSTFileNames = "";
                        }
                        WriteLogEntry(logFilePath, @"IgnorePSTFileNames set.", @"value = " + ignorePSTFileNames, 0);
                        // Values of three characters or more are split only when they contain a
                        // pipe. Example: a.pst|b.pst gives two names, while a single name leaves
                        // the array null and only the string holds it. Values shorter than three
                        // characters leave the array as it was.
                        if (ignorePSTFileNames != null && ignorePSTFileNames.Length >= 3)
                        {
                            if (ignorePSTFileNames.Contains(@"|"))
                            {
                                arrignorePSTFileNames = (Regex.Split(ignorePSTFileNames, Regex.Escape(@"|")));
                            }
                            else
                            {
                                arrignorePSTFileNames = null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ignorePSTFileNames = "";
                        WriteLogEntry(logFilePath, @"Error setting ignore file names", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IgnorePSTPaths"] != null)
                        {
                            if (ConfigurationManager.AppSettings["IgnorePSTPaths"].ToUpper() == @"YES")
                            {
                                ignorePSTPaths = true;
                                WriteLogEntry(logFilePath, @"IgnorePSTPaths", @"TRUE", 0);
                            }
                            else
                            {
                                ignorePSTPaths = false;
                            }
                        }
                        else
                        {
                            ignorePSTPaths = false;
                        }
                        WriteLogEntry(logFilePath, @"IgnorePSTPaths set.", @"value = " + ignorePSTPaths.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        ignorePSTPaths = false;
                        WriteLogEntry(logFilePath, @"Error Setting IgnorePSTPaths", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IgnorePSTFilePaths"] != null)
                        {
                            ignorePSTFilePaths = ConfigurationManager.AppSettings["IgnorePSTFilePaths"];
                            // Environment variables are expanded before splitting, so each path in
                            // the list can use them.
                            ignorePSTFilePaths = ReplaceEnvironmentVariables(ignorePSTFilePaths);
                        }
                        else
                        {
                            ignorePSTFilePaths = "";
                        }
                        WriteLogEntry(logFilePath, @"IgnorePSTFilePaths set.", @"value = " + ignorePSTFilePaths, 0);
                        if (ignorePSTFilePaths != null && ignorePSTFilePaths.Length >= 3)
                        {
                            // Same splitting rule as the file names; the number of paths added is
                            // logged.
                            if (ignorePSTFilePaths.Contains(@"|"))
                            {
                                arrignorePSTFilePaths = (Regex.Split(ignorePSTFilePaths, Regex.Escape(@"|")));
                                WriteLogEntry(logFilePath, "Paths added to ignore list.  Count of paths listed = ", arrignorePSTFilePaths.Count().ToString(), 0);
                            }
                            else
                            {
                                arrignorePSTFilePaths = null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ignorePSTFilePaths = "";
                        WriteLogEntry(logFilePath, @"Error setting IgnorePSTFilePaths", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["DisableOneDriveScan"] != null)
                        {
                            if (ConfigurationManager.AppSettings["DisableOneDriveScan"].ToUpper() == @"YES")
                            {
                                disableOneDriveScan = true;
                                WriteLogEntry(logFilePath, @"DisableOneDriveScan", @"TRUE", 0);
                            }
                            else
                            {
                                disableOneDriveScan = false;
                            }
                        }
                        else
                        {
                            // A missing key turns the OneDrive scan off, the same as YES.
                            disableOneDriveScan = true;
                        }
                        WriteLogEntry(logFilePath, @"DisableOneDriveScan set.", @"value = " + disableOneDriveScan.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        disableOneDriveScan = true;
                        WriteLogEntry(logFilePath, @"Error Setting DisableOneDriveScan", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IgnoreRecentFilesDays"] != null)
                        {
                            if (ConfigurationManager.AppSettings["IgnoreRecentFilesDays"].Length >= 1)
                            {
                                // Days within which files count as recent; an empty value gives
                                // 14.
                                ignoreRecentFilesDays = Int32.Parse(ConfigurationManager.AppSettings["IgnoreRecentFilesDays"]);
                            }
                            else
                            {
                                ignoreRecentFilesDays = 14;
                            }
                            WriteLogEntry(logFilePath, @"IgnoreRecentFilesDays set.", @"value = " + ignoreRecentFilesDays.ToString(), 0);
                        }
                        // Applied whether or not the key exists: anything at or below 2 becomes 2.
                        // Example: 1 and 2 both become 2.
                        if (ignoreRecentFilesDays <= 2)
                        {
                            ignoreRecentFilesDays = 2;
                            WriteLogEntry(logFilePath, @"IgnoreRecentFilesDays value set to low.  Setting to lowest allowable value.", @"value = " + ignoreRecentFilesDays.ToString(), 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        ignoreRecentFilesDays = 14;
                        WriteLogEntry(logFilePath, @"Error setting IgnoreRecentFilesDays. Default value of 14 will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IgnoreOldFilesDays"] != null)
                        {
                            if (ConfigurationManager.AppSettings["IgnoreOldFilesDays"].Length >= 1)
                            {
                                // Days beyond which files count as old; an empty value gives 365.
                                // The two day values form the date window used when choosing
                                // detached PSTs.
                                ignoreOldFilesDays = Int32.Parse(ConfigurationManager.AppSettings["IgnoreOldFilesDays"]);
                            }
                            else
                            {
                                ignoreOldFilesDays = 365;
                            }
                            WriteLogEntry(logFilePath, @"IgnoreOldFilesDays set.", @"value = " + ignoreOldFilesDays.ToString(), 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        ignoreOldFilesDays = 365;
                        WriteLogEntry(logFilePath, @"Error setting IgnoreOldFilesDays. Default value of 365 will be used.", ex.Message, 10);
                    }

                    try
                    {
                        if (ConfigurationManager.AppSettings["SentFromCount"] != null)
                        {
                            // A count parsed as an integer; a missing key or bad value gives 0.
                            sentFromCount = Int32.Parse(ConfigurationManager.AppSettings["SentFromCount"]);
                        }
                        else
                        {
                            sentFromCount = 0;
                        }
                        WriteLogEntry(logFilePath, @"SentFromCount set.", sentFromCount.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        sentFromCount = 0;
                        WriteLogEntry(logFilePath, @"Error setting SentFromCount. Default value of 0 will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["ReceivedByCount"] != null)
                        {
                            // Same rule as SentFromCount.
                            receivedByCount = Int32.Parse(ConfigurationManager.AppSettings["ReceivedByCount"]);
                        }
                        else
                        {
                            receivedByCount = 0;
                        }
                        WriteLogEntry(logFilePath, @"ReceivedByCount set.", receivedByCount.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting ReceivedByCount. Default value of 0 will be used.", ex.Message, 10);
                        receivedByCount = 0;
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["UserVerifyConnected"] != null)
                        {
                            // Only an exact YES in any casing turns this on, and a value other
                            // than YES keeps the earlier setting.
                            if (ConfigurationManager.AppSettings["UserVerifyConnected"].ToUpper() == @"YES")
                            {
                                userVerifyConnected = true;
                                WriteLogEntry(logFilePath, @"UserVerifyConnected", @"TRUE", 0);
                            }
                        }
                        else
                        {
                            userVerifyConnected = false;
                        }
                        WriteLogEntry(logFilePath, @"UserVerifyConnected set.", @"value = " + userVerifyConnected.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        userVerifyConnected = false;
                        WriteLogEntry(logFilePath, @"Error Setting UserVerifyConnected", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["UserVerifyDisconnected"] != null)
                        {
                            // Same rule as UserVerifyConnected.
                            if (ConfigurationManager.AppSettings["UserVerifyDisconnected"].ToUpper() == @"YES")
                            {
                                userVerifyDisconnected = true;
                                WriteLogEntry(logFilePath, @"UserVerifyDisconnected", @"TRUE", 0);
                            }
                        }
                        else
                        {
                            userVerifyDisconnected = false;
                        }
                        WriteLogEntry(logFilePath, @"UserVerifyDisconnected set.", @"value = " + userVerifyDisconnected.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        userVerifyDisconnected = false;
                        WriteLogEntry(logFilePath, @"Error Setting UserVerifyDisconnected", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["VerifyOwner"] != null)
                        {
                            // Any value other than YES turns the owner check off; a missing key
                            // keeps the earlier value.
                            if (ConfigurationManager.AppSettings["VerifyOwner"].ToUpper() == @"YES")
                            {
                                verifyOwner = true;
                                WriteLogEntry(logFilePath, @"VerifyOwner", @"TRUE", 0);
                            }
                            else
                            {
                                verifyOwner = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"VerifyOwner set.", @"value = " + verifyOwner.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        verifyOwner = false;
                        WriteLogEntry(logFilePath, @"Error Setting VerifyOwner", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["VerifyOwnerDisconnected"] != null)
                        {
                            if (ConfigurationManager.AppSettings["VerifyOwnerDisconnected"].ToUpper() == @"YES")
                            {
                                // A read error turns this check on, while a missing key keeps the
                                // earlier value.
                                verifyOwnerDisconnected = true;
                            }
                            else
                            {
                                verifyOwnerDisconnected = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"VerifyOwnerDisconnected set.", @"value = " + verifyOwnerDisconnected.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        verifyOwnerDisconnected = true;
                        WriteLogEntry(logFilePath, @"Error Setting VerifyOwnerDisconnected", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["VerifyOwnerAccount"] != null)
                        {
                            // Values shorter than two characters clear the account; a read error
                            // sets it to All.
                            if (ConfigurationManager.AppSettings["VerifyOwnerAccount"].Length >= 2)
                            {
                                verifyOwnerAccount = ConfigurationManager.AppSettings["VerifyOwnerAccount"];
                            }
                            else
                            {
                                verifyOwnerAccount = "";
                            }
                            WriteLogEntry(logFilePath, @"VerifyOwnerAccount set.", @"value = " + verifyOwnerAccount, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        verifyOwnerAccount = "All";
                        WriteLogEntry(logFilePath, @"Error setting VerifyOwnerAccount.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["UserValidateMessage"] != null)
                        {
                            if (ConfigurationManager.AppSettings["UserValidateMessage"].Length >= 2)
                            {
                                // A blank line is appended so the PST details shown after the
                                // message start on their own paragraph.
                                userValidateMessage = ConfigurationManager.AppSettings["UserValidateMessage"] + "\r\n\r\n";
                            }
                            else
                            {
                                userValidateMessage = "The following PST was found.  Would you like this PST to be migrated?\r\n\r\n";
                            }
                            WriteLogEntry(logFilePath, @"UserValidateMessage set.", @"value = " + userValidateMessage, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        userValidateMessage = "The following PST was found.  Would you like this PST to be migrated?\r\n\r\n";
                        WriteLogEntry(logFilePath, @"Error setting UserValidateMessage.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["VerifyOwnerCount"] != null)
                        {
                            // A missing key or bad value gives 10.
                            verifyOwnerCount = Int32.Parse(ConfigurationManager.AppSettings["VerifyOwnerCount"]);
                        }
                        else
                        {
                            verifyOwnerCount = 10;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting VerifyOwnerCount. Default value of 10 will be used.", ex.Message, 10);
                        verifyOwnerCount = 10;
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["VerifyOwnerTypeConnected"] != null)
                        {
                            if (ConfigurationManager.AppSettings["VerifyOwnerTypeConnected"].Length >= 2)
                            {
                                // Values shorter than two characters fall back to EMAIL.
                                verifyOwnerTypeConnected = ConfigurationManager.AppSettings["VerifyOwnerTypeConnected"];
                            }
                            else
                            {
                                verifyOwnerTypeConnected = "EMAIL";
                            }
                            WriteLogEntry(logFilePath, @"VerifyOwnerTypeConnected set.", @"value = " + verifyOwnerTypeConnected, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        verifyOwnerTypeConnected = "EMAIL";
                        WriteLogEntry(logFilePath, @"Error setting VerifyOwnerTypeConnected.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["VerifyOwnerTypeDisconnected"] != null)
                        {
                            if (ConfigurationManager.AppSettings["VerifyOwnerTypeDisconnected"].Length >= 2)
                            {
                                // Same fallback as the connected type.
                                verifyOwnerTypeDisconnected = ConfigurationManager.AppSettings["VerifyOwnerTypeDisconnected"];
                            }
                            else
                            {
                                verifyOwnerTypeDisconnected = "EMAIL";
                            }
                            WriteLogEntry(logFilePath, @"VerifyOwnerTypeDisconnected set.", @"value = " + verifyOwnerTypeDisconnected, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        verifyOwnerTypeDisconnected = "EMAIL";
                        WriteLogEntry(logFilePath, @"Error setting VerifyOwnerTypeDisconnected.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["UpdateStatsInterval"] != null)
                        {
                            if (ConfigurationManager.AppSettings["UpdateStatsInterval"].Length >= 1)
                            {
                                // Parsed as a double; an empty or bad value gives 300.
                                updateStatsInterval = double.Parse(ConfigurationManager.AppSettings["UpdateStatsInterval"]);
                            }
                            else
                            {
                                updateStatsInterval = 300;
                            }
                        }
                        WriteLogEntry(logFilePath, @"UpdateStatsInterval set.", @"value = " + updateStatsInterval.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        updateStatsInterval = 300;
                        WriteLogEntry(logFilePath, @"Error setting UpdateStatsInterval. Default value of 300 will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["UserValidateTopFolderCount"] != null)
                        {
                            if (ConfigurationManager.AppSettings["UserValidateTopFolderCount"].Length >= 1)
                            {
                                // Limit used when collecting top-level folder names of connected
                                // PSTs; the filter admits folders while the counter is at most
                                // this value, so up to this many plus one names are taken.
                                userValidateTopFolderCount = Int32.Parse(ConfigurationManager.AppSettings["UserValidateTopFolderCount"]);
                            }
                            else
                            {
                                userValidateTopFolderCount = 10;
                            }
                        }
                        WriteLogEntry(logFilePath, @"UserValidateTopFolderCount set.", @"value = " + userValidateTopFolderCount.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        userValidateTopFolderCount = 10;
                        WriteLogEntry(logFilePath, @"Error setting UserValidateTopFolderCount. Default value of 10 will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["CalculateTotalCounts"] != null)
                        {
                            // When on, folders and items are recounted after each PST is processed
                            // and stored on its tracking record.
                            if (ConfigurationManager.AppSettings["CalculateTotalCounts"].ToUpper().Contains(@"YES"))
                            {
                                calculateTotalCounts = true;
                            }
                            else
                            {
                                calculateTotalCounts = false;
                            }
                            WriteLogEntry(logFilePath, @"CalculateTotalCounts set.", @"value = " + calculateTotalCounts.ToString(), 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting CalculateTotalCounts.", ex.Message, 10);
                        calculateTotalCounts = false;
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RestrictForms"] != null)
                        {
                            // Only YES in any casing turns this on; a missing key turns it off.
                            if (ConfigurationManager.AppSettings["RestrictForms"].ToUpper() == @"YES")
                            {
                                restrictForms = true;
                                WriteLogEntry(logFilePath, @"RestrictForms", @"TRUE", 0);
                            }
                        }
                        else
                        {
                            restrictForms = false;
                        }
                        WriteLogEntry(logFilePath, @"RestrictForms set.", @"value = " + restrictForms.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        restrictForms = false;
                        WriteLogEntry(logFilePath, @"Error Setting RestrictForms", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["MoveOrCopy"] != null)
                        {
                            if (ConfigurationManager.AppSettings["MoveOrCopy"].Length >= 2)
                            {
                                // Stored upper-cased in both fields; moveOrCopyConfigSetting keeps
                                // the configured value.
                                moveOrCopy = ConfigurationManager.AppSettings["MoveOrCopy"].ToUpper();
                                moveOrCopyConfigSetting = ConfigurationManager.AppSettings["MoveOrCopy"].ToUpper();
                            }
                            else
                            {
                                // A value shorter than two characters falls back to MOVE.
                                moveOrCopy = "MOVE";
                                moveOrCopyConfigSetting = "MOVE";
                            }
                            if (moveOrCopy.ToUpper() == "COPY")
                            {
                                // Stored copy progress is loaded only in COPY mode, so
                                // CopyToArchive can resume folders from their recorded index.
                                LoadCopyStatus();
                            }
                            WriteLogEntry(logFilePath, @"MoveOrCopy set.", @"value = " + moveOrCopy, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        moveOrCopy = "MOVE";
                        moveOrCopyConfigSetting = "MOVE";
                        WriteLogEntry(logFilePath, @"Error setting MoveOrCopy.  Using default: " + moveOrCopy, ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RestartOnFailure"] != null)
                        {
                            // When on, critical errors lead to a five-minute pause and a new pass;
                            // a read error turns it on.
                            if (ConfigurationManager.AppSettings["RestartOnFailure"].ToUpper().Contains(@"YES"))
                            {
                                restartOnFailure = true;
                            }
                            else
                            {
                                restartOnFailure = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"RestartOnFailure set.", @"value = " + restartOnFailure.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        restartOnFailure = true;
                        WriteLogEntry(logFilePath, @"Error setting RestartOnFailure. Default value of enabled will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["DesiredBandwidthKbps"] != null)
                        {
                            desiredBandwidthKbps = Int32.Parse(ConfigurationManager.AppSettings["DesiredBandwidthKbps"]);
                            // Minimum of 20 kbps. Example: 10 becomes 20. A missing key gives 4096
                            // while a read error gives 3072.
                            if (desiredBandwidthKbps < 20)
                            {
                                desiredBandwidthKbps = 20;
                                WriteLogEntry(logFilePath, @"DesiredBandwidthKbps set to low.  Using default minimum.", @"value = " + desiredBandwidthKbps.ToString() + " kbps", 0);
                            }
                            else
                            {
                                WriteLogEntry(logFilePath, @"DesiredBandwidthKbps configured.", @"value = " + desiredBandwidthKbps.ToString() + " kbps", 0);

                            }
                        }
                        else
                        {
                            desiredBandwidthKbps = 4096;
                            WriteLogEntry(logFilePath, @"Could not read DesiredBandwidthKbps.  Setting default.", @"value = " + desiredBandwidthKbps.ToString() + " kbps", 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        desiredBandwidthKbps = 3072;
                        WriteLogEntry(logFilePath, @"Error setting DesiredBandwidthKbps. Default value of 3072 kbps will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["EmptyOverride"] != null)
                        {
                            // When on, detached PSTs are selected even without a matched email
                            // address.
                            if (ConfigurationManager.AppSettings["EmptyOverride"].ToUpper().Contains(@"YES"))
                            {
                                emptyOverride = true;
                            }
                            else
                            {
                                emptyOverride = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"EmptyOverride set.", @"value = " + emptyOverride.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        emptyOverride = false;
                        WriteLogEntry(logFilePath, @"Error setting EmptyOverride. Default value of disabled will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["SingleComputerName"] != null)
                        {
                            if (ConfigurationManager.AppSettings["SingleComputerName"].Length >= 1)
                            {
                                // The configured name replaces the discovered computer name in
                                // tracking for the rest of the process.
                                singleComputerName = ConfigurationManager.AppSettings["SingleComputerName"];
                                singleComputerName = ReplaceEnvironmentVariables(singleComputerName);
                                computer = singleComputerName;
                            }
                            else
                            {
                                singleComputerName = "";
                            }
                            WriteLogEntry(logFilePath, @"SingleComputerName set.", @"value = " + singleComputerName, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        singleComputerName = "";
                        WriteLogEntry(logFilePath, @"Error setting SingleComputerName", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["WriteConfigurationManagerNOIDMIF"] != null)
                        {
                            // Only YES in any casing turns it on; a missing key turns it off.
                            if (ConfigurationManager.AppSettings["WriteConfigurationManagerNOIDMIF"].ToUpper() == @"YES")
                            {
                                writeConfigurationManagerNOIDMIF = true;
                            }
                        }
                        else
                        {
                            writeConfigurationManagerNOIDMIF = false;
                        }
                        WriteLogEntry(logFilePath, @"WriteConfigurationManagerNOIDMIF set.", @"value = " + writeConfigurationManagerNOIDMIF.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        writeConfigurationManagerNOIDMIF = false;
                        WriteLogEntry(logFilePath, @"Error Setting WriteConfigurationManagerNOIDMIF", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["NOIDMIFFolder"] != null)
                        {
                            nOIDMIFFolder = ConfigurationManager.AppSettings["NOIDMIFFolder"];
                            // Environment variables are expanded and the folder goes through
                            // CheckFSFolder; on error a fixed folder is used instead.
                            nOIDMIFFolder = ReplaceEnvironmentVariables(nOIDMIFFolder);
                            CheckFSFolder(nOIDMIFFolder);
                        }
                    }
                    catch (Exception ex)
                    {
                        nOIDMIFFolder = @"c:\Windows\CCM\Inventory\noidmifs";
                        CheckFSFolder(nOIDMIFFolder);
                        WriteLogEntry(logFilePath, @"Error setting NOIDMIFFolder. Default value of c:\Windows\CCM\Inventory\noidmifs will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["NOIDMIFVersion"] != null)
                        {
                            // A missing key or bad value gives 1.
                            nOIDMIFVersion = Int32.Parse(ConfigurationManager.AppSettings["NOIDMIFVersion"]);
                            WriteLogEntry(logFilePath, @"NOIDMIFVersion configured.", @"value = " + nOIDMIFVersion.ToString(), 0);
                        }
                        else
                        {
                            nOIDMIFVersion = 1;
                            WriteLogEntry(logFilePath, @"Could not read NOIDMIFVersion.  Setting default.", @"value = " + nOIDMIFVersion.ToString(), 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        nOIDMIFVersion = 1;
                        WriteLogEntry(logFilePath, @"Error setting NOIDMIFVersion. Default value of " + nOIDMIFVersion.ToString() + " will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["AutoRemoveDeployment"] != null && ConfigurationManager.AppSettings["AutoRemoveDeployment"].ToUpper().Contains(@"YES"))
                        {
                            // Enabled by any value containing YES; the removal happens at the end
                            // of a pass once the day count has passed since the first completed
                            // run.
                            autoRemoveDeployment = true;
                        }
                        WriteLogEntry(logFilePath, @"AutoRemoveDeployment set.", @"value = " + autoRemoveDeployment.ToString(), 0);
                        if (ConfigurationManager.AppSettings["AutoRemoveDeploymentDays"] != null)
                        {
                            // Days from first completion, parsed as a double.
                            autoRemoveDeploymentDays = double.Parse(ConfigurationManager.AppSettings["AutoRemoveDeploymentDays"]);
                        }
                        WriteLogEntry(logFilePath, @"AutoRemoveDeploymentDays set.", @"value = " + autoRemoveDeploymentDays.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting AutoRemoveDeployment values. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["TagPSTImportFolderWithPolicy"] != null)
                        {
                            // Any value containing YES enables tagging of the import folder.
                            if (ConfigurationManager.AppSettings["TagPSTImportFolderWithPolicy"].ToUpper().Contains(@"YES"))
                            {
                                tagPSTImportFolderWithPolicy = true;
                            }
                            else
                            {
                                tagPSTImportFolderWithPolicy = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"TagPSTImportFolderWithPolicy set.", @"value = " + tagPSTImportFolderWithPolicy.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting TagPSTImportFolderWithPolicy. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RetentionTagPolicyID"] != null)
                        {
                            if (ConfigurationManager.AppSettings["RetentionTagPolicyID"].Length >= 2)
                            {
                                // Values shorter than two characters clear the ID.
                                retentionTagPolicyID = ConfigurationManager.AppSettings["RetentionTagPolicyID"];
                            }
                            else
                            {
                                retentionTagPolicyID = "";
                            }
                        }
                        WriteLogEntry(logFilePath, @"RetentionTagPolicyID set.", @"value = " + retentionTagPolicyID, 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting RetentionTagPolicyID.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["ArchivePeriod"] != null)
                        {
                            // Parsed as an integer; missing or bad values give 0.
                            archivePeriod = Int32.Parse(ConfigurationManager.AppSettings["ArchivePeriod"]);
                        }
                        else
                        {
                            archivePeriod = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        archivePeriod = 0;
                        WriteLogEntry(logFilePath, @"Error setting ArchivePeriod.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RetentionFlags"] != null)
                        {
                            // Same parsing and fallback as ArchivePeriod.
                            retentionFlags = Int32.Parse(ConfigurationManager.AppSettings["RetentionFlags"]);
                        }
                        else
                        {
                            retentionFlags = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        retentionFlags = 0;
                        WriteLogEntry(logFilePath, @"Error setting RetentionFlags.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RestrictRunTimes"] != null)
                        {
                            // Any value containing YES restricts run times to the schedule below.
                            if (ConfigurationManager.AppSettings["RestrictRunTimes"].ToUpper().Contains(@"YES"))
                            {
                                restrictRunTimes = true;
                            }
                            else
                            {
                                restrictRunTimes = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"RestrictRunTimes set.", @"value = " + restrictRunTimes.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        restrictRunTimes = false;
                        WriteLogEntry(logFilePath, @"Error setting RestrictRunTimes. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["AllowedRunSchedule"] != null)
                        {
                            allowedRunSchedule = ConfigurationManager.AppSettings["AllowedRunSchedule"];
                        }
                        else
                        {
                            allowedRunSchedule = "";
                        }
                        WriteLogEntry(logFilePath, @"AllowedRunSchedule set.", @"value = " + allowedRunSchedule, 0);
                        // The list is cleared each pass so rereading the schedule does not add
                        // duplicate entries.
                        allowedRunTimeList.Clear();
                        // Values of three characters or more are used; with pipes each piece is
                        // one schedule entry.
                        if (allowedRunSchedule != null && allowedRunSchedule.Length >= 3)
                        {
                            if (allowedRunSchedule.Contains(@"|"))
                            {
                                foreach (string scheduleEntry in (Regex.Split(allowedRunSchedule, Regex.Escape(@"|"))))
                                {
                                    try
                                    {
                                        AllowedRunTime allowedRunTime = new AllowedRunTime();
                                        // Each entry is parsed by AllowedRunTime; an entry that
                                        // fails is logged and skipped while the others are still
                                        // added.
                                        allowedRunTime.ProcessString(scheduleEntry);
                                        allowedRunTimeList.Add(allowedRunTime);
                                        if (itemDebug)
                                        {
                                            WriteLogEntry(logFilePath, @"Added allowed run time.", scheduleEntry, 0);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteLogEntry(logFilePath, @"Error adding AllowedRunSchedule entry.", ex.Message, 10);
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    AllowedRunTime allowedRunTime = new AllowedRunTime();
                                    // A schedule without pipes is treated as one entry.
                                    allowedRunTime.ProcessString(allowedRunSchedule);
                                    allowedRunTimeList.Add(allowedRunTime);
                                    if (itemDebug)
                                    {
                                        WriteLogEntry(logFilePath, @"Added allowed run time.", allowedRunSchedule, 0);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    WriteLogEntry(logFilePath, @"Error adding AllowedRunSchedule entry.", ex.Message, 10);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        allowedRunSchedule = "";
                        WriteLogEntry(logFilePath, @"Error setting AllowedRunSchedule.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RelocatePSTs"] != null)
                        {
                            if (ConfigurationManager.AppSettings["RelocatePSTs"].ToUpper().Contains(@"YES"))
                            {
                                relocatePSTs = true;
                                if (relocatePSTs)
                                {
                                    // Stored relocation progress is loaded only when relocation is
                                    // on.
                                    LoadRelocatePSTStatus();
                                }
                            }
                            else
                            {
                                relocatePSTs = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"RelocatePSTs set.", @"value = " + relocatePSTs.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        relocatePSTs = false;
                        WriteLogEntry(logFilePath, @"Error setting RelocatePSTs. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RelocateFrom"] != null)
                        {
                            if (ConfigurationManager.AppSettings["RelocateFrom"].Length >= 2)
                            {
                                // Environment variables are expanded; values shorter than two
                                // characters clear the source.
                                relocateFrom = ConfigurationManager.AppSettings["RelocateFrom"] ?? "";
                                relocateFrom = ReplaceEnvironmentVariables(relocateFrom);
                            }
                            else
                            {
                                relocateFrom = "";
                            }
                        }
                        WriteLogEntry(logFilePath, @"RelocateFrom set.", @"value = " + relocateFrom, 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting RelocateFrom.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RelocateTo"] != null)
                        {
                            if (ConfigurationManager.AppSettings["RelocateTo"].Length >= 2)
                            {
                                relocateTo = ConfigurationManager.AppSettings["RelocateTo"];
                                // Same rule as RelocateFrom.
                                relocateTo = ReplaceEnvironmentVariables(relocateTo);
                            }
                            else
                            {
                                relocateTo = "";
                            }
                        }
                        WriteLogEntry(logFilePath, @"RelocateTo set.", @"value = " + relocateTo, 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting RelocateTo.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RelocateCheckSpace"] != null)
                        {
                            // Any value containing YES turns the free-space check on; a read error
                            // also turns it on.
                            if (ConfigurationManager.AppSettings["RelocateCheckSpace"].ToUpper().Contains(@"YES"))
                            {
                                relocateCheckSpace = true;
                            }
                            else
                            {
                                relocateCheckSpace = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"RelocateCheckSpace set.", @"value = " + relocateCheckSpace.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        relocateCheckSpace = true;
                        WriteLogEntry(logFilePath, @"Error setting RelocateCheckSpace. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RelocateKeepFreePercentage"] != null)
                        {
                            // Percent strictly between 0 and 100 becomes a fraction. Example: 15
                            // gives 0.15, while 0 or 100 gives 0.1.
                            if (double.Parse(ConfigurationManager.AppSettings["RelocateKeepFreePercentage"]) > 0 && double.Parse(ConfigurationManager.AppSettings["RelocateKeepFreePercentage"]) < 100)
                            {
                                relocateKeepFreePercentage = double.Parse(ConfigurationManager.AppSettings["RelocateKeepFreePercentage"]) / 100;
                            }
                            else
                            {
                                relocateKeepFreePercentage = .1;
                                WriteLogEntry(logFilePath, @"RelocateKeepFreePercentage value not between 1 and 100. Default values will be used.", "", 0);
                            }
                        }
                        WriteLogEntry(logFilePath, @"RelocateKeepFreePercentage set.", @"value = " + (relocateKeepFreePercentage * 100).ToString() + "%", 0);
                    }
                    catch (Exception ex)
                    {
                        relocateKeepFreePercentage = .1;
                        WriteLogEntry(logFilePath, @"Error setting RelocateKeepFreePercentage. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["ShowUserStatus"] != null)
                        {
                            // Controls whether the status form thread is started further down; a
                            // read error turns it on.
                            if (ConfigurationManager.AppSettings["ShowUserStatus"].ToUpper().Contains(@"YES"))
                            {
                                showUserStatus = true;
                            }
                            else
                            {
                                showUserStatus = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"ShowUserStatus set.", @"value = " + showUserStatus.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        showUserStatus = true;
                        WriteLogEntry(logFilePath, @"Error setting ShowUserStatus. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["AllowExit"] != null)
                        {
                            // On a read error the flag is set to true.
                            if (ConfigurationManager.AppSettings["AllowExit"].ToUpper().Contains(@"YES"))
                            {
                                allowExit = true;
                            }
                            else
                            {
                                allowExit = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"AllowExit set.", @"value = " + allowExit.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        allowExit = true;
                        WriteLogEntry(logFilePath, @"Error setting AllowExit. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["PSTDetailTabEnabled"] != null)
                        {
                            // On a read error the detail tab is enabled.
                            if (ConfigurationManager.AppSettings["PSTDetailTabEnabled"].ToUpper().Contains(@"YES"))
                            {
                                PSTDetailTabEnabled = true;
                            }
                            else
                            {
                                PSTDetailTabEnabled = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"PSTDetailTabEnabled set.", @"value = " + PSTDetailTabEnabled.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        PSTDetailTabEnabled = true;
                        WriteLogEntry(logFilePath, @"Error setting PSTDetailTabEnabled. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["AllowChangeFolder"] != null)
                        {
                            // On a read error the flag is set to false.
                            if (ConfigurationManager.AppSettings["AllowChangeFolder"].ToUpper().Contains(@"YES"))
                            {
                                AllowChangeFolder = true;
                            }
                            else
                            {
                                AllowChangeFolder = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"AllowChangeFolder set.", @"value = " + AllowChangeFolder.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        AllowChangeFolder = false;
                        WriteLogEntry(logFilePath, @"Error setting AllowChangeFolder. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["StartPaused"] != null)
                        {
                            // Paused start takes effect only together with ShowUserStatus.
                            if (ConfigurationManager.AppSettings["StartPaused"].ToUpper().Contains(@"YES"))
                            {
                                startPaused = true;
                            }
                            else
                            {
                                startPaused = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"StartPaused set.", @"value = " + startPaused.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        startPaused = false;
                        WriteLogEntry(logFilePath, @"Error setting StartPaused. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["MinimizeUserStatusAtStart"] != null)
                        {
                            // On a read error the form starts minimized.
                            if (ConfigurationManager.AppSettings["MinimizeUserStatusAtStart"].ToUpper().Contains(@"YES"))
                            {
                                minimizeUserStatusAtStart = true;
                            }
                            else
                            {
                                minimizeUserStatusAtStart = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"MinimizeUserStatusAtStart set.", @"value = " + minimizeUserStatusAtStart.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        minimizeUserStatusAtStart = true;
                        WriteLogEntry(logFilePath, @"Error setting MinimizeUserStatusAtStart. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["MinimizeTo"] != null)
                        {
                            // Stored as text; SysTray when missing or on error.
                            minimizeTo = ConfigurationManager.AppSettings["MinimizeTo"];
                        }
                        else
                        {
                            minimizeTo = "SysTray";
                        }
                    }
                    catch
                    {
                        minimizeTo = "SysTray";
                        WriteLogEntry(logFilePath, @"Error setting MinimizeTo.", @"", 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["StatusIntervalSec"] != null)
                        {
                            if (ConfigurationManager.AppSettings["StatusIntervalSec"].Length >= 1)
                            {
                                // Seconds to milliseconds. Example: 10 gives 10000, also the value
                                // used when the setting is empty. The disconnect prompt wait and
                                // the shutdown delay use this interval.
                                statusInterval = Int32.Parse(ConfigurationManager.AppSettings["StatusIntervalSec"]) * 1000;
                            }
                            else
                            {
                                statusInterval = 10000;
                            }
                            WriteLogEntry(logFilePath, @"StatusIntervalSec set and converted to milliseconds.", @"value = " + statusInterval.ToString(), 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        statusInterval = 10000;
                        WriteLogEntry(logFilePath, @"Error setting StatusIntervalSec. Default value of 10 seconds will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["KeepActive"] != null)
                        {
                            // When on, the process stays alive after a successful pass to serve
                            // the status form and MIF refreshes.
                            if (ConfigurationManager.AppSettings["KeepActive"].ToUpper().Contains(@"YES"))
                            {
                                keepActive = true;
                            }
                            else
                            {
                                keepActive = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"KeepActive set.", @"value = " + keepActive.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        keepActive = true;
                        WriteLogEntry(logFilePath, @"Error setting KeepActive. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["WS1ReplaceStrings"] != null)
                        {
                            // Any value containing YES turns the replacement on.
                            if (ConfigurationManager.AppSettings["WS1ReplaceStrings"].ToUpper().Contains(@"YES"))
                            {
                                wS1ReplaceStrings = true;
                            }
                            else
                            {
                                wS1ReplaceStrings = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"WS1ReplaceStrings set.", @"value = " + wS1ReplaceStrings.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        wS1ReplaceStrings = false;
                        WriteLogEntry(logFilePath, @"Error setting WS1ReplaceStrings. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        // The non-short-circuit & evaluates Length even when the key is missing,
                        // so that case throws, the catch logs it, and the path keeps its earlier
                        // value.
                        if (ConfigurationManager.AppSettings["WS1StatusRegistryPath"] != null & ConfigurationManager.AppSettings["WS1StatusRegistryPath"].Length > 1)
                        {
                            wS1StatusRegistryPath = ConfigurationManager.AppSettings["WS1StatusRegistryPath"];
                            WriteLogEntry(logFilePath, @"WS1StatusRegistryPath configured.", @"Set to " + wS1StatusRegistryPath, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting WS1StatusRegistryPath.  Feature will not be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["ExcludeDetachedDuplicates"] != null)
                        {
                            // On a read error the flag is set to true.
                            if (ConfigurationManager.AppSettings["ExcludeDetachedDuplicates"].ToUpper().Contains(@"YES"))
                            {
                                excludeDetachedDuplicates = true;
                            }
                            else
                            {
                                excludeDetachedDuplicates = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"ExcludeDetachedDuplicates set.", @"value = " + excludeDetachedDuplicates.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        excludeDetachedDuplicates = true;
                        WriteLogEntry(logFilePath, @"Error setting ExcludeDetachedDuplicates. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IgnoreNetworkSearchVPN"] != null)
                        {
                            // Any value containing YES turns it on.
                            if (ConfigurationManager.AppSettings["IgnoreNetworkSearchVPN"].ToUpper().Contains(@"YES"))
                            {
                                ignoreNetworkSearchVPN = true;
                            }
                            else
                            {
                                ignoreNetworkSearchVPN = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"IgnoreNetworkSearchVPN set.", @"value = " + ignoreNetworkSearchVPN.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        ignoreNetworkSearchVPN = false;
                        WriteLogEntry(logFilePath, @"Error setting IgnoreNetworkSearchVPN. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IgnoreNetworkAttachVPN"] != null)
                        {
                            // When on, VPN exclusions are applied before detached PSTs are
                            // attached.
                            if (ConfigurationManager.AppSettings["IgnoreNetworkAttachVPN"].ToUpper().Contains(@"YES"))
                            {
                                ignoreNetworkAttachVPN = true;
                            }
                            else
                            {
                                ignoreNetworkAttachVPN = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"IgnoreNetworkAttachVPN set.", @"value = " + ignoreNetworkAttachVPN.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        ignoreNetworkAttachVPN = false;
                        WriteLogEntry(logFilePath, @"Error setting IgnoreNetworkAttachVPN. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["VPNDescriptionSearch"] != null)
                        {
                            // Stored as the raw pipe-separated string; a missing key gives the
                            // fixed default list.
                            vpnDescriptionSearch = ConfigurationManager.AppSettings["VPNDescriptionSearch"];
                        }
                        else
                        {
                            vpnDescriptionSearch = "AnyConnect|GlobalProtect";
                        }
                    }
                    catch
                    {
                        vpnDescriptionSearch = "AnyConnect|GlobalProtect";
                        WriteLogEntry(logFilePath, @"Error setting VPNDescriptionSearch.", @"", 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["InstantCleanup"] != null)
                        {
                            // When on and registration passes, RunInstantCleanup runs after the
                            // counts.
                            if (ConfigurationManager.AppSettings["InstantCleanup"].ToUpper().Contains(@"YES"))
                            {
                                instantCleanup = true;
                            }
                            else
                            {
                                instantCleanup = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"InstantCleanup set.", @"value = " + instantCleanup.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        instantCleanup = false;
                        WriteLogEntry(logFilePath, @"Error setting InstantCleanup. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["EmptyPSTs"] != null)
                        {
                            // Any value containing YES turns it on.
                            if (ConfigurationManager.AppSettings["EmptyPSTs"].ToUpper().Contains(@"YES"))
                            {
                                emptyPSTs = true;
                            }
                            else
                            {
                                emptyPSTs = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"EmptyPSTs set.", @"value = " + emptyPSTs.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        emptyPSTs = false;
                        WriteLogEntry(logFilePath, @"Error setting EmptyPSTs. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IntegrationPSTNames"] != null)
                        {
                            // Stored raw here and split below.
                            integrationPSTNames = ConfigurationManager.AppSettings["IntegrationPSTNames"];
                        }
                        else
                        {
                            integrationPSTNames = "SharePoint Lists|Internet Calendar Subscriptions";
                        }
                    }
                    catch
                    {
                        integrationPSTNames = "SharePoint Lists|Internet Calendar Subscriptions";
                        WriteLogEntry(logFilePath, @"Error setting IntegrationPSTNames.", @"", 10);
                    }
                    try
                    {
                        // Split into an array only when the value has a pipe; a single name leaves
                        // the array null.
                        if (integrationPSTNames != null && integrationPSTNames.Length >= 3)
                        {
                            if (integrationPSTNames.Contains(@"|"))
                            {
                                arrintegrationPSTNames = (Regex.Split(integrationPSTNames, Regex.Escape(@"|")));
                            }
                            else
                            {
                                arrintegrationPSTNames = null;
                            }
                        }
                    }
                    catch { }
                    try
                    {
                        if (ConfigurationManager.AppSettings["InUseProtectionDays"] != null)
                        {
                            // At or below 14 becomes 14. Example: 7 is logged and raised to 14; a
                            // missing key gives 180.
                            inUseProtectionDays = Int32.Parse(ConfigurationManager.AppSettings["InUseProtectionDays"]);
                            if (inUseProtectionDays <= 14)
                            {
                                WriteLogEntry(logFilePath, @"InUseProtectionDays value too low.  Setting to minimum of 14.", inUseProtectionDays.ToString(), 0);
                                inUseProtectionDays = 14;
                            }
                        }
                        else
                        {
                            inUseProtectionDays = 180;
                        }
                        WriteLogEntry(logFilePath, @"InUseProtectionDays set.", inUseProtectionDays.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        inUseProtectionDays = 180;
                        WriteLogEntry(logFilePath, @"Error setting InUseProtectionDays. Default value of 180 will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["InstantCleanupTempFolder"] != null)
                        {
                            instantCleanupTempFolder = ConfigurationManager.AppSettings["InstantCleanupTempFolder"];
                            // Environment variables are expanded; the folder goes through
                            // CheckFSFolder only when InstantCleanup is on.
                            instantCleanupTempFolder = ReplaceEnvironmentVariables(instantCleanupTempFolder);
                            if (instantCleanup)
                            {
                                CheckFSFolder(instantCleanupTempFolder);
                            }
                        }
                        WriteLogEntry(logFilePath, @"InstantCleanupTempFolder", instantCleanupTempFolder, 0);
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(logFilePath, @"Error setting InstantCleanupTempFolder. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["SupersedeDetachedChecks"] != null)
                        {
                            // Any value containing YES turns it on.
                            if (ConfigurationManager.AppSettings["SupersedeDetachedChecks"].ToUpper().Contains(@"YES"))
                            {
                                supersedeDetachedChecks = true;
                            }
                            else
                            {
                                supersedeDetachedChecks = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"SupersedeDetachedChecks set.", @"value = " + supersedeDetachedChecks.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        supersedeDetachedChecks = false;
                        WriteLogEntry(logFilePath, @"Error setting SupersedeDetachedChecks. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["SupersedePaths"] != null)
                        {
                            if (ConfigurationManager.AppSettings["SupersedePaths"].Length >= 2)
                            {
                                // Values of two characters or more are expanded; shorter ones
                                // clear it, and a read error sets the unexpanded %USERPROFILE%
                                // text.
                                supersedePaths = ConfigurationManager.AppSettings["SupersedePaths"];
                                supersedePaths = ReplaceEnvironmentVariables(supersedePaths);
                            }
                            else
                            {
                                supersedePaths = "";
                            }
                            WriteLogEntry(logFilePath, @"SupersedePaths set.", @"value = " + supersedePaths, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        supersedePaths = "%USERPROFILE%";
                        WriteLogEntry(logFilePath, @"Error setting SupersedePaths. Default setting will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RestartOnInterval"] != null)
                        {
                            // When on, the pass waits RestartHours and starts again instead of
                            // ending.
                            if (ConfigurationManager.AppSettings["RestartOnInterval"].ToUpper().Contains(@"YES"))
                            {
                                restartOnInterval = true;
                            }
                            else
                            {
                                restartOnInterval = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"RestartOnInterval set.", @"value = " + restartOnInterval.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        restartOnInterval = false;
                        WriteLogEntry(logFilePath, @"Error setting RestartOnInterval. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["RestartHours"] != null)
                        {
                            if (ConfigurationManager.AppSettings["RestartHours"].Length >= 1)
                            {
                                // Hours between restarts; an empty or bad value gives 12.
                                restartHours = Int32.Parse(ConfigurationManager.AppSettings["RestartHours"]);
                            }
                            else
                            {
                                restartHours = 12;
                            }
                        }
                        WriteLogEntry(logFilePath, @"RestartHours set.", @"value = " + restartHours.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        restartHours = 12;
                        WriteLogEntry(logFilePath, @"Error setting RestartHours. Default value of " + restartHours.ToString() + " will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["AutoRepair"] != null)
                        {
                            // When on, PSTs are checked with scanpst before migration.
                            if (ConfigurationManager.AppSettings["AutoRepair"].ToUpper().Contains(@"YES"))
                            {
                                autoRepair = true;
                            }
                            else
                            {
                                autoRepair = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"AutoRepair set.", @"value = " + autoRepair.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        autoRepair = false;
                        WriteLogEntry(logFilePath, @"Error setting AutoRepair. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["ScanPSTBackup"] != null)
                        {
                            // Any value containing YES turns it on.
                            if (ConfigurationManager.AppSettings["ScanPSTBackup"].ToUpper().Contains(@"YES"))
                            {
                                scanPSTBackup = true;
                            }
                            else
                            {
                                scanPSTBackup = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"ScanPSTBackup set.", @"value = " + scanPSTBackup.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        scanPSTBackup = false;
                        WriteLogEntry(logFilePath, @"Error setting ScanPSTBackup. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["ScanPSTRescanCount"] != null)
                        {
                            if (ConfigurationManager.AppSettings["ScanPSTRescanCount"].Length >= 1)
                            {
                                // An empty or bad value gives 10.
                                scanPSTRescanCount = Int32.Parse(ConfigurationManager.AppSettings["ScanPSTRescanCount"]);
                            }
                            else
                            {
                                scanPSTRescanCount = 10;
                            }
                        }
                        WriteLogEntry(logFilePath, @"ScanPSTRescanCount set.", @"value = " + scanPSTRescanCount.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        scanPSTRescanCount = 10;
                        WriteLogEntry(logFilePath, @"Error setting ScanPSTRescanCount. Default value of " + scanPSTRescanCount.ToString() + " will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["CheckForSamePathPSTs"] != null)
                        {
                            // When on, CheckForSamePathPSTs runs after the counts.
                            if (ConfigurationManager.AppSettings["CheckForSamePathPSTs"].ToUpper().Contains(@"YES"))
                            {
                                checkForSamePathPSTs = true;
                            }
                            else
                            {
                                checkForSamePathPSTs = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"CheckForSamePathPSTs set.", @"value = " + checkForSamePathPSTs.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        checkForSamePathPSTs = false;
                        WriteLogEntry(logFilePath, @"Error setting CheckForSamePathPSTs. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["SearchForSensitiveInformation"] != null)
                        {
                            // Any value containing YES turns it on.
                            if (ConfigurationManager.AppSettings["SearchForSensitiveInformation"].ToUpper().Contains(@"YES"))
                            {
                                searchForSensitiveInformation = true;
                            }
                            else
                            {
                                searchForSensitiveInformation = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"SearchForSensitiveInformation set.", @"value = " + searchForSensitiveInformation.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        searchForSensitiveInformation = false;
                        WriteLogEntry(logFilePath, @"Error setting SearchForSensitiveInformation. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["SearchForSensitiveInformationStrict"] != null)
                        {
                            // Any value containing YES turns it on.
                            if (ConfigurationManager.AppSettings["SearchForSensitiveInformationStrict"].ToUpper().Contains(@"YES"))
                            {
                                searchForSensitiveInformationStrict = true;
                            }
                            else
                            {
                                searchForSensitiveInformationStrict = false;
                            }
                        }
                        WriteLogEntry(logFilePath, @"SearchForSensitiveInformationStrict set.", @"value = " + searchForSensitiveInformationStrict.ToString(), 0);
                    }
                    catch (Exception ex)
                    {
                        searchForSensitiveInformationStrict = false;
                        WriteLogEntry(logFilePath, @"Error setting SearchForSensitiveInformationStrict. Default values will be used.", ex.Message, 10);
                    }
                    try
                    {
                        if (ConfigurationManager.AppSettings["IgnoreAddIns"] != null)
                        {
                            if (ConfigurationManager.AppSettings["IgnoreAddIns"].Length >= 2)
                            {
                                // Values shorter than two characters fall back to the built-in
                                // add-in list.
                                ignoreAddIns = ConfigurationManager.AppSettings["IgnoreAddIns"];
                            }
                            else
                            {
                                ignoreAddIns = "Microsoft Exchange Add -in| OneNote Notes about Outlook Items| Microsoft Teams Meeting Add -in for Microsoft Office";
                            }
                            WriteLogEntry(logFilePath, @"IgnoreAddIns set.", @"value = " + ignoreAddIns, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        ignoreAddIns = @"Microsoft Exchange Add-in|OneNote Notes about Outlook Items|Microsoft Teams Meeting Add-in for Microsoft Office";
                        WriteLogEntry(logFilePath, @"Error setting IgnoreAddIns. ", ex.Message, 10);
                    }
                    // The status form is started once per process; the flag stays true across
                    // passes so later passes reuse the running form.
                    if (showUserStatus && !userStatusFormStarted)
                    {
                        try
                        {
                            // Application.Run keeps this thread in the form's message loop until
                            // the form closes.
                            userStatusThread = new Thread(
                            new ThreadStart(() =>
                            Application.Run(new UserStatusForm())));
                            // Windows Forms needs a single-threaded apartment, and it must be set
                            // before the thread starts.
                            userStatusThread.SetApartmentState(ApartmentState.STA);
                            userStatusThread.Start();
                            userStatusFormStarted = true;
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error starting user status sub thread.", ex.Message, 10);
                        }
                    }
                    // The start delay runs once per process, only when at least one second is
                    // configured, and only when CheckUserProcessStartTime reports false for that
                    // many seconds.
                    if (startDelay >= 1000 && !loginDelayCompleted && !CheckUserProcessStartTime(startDelay / 1000))
                    {
                        runStatus = "Delayed";
                        WriteLogEntry(logFilePath, @"Delayed start.", "Delayed for " + (startDelay / 1000).ToString() + " seconds.", 0);
                        // Blocks the whole pass; the status form thread keeps running meanwhile.
                        Thread.Sleep(startDelay);
                        loginDelayCompleted = true;
                    }
                    else
                    {
                        WriteLogEntry(logFilePath, @"Delay start skipped.", "DelayStartSeconds = " + (startDelay / 1000).ToString() + " seconds.", 0);
                    }
                    LoadLAEPSTTrack();
                    LoadStatusMessage();
                    // Tracking data, status message, forms list, add-ins and issues are loaded
                    // before any stage writes them back.
                    trackingLoaded = true;
                    UpdateFormList();
                    LoadPreviousAddins();
                    LoadPreviousIssues();
                    if (itemDebug)
                    {
                        WriteLogEntry(logFilePath, @"Starting check for pause.", "", 0);
                    }
                    // Holds the pass in CheckPause until the user resumes it from the status form.
                    if (startPaused && showUserStatus)
                    {
                        paused = true;
                        pausedOnStart = true;
                        CheckPause();
                    }
                    runStatus = "CheckForDeleteOrMove";
                    if (itemDebug)
                    {
                        WriteLogEntry(logFilePath, @"Loading PST file data.", "", 0);
                    }

                    try
                    {
                        // Loads the list of PSTs disconnected on earlier runs; the cleanup below
                        // runs only when it is not empty and deletion is enabled.
                        LoadPSTFiles();
                        if (pstFileRoot.pstFiles.Count >= 1 && deleteDisconnected)
                        {
                            if (itemDebug)
                            {
                                WriteLogEntry(logFilePath, @"Checking for files to delete.", "", 0);
                            }
                            // Marks removal as waiting, with current counts of disconnected and
                            // deleted tracked PSTs.
                            status.UpdateRemovalState(
                                    criticalErrorFound,
                                    StatusMessage.State.Waiting,
                                    (from x in pstTrack.obraroTrackPSTs where x.Disconnected == true select x).Count<OBRARO_PST_Track>(),
                                    (from x in pstTrack.obraroTrackPSTs where x.Deleted == true select x).Count<OBRARO_PST_Track>()
                            );
                            // Files whose pending move or copy finished are collected here and
                            // removed from the list after the loop, because changing a list while
                            // enumerating it throws.
                            List<LAEPSTFile> removeList = new List<LAEPSTFile>();
                            foreach (LAEPSTFile pstFile in pstFileRoot.pstFiles)
                            {
                                CheckPause();
                                // The tracking record is looked up by the normalized file path.
                                OBRARO_PST_Track currentTrackingPST = CurrentTracking(FixPath(pstFile.Path));
                                // Deletes when the disconnect time plus DeleteDisconnectedDays has
                                // passed, tracking shows the PST disconnected, it is not already
                                // deleted and it is not waiting for a file move. Example: 30 days
                                // and a PST disconnected 31 days ago qualify.
                                if (pstFile.DisconnectTimeStamp.AddDays(deleteDisconnectedDays) <= DateTime.Now && currentTrackingPST.Disconnected == true && pstFile.Deleted == false && pstFile.FileMove == false)
                                {
                                    try
                                    {
                                        WriteLogEntry(logFilePath, @"Deleting disconnected PST file.", pstFile.Path, 0);
                                        // Deletion failures are logged at level 8 and the file
                                        // stays in the list for the next pass.
                                        File.Delete((FixPath(pstFile.Path)));
                                        pstFile.Deleted = true;
                                        pstFile.DeleteTimeStamp = DateTime.Now;
                                        currentTrackingPST.Deleted = true;
                                        currentTrackingPST.DeleteTimeStamp = DateTime.Now;
                                        // Marks the list as changed so WriteRegPSTFiles saves it.
                                        pstListUpdated = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteLogEntry(logFilePath, @"Error deleting disconnected PST file.", ex.Message + ex.StackTrace, 8);
                                    }
                                }
                                // PSTs disconnected in FileMove mode on an earlier run still need
                                // their file moved or copied.
                                if (pstFile.FileMove == true)
                                {
                                    try
                                    {
                                        WriteLogEntry(logFilePath, @"Attempting move or copy of PST", (FixPath(pstFile.Path)), 0);
                                        bool actionCompleted = false;
                                        // Retries without limit until PSTAction reports success or
                                        // the tracking record says the file action completed.
                                        while (actionCompleted == false && currentTrackingPST.FileActionCompleted == false)
                                        {
                                            CheckPause();
                                            PSTAction((FixPath(pstFile.Path)), ref actionCompleted, ref currentTrackingPST);
                                            if (actionCompleted == false && currentTrackingPST.FileActionCompleted == false)
                                            {
                                                // The wait shown in the log is in whole minutes,
                                                // with a floor of 1 for sleeps under a minute.
                                                // Example: 300000 ms is reported as 5.
                                                double retryMin = 1;
                                                if (fileMoveSleep >= 60000)
                                                {
                                                    retryMin = (fileMoveSleep / 1000 / 60);
                                                }
                                                WriteLogEntry(logFilePath, @"File could not be moved or copied.", @"Retrying in " + retryMin.ToString() + " minutes.", 8);
                                                Thread.Sleep(fileMoveSleep);
                                            }
                                        }
                                        // A file leaves the list only when this attempt completed
                                        // it and the tracking record agrees.
                                        if (currentTrackingPST.FileActionCompleted)
                                        {
                                            if (actionCompleted == true)
                                            {
                                                removeList.Add(pstFile);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteLogEntry(logFilePath, @"Error moving or copying PST at start of process", ex.Message, 5);
                                    }

                                }
                                runStatus = "Updating Tracking";
                                // Tracking is saved after every file, so progress survives if the
                                // process stops partway.
                                WriteRegPSTFiles();
                                WritePSTFiles();
                                WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                WriteErrorTracking();
                                WriteNOIDMIFErrorTracking();
                                WriteNOIDMIF();
                                WriteNOIDMIFPSTs();
                                WriteStatus();
                                WriteAddins();
                                WriteIssues();
                                WriteNOIDMIFNewOutlookIssues();
                                WriteCustomForms();
                            }
                            // Removal happens after enumeration finished.
                            foreach (LAEPSTFile removePST in removeList)
                            {
                                pstFileRoot.pstFiles.Remove(removePST);
                                pstListUpdated = true;
                            }
                            // Marks removal completed with refreshed counts.
                            status.UpdateRemovalState(
                                    criticalErrorFound,
                                    StatusMessage.State.Completed,
                                    (from x in pstTrack.obraroTrackPSTs where x.Disconnected == true select x).Count<OBRARO_PST_Track>(),
                                    (from x in pstTrack.obraroTrackPSTs where x.Deleted == true select x).Count<OBRARO_PST_Track>()
                            );
                            WriteRegPSTFiles();
                            WritePSTFiles();
                            WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                            WriteErrorTracking();
                            WriteNOIDMIFErrorTracking();
                            WriteNOIDMIF();
                            WriteNOIDMIFPSTs();
                            WriteStatus();
                            WriteAddins();
                            WriteIssues();
                            WriteNOIDMIFNewOutlookIssues();
                            WriteCustomForms();
                        }
                    }
                    catch (Exception ex)
                    {
                        // On any error the in-memory PST list is replaced with an empty one for
                        // the rest of the pass.
                        pstFileRoot = new PSTFiles();
                        WriteLogEntry(logFilePath, @"Error deleting disconnected files.", ex.Message + ex.StackTrace, 8);
                    }
                    if (itemDebug)
                    {
                        WriteLogEntry(logFilePath, @"Writing tracking data.", "", 0);
                    }
                    // All tracking stores are written even when no cleanup ran.
                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                    WriteErrorTracking();
                    WriteNOIDMIFErrorTracking();
                    WriteNOIDMIF();
                    WriteNOIDMIFPSTs();
                    WriteStatus();
                    WriteAddins();
                    WriteIssues();
                    WriteNOIDMIFNewOutlookIssues();
                    WriteCustomForms();
                    if (itemDebug)
                    {
                        WriteLogEntry(logFilePath, @"Checking date values.", "", 0);
                    }
                    // Files newer than this date or older than the next one fall outside the
                    // window used to choose detached PSTs. Example: 14 and 365 days keep files
                    // between a year old and two weeks old.
                    ignoreNewerDate = DateTime.Now.AddDays((0 - ignoreRecentFilesDays));
                    ignoreOlderDate = DateTime.Now.AddDays((0 - ignoreOldFilesDays));
                    if (searchForDisconnectedPSTs)
                    {
                        if (itemDebug)
                        {
                            WriteLogEntry(logFilePath, @"Search offline PST section.", "", 0);
                        }
                        status.UpdateAuditState(connectedToOutlook, criticalErrorFound, StatusMessage.State.In_Progress);
                        runStatus = "DetachedSearch";
                        try
                        {
                            CheckPause();
                            // Searches the file system for PSTs that are not connected; errors are
                            // logged and the pass continues.
                            FindFileSystemPSTs();
                        }
                        catch (Exception ex)
                        {
                            WriteLogEntry(logFilePath, @"Error finding PSTs in file system.", ex.Message, 5);
                        }
                    }
                    else
                    {
                        WriteLogEntry(logFilePath, @"Skipping file system search due to configuration.", "", 0);
                    }
                    // Previously found PSTs are evaluated when the search is off, or also after a
                    // search when SingleSearchFileSystem is on.
                    if ((!searchForDisconnectedPSTs) | singleSearchFileSystem)
                    {
                        if (itemDebug)
                        {
                            WriteLogEntry(logFilePath, @"Evaluating previously found PSTs.", "", 0);
                        }
                        EvaluatePSTs();
                    }
                    runStatus = "OutlookCheck";
                    WriteLogEntry(logFilePath, @"Checking for Outlook...", "", 0);
                    bool result = false;
                    // result is set through the ref parameter.
                    OutlookFound(ref result);
                    // Waits for Outlook for at most MaxLoops + 1 sleeps; if Outlook still is not
                    // found, the pass continues and the check below skips the Outlook stages.
                    while (result == false & loopCount <= loopMaxCount)
                    {
                        CheckPause();
                        try
                        {
                            WriteLogEntry(logFilePath, @"Outlook Not Found.  Sleeping for " + (sleepTime / 1000).ToString() + " seconds.", @"LoopCount = " + loopCount.ToString(), 0);
                            loopCount++;
                            Thread.Sleep(sleepTime);
                            result = false;
                            OutlookFound(ref result);
                            // Forced collection after each check to release objects from the
                            // failed attempt.
                            GC.Collect();
                        }
                        catch { }
                    }
                    // A short extra pause when Outlook was waited for at least twice.
                    if (loopCount >= 2)
                    {
                        Thread.Sleep(4000);
                    }
                    // Without an accepted EULA no Outlook work happens and the pass is marked
                    // critical.
                    if (acceptEULA)
                    {
                        // With CheckDefinitionFiles not YES the antivirus check is skipped
                        // entirely; a missing key throws on ToUpper, which the main catch logs as
                        // a critical error.
                        if (ConfigurationManager.AppSettings["CheckDefinitionFiles"].ToUpper() != "YES" || AntivirusUptoDate())
                        {
                            result = false;
                            // Outlook is checked once more right before connecting.
                            OutlookFound(ref result);
                            if (result == true)
                            {
                                ConnectOutlook("Connecting to Outlook.");
                                try
                                {
                                    CheckPause();
                                    // Directory data and the IP address are refreshed now that
                                    // Outlook is available; errors are ignored.
                                    GetADData();
                                    topIPv4 = GetIPv4();
                                    status.TopIPv4 = topIPv4;
                                }
                                catch { }
                                // Blocks, with no upper bound, until O365MboxFound succeeds,
                                // sleeping the configured minutes between checks.
                                while (loopUntil365Found && !O365MboxFound())
                                {
                                    CheckPause();
                                    runStatus = "TargetMailboxSearch";
                                    WriteLogEntry(logFilePath, @"Office365 mailbox not found.", @"Sleeping for " + loopUntil365FoundSleepMin.ToString() + " minutes.", 0);
                                    Thread.Sleep(loopUntil365FoundSleepMin * 60 * 1000);
                                }
                                WriteLogEntry(logFilePath, @"Getting store information.", @"", 0);
                                runStatus = "GetStoreInformation";
                                CheckPause();
                                // Store information is gathered before account addresses, add-ins
                                // and owner checks, which work from it.
                                GetStoreInformation();
                                runStatus = "LoadAccountAddresses";
                                CheckPause();
                                LoadAccountAddresses();
                                LoadAddins();
                                if (autoRepair)
                                {
                                    runStatus = "CheckRepair";
                                    CheckPause();
                                    // scanpst is located once; an empty path triggers the search.
                                    if (status.ScanPSTPath == "")
                                    {
                                        FindScanPST();
                                    }
                                    // Repair runs only when the found path actually names
                                    // scanpst.exe.
                                    if (status.ScanPSTPath.ToUpper().Contains(@"scanpst.exe".ToUpper()))
                                    {
                                        CheckRepairPSTs();
                                    }
                                    else
                                    {
                                        WriteLogEntry(logFilePath, @"ScanPST not found.  AutoRepair cannot function.", "Add ScanPST libraries to c:\\ and restart.", 0);
                                    }
                                }
                                runStatus = "CheckDisconnectedOwners";
                                CheckPause();
                                // Owner checks for disconnected PSTs and the supersede path check
                                // both run after stores and addresses are loaded.
                                CheckDisconnectedOwners();
                                CheckSupersedePath();
                            }
                            // Statistics for detached PSTs are logged and written to the registry
                            // only when the file-system search is on.
                            if (searchForDisconnectedPSTs)
                            {
                                CheckPause();
                                runStatus = "Updating Found Detached PST Stats";
                                try
                                {
                                    WriteLogEntry(logFilePath, @"File System PSTs Found.", pstsInFileSystem.Count<FoundPST>().ToString(), 0);
                                    // Counts tracking records of type Disconnected, not the raw
                                    // search results.
                                    WriteRegString("FileSystemPSTsCount", (from d in pstTrack.obraroTrackPSTs
                                                                           where d.ConnectionType == "Disconnected"
                                                                           select d).Count().ToString());

                                    WriteLogEntry(logFilePath, @"File System Total Size.", (from item in pstsInFileSystem
                                                                                            select
                                                                                                item.Size).Sum().ToString(), 0);
                                    // Total size of everything found by the search, before
                                    // exclusions.
                                    WriteRegString("FileSystemTotalSize", (from item in pstsInFileSystem
                                                                           select
                                                                               item.Size).Sum().ToString());
                                    WriteLogEntry(logFilePath, @"File System PSTs Found.  Not Counting Excluded.", (from d in pstTrack.obraroTrackPSTs
                                                                                                                    where (d.Excluded == false || d.OverrideExclusions == true) && d.Processed == false
                                                                                                                    && d.ConnectionType == "Disconnected"
                                                                                                                    select d).Count().ToString(), 0);
                                    // This registry count leaves out excluded PSTs even when their
                                    // exclusions are overridden, while the logged figure above
                                    // includes overridden ones.
                                    WriteRegString("FileSystemPSTsCountWithExclusions", (from d in pstTrack.obraroTrackPSTs
                                                                                         where d.Excluded == false && d.Processed == false
                                                                                         && d.ConnectionType == "Disconnected"
                                                                                         select d).Count().ToString());
                                    WriteLogEntry(logFilePath, @"File System Total Size.  Not Counting Excluded.", (from d in pstTrack.obraroTrackPSTs
                                                                                                                     where (d.Excluded == false || d.OverrideExclusions == true) && d.Processed == false
                                                                                                                     && d.ConnectionType == "Disconnected"
                                                                                                                     select
                                                                                                                         d.LastFileSize).Sum().ToString(), 0);
                                    WriteRegString("FileSystemTotalSizeWithExclusions", (from d in pstTrack.obraroTrackPSTs
                                                                                         where (d.Excluded == false || d.OverrideExclusions == true) && d.Processed == false
                                                                                         && d.ConnectionType == "Disconnected"
                                                                                         select
                                                                                             d.LastFileSize).Sum().ToString());

                                    // Size still to attach: && binds tighter than ||, so a record
                                    // counts when it is either not excluded and not refused by the
                                    // user, or overridden; in both cases it must be unprocessed
                                    // and Disconnected.
                                    totalPSTSizeToConnect = (from d in pstTrack.obraroTrackPSTs
                                                             where (d.Excluded == false && d.UserAccepted != "FALSE" || d.OverrideExclusions == true) && d.Processed == false
                                                             && d.ConnectionType == "Disconnected"
                                                             select d.LastFileSize).Sum();
                                }
                                catch (Exception ex)
                                {
                                    WriteLogEntry(logFilePath, @"Error updating detached PST stats.", ex.Message, 8);
                                }
                            }
                            runStatus = "CalculateCounts";
                            CheckPause();
                            // Counts are recalculated before the audit state is marked completed.
                            CalculateCounts();
                            status.UpdateAuditState(connectedToOutlook, criticalErrorFound, StatusMessage.State.Completed);
                            if (checkForSamePathPSTs)
                            {
                                CheckForSamePathPSTs();
                            }
                            bool licenseGood = false;
                            runStatus = "CheckRegistration";
                            // The registration result decides instant cleanup, relocation and
                            // migration below.
                            licenseGood = CheckRegistration();
                            status.LicenseStatus = licenseGood;
                            if (licenseGood && instantCleanup)
                            {
                                RunInstantCleanup();
                            }
                            // Target stores are refreshed before relocation and migration choose
                            // target folders.
                            UpdateTargetStores();
                            if (relocatePSTs && licenseGood)
                            {
                                runStatus = "CheckRelocate";
                                bool actionTaken = false;
                                // Relocation waits for an allowed run time first.
                                RestrictRunTimeDelay();
                                CheckPause();
                                CheckRelocate(ref pstTrack.obraroTrackPSTs, ref actionTaken);
                                WriteCurrentRelocateStatus();
                                WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                WriteErrorTracking();
                                WriteNOIDMIFErrorTracking();
                                WriteNOIDMIF();
                                WriteNOIDMIFPSTs();
                                WriteAudit();
                                WriteAddins();
                                WriteIssues();
                                WriteNOIDMIFNewOutlookIssues();
                                WriteCustomForms();
                                // After a relocation that took action, continue starts a new pass
                                // from the reset at the top, so relocation repeats until a pass
                                // takes no action.
                                if (actionTaken)
                                {
                                    WriteLogEntry(logFilePath, @"Relocation took action.  Restarting process.", @"", 0);
                                    continue;
                                }
                            }
                            // Decides whether the user must choose what to migrate; the wait below
                            // applies only when the status form is shown.
                            CheckUserInteraction();
                            if (needUserInteraction && showUserStatus)
                            {
                                WriteLogEntry(logFilePath, @"User interaction required.  Check User Status application and update PST settings.", @"", 0);
                                runStatus = "User Interaction";
                                // Polls every five seconds, honoring pause, until the status form
                                // clears needUserInteraction.
                                while (needUserInteraction)
                                {
                                    CheckPause();
                                    Thread.Sleep(5000);
                                }
                                // Cleared so that saving these selections does not trigger a
                                // restart at the end of the pass.
                                changesSaved = false;
                            }
                            runStatus = "Processing";
                            // Switches on the raw setting, with exact case-sensitive matches; any
                            // other value does no migration, but the status updates after the
                            // switch still run.
                            switch (ConfigurationManager.AppSettings["MigrationType"])
                            {
                                case "DirectItem":
                                    WriteLogEntry(logFilePath, @"Processing as DirectItem.", "", 0);
                                    // Checkpoint time for item moves, set before processing
                                    // starts.
                                    itemMoveCheckPoint = DateTime.Now;
                                    // The non-short-circuit & means QuotaGood runs even when
                                    // registration failed.
                                    if (licenseGood & QuotaGood())
                                    {
                                        status.UpdateMigrationState(criticalErrorFound, StatusMessage.State.In_Progress, 0);
                                        runStatus = "DirectItem";
                                        try
                                        {
                                            if (o365Store != null)
                                            {
                                                try
                                                {
                                                    WriteLogEntry(logFilePath, @"O365 mailbox selected.", o365Store.DisplayName, 0);
                                                    // The target folder is found or created in the
                                                    // target mailbox; archiveFolderNoUserChange keeps it
                                                    // so per-store redirects and subfolders can be
                                                    // undone after each store.
                                                    archiveFolder = CheckArchiveFolder(o365Store);
                                                    archiveFolderNoUserChange = archiveFolder;
                                                    // With a configured subfolder, that folder receives
                                                    // retention tags: immediately in MOVE mode, and in
                                                    // COPY mode only at disconnect time further down.
                                                    if (subFolderName != "")
                                                    {
                                                        retentionTagFolder = archiveFolder;
                                                        if (moveOrCopy.ToUpper() == "MOVE")
                                                        {
                                                            SetRetentionTags(archiveFolder);
                                                        }
                                                    }
                                                    if (archiveFolder != null)
                                                    {
                                                        // The unchanged target, restored after each store
                                                        // that used a name subfolder.
                                                        MAPIFolder originalArchiveFolder = archiveFolder;
                                                        if (stores != null)
                                                        {
                                                            WriteLogEntry(logFilePath, @"Currently connected PST stores count.", stores.Count.ToString(), 0);
                                                        }
                                                        else
                                                        {
                                                            WriteLogEntry(logFilePath, @"No PST stores found.", "", 0);
                                                        }

                                                        // First the PSTs already connected in Outlook are
                                                        // processed.
                                                        foreach (_Store store in stores)
                                                        {
                                                            CheckPause();
                                                            try
                                                            {
                                                                string currentPath = store.FilePath;
                                                                // Network paths are resolved to their real path so
                                                                // the tracking key matches the file found on disk.
                                                                if (IsNetworkPath(currentPath))
                                                                {
                                                                    currentPath = GetRealPath(currentPath);
                                                                }
                                                                // Fills in tracking fields that are still empty,
                                                                // without overwriting values from earlier passes.
                                                                currentCountTrackPST = CurrentTracking(FixPath(currentPath));
                                                                currentCountTrackPST.LoggedInUser = loggedInUser;
                                                                currentCountTrackPST.Computer = computer;
                                                                currentCountTrackPST.Connected = true;
                                                                if (currentCountTrackPST.TargetFolderPath == "")
                                                                {
                                                                    currentCountTrackPST.TargetFolderPath = archiveFolder.FullFolderPath;
                                                                }
                                                                if (currentCountTrackPST.Name == "" && store.DisplayName != null)
                                                                {
                                                                    currentCountTrackPST.Name = store.DisplayName;
                                                                }
                                                                if (currentCountTrackPST.ConnectionType.Length == 0)
                                                                {
                                                                    currentCountTrackPST.ConnectionType = "Connected";
                                                                    currentCountTrackPST.Connected = true;
                                                                }
                                                                // Top-level folder names are gathered only once per
                                                                // PST, when none were recorded before.
                                                                if (currentCountTrackPST.AddFoldertoList.Length == 0)
                                                                {
                                                                    int i = 0;
                                                                    foreach (MAPIFolder folder in store.GetRootFolder().Folders)
                                                                    {
                                                                        if (folder.Name != null)
                                                                        {
                                                                            // Names are matched by substring, so a custom folder
                                                                            // such as My Inbox Archive is skipped as well as the
                                                                            // standard folders.
                                                                            if (i <= userValidateTopFolderCount &&
                                                                                !folder.Name.ToUpper().Contains("INBOX") &&
                                                                                !folder.Name.ToUpper().Contains("DRAFTS") &&
                                                                                !folder.Name.ToUpper().Contains("SENT ITEMS") &&
                                                                                !folder.Name.ToUpper().Contains("DELETED ITEMS") &&
                                                                                !folder.Name.ToUpper().Contains("CALENDAR") &&
                                                                                !folder.Name.ToUpper().Contains("CLUTTER") &&
                                                                                !folder.Name.ToUpper().Contains("CONTACTS") &&
                                                                                !folder.Name.ToUpper().Contains("CONVERSATION HISTORY") &&
                                                                                !folder.Name.ToUpper().Contains("JOURNAL") &&
                                                                                !folder.Name.ToUpper().Contains("JUNK EMAIL") &&
                                                                                !folder.Name.ToUpper().Contains("NOTES") &&
                                                                                !folder.Name.ToUpper().Contains("OUTBOX") &&
                                                                                !folder.Name.ToUpper().Contains("RSS SUBSCRIPTIONS") &&
                                                                                !folder.Name.ToUpper().Contains("SYNC ISSUES") &&
                                                                                !folder.Name.ToUpper().Contains("TASKS") &&
                                                                                !folder.Name.ToUpper().Contains("SEARCH FOLDERS") &&
                                                                                !folder.Name.ToUpper().Contains("GROUPS")
                                                                                )
                                                                            {
                                                                                currentCountTrackPST.AddFoldertoList = folder.Name;
                                                                                i++;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                // Counts are updated from the store root before the
                                                                // owner checks.
                                                                UpdateTrackingCounts(store.GetRootFolder(), ref currentCountTrackPST);
                                                                // Operator precedence groups this as owner check &&
                                                                // user verify && (not network-excluded |
                                                                // overridden), so an override never bypasses the
                                                                // owner or user checks, only the network PST
                                                                // exclusion.
                                                                if (CheckOwnerConnected(store) && CheckUserVerifyConnected(FixPath(currentPath)) && !currentCountTrackPST.ExcludedBy.Contains(@"Network PST") | currentCountTrackPST.OverrideExclusions == true)
                                                                {
                                                                    runStatus = "Running";
                                                                    // May replace archiveFolder with a redirect for this
                                                                    // PST; it is restored after the store.
                                                                    CheckTargetRedirect(ref archiveFolder, ref currentCountTrackPST);
                                                                    if (usePSTNameAsSubFolder)
                                                                    {
                                                                        try
                                                                        {
                                                                            WriteLogEntry(logFilePath, @"Creating subfolder for PST Name.", store.DisplayName, 0);
                                                                            // The PST display name becomes a subfolder under the
                                                                            // current target.
                                                                            archiveFolder = CheckPSTNameInArchiveFolder(archiveFolder, store.DisplayName);
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            WriteLogEntry(logFilePath, @"Error setting target folder - PST Name.", ex.Message, 2);
                                                                        }
                                                                    }
                                                                    if (usePSTFileNameAsSubFolder)
                                                                    {
                                                                        try
                                                                        {
                                                                            // An empty file name leaves the target as it is.
                                                                            if (Path.GetFileNameWithoutExtension(FixPath(store.FilePath)).Length >= 1)
                                                                            {
                                                                                WriteLogEntry(logFilePath, @"Creating subfolder for PST File Name.", Path.GetFileNameWithoutExtension(FixPath(store.FilePath)), 0);
                                                                                archiveFolder = CheckPSTNameInArchiveFolder(archiveFolder, Path.GetFileNameWithoutExtension(FixPath(store.FilePath)));
                                                                            }
                                                                            else
                                                                            {
                                                                                WriteLogEntry(logFilePath, @"PST File Name length less than one character.", Path.GetFileNameWithoutExtension(FixPath(store.FilePath)), 0);
                                                                            }
                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            WriteLogEntry(logFilePath, @"Error setting target folder - PST File Name.", ex.Message, 2);
                                                                        }
                                                                    }
                                                                    WriteLogEntry(logFilePath, @"Starting store", store.DisplayName, 0);
                                                                    runStatus = "DirectItem";
                                                                    MAPIFolder rootFolder = store.GetRootFolder();
                                                                    // The PST's own error count is reset before it is
                                                                    // processed, while the session error count keeps
                                                                    // accumulating.
                                                                    currentCountTrackPST.ErrorCount = 0;
                                                                    // The root folder is processed recursively with
                                                                    // isRootFolder true.
                                                                    CopyToArchive(rootFolder, archiveFolder, true, FixPath(currentPath));
                                                                    // Strict test here: with allowedErrorCount 10, an
                                                                    // errorCount of 10 already keeps the PST from being
                                                                    // marked processed.
                                                                    if (allowedErrorCount > errorCount && o365Store != null && !criticalErrorFound && !outlookProcessingError)
                                                                    {
                                                                        pstProcessed = true;
                                                                        currentCountTrackPST.Processed = true;
                                                                        // A PST processed despite exclusions is marked as
                                                                        // having its exclusions overridden.
                                                                        if (currentCountTrackPST.Excluded == true)
                                                                        {
                                                                            currentCountTrackPST.Excluded = false;
                                                                            currentCountTrackPST.ExcludedBy = @"Exclusions Overridden";
                                                                        }
                                                                        if (calculateTotalCounts)
                                                                        {
                                                                            int foldersDiscovered = 0;
                                                                            int itemsDiscovered = 0;
                                                                            // Recounts folders and items after processing when
                                                                            // CalculateTotalCounts is on.
                                                                            CalculateCounts(store.GetRootFolder(), ref foldersDiscovered, ref itemsDiscovered);
                                                                            currentCountTrackPST.FoldersDiscoveredAfterProcessed = foldersDiscovered;
                                                                            currentCountTrackPST.ItemsDiscoveredAfterProcessed = itemsDiscovered;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        WriteLogEntry(logFilePath, @"PST processing skipped due to error.", currentCountTrackPST.Path, 4);
                                                                    }
                                                                    // Tracking is saved after every store.
                                                                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                                                    WriteErrorTracking();
                                                                    WriteNOIDMIFErrorTracking();
                                                                    WriteNOIDMIF();
                                                                    WriteNOIDMIFPSTs();
                                                                    WriteAddins();
                                                                    WriteIssues();
                                                                    WriteNOIDMIFNewOutlookIssues();
                                                                    WriteCustomForms();
                                                                    // Releases the COM reference to the root folder
                                                                    // before the next store.
                                                                    Marshal.ReleaseComObject(rootFolder);
                                                                    if (usePSTNameAsSubFolder || usePSTFileNameAsSubFolder)
                                                                    {
                                                                        archiveFolder = originalArchiveFolder;
                                                                    }
                                                                    // Restores the unchanged target, which also undoes
                                                                    // any redirect from CheckTargetRedirect.
                                                                    archiveFolder = archiveFolderNoUserChange;
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                WriteLogEntry(logFilePath, @"Error processing store.", ex.Message, 4);
                                                            }
                                                        }
                                                        // Then PSTs found on disk but not connected are
                                                        // attached and processed.
                                                        if (searchForDisconnectedPSTs)
                                                        {
                                                            WriteLogEntry(logFilePath, @"Begin checking detached PSTs.", @"", 0);
                                                            if (ignoreNetworkAttachVPN)
                                                            {
                                                                // VPN exclusions are applied before any PST is
                                                                // attached.
                                                                VPNExclusions();
                                                            }
                                                            // && binds tighter than ||, so a record is chosen
                                                            // when it is not excluded or overridden,
                                                            // unprocessed, inside the date window and has a
                                                            // matched email, no owner check or the empty
                                                            // override; or simply when exclusions are
                                                            // overridden, even if already processed.
                                                            foreach (OBRARO_PST_Track currentTrackingPST in from d in pstTrack.obraroTrackPSTs where (d.Excluded == false || d.OverrideExclusions == true) && d.Processed == false && (d.FileTimeStamp <= ignoreNewerDate && d.FileTimeStamp >= ignoreOlderDate && (d.MatchedEmail.Length > 3 || verifyOwnerDisconnected == false || emptyOverride == true || d.OverrideExclusions == true)) || d.OverrideExclusions == true select d)
                                                            {
                                                                try
                                                                {
                                                                    if (itemDebug)
                                                                    {
                                                                        WriteLogEntry(logFilePath, @"Starting track loop for disconnected.", currentTrackingPST.Path, 0);
                                                                    }
                                                                    // An empty target path is filled with the current
                                                                    // target folder path.
                                                                    if (currentTrackingPST.TargetFolderPath == "")
                                                                    {
                                                                        currentTrackingPST.TargetFolderPath = archiveFolder.FullFolderPath;
                                                                    }
                                                                    if (CheckOwnerDisconnected(currentTrackingPST))
                                                                    {
                                                                        CheckPause();
                                                                        if (CheckUserVerifyDisconnected(FixPath(currentTrackingPST.Path)))
                                                                        {
                                                                            runStatus = "Running";
                                                                            bool storeFoundInSession = false;
                                                                            WriteLogEntry(logFilePath, @"Checking existing stores.", "", 0);

                                                                            try
                                                                            {
                                                                                // Checks whether the PST is already among the
                                                                                // session's stores before attaching it.
                                                                                if (session.Stores != null)
                                                                                {
                                                                                    if (itemDebug)
                                                                                    {
                                                                                        WriteLogEntry(logFilePath, @"Checking existing stores.", currentTrackingPST.Path, 0);
                                                                                    }
                                                                                    // Outlook store collections are indexed from 1.
                                                                                    for (int i = 1; i <= session.Stores.Count; i++)
                                                                                    {
                                                                                        try
                                                                                        {
                                                                                            _Store storedPST = session.Stores[i];
                                                                                            if (storedPST != null && FixPath(storedPST.FilePath) != null && FixPath(currentTrackingPST.Path) != null)
                                                                                            {
                                                                                                // Paths are compared normalized and
                                                                                                // case-insensitively.
                                                                                                if (FixPath(storedPST.FilePath).ToUpper() == FixPath(currentTrackingPST.Path).ToUpper())
                                                                                                {
                                                                                                    storeFoundInSession = true;
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        catch (Exception ex)
                                                                                        {
                                                                                            WriteLogEntry(logFilePath, @"Error with store.  Index number " + i.ToString() + @".", ex.Message, 4);
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    WriteLogEntry(logFilePath, @"No existing stores present.", @"", 4);
                                                                                }
                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                WriteLogEntry(logFilePath, @"Error checking existing stores.", ex.Message, 4);
                                                                                // RPC server errors are remembered so the end of the
                                                                                // pass can restart the run.
                                                                                if (ex.Message.Contains("RPC server"))
                                                                                {
                                                                                    rpcErrorFound = true;
                                                                                }
                                                                            }
                                                                            if (!storeFoundInSession)
                                                                            {
                                                                                WriteLogEntry(logFilePath, @"Adding PST.", FixPath(currentTrackingPST.Path), 0);
                                                                                OBRARO_PST_Track currentCountTrack = CurrentTracking(FixPath(currentTrackingPST.Path));
                                                                                try
                                                                                {
                                                                                    runStatus = "Running";
                                                                                    // A PST already processed is not attached again.
                                                                                    if (!currentCountTrack.Processed)
                                                                                    {
                                                                                        session.AddStore(FixPath(currentTrackingPST.Path));
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        WriteLogEntry(logFilePath, @"Disconnected PST ignored for connection because it has already been processed.", FixPath(currentTrackingPST.Path), 0);
                                                                                    }
                                                                                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                                                                    WriteNOIDMIF();
                                                                                    WriteNOIDMIFPSTs();
                                                                                }
                                                                                catch (Exception ex)
                                                                                {
                                                                                    WriteLogEntry(logFilePath, @"Error adding store.", FixPath(currentTrackingPST.Path) + @" - " + ex.Message, 5);
                                                                                    // The attach failure is recorded in the tracking
                                                                                    // notes.
                                                                                    currentCountTrack.Notes = ExcludedText(currentCountTrack.Notes, @"Error adding store");
                                                                                    if (ex.Message.Contains(@"RPC server"))
                                                                                    {
                                                                                        rpcErrorFound = true;
                                                                                    }
                                                                                }
                                                                                // After attaching, the session stores are scanned
                                                                                // again to find the store that was just added.
                                                                                for (int i = 1; i <= session.Stores.Count; i++)
                                                                                {
                                                                                    try
                                                                                    {
                                                                                        CheckPause();
                                                                                        runStatus = "Running";
                                                                                        Microsoft.Office.Interop.Outlook.Store storedPST = session.Stores[i];
                                                                                        if (storedPST != null && FixPath(storedPST.FilePath) != null && FixPath(currentTrackingPST.Path) != null)
                                                                                        {
                                                                                            if (itemDebug)
                                                                                            {
                                                                                                WriteLogEntry(logFilePath, @"Checking against store.", storedPST.FilePath, 0);
                                                                                            }
                                                                                            // Matches by equal normalized path or through
                                                                                            // CompareFolders; the non-short-circuit | runs
                                                                                            // CompareFolders on every store.
                                                                                            if (FixPath(storedPST.FilePath).ToUpper() == FixPath(currentTrackingPST.Path).ToUpper() | CompareFolders(FixPath(storedPST.FilePath).ToUpper(), FixPath(currentTrackingPST.Path).ToUpper()))
                                                                                            {
                                                                                                if (itemDebug)
                                                                                                {
                                                                                                    WriteLogEntry(logFilePath, @"Path Match.", FixPath(storedPST.FilePath) + @" - " + FixPath(currentTrackingPST.Path).ToUpper(), 0);
                                                                                                }
                                                                                                currentCountTrackPST = CurrentTracking(FixPath(storedPST.FilePath));
                                                                                                if (!currentCountTrackPST.Processed)
                                                                                                {
                                                                                                    // Audit and counts run for the newly attached store
                                                                                                    // before it is processed.
                                                                                                    AuditStore(storedPST);
                                                                                                    CalculateCounts();
                                                                                                    currentCountTrackPST = CurrentTracking(FixPath(storedPST.FilePath));
                                                                                                    if (currentCountTrackPST.ConnectionType.Length == 0)
                                                                                                    {
                                                                                                        // A record with no connection type is labeled
                                                                                                        // Disconnected.
                                                                                                        currentCountTrackPST.ConnectionType = "Disconnected";
                                                                                                    }
                                                                                                    UpdateTrackingCounts(storedPST.GetRootFolder(), ref currentCountTrackPST);
                                                                                                    CheckTargetRedirect(ref archiveFolder, ref currentCountTrackPST);
                                                                                                    if (usePSTNameAsSubFolder)
                                                                                                    {
                                                                                                        try
                                                                                                        {
                                                                                                            WriteLogEntry(logFilePath, @"Creating subfolder for PST Name.", storedPST.DisplayName, 0);
                                                                                                            archiveFolder = CheckPSTNameInArchiveFolder(archiveFolder, storedPST.DisplayName);
                                                                                                            // With no configured subfolder, the PST-name folder
                                                                                                            // itself receives retention tags.
                                                                                                            if (subFolderName == "")
                                                                                                            {
                                                                                                                retentionTagFolder = archiveFolder;
                                                                                                                if (moveOrCopy.ToUpper() == "MOVE")
                                                                                                                {
                                                                                                                    SetRetentionTags(archiveFolder);
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                        catch (Exception ex)
                                                                                                        {
                                                                                                            WriteLogEntry(logFilePath, @"Error setting target folder - PST Name.", ex.Message, 4);
                                                                                                        }
                                                                                                    }
                                                                                                    if (usePSTFileNameAsSubFolder)
                                                                                                    {
                                                                                                        try
                                                                                                        {
                                                                                                            if (Path.GetFileNameWithoutExtension(FixPath(storedPST.FilePath)).Length >= 1)
                                                                                                            {
                                                                                                                WriteLogEntry(logFilePath, @"Creating subfolder for PST File Name.", Path.GetFileNameWithoutExtension(FixPath(storedPST.FilePath)), 0);
                                                                                                                archiveFolder = CheckPSTNameInArchiveFolder(archiveFolder, Path.GetFileNameWithoutExtension(FixPath(storedPST.FilePath)));
                                                                                                                // The file-name folder is tagged only when neither a
                                                                                                                // PST-name folder nor a configured subfolder already
                                                                                                                // took the tags.
                                                                                                                if (!usePSTNameAsSubFolder && (subFolderName == ""))
                                                                                                                {
                                                                                                                    retentionTagFolder = archiveFolder;
                                                                                                                    if (moveOrCopy.ToUpper() == "MOVE")
                                                                                                                    {
                                                                                                                        SetRetentionTags(archiveFolder);
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                WriteLogEntry(logFilePath, @"PST File Name length less than one character.", Path.GetFileNameWithoutExtension(FixPath(storedPST.FilePath)), 9);
                                                                                                            }
                                                                                                        }
                                                                                                        catch (Exception ex)
                                                                                                        {
                                                                                                            WriteLogEntry(logFilePath, @"Error setting target folder - PST File Name.", ex.Message, 5);
                                                                                                        }
                                                                                                    }
                                                                                                    WriteLogEntry(logFilePath, @"Starting store.", storedPST.DisplayName, 0);
                                                                                                    MAPIFolder rootFolder = storedPST.GetRootFolder();
                                                                                                    currentCountTrackPST.ErrorCount = 0;
                                                                                                    // Same recursive processing as for connected PSTs.
                                                                                                    CopyToArchive(rootFolder, archiveFolder, true, FixPath(storedPST.FilePath));
                                                                                                    // Inclusive test here: with allowedErrorCount 10, an
                                                                                                    // errorCount of 10 still lets the PST be marked
                                                                                                    // processed.
                                                                                                    if (allowedErrorCount >= errorCount && o365Store != null && !criticalErrorFound && !outlookProcessingError)
                                                                                                    {
                                                                                                        pstProcessed = true;
                                                                                                        currentCountTrackPST.Processed = true;
                                                                                                        if (currentCountTrackPST.Excluded == true)
                                                                                                        {
                                                                                                            currentCountTrackPST.Excluded = false;
                                                                                                            currentCountTrackPST.ExcludedBy = @"Exclusions Overridden";
                                                                                                        }
                                                                                                        if (calculateTotalCounts)
                                                                                                        {
                                                                                                            int foldersDiscovered = 0;
                                                                                                            int itemsDiscovered = 0;
                                                                                                            CalculateCounts(storedPST.GetRootFolder(), ref foldersDiscovered, ref itemsDiscovered);
                                                                                                            currentCountTrackPST.FoldersDiscoveredAfterProcessed = foldersDiscovered;
                                                                                                            currentCountTrackPST.ItemsDiscoveredAfterProcessed = itemsDiscovered;
                                                                                                        }
                                                                                                    }
                                                                                                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                                                                                    WriteErrorTracking();
                                                                                                    WriteNOIDMIFErrorTracking();
                                                                                                    WriteNOIDMIF();
                                                                                                    WriteNOIDMIFPSTs();
                                                                                                    // The attached store is added to the list so the
                                                                                                    // disconnect step below also removes it.
                                                                                                    stores.Add(storedPST);
                                                                                                    Marshal.ReleaseComObject(rootFolder);
                                                                                                    if (usePSTNameAsSubFolder || usePSTFileNameAsSubFolder)
                                                                                                    {
                                                                                                        archiveFolder = originalArchiveFolder;
                                                                                                    }
                                                                                                    archiveFolder = archiveFolderNoUserChange;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    WriteLogEntry(logFilePath, @"Disconnected PST already processed.", storedPST.FilePath, 0);
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (itemDebug)
                                                                                                {
                                                                                                    WriteLogEntry(logFilePath, @"No Match.", FixPath(storedPST.FilePath) + @" - " + FixPath(currentTrackingPST.Path).ToUpper(), 0);
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                    catch (Exception ex)
                                                                                    {
                                                                                        WriteLogEntry(logFilePath, @"Error processing against existing stores.", ex.Message, 6);
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                WriteLogEntry(logFilePath, @"PST path already in stores.", FixPath(currentTrackingPST.Path), 6);
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        WriteLogEntry(logFilePath, @"PST most used email not found in account addresses. If there isn't an email listed in this line, no addresses were found in PST.", currentTrackingPST.MatchedEmail, 8);
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    WriteLogEntry(logFilePath, @"Error adding stores.", ex.Message, 8);
                                                                }
                                                            }
                                                        }
                                                        // The unchanged target is restored once all detached
                                                        // PSTs are done.
                                                        archiveFolder = archiveFolderNoUserChange;
                                                    }
                                                    else
                                                    {
                                                        WriteLogEntry(logFilePath, @"Destination folder not found.", "", 6);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    WriteLogEntry(logFilePath, @"Error processing stores.", ex.Message, 4);
                                                    if (itemDebug)
                                                    {
                                                        WriteLogEntry(logFilePath, @"Stack Trace.", ex.StackTrace, 4);
                                                        WriteLogEntry(logFilePath, @"Stack Trace.", ex.Source, 4);
                                                        WriteLogEntry(logFilePath, @"Stack Trace.", ex.InnerException != null ? ex.InnerException.StackTrace : "", 4);
                                                    }
                                                    errorCount++;
                                                }
                                            }
                                            else
                                            {
                                                WriteLogEntry(logFilePath, @"Office 365 store not found", "", 6);
                                                // A missing target store is critical, which leads to
                                                // a restart when RestartOnFailure is on.
                                                criticalErrorFound = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            WriteLogEntry(logFilePath, @"Error referencing Office 365 store", ex.Message, 6);
                                            criticalErrorFound = true;
                                        }
                                        CheckPause();
                                        // Disconnects only when DisconnectWhenDone is YES, errors
                                        // are within the allowed count, the target store exists,
                                        // at least one PST was processed in this pass and no
                                        // critical error occurred. A missing DisconnectWhenDone
                                        // key throws on ToUpper and reaches the main catch.
                                        if (ConfigurationManager.AppSettings["DisconnectWhenDone"].ToUpper() == "YES" && allowedErrorCount >= errorCount && o365Store != null && pstProcessed == true && criticalErrorFound == false)
                                        {
                                            if (moveOrCopy.ToUpper() == "COPY")
                                            {
                                                // In COPY mode retention tags are applied only now,
                                                // after copying finished.
                                                SetRetentionTags(retentionTagFolder);
                                            }
                                            runStatus = "Disconnect";
                                            foreach (Microsoft.Office.Interop.Outlook.Store storedPST in stores)
                                            {
                                                try
                                                {
                                                    OBRARO_PST_Track currentTrackingPST = CurrentTracking(FixPath(storedPST.FilePath));
                                                    // Only PSTs processed and not yet disconnected are
                                                    // removed from Outlook.
                                                    if (currentTrackingPST.Processed && !currentTrackingPST.Disconnected)
                                                    {
                                                        string storedPSTPath = FixPath(storedPST.FilePath);
                                                        Folder storedPSTRootFolder = storedPST.GetRootFolder() as Folder;
                                                        WriteLogEntry(logFilePath, @"Disconnecting store.", storedPSTRootFolder.Name, 0);
                                                        // RemoveStore takes the store's root folder.
                                                        storedPST.Session.RemoveStore(storedPSTRootFolder);
                                                        pstDisconnected = true;
                                                        LAEPSTFile pstFile = new LAEPSTFile();
                                                        // The disconnect time is kept in both records; the
                                                        // cleanup at the start of a later pass compares it
                                                        // with DeleteDisconnectedDays.
                                                        currentTrackingPST.DisconnectTimeStamp = DateTime.Now;
                                                        pstFile.DisconnectTimeStamp = DateTime.Now;
                                                        currentTrackingPST.Disconnected = true;
                                                        pstFile.Path = FixPath(storedPSTPath);
                                                        pstFileRoot.pstFiles.Add(pstFile);
                                                        pstPaths.Add(FixPath(storedPSTPath));
                                                        // A one-second pause after each disconnect.
                                                        Thread.Sleep(1000);
                                                    }
                                                    else
                                                    {
                                                        WriteLogEntry(logFilePath, @"Skipped disconnecting PST.", storedPST.DisplayName, 0);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    WriteLogEntry(logFilePath, @"Error disconnecting PST stores.", ex.Message + ex.StackTrace, 5);
                                                    criticalErrorFound = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (ConfigurationManager.AppSettings["DisconnectWhenDone"].ToUpper() != "YES")
                                            {
                                                WriteLogEntry(logFilePath, @"Disconnect skipped due to configuration.", @"DisconnectWhenDone Setting = " + ConfigurationManager.AppSettings["DisconnectWhenDone"].ToUpper(), 0);
                                            }
                                            // Logs each reason the disconnect was skipped; several
                                            // may apply.
                                            if (allowedErrorCount <= errorCount)
                                            {
                                                WriteLogEntry(logFilePath, @"Disconnect skipped due to session error count.", @"Session Item Error Count = " + errorCount.ToString(), 4);
                                            }
                                            if ((pstProcessed.Equals(false)))
                                            {
                                                WriteLogEntry(logFilePath, @"Disconnect skipped due to PSTs not processed in this session.", @"", 0);
                                            }
                                            if (criticalErrorFound)
                                            {
                                                WriteLogEntry(logFilePath, @"Disconnect skipped due to critical connection error.  Disconnect will complete after migration without critical error.", @"", 4);
                                            }
                                        }
                                        CheckPause();
                                        int selectedCount = 0;
                                        try
                                        {
                                            // Tracked PSTs still waiting: all, minus processed,
                                            // minus excluded ones that are neither overridden nor
                                            // processed. Example: 20 tracked, 12 processed and 3
                                            // excluded give 5; an error gives -1.
                                            selectedCount = (from x in pstTrack.obraroTrackPSTs select x).Count<OBRARO_PST_Track>() - (from x in pstTrack.obraroTrackPSTs where x.Processed == true select x).Count<OBRARO_PST_Track>() - (from x in pstTrack.obraroTrackPSTs where x.Excluded == true && x.OverrideExclusions == false && x.Processed != true select x).Count<OBRARO_PST_Track>();
                                        }
                                        catch
                                        {
                                            selectedCount = -1;
                                        }
                                        status.UpdateMigrationState(criticalErrorFound, StatusMessage.State.Completed, selectedCount);
                                        // The disconnect message is shown only when a PST was
                                        // disconnected and ShowDisconnectMessage is YES.
                                        if (pstDisconnected && ConfigurationManager.AppSettings["ShowDisconnectMessage"].ToUpper() == "YES")
                                        {
                                            runStatus = "DisconnectPrompt";
                                            WriteLogEntry(logFilePath, @"Displaying interactive message.", "", 0);
                                            // Everything is saved before the prompt so nothing is
                                            // lost while it waits for the user.
                                            WriteRegPSTFiles();
                                            WritePSTFiles();
                                            WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                            WriteErrorTracking();
                                            WriteNOIDMIFErrorTracking();
                                            WriteOBRAROCopyStatus();
                                            WriteCurrentRelocateStatus();
                                            WriteNOIDMIF();
                                            WriteNOIDMIFPSTs();
                                            WriteAddins();
                                            WriteIssues();
                                            WriteNOIDMIFNewOutlookIssues();
                                            WriteCustomForms();
                                            try
                                            {
                                                WriteStatus();
                                                WritePSTFiles();
                                                WriteAudit();
                                                if (userStatusFormStarted && !formClosed)
                                                {
                                                    // With the status form running, it shows the prompt;
                                                    // this thread polls every statusInterval until the
                                                    // prompt or the form is closed.
                                                    while (!disconnectClosed && !formClosed)
                                                    {
                                                        Thread.Sleep(statusInterval);
                                                    }
                                                }
                                                else
                                                {
                                                    // Without the form, the message is shown directly.
                                                    DisplayDisconnect();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                WriteLogEntry(logFilePath, @"Error displaying custom message.", ex.Message, 7);
                                            }
                                            WriteLogEntry(logFilePath, @"Sleeping 2 seconds.", @"", 0);
                                            Thread.Sleep(2000);
                                        }
                                        else
                                        {
                                            WriteLogEntry(logFilePath, @"Disconnect Message Ignored.", @"", 0);
                                        }
                                    }
                                    else
                                    {
                                        // Registration or quota failed: tracking is still saved,
                                        // and a level-7 entry is logged.
                                        WriteRegPSTFiles();
                                        WritePSTFiles();
                                        WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                        WriteErrorTracking();
                                        WriteNOIDMIFErrorTracking();
                                        WriteOBRAROCopyStatus();
                                        WriteCurrentRelocateStatus();
                                        WriteNOIDMIF();
                                        WriteNOIDMIFPSTs();
                                        WriteAddins();
                                        WriteIssues();
                                        WriteNOIDMIFNewOutlookIssues();
                                        WriteCustomForms();
                                        WriteLogEntry(logFilePath, @"Registration or Quota check failed", "", 7);
                                    }
                                    break;
                                // DirectFolder falls through to the same handling as FileMove.
                                case @"DirectFolder":
                                case @"FileMove":
                                    if (CheckRegistration())
                                    {
                                        runStatus = "FileMove";
                                        WriteLogEntry(logFilePath, @"Processing as FileMove", "", 0);
                                        try
                                        {
                                            if (CheckRegistration())
                                            {
                                                // Every connected store is disconnected here, with
                                                // no processed test, and marked for a file move.
                                                foreach (Microsoft.Office.Interop.Outlook.Store storedPST in stores)
                                                {
                                                    try
                                                    {
                                                        CheckPause();
                                                        string storedPSTPath = FixPath(storedPST.FilePath);
                                                        Folder storedPSTRootFolder = storedPST.GetRootFolder() as Folder;
                                                        WriteLogEntry(logFilePath, @"Disconnecting store", storedPSTRootFolder.Name, 0);
                                                        storedPST.Session.RemoveStore(storedPSTRootFolder);
                                                        pstDisconnected = true;
                                                        WriteLogEntry(logFilePath, @"Adding PST objects.", "", 0);
                                                        LAEPSTFile pstFile = new LAEPSTFile();
                                                        OBRARO_PST_Track currentTrackingPST = CurrentTracking(FixPath(storedPST.FilePath));
                                                        pstFile.DisconnectTimeStamp = DateTime.Now;
                                                        currentTrackingPST.DisconnectTimeStamp = DateTime.Now;
                                                        currentTrackingPST.Disconnected = true;
                                                        pstFile.Path = FixPath(storedPSTPath);
                                                        // The file move itself happens below, after all
                                                        // stores are disconnected.
                                                        pstFile.FileMove = true;
                                                        WriteLogEntry(logFilePath, @"Adding PST objects to root list.", "", 0);
                                                        pstFileRoot.pstFiles.Add(pstFile);
                                                        pstListUpdated = true;
                                                        // Tracking is saved after each store.
                                                        WriteRegPSTFiles();
                                                        WritePSTFiles();
                                                        WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                                        WriteErrorTracking();
                                                        WriteNOIDMIFErrorTracking();
                                                        WriteNOIDMIF();
                                                        WriteNOIDMIFPSTs();
                                                        WriteStatus();
                                                        WriteLogEntry(logFilePath, @"Adding PST paths to path list.", "", 0);
                                                        pstPaths.Add(FixPath(storedPSTPath));
                                                        Thread.Sleep(1000);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        WriteLogEntry(logFilePath, @"Error in disconnect section.", ex.Message, 8);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                WriteLogEntry(logFilePath, @"Registration check failed", "", 7);
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            WriteLogEntry(logFilePath, @"Error processing registration", ex.Message, 7);
                                            criticalErrorFound = true;
                                        }
                                        // Moves or copies run only when at least one store was
                                        // disconnected.
                                        if (pstDisconnected)
                                        {
                                            if (ConfigurationManager.AppSettings["ShowDisconnectMessage"].ToUpper() == "YES")
                                            {
                                                runStatus = "DisconnectPrompt";
                                                WriteLogEntry(logFilePath, @"Displaying interactive message", "", 0);
                                                try
                                                {
                                                    WriteStatus();
                                                    WritePSTFiles();
                                                    WriteAudit();
                                                    if (userStatusFormStarted && !formClosed)
                                                    {
                                                        while (!disconnectClosed && !formClosed)
                                                        {
                                                            Thread.Sleep(statusInterval);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        DisplayDisconnect();
                                                    }
                                                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                                    WriteErrorTracking();
                                                    WriteNOIDMIFErrorTracking();
                                                    WriteOBRAROCopyStatus();
                                                    WriteNOIDMIF();
                                                    WriteNOIDMIFPSTs();
                                                }
                                                catch (Exception ex)
                                                {
                                                    WriteLogEntry(logFilePath, @"Error displaying disconnect", ex.Message, 5);
                                                }
                                                WriteLogEntry(logFilePath, @"Sleeping 2 seconds", "", 0);
                                                Thread.Sleep(2000);
                                            }
                                            try
                                            {
                                                List<LAEPSTFile> removeList = new List<LAEPSTFile>();
                                                foreach (LAEPSTFile pstFile in pstFileRoot.pstFiles)
                                                {
                                                    if (pstFile.FileMove == true)
                                                    {
                                                        WriteLogEntry(logFilePath, @"Attempting move or copy of PST", pstFile.Path, 0);
                                                        bool actionCompleted = false;
                                                        OBRARO_PST_Track currentTrackingPST = CurrentTracking(FixPath(pstFile.Path));
                                                        // Retries without limit until the move or copy
                                                        // succeeds, honoring pause between attempts.
                                                        while (actionCompleted == false && currentTrackingPST.FileActionCompleted == false)
                                                        {
                                                            CheckPause();
                                                            PSTAction((FixPath(pstFile.Path)), ref actionCompleted, ref currentTrackingPST);
                                                            if (actionCompleted == false && currentTrackingPST.FileActionCompleted == false)
                                                            {
                                                                double retryMin = 1;
                                                                if (fileMoveSleep >= 60000)
                                                                {
                                                                    // Same whole-minute report as the startup retry
                                                                    // loop.
                                                                    retryMin = (fileMoveSleep / 1000 / 60);
                                                                }
                                                                WriteLogEntry(logFilePath, @"File could not be moved or copied.", @"Retrying in " + retryMin.ToString() + " minutes.", 9);
                                                                Thread.Sleep(fileMoveSleep);
                                                            }
                                                            else
                                                            {
                                                                // Completed files are collected and removed from the
                                                                // list after the loop.
                                                                if (currentTrackingPST.FileActionCompleted)
                                                                {
                                                                    removeList.Add(pstFile);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // Tracking is saved after each file.
                                                    WriteRegPSTFiles();
                                                    WritePSTFiles();
                                                    WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                                    WriteErrorTracking();
                                                    WriteNOIDMIFErrorTracking();
                                                    WriteNOIDMIF();
                                                    WriteNOIDMIFPSTs();
                                                    WriteStatus();
                                                }
                                                foreach (LAEPSTFile removePST in removeList)
                                                {
                                                    pstFileRoot.pstFiles.Remove(removePST);
                                                    pstListUpdated = true;
                                                }
                                                WriteRegPSTFiles();
                                                WritePSTFiles();
                                                WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                                WriteErrorTracking();
                                                WriteNOIDMIFErrorTracking();
                                                WriteNOIDMIF();
                                                WriteNOIDMIFPSTs();
                                                WriteStatus();
                                            }
                                            catch (Exception ex)
                                            {
                                                WriteLogEntry(logFilePath, @"Error moving or copying PST", ex.Message, 6);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        WriteLogEntry(logFilePath, @"Registration check failed", "", 7);
                                    }
                                    break;
                            }
                            runStatus = "StatusUpdates";
                            try
                            {
                                // End time in the registry and in the same UTC digit layout as
                                // processStart.
                                oReg.RegWriteString(pstFilesRegPath, @"ProcessEnd", DateTime.Now.ToString());
                                DateTime processEndTimeUTC = DateTime.Now.ToUniversalTime();
                                processEnd = String.Format(@"{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", processEndTimeUTC.Year, processEndTimeUTC.Month, processEndTimeUTC.Day, processEndTimeUTC.Hour, processEndTimeUTC.Minute, processEndTimeUTC.Second) + @".000000+***";
                                // Whole minutes since the pass started. Example: 95.4 minutes is
                                // written as 95.
                                oReg.RegWriteString(pstFilesRegPath, "LastProcessRunTimeTotalMinutes", Math.Round((DateTime.Now - status.Start).TotalMinutes).ToString());
                                lastProcessRunTimeTotalMinutes = Math.Round((DateTime.Now - status.Start).TotalMinutes).ToString();
                            }
                            catch (Exception ex)
                            {
                                WriteLogEntry(logFilePath, @"Error writing status info.", ex.Message, 5);
                            }
                            {
                                // PSTs still to migrate: not excluded or overridden, and not
                                // processed.
                                var obraroPSTs = from x in pstTrack.obraroTrackPSTs
                                              where (x.Excluded == false || x.OverrideExclusions == true)
                                              && x.Processed == false
                                              select x;
                                try
                                {
                                    // Old PST issues are cleared first so re-evaluation does not
                                    // duplicate them.
                                    newOutIssues.obraroNewOutlookIssues.RemoveAll(x => x.Type == "PST");
                                }
                                catch (Exception ex)
                                {
                                    WriteLogEntry(logFilePath, @"Error removing PSTs from issue list.", ex.Message, 8);
                                }
                                foreach (OBRARO_PST_Track trackedPST in obraroPSTs)
                                {

                                    // Each remaining PST is evaluated for new Outlook readiness.
                                    EvaluatePSTForNewOutlook(trackedPST.Path, trackedPST.Name);
                                }
                                // Ready is set only when no issue was recorded and no critical
                                // error occurred; the non-short-circuit & evaluates both.
                                if (!status.ReadyForNewOutlook.Contains("Issues Found") & !criticalErrorFound)
                                {
                                    status.ReadyForNewOutlook = "Ready";
                                }

                                WriteRegPSTFiles();
                                WritePSTFiles();
                                WriteRegLAEPSTTrack(obraroPSTTrackRegPath);
                                WriteErrorTracking();
                                WriteNOIDMIFErrorTracking();
                                WriteOBRAROCopyStatus();
                                WriteNOIDMIF();
                                WriteNOIDMIFPSTs();
                                WriteCurrentRelocateStatus();
                                WriteAddins();
                                WriteIssues();
                                WriteNOIDMIFNewOutlookIssues();
                                WriteCustomForms();
                                WriteStatus();
                                // The audit and PST file list are written if no earlier step wrote
                                // them.
                                if (!auditWritten)
                                {
                                    WriteAudit();
                                }
                                if (!pstFilesWritten)
                                {
                                    WritePSTFiles();
                                }
                                // The first fully completed pass with a valid license records its
                                // time once.
                                if (!status.ProcessedThrough && licenseFound == "Yes")
                                {
                                    status.FirstProcessCompletion = DateTime.Now;
                                    status.ProcessedThrough = true;
                                }
                                else
                                {
                                    // On later passes, once autoRemoveDeploymentDays have passed
                                    // since that first completion, the Run value is deleted so the
                                    // tool no longer starts at logon. Example: with 30 days, a
                                    // pass 31 days after first completion removes it.
                                    if (status.FirstProcessCompletion.AddDays(autoRemoveDeploymentDays) <= DateTime.Now && autoRemoveDeployment)
                                    {
                                        try
                                        {
                                            oReg.RegDeleteValue(@"Software\Microsoft\Windows\CurrentVersion\Run", "PSTMigrator");
                                            WriteLogEntry(logFilePath, @"AutoRemoveDeployment finished processing.", @"", 0);
                                        }
                                        catch (Exception ex)
                                        {
                                            WriteLogEntry(logFilePath, @"Error deleting registry key.", ex.Message, 8);
                                        }
                                    }
                                }
                                // Status is written again after the completion fields change.
                                WriteStatus();
                            }
                        }
                        else
                        {
                            WriteLogEntry(logFilePath, "Virus Definition Files", "Files are either out of date or could not be checked.  You can disable checking for updated definition files by setting CheckDefinitionFiles to NO", 7);
                            // Failed antivirus check: no migration this pass, and a restart
                            // follows when RestartOnFailure is on.
                            criticalErrorFound = true;
                        }
                    }
                    else
                    {
                        WriteLogEntry(logFilePath, "Virus Definition Files", "Files are either out of date or could not be checked.  You can disable checking for updated definition files by setting CheckDefinitionFiles to NO", 7);
                        criticalErrorFound = true;
                    }
                    WriteLogEntry(logFilePath, @"Process Completed", "", 0);
                }
                catch (Exception ex)
                {
                    WriteLogEntry(logFilePath, "Error in main thread.", ex.Message + ex.StackTrace, 1);
                    // Any uncaught error in the pass is critical.
                    criticalErrorFound = true;
                }
                // With RestartOnFailure on and a critical error, a five-minute pause precedes the
                // next pass; otherwise the loop is set to end, though later checks may turn it
                // back on.
                if (restartOnFailure && criticalErrorFound)
                {
                    runStatus = "CriticalError";
                    WriteLogEntry(logFilePath, "Critical errors found.  Most often by Outlook being closed during process.", "Restarting process after 5 minute delay.", 2);
                    Thread.Sleep(300 * 1000);
                    mainLoop = true;
                }
                else
                {
                    mainLoop = false;
                }
                // KeepActive without interval restarts: a critical or RPC error with
                // RestartOnFailure on loops at once; otherwise the process idles here.
                if (keepActive == true && restartOnInterval == false)
                {
                    if (restartOnFailure && (criticalErrorFound || rpcErrorFound))
                    {
                        mainLoop = true;
                    }
                    else
                    {
                        runStatus = "KeepActive";
                        DateTime keepActiveStart = DateTime.Now;
                        WriteLogEntry(logFilePath, @"Keeping process alive for user reporting, user verify selection changes and SCCM MIF refreshes.", @"KeepActive setting controls this feature.", 0);
                        bool keepProcessAlive = true;
                        // Idles in ten-second steps, calling CheckExit, until the status form
                        // saves changes.
                        while (keepProcessAlive == true)
                        {
                            CheckExit();
                            Thread.Sleep(10000);
                            if (changesSaved == true)
                            {
                                keepProcessAlive = false;
                            }
                            // Every 72 hours of idling, the MIF files are rewritten when that
                            // output is enabled.
                            if (keepActiveStart.AddHours(72) <= DateTime.Now)
                            {
                                if (writeConfigurationManagerNOIDMIF)
                                {
                                    WriteLogEntry(logFilePath, @"Updating MIF files.", @"", 0);
                                    WriteNOIDMIF();
                                    WriteNOIDMIFPSTs();
                                    WriteNOIDMIFErrorTracking();
                                }
                                keepActiveStart = DateTime.Now;
                            }
                        }
                    }
                }
                else
                {
                    // Without KeepActive, or with interval restarts on: errors or the interval
                    // setting lead to another pass when RestartOnFailure is on.
                    if (restartOnFailure && (criticalErrorFound || rpcErrorFound || restartOnInterval))
                    {
                        mainLoop = true;
                    }
                    else if (pstProcessed == false)
                    {
                        runStatus = "Exit Delayed";
                        WriteLogEntry(logFilePath, @"Delaying exit for 5 minutes to give user chance to change settings.", @"", 0);
                        // Twenty-nine ten-second sleeps, from 10000 up to 290000 in steps of
                        // 10000, about 290 seconds, honoring pause.
                        for (int i = 10000; i < 300000; i = i + 10000)
                        {
                            CheckPause();
                            Thread.Sleep(10000);
                        }
                        mainLoop = false;
                    }
                }
                // Interval restart: waits restartHours from now in ten-second steps, calling
                // CheckExit, then starts a new pass.
                if (restartOnInterval == true)
                {
                    runStatus = "RestartInterval";
                    DateTime restartIntervalStart = DateTime.Now;
                    nextRestart = DateTime.Now.AddHours(restartHours);
                    WriteLogEntry(logFilePath, @"Restarting based on configuration at " + nextRestart.ToString() + @".", @"RestartOnInterval setting controls this feature.", 0);
                    bool keepProcessAlive = true;
                    while (keepProcessAlive == true)
                    {
                        CheckExit();
                        Thread.Sleep(10000);
                        if (restartIntervalStart.AddHours(restartHours) <= DateTime.Now)
                        {
                            WriteLogEntry(logFilePath, @"Restarting.", "", 0);
                            keepProcessAlive = false;
                            mainLoop = true;
                        }
                    }
                }
                // Selections saved from the status form always trigger a new pass.
                if (changesSaved == true)
                {
                    WriteLogEntry(logFilePath, "Changes to PST selections detected.", "Restarting process.", 0);
                    mainLoop = true;
                    changesSaved = false;
                }
                // Final check: a critical or RPC error with RestartOnFailure on always leads to
                // another pass.
                if (restartOnFailure && (criticalErrorFound || rpcErrorFound))
                {
                    mainLoop = true;
                }
            }
            runStatus = "Completed";
            // programExit is set before the waits below so the status form thread can see it.
            programExit = true;
            if (userStatusFormStarted == true)
            {
                // Allows two status intervals for the form to notice the exit.
                Thread.Sleep(statusInterval * 2);
            }
            try
            {
                if (userStatusFormStarted == true)
                {
                    Thread.Sleep(statusInterval + 2000);
                    // Thread.Abort is called with a state object, and the thread is then joined so
                    // the process ends only after the form thread has stopped.
                    userStatusThread.Abort(300);
                    userStatusThread.Join();
                }
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, @"Error closing form.", ex.Message, 8);
            }
        }
    }
}
