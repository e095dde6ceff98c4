// The jobs on PST files that Main runs behind CheckRegistration (no licence here, so the tests begin behind it):
// FileMove/DirectFolder's PSTAction, relocation (CheckRelocate), instant cleanup's RecycleFile and the repair
// step of CheckRepairPSTs (ScanPST with the Inbox Repair Tool stand-in).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PST_Mover_for_Outlook;
using Xunit;

namespace PSTMigrator.Tests
{
    /// <summary>
    /// Each test builds its files in a Sandbox and calls Program's private methods through
    /// ProgramMembers. Where a method takes ref arguments, the test passes an object array so the
    /// new values can be read back from it.
    /// </summary>
    public class FileActionTests
    {
        [Fact]
        public void PSTAction_CopiesTheDetachedPstIntoThePstFileStoreUnderTheOwnersAddress()
        {
            using (var box = new Sandbox())
            {
                // PSTAction takes the file name after the last "\" of the PST's (Windows) path; here a file named so.
                var pst = box.Store(@"data\personal.pst", "Personal Folders", Sandbox.Folder("Inbox", Sandbox.Mail("Hello", "jane.doe@contoso.com", "2021-03-04T10:00:00")));
                // The copy is named from primarySMTP, an underscore and that file name, inside
                // pstFileStorePath; that is the path checked below.
                ProgramMembers.Set("primarySMTP", "jane.doe@contoso.com");
                ProgramMembers.Set("pstFileStorePath", box.File("store"));
                // args[1] starts false and args[2] holds the entry from CurrentTracking. PSTAction
                // writes both back: after the copy, args[1] is true and the entry's FileAction is
                // "COPY".
                var args = new object[] { pst, false, ProgramMembers.Call("CurrentTracking", pst) };

                ProgramMembers.Call("PSTAction", args);

                var track = (OBRARO_PST_Track)args[2];
                Assert.True((bool)args[1]);
                Assert.Equal(File.ReadAllText(pst), File.ReadAllText(box.File("store") + @"\jane.doe@contoso.com_personal.pst"));
                Assert.Equal("COPY", track.FileAction);
                Assert.True(track.FileActionCompleted && track.Processed);

                // A later transfer through robocopy that fails (there is none here) leaves that copy in place.
                ProgramMembers.Set("useRobocopy", true);
                // This time args[1] goes in true with the same entry. The failed transfer sets
                // both args[1] and FileActionCompleted to false, and the earlier copy's content
                // stays unchanged.
                args = new object[] { pst, true, track };
                ProgramMembers.Call("PSTAction", args);
                Assert.False((bool)args[1] || track.FileActionCompleted);
                Assert.Equal(File.ReadAllText(pst), File.ReadAllText(box.File("store") + @"\jane.doe@contoso.com_personal.pst"));
            }
        }

        [Fact]
        public void CheckRelocate_MovesAnAttachedPstToRelocateToAndAttachesItThere()
        {
            using (var box = new Sandbox())
            {
                var mailbox = box.Store("mailbox.ost", "jane.doe@contoso.com", Sandbox.Folder("Inbox"));
                Directory.CreateDirectory(box.File("from"));
                var pst = box.Store("from/personal.pst", "Personal Folders", Sandbox.Folder("Inbox"));
                var moved = box.File("to/personal.pst");
                // The mailbox comes first in the profile, so after the move the store list is
                // expected as the mailbox and then the moved PST, in that order.
                box.Profile(mailbox, pst);
                // The PST lies under relocateFrom, so CheckRelocate moves it into relocateTo, a
                // folder the test itself does not create, checking free space and without
                // robocopy.
                ProgramMembers.Set("relocateFrom", box.File("from"));
                ProgramMembers.Set("relocateTo", box.File("to"));
                ProgramMembers.Set("relocateCheckSpace", true);
                ProgramMembers.Set("relocateExclude", false);
                ProgramMembers.Set("useRobocopy", false);
                DirectItemTests.Connect();
                // CheckRelocate takes the tracking list and a bool through args; args[1] comes
                // back true after this move.
                var args = new object[] { ProgramMembers.Get<OBRARO_PST_Track_List>("pstTrack").obraroTrackPSTs, false };

                ProgramMembers.Call("CheckRelocate", args);
                // Writes the status file read below, machine.user.RelocatePSTStatus.xml in
                // statusMessagePath, where the RelocatePST entry for the old path must have all
                // five step flags true.
                ProgramMembers.Call("WriteCurrentRelocateStatus");

                Assert.True((bool)args[1]);
                Assert.False(File.Exists(pst));
                Assert.Equal(moved, ProgramMembers.Get<OBRARO_PST_Track_List>("pstTrack").obraroTrackPSTs.Single().Path);
                Assert.Equal(new[] { mailbox, moved }, XDocument.Load(box.File("profile.xml")).Root.Elements("Store").Select(s => (string)s.Attribute("Path")));
                var status = XDocument.Parse(File.ReadAllText(box.Output("statusMessagePath", Environment.MachineName + "." + Environment.UserName + ".RelocatePSTStatus.xml")))
                    .Descendants("RelocatePST").Single(r => (string)r.Element("SourcePath") == pst);
                Assert.Equal(new[] { "true", "true", "true", "true", "true" },
                    new[] { "FoundAttached", "DetachCompleted", "MoveCompleted", "TrackingUpdated", "ReAttachedCompleted" }.Select(e => (string)status.Element(e)));
            }
        }

