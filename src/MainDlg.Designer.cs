namespace ZalroTec
{
    partial class MainDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblDataFile = new System.Windows.Forms.Label();
            this.txtDataFile = new System.Windows.Forms.TextBox();
            this.lblSeedFile = new System.Windows.Forms.Label();
            this.txtSeedFile = new System.Windows.Forms.TextBox();
            this.lblCellLibrary = new System.Windows.Forms.Label();
            this.txtCellLibrary = new System.Windows.Forms.TextBox();
            this.lblOutputFolder = new System.Windows.Forms.Label();
            this.txtOutputFolder = new System.Windows.Forms.TextBox();
            this.btnProcess = new System.Windows.Forms.Button();
            this.prgProgress = new System.Windows.Forms.ProgressBar();
            this.lstOutput = new System.Windows.Forms.ListBox();
            this.bgwProcess = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // lblDataFile
            // 
            this.lblDataFile.Location = new System.Drawing.Point(12, 15);
            this.lblDataFile.Name = "lblDataFile";
            this.lblDataFile.Size = new System.Drawing.Size(100, 20);
            this.lblDataFile.Text = "Data file";
            // 
            // txtDataFile
            // 
            this.txtDataFile.Location = new System.Drawing.Point(118, 12);
            this.txtDataFile.Name = "txtDataFile";
            this.txtDataFile.Size = new System.Drawing.Size(454, 20);
            // 
            // lblSeedFile
            // 
            this.lblSeedFile.Location = new System.Drawing.Point(12, 41);
            this.lblSeedFile.Name = "lblSeedFile";
            this.lblSeedFile.Size = new System.Drawing.Size(100, 20);
            this.lblSeedFile.Text = "Seed file";
            // 
            // txtSeedFile
            // 
            this.txtSeedFile.Location = new System.Drawing.Point(118, 38);
            this.txtSeedFile.Name = "txtSeedFile";
            this.txtSeedFile.Size = new System.Drawing.Size(454, 20);
            // 
            // lblCellLibrary
            // 
            this.lblCellLibrary.Location = new System.Drawing.Point(12, 67);
            this.lblCellLibrary.Name = "lblCellLibrary";
            this.lblCellLibrary.Size = new System.Drawing.Size(100, 20);
            this.lblCellLibrary.Text = "Cell library";
            // 
            // txtCellLibrary
            // 
            this.txtCellLibrary.Location = new System.Drawing.Point(118, 64);
            this.txtCellLibrary.Name = "txtCellLibrary";
            this.txtCellLibrary.Size = new System.Drawing.Size(454, 20);
            // 
            // lblOutputFolder
            // 
            this.lblOutputFolder.Location = new System.Drawing.Point(12, 93);
            this.lblOutputFolder.Name = "lblOutputFolder";
            this.lblOutputFolder.Size = new System.Drawing.Size(100, 20);
            this.lblOutputFolder.Text = "Output folder";
            // 
            // txtOutputFolder
            // 
            this.txtOutputFolder.Location = new System.Drawing.Point(118, 90);
            this.txtOutputFolder.Name = "txtOutputFolder";
            this.txtOutputFolder.Size = new System.Drawing.Size(454, 20);
            // 
            // btnProcess
            // 
            this.btnProcess.Location = new System.Drawing.Point(12, 120);
            this.btnProcess.Name = "btnProcess";
            this.btnProcess.Size = new System.Drawing.Size(100, 25);
            this.btnProcess.Text = "Process";
            this.btnProcess.Click += new System.EventHandler(this.btnProcess_Click);
            // 
            // prgProgress
            // 
            this.prgProgress.Location = new System.Drawing.Point(118, 122);
            this.prgProgress.Name = "prgProgress";
            this.prgProgress.Size = new System.Drawing.Size(454, 21);
            // 
            // lstOutput
            // 
            this.lstOutput.Location = new System.Drawing.Point(12, 153);
            this.lstOutput.Name = "lstOutput";
            this.lstOutput.Size = new System.Drawing.Size(560, 199);
            // 
            // bgwProcess
            // 
            this.bgwProcess.WorkerReportsProgress = true;
            this.bgwProcess.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwProcess_DoWork);
            this.bgwProcess.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwProcess_ProgressChanged);
            this.bgwProcess.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwProcess_RunWorkerCompleted);
            // 
            // MainDlg
            // 
            this.ClientSize = new System.Drawing.Size(584, 364);
            this.Controls.Add(this.lblDataFile);
            this.Controls.Add(this.txtDataFile);
            this.Controls.Add(this.lblSeedFile);
            this.Controls.Add(this.txtSeedFile);
            this.Controls.Add(this.lblCellLibrary);
            this.Controls.Add(this.txtCellLibrary);
            this.Controls.Add(this.lblOutputFolder);
            this.Controls.Add(this.txtOutputFolder);
            this.Controls.Add(this.btnProcess);
            this.Controls.Add(this.prgProgress);
            this.Controls.Add(this.lstOutput);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainDlg";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblDataFile;
        private System.Windows.Forms.TextBox txtDataFile;
        private System.Windows.Forms.Label lblSeedFile;
        private System.Windows.Forms.TextBox txtSeedFile;
        private System.Windows.Forms.Label lblCellLibrary;
        private System.Windows.Forms.TextBox txtCellLibrary;
        private System.Windows.Forms.Label lblOutputFolder;
        private System.Windows.Forms.TextBox txtOutputFolder;
        private System.Windows.Forms.Button btnProcess;
        private System.Windows.Forms.ProgressBar prgProgress;
        private System.Windows.Forms.ListBox lstOutput;
        private System.ComponentModel.BackgroundWorker bgwProcess;
    }
}
