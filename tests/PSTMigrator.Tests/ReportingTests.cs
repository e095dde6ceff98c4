using System.IO;
using PST_Mover_for_Outlook;
using Xunit;

namespace PSTMigrator.Tests
{
    public class ReportingTests
    {
        [Fact]
        public void StatusTrackingCsvAuditAndNOIDMIFFilesReportTheFoundPST()
        {
            using (var box = new Sandbox())
            {
                // Folders given with a trailing "/" (as the sample run does): on Linux the program's folder + "\" + name
                // files then land inside them, where the new-Outlook issues NOIDMIF lists the status folder.
                P.Set("statusMessagePath", box.File("status") + "/");
                P.Set("nOIDMIFFolder", Directory.CreateDirectory(box.File("mif")).FullName + "/");  // Main creates it as it reads the setting
                P.Set("auditLogFolder", box.File("audit") + "/");
                P.Set("writeConfigurationManagerNOIDMIF", true);
                P.Set("auditEnabled", "YES");
                P.Set("primarySMTP", "jane.doe@contoso.com");
                P.Set("newOutIssues", new NewOutlookIssue_List());
                var pst = box.SearchPST("old-mail.pst", 30, Sandbox.Folder("Inbox"));
                P.Call("FindFileSystemPSTs");

                // Main's status updates at the end of a run.
                P.Call("EvaluatePSTForNewOutlook", pst, "");
                P.Call("WriteRegLAEPSTTrack", P.Get<string>("obraroPSTTrackRegPath"));
                P.Call("WriteNOIDMIF");
                P.Call("WriteNOIDMIFPSTs");
                P.Call("WriteIssues");
                P.Call("WriteNOIDMIFNewOutlookIssues");
                P.Call("WriteStatus");
                P.Call("WriteAudit");

                string user = P.Get<string>("computer") + "." + P.Get<string>("loggedInUser");
                Assert.Contains(pst + ", Not Started, Disconnected", File.ReadAllText(box.Output("statusMessagePath", user + ".PSTList.csv")));
                Assert.Contains("<FileSystemSearchCompleted>true</FileSystemSearchCompleted>", File.ReadAllText(box.Output("statusMessagePath", "jane.doe@contoso.com.xml")));
                Assert.Contains("<FilePath>" + pst + "</FilePath>", File.ReadAllText(box.Output("auditLogFolder", user + ".Audit.xml")));
                Assert.Contains("Value = \"" + pst + "\"", File.ReadAllText(box.Output("nOIDMIFFolder", "PSTMigratorPSTs.mif")));
                Assert.Contains("\"FileSystemTotalSize\"\r\nID = 8\r\nType = String(50)\r\nValue = \"" + new FileInfo(pst).Length + "\"", File.ReadAllText(box.Output("nOIDMIFFolder", "PSTMigrator.mif")));
                Assert.Contains("Value = \"" + pst + "\"", File.ReadAllText(box.Output("nOIDMIFFolder", "PSTMigratorNewOutlookIssues.mif")));
            }
        }
    }
}
