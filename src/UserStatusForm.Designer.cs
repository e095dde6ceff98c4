namespace PST_Mover_for_Outlook
{
    partial class UserStatusForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageStatus = new System.Windows.Forms.TabPage();
            this.labelRunStatus = new System.Windows.Forms.Label();
            this.labelStates = new System.Windows.Forms.Label();
            this.labelCounts = new System.Windows.Forms.Label();
            this.labelCurrentPST = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonPause = new System.Windows.Forms.Button();
            this.tabPagePSTs = new System.Windows.Forms.TabPage();
            this.labelValidate = new System.Windows.Forms.Label();
            this.dataGridViewPSTs = new System.Windows.Forms.DataGridView();
            this.columnPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnUserAccepted = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnTargetFolderPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnChangeTarget = new System.Windows.Forms.DataGridViewButtonColumn();
            this.buttonAccept = new System.Windows.Forms.Button();
            this.buttonDecline = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonInstructions = new System.Windows.Forms.Button();
            this.tabPageDetail = new System.Windows.Forms.TabPage();
            this.dataGridViewDetail = new System.Windows.Forms.DataGridView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.tabControl1.SuspendLayout();
            this.tabPageStatus.SuspendLayout();
            this.tabPagePSTs.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPSTs)).BeginInit();
            this.tabPageDetail.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDetail)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageStatus);
            this.tabControl1.Controls.Add(this.tabPagePSTs);
            this.tabControl1.Controls.Add(this.tabPageDetail);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(784, 461);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPageStatus
            // 
            this.tabPageStatus.Controls.Add(this.labelRunStatus);
            this.tabPageStatus.Controls.Add(this.labelStates);
            this.tabPageStatus.Controls.Add(this.labelCounts);
            this.tabPageStatus.Controls.Add(this.labelCurrentPST);
            this.tabPageStatus.Controls.Add(this.progressBar1);
            this.tabPageStatus.Controls.Add(this.buttonPause);
            this.tabPageStatus.Location = new System.Drawing.Point(4, 22);
            this.tabPageStatus.Name = "tabPageStatus";
            this.tabPageStatus.Size = new System.Drawing.Size(776, 435);
            this.tabPageStatus.TabIndex = 0;
            this.tabPageStatus.Text = "Status";
            this.tabPageStatus.UseVisualStyleBackColor = true;
            // 
            // labelRunStatus
            // 
            this.labelRunStatus.AutoSize = true;
            this.labelRunStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.labelRunStatus.Location = new System.Drawing.Point(20, 20);
            this.labelRunStatus.Name = "labelRunStatus";
            this.labelRunStatus.Size = new System.Drawing.Size(66, 24);
            this.labelRunStatus.TabIndex = 0;
            this.labelRunStatus.Text = "Status:";
            // 
            // labelStates
            // 
            this.labelStates.AutoSize = true;
            this.labelStates.Location = new System.Drawing.Point(20, 70);
            this.labelStates.Name = "labelStates";
            this.labelStates.Size = new System.Drawing.Size(0, 13);
            this.labelStates.TabIndex = 1;
            // 
            // labelCounts
            // 
            this.labelCounts.AutoSize = true;
            this.labelCounts.Location = new System.Drawing.Point(20, 100);
            this.labelCounts.Name = "labelCounts";
            this.labelCounts.Size = new System.Drawing.Size(0, 13);
            this.labelCounts.TabIndex = 2;
            // 
            // labelCurrentPST
            // 
            this.labelCurrentPST.AutoSize = true;
            this.labelCurrentPST.Location = new System.Drawing.Point(20, 130);
            this.labelCurrentPST.Name = "labelCurrentPST";
            this.labelCurrentPST.Size = new System.Drawing.Size(0, 13);
            this.labelCurrentPST.TabIndex = 3;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(20, 155);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(736, 23);
            this.progressBar1.TabIndex = 4;
            // 
            // buttonPause
            // 
            this.buttonPause.Location = new System.Drawing.Point(20, 200);
            this.buttonPause.Name = "buttonPause";
            this.buttonPause.Size = new System.Drawing.Size(100, 30);
            this.buttonPause.TabIndex = 5;
            this.buttonPause.Text = "Pause";
            this.buttonPause.UseVisualStyleBackColor = true;
            this.buttonPause.Click += new System.EventHandler(this.buttonPause_Click);
            // 
            // tabPagePSTs
            // 
            this.tabPagePSTs.Controls.Add(this.labelValidate);
            this.tabPagePSTs.Controls.Add(this.dataGridViewPSTs);
            this.tabPagePSTs.Controls.Add(this.buttonAccept);
            this.tabPagePSTs.Controls.Add(this.buttonDecline);
            this.tabPagePSTs.Controls.Add(this.buttonSave);
            this.tabPagePSTs.Controls.Add(this.buttonInstructions);
            this.tabPagePSTs.Location = new System.Drawing.Point(4, 22);
            this.tabPagePSTs.Name = "tabPagePSTs";
            this.tabPagePSTs.Size = new System.Drawing.Size(776, 435);
            this.tabPagePSTs.TabIndex = 1;
            this.tabPagePSTs.Text = "PSTs";
            this.tabPagePSTs.UseVisualStyleBackColor = true;
            // 
            // labelValidate
            // 
            this.labelValidate.AutoSize = true;
            this.labelValidate.Location = new System.Drawing.Point(8, 10);
            this.labelValidate.Name = "labelValidate";
            this.labelValidate.Size = new System.Drawing.Size(0, 13);
            this.labelValidate.TabIndex = 0;
            // 
            // dataGridViewPSTs
            // 
            this.dataGridViewPSTs.AllowUserToAddRows = false;
            this.dataGridViewPSTs.AllowUserToDeleteRows = false;
            this.dataGridViewPSTs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewPSTs.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewPSTs.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnPath,
            this.columnUserAccepted,
            this.columnTargetFolderPath,
            this.columnChangeTarget});
            this.dataGridViewPSTs.Location = new System.Drawing.Point(8, 40);
            this.dataGridViewPSTs.Name = "dataGridViewPSTs";
            this.dataGridViewPSTs.ReadOnly = true;
            this.dataGridViewPSTs.RowHeadersVisible = false;
            this.dataGridViewPSTs.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewPSTs.Size = new System.Drawing.Size(760, 340);
            this.dataGridViewPSTs.TabIndex = 1;
            this.dataGridViewPSTs.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewPSTs_CellContentClick);
            // 
            // columnPath
            // 
            this.columnPath.DataPropertyName = "Path";
            this.columnPath.HeaderText = "PST Path";
            this.columnPath.Name = "columnPath";
            this.columnPath.ReadOnly = true;
            this.columnPath.Width = 300;
            // 
            // columnUserAccepted
            // 
            this.columnUserAccepted.DataPropertyName = "UserAccepted";
            this.columnUserAccepted.HeaderText = "User Accepted";
            this.columnUserAccepted.Name = "columnUserAccepted";
            this.columnUserAccepted.ReadOnly = true;
            // 
            // columnTargetFolderPath
            // 
            this.columnTargetFolderPath.DataPropertyName = "TargetFolderPath";
            this.columnTargetFolderPath.HeaderText = "Target Folder";
            this.columnTargetFolderPath.Name = "columnTargetFolderPath";
            this.columnTargetFolderPath.ReadOnly = true;
            this.columnTargetFolderPath.Width = 250;
            // 
            // columnChangeTarget
            // 
            this.columnChangeTarget.HeaderText = "Change Target";
            this.columnChangeTarget.Name = "columnChangeTarget";
            this.columnChangeTarget.ReadOnly = true;
            this.columnChangeTarget.Text = "Change";
            this.columnChangeTarget.UseColumnTextForButtonValue = true;
            // 
            // buttonAccept
            // 
            this.buttonAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonAccept.Location = new System.Drawing.Point(8, 393);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new System.Drawing.Size(100, 30);
            this.buttonAccept.TabIndex = 2;
            this.buttonAccept.Text = "Accept";
            this.buttonAccept.UseVisualStyleBackColor = true;
            this.buttonAccept.Click += new System.EventHandler(this.buttonAccept_Click);
            // 
            // buttonDecline
            // 
            this.buttonDecline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonDecline.Location = new System.Drawing.Point(118, 393);
            this.buttonDecline.Name = "buttonDecline";
            this.buttonDecline.Size = new System.Drawing.Size(100, 30);
            this.buttonDecline.TabIndex = 3;
            this.buttonDecline.Text = "Decline";
            this.buttonDecline.UseVisualStyleBackColor = true;
            this.buttonDecline.Click += new System.EventHandler(this.buttonDecline_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonSave.Location = new System.Drawing.Point(228, 393);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(100, 30);
            this.buttonSave.TabIndex = 4;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonInstructions
            // 
            this.buttonInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonInstructions.Location = new System.Drawing.Point(548, 393);
            this.buttonInstructions.Name = "buttonInstructions";
            this.buttonInstructions.Size = new System.Drawing.Size(220, 30);
            this.buttonInstructions.TabIndex = 5;
            this.buttonInstructions.Text = "Change Target Folder Instructions";
            this.buttonInstructions.UseVisualStyleBackColor = true;
            this.buttonInstructions.Click += new System.EventHandler(this.buttonInstructions_Click);
            // 
            // tabPageDetail
            // 
            this.tabPageDetail.Controls.Add(this.dataGridViewDetail);
            this.tabPageDetail.Location = new System.Drawing.Point(4, 22);
            this.tabPageDetail.Name = "tabPageDetail";
            this.tabPageDetail.Size = new System.Drawing.Size(776, 435);
            this.tabPageDetail.TabIndex = 2;
            this.tabPageDetail.Text = "PST Detail";
            this.tabPageDetail.UseVisualStyleBackColor = true;
            // 
            // dataGridViewDetail
            // 
            this.dataGridViewDetail.AllowUserToAddRows = false;
            this.dataGridViewDetail.AllowUserToDeleteRows = false;
            this.dataGridViewDetail.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewDetail.Location = new System.Drawing.Point(0, 0);
            this.dataGridViewDetail.Name = "dataGridViewDetail";
            this.dataGridViewDetail.ReadOnly = true;
            this.dataGridViewDetail.RowHeadersVisible = false;
            this.dataGridViewDetail.Size = new System.Drawing.Size(776, 435);
            this.dataGridViewDetail.TabIndex = 0;
            this.dataGridViewDetail.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dataGridViewDetail_DataBindingComplete);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Text = "PST Migrator for Outlook";
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            // 
            // UserStatusForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 461);
            this.Controls.Add(this.tabControl1);
            this.Name = "UserStatusForm";
            this.Text = "PST Migrator for Outlook";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UserStatusForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.UserStatusForm_FormClosed);
            this.Shown += new System.EventHandler(this.UserStatusForm_Shown);
            this.Resize += new System.EventHandler(this.UserStatusForm_Resize);
            this.tabControl1.ResumeLayout(false);
            this.tabPageStatus.ResumeLayout(false);
            this.tabPageStatus.PerformLayout();
            this.tabPagePSTs.ResumeLayout(false);
            this.tabPagePSTs.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPSTs)).EndInit();
            this.tabPageDetail.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDetail)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageStatus;
        private System.Windows.Forms.Label labelRunStatus;
        private System.Windows.Forms.Label labelStates;
        private System.Windows.Forms.Label labelCounts;
        private System.Windows.Forms.Label labelCurrentPST;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button buttonPause;
        private System.Windows.Forms.TabPage tabPagePSTs;
        private System.Windows.Forms.Label labelValidate;
        private System.Windows.Forms.DataGridView dataGridViewPSTs;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnPath;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnUserAccepted;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnTargetFolderPath;
        private System.Windows.Forms.DataGridViewButtonColumn columnChangeTarget;
        private System.Windows.Forms.Button buttonAccept;
        private System.Windows.Forms.Button buttonDecline;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonInstructions;
        private System.Windows.Forms.TabPage tabPageDetail;
        private System.Windows.Forms.DataGridView dataGridViewDetail;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
    }
}
