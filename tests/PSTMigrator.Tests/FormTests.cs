using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using PST_Mover_for_Outlook;
using Xunit;

namespace PSTMigrator.Tests
{
    // The user status window (UserStatusForm) as Main starts it, driven through its controls as a user would.
    public class FormTests
    {
        static UserStatusForm ShowForm(string tab)
        {
            P.Set("formClosed", false);
            P.Set("paused", false);
            P.Set("minimizeUserStatusAtStart", false);
            var form = new UserStatusForm();
            form.Show();
            ((TabControl)Find(form, "tabControl1")).SelectedTab = (TabPage)Find(form, tab);
            Application.DoEvents();
            return form;
        }

        static Control Find(Form form, string name) { return form.Controls.Find(name, true).Single(); }

        static void Click(Form form, string button) { ((Button)Find(form, button)).PerformClick(); Application.DoEvents(); }

        [Fact]
        public void ChoiceSavedFromWindowReachesTrackingAndLetsMainGoOn()
        {
            using (var box = new Sandbox())
            {
                var mailbox = box.Store("mailbox.xml", "jane.doe@contoso.com", Sandbox.Folder("Inbox", Sandbox.Folder("Old PSTs")));
                box.Profile(mailbox);
                var profile = XDocument.Load(box.File("profile.xml"));
                profile.Root.SetAttributeValue("CurrentFolder", @"\\jane.doe@contoso.com\Inbox\Old PSTs");
                profile.Save(box.File("profile.xml"));
                P.Call("ConnectOutlook", "Connecting to Outlook.");
                P.Get<OBRARO_PST_Track_List>("pstTrack").obraroTrackPSTs.Add(new OBRARO_PST_Track { Path = box.File("old.pst"), ConnectionType = "Disconnected" });
                P.Set("userVerifyDisconnected", true);
                P.Set("AllowChangeFolder", true);
                P.Call("CheckUserInteraction");
                Assert.True(P.Get<bool>("needUserInteraction"));

                using (var form = ShowForm("tabPagePSTs"))
                {
                    var grid = (DataGridView)Find(form, "dataGridViewPSTs");
                    grid.CurrentCell = grid.Rows[0].Cells[0];
                    Click(form, "buttonAccept");
                    typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns["columnChangeTarget"].Index, 0) });
                    Click(form, "buttonSave");

                    Assert.True(P.Get<bool>("changesSaved"));
                    Assert.False(P.Get<bool>("needUserInteraction"));
                }
                P.Set("pstTrack", new OBRARO_PST_Track_List());
                P.Call("LoadLAEPSTTrack");
                var track = P.Get<OBRARO_PST_Track_List>("pstTrack").obraroTrackPSTs.Single();
                Assert.Equal("TRUE", track.UserAccepted);
                Assert.Equal(@"\\jane.doe@contoso.com\Inbox\Old PSTs", track.TargetFolderPath);
                P.Set("changesSaved", false);
                P.Set("userVerifyDisconnected", false);
                P.Set("AllowChangeFolder", false);
            }
        }

        [Fact]
        public void PauseHoldsCheckPauseUntilResume()
        {
            using (new Sandbox())
            using (var form = ShowForm("tabPageStatus"))
            {
                Click(form, "buttonPause");
                var check = new Thread(() => P.Call("CheckPause")) { IsBackground = true };
                check.Start();
                Assert.False(check.Join(2500));
                Click(form, "buttonPause");
                Assert.True(check.Join(5000));
            }
        }

        [Fact]
        public void UserCannotCloseWindowUnlessAllowExit()
        {
            using (new Sandbox())
            using (var form = ShowForm("tabPageStatus"))
            {
                P.Set("allowExit", false);
                form.Close();
                Application.DoEvents();
                Assert.False(P.Get<bool>("formClosed"));

                P.Set("allowExit", true);
                form.Close();
                Application.DoEvents();
                Assert.True(P.Get<bool>("formClosed"));
                P.Set("formClosed", false);
            }
        }
    }
}
