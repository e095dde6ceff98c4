/*
 * A Windows Forms window that shows the program's processing state from static fields on Program
 * and lets the user accept, decline or retarget the PSTs found. A timer calls UpdateStatus on each
 * tick. UpdateStatus fills the labels and merges the shared track list into two binding lists that
 * back the two grids. User edits in the settings grid are flagged HasUpdates so that refreshes
 * leave them alone, and Save copies only flagged rows back to the tracks and persists them with
 * WriteRegLAEPSTTrack. A close by the user becomes a minimize unless Program allows exit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PST_Mover_for_Outlook
{
    public partial class UserStatusForm : Form
    {
        /// <summary>
        /// One row per track Path; a row with HasUpdates holds the user's pending choice, which
        /// refreshes skip until Save clears the flag.
        /// </summary>
        private BindingList<ChangePSTSettingItem> settingItems = new BindingList<ChangePSTSettingItem>();
        /// <summary>
        /// Rewritten from the tracks on every refresh, so nothing typed here is kept.
        /// </summary>
        private BindingList<DetailGridItem> detailItems = new BindingList<DetailGridItem>();

        public UserStatusForm()
        {
            InitializeComponent();
            CustomSettings();
        }

        private void CustomSettings()
        {
            // Windows Forms Timer.Interval is in milliseconds and rejects values below 1, so
            // statusInterval must be positive.
            timer1.Interval = Program.statusInterval;
            if (!Program.PSTDetailTabEnabled)
            {
                tabControl1.TabPages.Remove(tabPageDetail);
            }
            if (!Program.AllowChangeFolder)
            {
                columnChangeTarget.Visible = false;
                buttonInstructions.Visible = false;
            }
            labelValidate.Text = Program.userValidateMessage.Trim();
            notifyIcon1.Icon = SystemIcons.Application;
            dataGridViewPSTs.AutoGenerateColumns = false;
            dataGridViewPSTs.DataSource = settingItems;
            dataGridViewDetail.DataSource = detailItems;
            // Filling the grids once before starting the timer shows data at once instead of after
            // the first interval.
            UpdateStatus();
            timer1.Start();
        }

        private void UserStatusForm_Shown(object sender, EventArgs e)
        {
            if (Program.minimizeUserStatusAtStart)
            {
                // BeginInvoke runs the minimize only after the Shown handler has returned.
                BeginInvoke((MethodInvoker)MinimizeWindow);
            }
        }

        private void UserStatusForm_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                MinimizeWindow();
            }
        }

        private void MinimizeWindow()
        {
            // Upper-casing makes the match case-insensitive, so "systray" or "SysTray" hide to the
            // tray icon and any other value minimizes to the taskbar; a null minimizeTo throws
            // here.
            if (Program.minimizeTo.ToUpper() == "SYSTRAY")
            {
                Hide();
                notifyIcon1.Visible = true;
            }
            else
            {
                WindowState = FormWindowState.Minimized;
            }
        }

        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
            notifyIcon1.Visible = false;
        }

        private void UserStatusForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Close() called from timer1_Tick also reports UserClosing, so it gets through only
            // because programExit is set first.
            if (e.CloseReason == CloseReason.UserClosing && !Program.allowExit && !Program.programExit)
            {
                e.Cancel = true;
                MinimizeWindow();
            }
        }

        private void UserStatusForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Tells Program the window is gone and no answer from the user is pending.
            Program.formClosed = true;
            Program.needUserInteraction = false;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (Program.programExit)
            {
                // Stopping first means no further tick runs against a closing form.
                timer1.Stop();
                Close();
                return;
            }
            if (Program.runStatus == "DisconnectPrompt" && !Program.disconnectClosed)
            {
                // The timer stays stopped while DisplayDisconnect runs, so ticks cannot re-enter
                // this branch; once disconnectClosed is set, the prompt is not shown again.
                timer1.Stop();
                Program.DisplayDisconnect();
                timer1.Start();
            }
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            try
            {
                Program.UpdateProgressCounts();
                // Works on a copy of the shared track list, so changes made to that list elsewhere
                // do not alter this pass.
                List<OBRARO_PST_Track> tracks = new List<OBRARO_PST_Track>(Program.pstTrack.obraroTrackPSTs);
                labelRunStatus.Text = "Status: " + Program.runStatus;
                labelStates.Text = "Audit: " + Program.status.AuditState + "    Migration: " + Program.status.MigrationState + "    Removal: " + Program.status.RemovalState;
                // With 5 tracks of which 2 are Processed, the label reads "PSTs found: 5
                // Processed: 2 ...".
                labelCounts.Text = "PSTs found: " + tracks.Count + "    Processed: " + tracks.Count(a => a.Processed) + "    Items: " + Program.itemCount + "    Errors: " + Program.errorCount;
                labelCurrentPST.Text = Program.currentCountTrackPST == null ? "" : "Current PST: " + Program.currentCountTrackPST.Path;
                // ProgressBar.Value throws for a value outside Minimum..Maximum; the catch then
                // logs it, and the grids are not refreshed on that tick.
                progressBar1.Value = Program.currentPSTPercentDone;
                buttonPause.Text = Program.paused ? "Resume" : "Pause";
                RefreshPSTLists(tracks);
            }
            catch (Exception ex)
            {
                // The timer keeps running, so the next tick tries the whole update again.
                Program.WriteLogEntry(Program.logFilePath, "Error updating user status.", ex.Message, 9);
            }
        }

        private void RefreshPSTLists(List<OBRARO_PST_Track> tracks)
        {
            List<RelocatePST> relocates = new List<RelocatePST>(Program.relocateList.relocatePSTs);
            foreach (OBRARO_PST_Track track in tracks)
            {
                // The match on Path is exact and case-sensitive; a path differing only in case
                // gets its own row.
                ChangePSTSettingItem setting = settingItems.FirstOrDefault(a => a.Path == track.Path);
                if (setting == null)
                {
                    setting = new ChangePSTSettingItem { Path = track.Path };
                    settingItems.Add(setting);
                }
                // Pending user edits win over track values until Save writes them back.
                if (!setting.HasUpdates)
                {
                    setting.UserAccepted = track.UserAccepted;
                    setting.TargetFolderPath = track.TargetFolderPath;
                }
                DetailGridItem detail = detailItems.FirstOrDefault(a => a.Path == track.Path);
                if (detail == null)
                {
                    detail = new DetailGridItem { Path = track.Path };
                    detailItems.Add(detail);
                }
                detail.Name = track.Name;
                detail.ConnectionType = track.ConnectionType;
                detail.InitialFileSize = track.InitialFileSize;
                detail.UserAccepted = track.UserAccepted;
                detail.MatchedEmail = track.MatchedEmail;
                detail.PrimaryNonSMTP = track.PrimaryNonSMTP;
                detail.PasswordProtected = track.PasswordProtected;
                detail.Excluded = track.Excluded;
                detail.ExcludedBy = track.ExcludedBy;
                detail.Processed = track.Processed;
                detail.Disconnected = track.Disconnected;
                detail.Deleted = track.Deleted;
                // SourcePath is compared to the lower-cased track path, so a track "C:\Mail\A.pst"
                // matches only a SourcePath of "c:\mail\a.pst". Without a match, the relocation
                // columns keep whatever they held before.
                RelocatePST relocate = relocates.FirstOrDefault(a => a.SourcePath == track.Path.ToLower());
                if (relocate != null)
                {
                    detail.DetachCompleted = relocate.DetachCompleted;
                    detail.MoveCompleted = relocate.MoveCompleted;
                    detail.ReAttachedCompleted = relocate.ReAttachedCompleted;
                    detail.RelocationStatus = relocate.DestinationPath;
                }
            }
            // Repaints both grids so the property values changed above become visible.
            dataGridViewPSTs.Invalidate();
            dataGridViewDetail.Invalidate();
        }

        private void dataGridViewDetail_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            dataGridViewDetail.Columns["HasUpdates"].Visible = false;
            dataGridViewDetail.Columns["IsNew"].Visible = false;
        }

        private void buttonPause_Click(object sender, EventArgs e)
        {
            Program.paused = !Program.paused;
            buttonPause.Text = Program.paused ? "Resume" : "Pause";
            Program.WriteLogEntry(Program.logFilePath, Program.paused ? "User paused processing." : "User resumed processing.", "", 0);
        }

        private void SetUserAccepted(string userAccepted)
        {
            // Every selected row gets the same string value; with nothing selected, nothing
            // changes.
            foreach (DataGridViewRow row in dataGridViewPSTs.SelectedRows)
            {
                ChangePSTSettingItem setting = (ChangePSTSettingItem)row.DataBoundItem;
                setting.UserAccepted = userAccepted;
                setting.HasUpdates = true;
            }
            dataGridViewPSTs.Invalidate();
        }

        private void buttonAccept_Click(object sender, EventArgs e)
        {
            SetUserAccepted("TRUE");
        }

        private void buttonDecline_Click(object sender, EventArgs e)
        {
            SetUserAccepted("FALSE");
        }

        private void dataGridViewPSTs_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // The header row has index -1; only clicks in the change-target column act.
            if (e.RowIndex < 0 || e.ColumnIndex != columnChangeTarget.Index)
            {
                return;
            }
            try
            {
                ChangePSTSettingItem setting = (ChangePSTSettingItem)dataGridViewPSTs.Rows[e.RowIndex].DataBoundItem;
                // Uses the folder currently selected in Outlook. If ActiveExplorer returns null,
                // the exception is caught and logged, and the row keeps its old target.
                setting.TargetFolderPath = Program.OutlookApplication.ActiveExplorer().CurrentFolder.FullFolderPath;
                setting.HasUpdates = true;
                dataGridViewPSTs.InvalidateRow(e.RowIndex);
            }
            catch (Exception ex)
            {
                Program.WriteLogEntry(Program.logFilePath, "Error reading the folder selected in Outlook.", ex.Message, 7);
            }
        }

        private void buttonInstructions_Click(object sender, EventArgs e)
        {
            TargetFolder targetFolder = new TargetFolder();
            try
            {
                // The instructions window is owned by the Outlook window found through its
                // caption; if that lookup fails, it is shown without an owner.
                targetFolder.Show(new OutlookWin32Window(Program.OutlookApplication.ActiveExplorer().Caption));
            }
            catch (Exception ex)
            {
                Program.WriteLogEntry(Program.logFilePath, "Outlook window not found for the target folder instructions.", ex.Message, 9);
                targetFolder.Show();
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            List<OBRARO_PST_Track> tracks = new List<OBRARO_PST_Track>(Program.pstTrack.obraroTrackPSTs);
            // Only flagged rows are written; a flagged row whose track no longer exists is still
            // unflagged, so its edit is dropped.
            foreach (ChangePSTSettingItem setting in settingItems.Where(a => a.HasUpdates))
            {
                OBRARO_PST_Track track = tracks.FirstOrDefault(a => a.Path == setting.Path);
                if (track != null)
                {
                    track.UserAccepted = setting.UserAccepted;
                    track.TargetFolderPath = setting.TargetFolderPath;
                    Program.WriteLogEntry(Program.logFilePath, "User changed PST settings.", "File path: " + track.Path + " UserAccepted: " + track.UserAccepted + " TargetFolderPath: " + track.TargetFolderPath, 0);
                }
                setting.HasUpdates = false;
            }
            // A single persist call covers all the changes and runs even when no row was flagged.
            Program.WriteRegLAEPSTTrack(Program.obraroPSTTrackRegPath);
            Program.changesSaved = true;
            Program.needUserInteraction = false;
        }
    }
}