        [Fact]
        public void RecycleFile_SendsThePstToTheTrashAndMarksItDeleted()
        {
            using (var box = new Sandbox())
            {
                var pst = box.Store("sharepoint lists.pst", "SharePoint Lists");
                var track = (OBRARO_PST_Track)ProgramMembers.Call("CurrentTracking", pst);
                // XDG_DATA_HOME points the trash into the sandbox, so the recycled file is
                // expected at data/Trash/files under its own name. The variable is cleared in
                // finally even if RecycleFile throws.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", box.File("data"));
                try
                {
                    ProgramMembers.Call("RecycleFile", pst, box.File("temp"), track);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
                }

                Assert.False(File.Exists(pst));
                Assert.True(File.Exists(box.File("data/Trash/files/sharepoint lists.pst")));
                Assert.True(track.Deleted);
            }
        }

        [Fact]
        public void ScanPST_RunsTheInboxRepairToolWithABackupAndReadsItsLog()
        {
            using (var box = new Sandbox())
            {
                var pst = box.Store("personal.pst", "Personal Folders", Sandbox.Folder("Inbox"));
                var track = (OBRARO_PST_Track)ProgramMembers.Call("CurrentTracking", pst);
                var status = ProgramMembers.Get<StatusMessage>("status");
                // Points ScanPSTPath at the scanpst.exe built under stubs/scanpst, reached five
                // folders up from the test output folder.
                status.ScanPSTPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/scanpst/bin/Debug/net48/scanpst.exe"));
                // As CheckRepairPSTs calls it (ScanPSTBackup=YES, rescan count as shipped).
                var args = new object[] { track.Path, status.ScanPSTPath, track.FileName(), true, Path.ChangeExtension(track.Path, ".bak"), true, "", 10, true };

                // ScanPST returns true, args[6] comes back holding the log text and args[8] comes
                // back false. With the backup flag on, personal.bak holds the same content as the
                // PST.
                Assert.True((bool)ProgramMembers.Call("ScanPST", args));

                Assert.False((bool)args[8]);
                Assert.Contains("Finished Repairing", (string)args[6]);
                Assert.Equal(File.ReadAllText(pst), File.ReadAllText(box.File("personal.bak")));

                // A PST in a folder whose name holds ".pst": its log is still the one beside it.
                Directory.CreateDirectory(box.File("old.pst files"));
                var inFolder = box.Store("old.pst files/personal.pst", "Personal Folders", Sandbox.Folder("Inbox"));
                // Here the backup flag is false and the backup path is empty. The log must still
                // be found for args[6] to hold "Finished Repairing".
                args = new object[] { inFolder, status.ScanPSTPath, "personal.pst", false, "", true, "", 10, true };
                Assert.True((bool)ProgramMembers.Call("ScanPST", args));
                Assert.False((bool)args[8]);
                Assert.Contains("Finished Repairing", (string)args[6]);
            }
        }
    }
}
