/*
 * Runs the end-of-run reporting against PSTs found by the file search and reads the files it
 * writes: the PST list CSV, the status XML, the audit XML and the NOIDMIF files. The second test
 * turns on the sensitive-information search and checks the counts of PSTs holding SSNs or card
 * numbers, both in the status and in the NOIDMIF.
 */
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
                ProgramMembers.Set("statusMessagePath", box.File("status") + "/");
                ProgramMembers.Set("nOIDMIFFolder", Directory.CreateDirectory(box.File("mif")).FullName + "/");  // Main creates it as it reads the setting
                ProgramMembers.Set("auditLogFolder", box.File("audit") + "/");
                ProgramMembers.Set("writeConfigurationManagerNOIDMIF", true);
                ProgramMembers.Set("auditEnabled", "YES");
                ProgramMembers.Set("primarySMTP", "jane.doe@contoso.com");
                // A fresh issue list, so the NewOutlookIssues MIF holds only the issue
                // EvaluatePSTForNewOutlook records below.
                ProgramMembers.Set("newOutIssues", new NewOutlookIssue_List());
                var pst = box.SearchPST("old-mail.pst", 30, Sandbox.Folder("Inbox"));
                ProgramMembers.Call("FindFileSystemPSTs");
                // An attached PST with 100000 items to go at 2 s an item: 55 h 33 min 20 s left.
                var attached = (OBRARO_PST_Track)ProgramMembers.Call("CurrentTracking", box.File("attached.pst"));
                attached.ConnectionType = "Connected";
                attached.ItemsDiscovered = 100000;
                ProgramMembers.Set("perItemTransferTimeStandard", 2.0);

                // Main's status updates at the end of a run.
                ProgramMembers.Call("EvaluatePSTForNewOutlook", pst, "");
                ProgramMembers.Call("WriteRegLAEPSTTrack", ProgramMembers.Get<string>("obraroPSTTrackRegPath"));
                ProgramMembers.Call("WriteNOIDMIF");
                ProgramMembers.Call("WriteNOIDMIFPSTs");
                ProgramMembers.Call("WriteIssues");
                ProgramMembers.Call("WriteNOIDMIFNewOutlookIssues");
                ProgramMembers.Call("WriteStatus");
                ProgramMembers.Call("WriteAudit");

                // Per-user files are named computer.loggedInUser, which the sandbox set to this
                // machine and user.
                string user = ProgramMembers.Get<string>("computer") + "." + ProgramMembers.Get<string>("loggedInUser");
                // Each CSV row starts with path, status and connection type; the PST found by the
                // search has not started and is Disconnected.
                Assert.Contains(pst + ", Not Started, Disconnected", File.ReadAllText(box.Output("statusMessagePath", user + ".PSTList.csv")));
                Assert.Contains("<FileSystemSearchCompleted>true</FileSystemSearchCompleted>", File.ReadAllText(box.Output("statusMessagePath", "jane.doe@contoso.com.xml")));
                Assert.Contains("<FilePath>" + pst + "</FilePath>", File.ReadAllText(box.Output("auditLogFolder", user + ".Audit.xml")));
                Assert.Contains("Value = \"" + pst + "\"", File.ReadAllText(box.Output("nOIDMIFFolder", "PSTMigratorPSTs.mif")));
                // Each MIF entry is a name, ID, type and value on CRLF-separated lines. The
                // remaining time is given in hours, minutes, seconds and milliseconds.
                Assert.Contains("\"EstimatedRemainingRunTimeConnected\"\r\nID = 5\r\nType = String(100)\r\nValue = \"55h:33m:20s:000ms\"", File.ReadAllText(box.Output("nOIDMIFFolder", "PSTMigrator.mif")));
                Assert.Contains("\"FileSystemTotalSize\"\r\nID = 8\r\nType = String(50)\r\nValue = \"" + new FileInfo(pst).Length + "\"", File.ReadAllText(box.Output("nOIDMIFFolder", "PSTMigrator.mif")));
                Assert.Contains("Value = \"" + pst + "\"", File.ReadAllText(box.Output("nOIDMIFFolder", "PSTMigratorNewOutlookIssues.mif")));
            }
        }

        [Fact]
        public void PSTsWhoseMessagesHoldAnSSNOrACardNumberAreCountedInTheStatusAndNOIDMIF()
        {
            using (var box = new Sandbox())
            {
                ProgramMembers.Set("searchForSensitiveInformation", true);
                ProgramMembers.Set("writeConfigurationManagerNOIDMIF", true);
                // Format version 3 is the one whose MIF is checked below for the IDs 47 and 48.
                ProgramMembers.Set("nOIDMIFVersion", 3);
                // Created here because the sandbox only sets this path.
                ProgramMembers.Set("nOIDMIFFolder", Directory.CreateDirectory(box.File("mif")).FullName + "/");
                // both.pst counts toward both totals, card.pst only toward cards and neither.pst
                // toward none, so the counts are SSN 1 and card 2.
                box.SearchPST("both.pst", 30, Sandbox.Folder("Sent Items", SentWith("SSN 123-45-6789, card 4111 1111 1111 1111")));
                box.SearchPST("card.pst", 30, Sandbox.Folder("Sent Items", SentWith("card 4111-1111-1111-1111")));
                box.SearchPST("neither.pst", 30, Sandbox.Folder("Sent Items", SentWith("nothing to see here")));

                // No Outlook connection is made here; the counts come from the search and the two
                // writes.
                ProgramMembers.Call("FindFileSystemPSTs");
                ProgramMembers.Call("WriteRegLAEPSTTrack", ProgramMembers.Get<string>("obraroPSTTrackRegPath"));
                ProgramMembers.Call("WriteNOIDMIF");

                var status = ProgramMembers.Get<StatusMessage>("status");
                Assert.Equal(1, status.PstsWithSSNInfo);
                Assert.Equal(2, status.PstsWithCCInfo);
                string mif = File.ReadAllText(box.Output("nOIDMIFFolder", "PSTMigrator.mif"));
                Assert.Contains("\"PstsWithCCInfo\"\r\nID = 47\r\nType = String(25)\r\nValue = \"2\"", mif);
                Assert.Contains("\"PstsWithSSNInfo\"\r\nID = 48\r\nType = String(25)\r\nValue = \"1\"", mif);
            }
        }

        /// <summary>
        /// Builds a sent mail from the account address whose Body attribute holds the given text,
        /// the part searched for SSNs and card numbers.
        /// </summary>
        static System.Xml.Linq.XElement SentWith(string body)
        {
            var mail = Sandbox.Mail("Details", "jane.doe@contoso.com", "2016-03-14T10:30:00");
            mail.SetAttributeValue("Body", body);
            return mail;
        }
    }
}
