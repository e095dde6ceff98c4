/*
 * Completion dialog for the migration: the rich text box shows the text of the file at
 * Program.disconnectMessagePath, or a fixed default sentence when that file does not exist, and a
 * second label reports the migrated PST count and size in GB.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace PST_Mover_for_Outlook
{
    public partial class CustomMessage : Form
    {
        public CustomMessage()
        {
            InitializeComponent();
            CustomSettings();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void CustomSettings()
        {
            if (File.Exists(Program.disconnectMessagePath))
            {
                richTextBox1.Text = File.ReadAllText(Program.disconnectMessagePath);
            }
            else
            {
                richTextBox1.Text = "Your PST files have been migrated to your mailbox and removed from Outlook.";
            }
            // The count and size are read from static Program fields while the constructor runs,
            // so they must be set before the form is created.
            label2.Text = "PSTs migrated: " + Program.PSTCountMigrated + "    Size: " + Program.PSTsSizeMigrated + " GB";
            richTextBox1.ReadOnly = true;
        }
    }
}
