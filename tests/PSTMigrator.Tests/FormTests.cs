/*
 * Drives UserStatusForm through its controls. ShowForm opens the form on a chosen tab after
 * resetting the pause and close flags; Find and Click reach controls by name and press buttons,
 * pumping messages with Application.DoEvents so the handlers run before the asserts. The tests
 * cover saving a user's choice into tracking, holding CheckPause while paused, and refusing to
 * close unless allowExit is set.
 */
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
            ProgramMembers.Set("formClosed", false);
            ProgramMembers.Set("paused", false);
            ProgramMembers.Set("minimizeUserStatusAtStart", false);
            var form = new UserStatusForm();
            form.Show();
            ((TabControl)Find(form, "tabControl1")).SelectedTab = (TabPage)Find(form, tab);
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Searches child controls recursively; Single throws if the name is missing or appears
        /// twice.
        /// </summary>
        static Control Find(Form form, string name) { return form.Controls.Find(name, true).Single(); }

        /// <summary>
        /// PerformClick raises the button's Click, and DoEvents then runs any messages the handler
        /// queued.
        /// </summary>
        static void Click(Form form, string button) { ((Button)Find(form, button)).PerformClick(); Application.DoEvents(); }

        [Fact]
        public void ChoiceSavedFromWindowReachesTrackingAndLetsMainGoOn()
        {
            using (var box = new Sandbox())
            {
                var mailbox = box.Store("mailbox.xml", "jane.doe@contoso.com", Sandbox.Folder("Inbox", Sandbox.Folder("Old PSTs")));
                box.Profile(mailbox);
                var profile = XDocument.Load(box.File("profile.xml"));
                // CurrentFolder on the profile root is the folder the change-target click picks
                // up; it is later expected as TargetFolderPath.
                profile.Root.SetAttributeValue("CurrentFolder", @"\\jane.doe@contoso.com\Inbox\Old PSTs");
                profile.Save(box.File("profile.xml"));
                ProgramMembers.Call("ConnectOutlook", "Connecting to Outlook.");
                // One disconnected PST: with userVerifyDisconnected on, this makes
                // CheckUserInteraction set needUserInteraction.
                ProgramMembers.Get<OBRARO_PST_Track_List>("pstTrack").obraroTrackPSTs.Add(new OBRARO_PST_Track { Path = box.File("old.pst"), ConnectionType = "Disconnected" });
                ProgramMembers.Set("userVerifyDisconnected", true);
                ProgramMembers.Set("AllowChangeFolder", true);
                ProgramMembers.Call("CheckUserInteraction");
                Assert.True(ProgramMembers.Get<bool>("needUserInteraction"));

                using (var form = ShowForm("tabPagePSTs"))
                {
                    var grid = (DataGridView)Find(form, "dataGridViewPSTs");
                    grid.CurrentCell = grid.Rows[0].Cells[0];
                    Click(form, "buttonAccept");
                    // OnCellContentClick is protected, so it is invoked by reflection to click the
                    // change-target cell of the first row.
                    typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns["columnChangeTarget"].Index, 0) });
                    Click(form, "buttonSave");

                    Assert.True(ProgramMembers.Get<bool>("changesSaved"));
                    Assert.False(ProgramMembers.Get<bool>("needUserInteraction"));
                }
                // Tracking is emptied and reloaded with LoadLAEPSTTrack, so the asserts read what
                // Save stored rather than the in-memory entry.
                ProgramMembers.Set("pstTrack", new OBRARO_PST_Track_List());
                ProgramMembers.Call("LoadLAEPSTTrack");
                var track = ProgramMembers.Get<OBRARO_PST_Track_List>("pstTrack").obraroTrackPSTs.Single();
                Assert.Equal("TRUE", track.UserAccepted);
                Assert.Equal(@"\\jane.doe@contoso.com\Inbox\Old PSTs", track.TargetFolderPath);
                ProgramMembers.Set("changesSaved", false);
                ProgramMembers.Set("userVerifyDisconnected", false);
                ProgramMembers.Set("AllowChangeFolder", false);
            }
        }

        [Fact]
        public void PauseHoldsCheckPauseUntilResume()
        {
            using (new Sandbox())
            using (var form = ShowForm("tabPageStatus"))
            {
                Click(form, "buttonPause");
                // CheckPause runs on a background thread. It can block while paused, and the
                // thread will not keep the test process alive if it never returns.
                var check = new Thread(() => ProgramMembers.Call("CheckPause")) { IsBackground = true };
                check.Start();
                // While paused, the thread is still blocked after 2.5 s. The second click resumes
                // it, and it must then finish within 5 s.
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
                ProgramMembers.Set("allowExit", false);
                // With allowExit false the close is refused and formClosed stays false, so the
                // form is still open for the second Close.
                form.Close();
                Application.DoEvents();
                Assert.False(ProgramMembers.Get<bool>("formClosed"));

                ProgramMembers.Set("allowExit", true);
                form.Close();
                Application.DoEvents();
                Assert.True(ProgramMembers.Get<bool>("formClosed"));
                ProgramMembers.Set("formClosed", false);
            }
        }
    }
}
