/*
 * Round-trips one tracking entry: sets it in the program's static state, writes it, checks the
 * written file, then empties the state and reloads, expecting the same entry.
 */
using System.Linq;
using PST_Mover_for_Outlook;
using Xunit;

namespace PSTMigrator.Tests
{
    public class TrackingTests
    {
        [Fact]
        public void TrackingWrittenToRegistryAndFileIsReadBackAtStart()
        {
            using (var box = new Sandbox())
            {
                var list = new OBRARO_PST_Track_List();
                list.obraroTrackPSTs.Add(new OBRARO_PST_Track { Path = "/data/old.pst", ConnectionType = "Disconnected", MatchedEmail = "jane.doe@contoso.com" });
                ProgramMembers.Set("pstTrack", list);
                // Passes the program's own path field as the write target.
                ProgramMembers.Call("WriteRegLAEPSTTrack", ProgramMembers.Get<string>("obraroPSTTrackRegPath"));
                Assert.Contains("/data/old.pst", System.IO.File.ReadAllText(box.Output("statusMessagePath", System.Environment.MachineName + "." + System.Environment.UserName + ".PSTTracking.xml")));

                // Emptying the list first means any entry found later came from the load.
                ProgramMembers.Set("pstTrack", new OBRARO_PST_Track_List());
                ProgramMembers.Call("LoadLAEPSTTrack");
                // Single also fails on zero or duplicate entries.
                var back = ProgramMembers.Get<OBRARO_PST_Track_List>("pstTrack").obraroTrackPSTs.Single();
                Assert.Equal("/data/old.pst", back.Path);
                Assert.Equal("jane.doe@contoso.com", back.MatchedEmail);
            }
        }
    }
}
