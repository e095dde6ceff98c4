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
                P.Set("pstTrack", list);
                P.Call("WriteRegLAEPSTTrack", P.Get<string>("obraroPSTTrackRegPath"));
                Assert.Contains("/data/old.pst", System.IO.File.ReadAllText(box.Output("statusMessagePath", System.Environment.MachineName + "." + System.Environment.UserName + ".PSTTracking.xml")));

                P.Set("pstTrack", new OBRARO_PST_Track_List());
                P.Call("LoadLAEPSTTrack");
                var back = P.Get<OBRARO_PST_Track_List>("pstTrack").obraroTrackPSTs.Single();
                Assert.Equal("/data/old.pst", back.Path);
                Assert.Equal("jane.doe@contoso.com", back.MatchedEmail);
            }
        }
    }
}
