using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalroTec
{
    /// <summary>
    /// The window that Main opens when it has no arguments: the console's inputs, filled from the
    /// settings, and a Process button that runs the batch on a BackgroundWorker, whose progress
    /// moves the bar while the messages fill the output list.
    /// </summary>
    public partial class MainDlg : Form
    {
        public MainDlg()
        {
            InitializeComponent();
            this.Text = Program.Program_Name_and_Version;
            txtDataFile.Text = Program.GetSetting("DataFile");
            txtSeedFile.Text = Program.GetSetting("SeedFile");
            txtCellLibrary.Text = Program.GetSetting("CellLibrary");
            txtOutputFolder.Text = Program.GetSetting("OutputFolder");
        }

        /// <summary>
        /// Adds the line to the output list. MakeDrawing reports from the worker thread, so the
        /// line is handed to the window's thread there.
        /// </summary>
        public void UpdateOutput(string sMessage)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(UpdateOutput), sMessage);
                return;
            }
            lstOutput.Items.Add(sMessage);
            lstOutput.TopIndex = lstOutput.Items.Count - 1;
        }

        /// <summary>
        /// Checks the inputs as the console does; the button stays disabled until the batch ends.
        /// </summary>
        private void btnProcess_Click(object sender, EventArgs e)
        {
            ArrayList alFiles = Program.GetDataFiles(txtDataFile.Text, txtSeedFile.Text, txtCellLibrary.Text);
            if (alFiles.Count > 0)
            {
                btnProcess.Enabled = false;
                prgProgress.Value = 0;
                bgwProcess.RunWorkerAsync(new object[] { alFiles, txtSeedFile.Text, txtCellLibrary.Text, txtOutputFolder.Text });
            }
        }

        private void bgwProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] oArgs = (object[])e.Argument;
            Program.ProcessFiles((ArrayList)oArgs[0], (string)oArgs[1], (string)oArgs[2], (string)oArgs[3], bgwProcess);
        }

        private void bgwProcess_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            prgProgress.Value = e.ProgressPercentage;
        }

        private void bgwProcess_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnProcess.Enabled = true;
        }
    }
}
