/*
 * Checks how FindFileSystemPSTs treats the PST files it finds under searchPath. Each test writes
 * store files with Sandbox.SearchPST, sets the exclusion settings, runs the search once and reads
 * the entries left in pstTrack. Name and age rules keep a file tracked but mark it Excluded with a
 * reason, while an ignored path leaves it untracked.
 */
using System.IO;
using Xunit;

namespace PSTMigrator.Tests
{
    public class DiscoveryTests
    {
        static readonly System.Xml.Linq.XElement SentByJane = Sandbox.Folder("Sent Items",
            Sandbox.Mail("RE: Kickoff", "jane.doe@contoso.com", "2016-03-14T10:30:00"), Sandbox.Mail("Status", "jane.doe@contoso.com", "2016-03-18T16:00:00"));

        [Fact]
        public void PSTsUnderTheSearchPathAreTrackedDisconnectedAndOneNamedByIgnorePSTFileNamesIsExcluded()
        {
            using (var box = new Sandbox())
            {
                // Thirty days old lies between the limits SearchPST sets (two and 365 days), so
                // only the name rule could exclude this file.
                var found = box.SearchPST("old-mail.pst", 30, SentByJane);
                var named = box.SearchPST("old-mail-copy.pst", 30, Sandbox.Folder("Inbox"));
                // With the name rule on, "copy" matches old-mail-copy.pst, which is then excluded
                // with "PST Name" as its reason.
                ProgramMembers.Set("ignorePSTFiles", true);
                ProgramMembers.Set("arrignorePSTFileNames", new[] { "copy" });

                ProgramMembers.Call("FindFileSystemPSTs");

                var track = Sandbox.Tracked(found);
                Assert.Equal("Disconnected", track.ConnectionType);
                Assert.Equal(new FileInfo(found).Length, track.LastFileSize);
                Assert.Equal(File.GetLastWriteTime(found), track.FileTimeStamp);
                Assert.False(track.Excluded);
                Assert.True(Sandbox.Tracked(named).Excluded);
                Assert.Equal("PST Name", Sandbox.Tracked(named).ExcludedBy);
            }
        }

        [Fact]
        public void PSTsTooNewOrTooOldAreExcludedWithTheirReasonAndIgnoredPathsAreNotSearched()
        {
            using (var box = new Sandbox())
            {
                // Written now, this file is newer than ignoreNewerDate (two days ago). The next
                // one, 400 days back, is older than ignoreOlderDate (365 days ago).
                var tooNew = box.SearchPST("new.pst", 0, SentByJane);
                var tooOld = box.SearchPST("old.pst", 400, SentByJane);
                var ignored = box.SearchPST(Path.Combine("archive", "kept.pst"), 30, SentByJane);
                ProgramMembers.Set("ignorePSTPaths", true);
                // The "/archive" entry covers the archive subfolder, so kept.pst gets no tracking
                // entry at all.
                ProgramMembers.Set("arrignorePSTFilePaths", new[] { "/archive" });

                ProgramMembers.Call("FindFileSystemPSTs");

                Assert.Equal("ModifiedTimeStamp too new", Sandbox.Tracked(tooNew).ExcludedBy);
                Assert.Equal("", Sandbox.Tracked(tooNew).MatchedEmail);  // a file still in use is not read
                Assert.Equal("ModifiedTimeStamp too old", Sandbox.Tracked(tooOld).ExcludedBy);
                Assert.Equal("jane.doe@contoso.com", Sandbox.Tracked(tooOld).MatchedEmail);
                Assert.DoesNotContain(ProgramMembers.Get<PST_Mover_for_Outlook.OBRARO_PST_Track_List>("pstTrack").obraroTrackPSTs, t => t.Path == ignored);
            }
        }
    }
}
