/*
 * Shows a fixed, read-only list of steps for choosing the Outlook folder a PST is imported into,
 * ending with a note and a red warning. The window is closed by its only button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PST_Mover_for_Outlook
{
    public partial class TargetFolder : Form
    {
        /// <summary>
        /// CustomSettings fills richTextBox1, so it must run after InitializeComponent has created
        /// that control.
        /// </summary>
        public TargetFolder()
        {
            InitializeComponent();
            CustomSettings();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Each SelectedText assignment inserts at the caret and moves the caret past the new text,
        /// so the lines appear in the order written. SelectionBullet stays false, so the typed
        /// numbers are the only numbering.
        /// </summary>
        private void CustomSettings()
        {
            richTextBox1.BulletIndent = 15;
            richTextBox1.SelectionBullet = false;
            richTextBox1.SelectedText = "1. Go to Microsoft Outlook \n";
            richTextBox1.SelectionBullet = false;
            richTextBox1.SelectedText = "\n";

            richTextBox1.BulletIndent = 15;
            richTextBox1.SelectionBullet = false;
            richTextBox1.SelectedText = "2. Highlight mailbox and folder where you would like this PST to be imported. (Create New Folder if Needed) \n";
            richTextBox1.SelectionBullet = false;
            richTextBox1.SelectedText = "\n";

            richTextBox1.BulletIndent = 15;
            richTextBox1.SelectionBullet = false;
            richTextBox1.SelectedText = "3. Click \"Change\" in Change Target column for the appropriate PST.\n";
            richTextBox1.SelectionBullet = false;
            richTextBox1.SelectedText = "\n";

            richTextBox1.SelectionBullet = false;
            richTextBox1.SelectionFont = new Font(richTextBox1.Font, FontStyle.Italic);
            richTextBox1.SelectedText = "Note: If any windows are covering Microsoft Outlook, minimize this window and move windows as needed before clicking \"Change\". \n";
            richTextBox1.SelectionBullet = false;
            richTextBox1.SelectedText = "\n";
            
            // The italic font is set again together with red, so only the warning line is red.
            richTextBox1.SelectionBullet = false;
            richTextBox1.SelectionFont = new Font(richTextBox1.Font, FontStyle.Italic);
            richTextBox1.SelectionColor = Color.Red;
            richTextBox1.SelectedText = "Warning: Selecting a mailbox other than the primary mailbox may cause performance issues with Microsoft Outlook while importing. \n";
            // Applied after all the text is in place; the user cannot edit the instructions.
            richTextBox1.ReadOnly = true;
        }
    }
}
