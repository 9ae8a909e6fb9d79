using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZalroTec.Tests
{
    /// <summary>
    /// The window as Main opens it: the form set as Program.ThisForm, Process clicked, and the
    /// events pumped until the button is enabled again. Needs a display (xvfb-run).
    /// </summary>
    public class MainDlgTests
    {
        [Fact]
        public void ProcessDrawsAndListsTheMessages()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            ZalroTecRun run = new ZalroTecRun();
            string sDataFile = run.Write("plot.dat", WildcardRun.Plot);
            System.Reflection.FieldInfo fiThisForm = typeof(MainDlg).Assembly.GetType("ZalroTec.Program").GetField("ThisForm");
            using (MainDlg dlg = new MainDlg())
            {
                fiThisForm.SetValue(null, dlg);
                try
                {
                    dlg.Show();
                    dlg.Controls["txtDataFile"].Text = sDataFile;
                    dlg.Controls["txtSeedFile"].Text = run.Seed;
                    dlg.Controls["txtCellLibrary"].Text = run.Cells;
                    dlg.Controls["txtOutputFolder"].Text = run.Folder;
                    ListBox lstOutput = (ListBox)dlg.Controls["lstOutput"];

                    Process(dlg);
                    string sDrawing = Path.Combine(run.Folder, "plot.dgn");
                    Assert.Contains("Wrote file " + sDrawing, lstOutput.Items.Cast<string>());
                    Assert.True(File.Exists(sDrawing));
                    Assert.True(((ProgressBar)dlg.Controls["prgProgress"]).Value > 0);

                    lstOutput.Items.Clear();
                    dlg.Controls["txtSeedFile"].Text = Path.Combine(run.Folder, "none.dgn");
                    Process(dlg);
                    Assert.Equal(new[] { string.Format("Seed file '{0}' not found", Path.Combine(run.Folder, "none.dgn")) }, lstOutput.Items.Cast<string>());
                }
                finally
                {
                    fiThisForm.SetValue(null, null);
                }
            }
        }

        private static void Process(MainDlg dlg)
        {
            Button btnProcess = (Button)dlg.Controls["btnProcess"];
            btnProcess.PerformClick();
            DateTime dtEnd = DateTime.Now.AddSeconds(60);
            do
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            while (!btnProcess.Enabled && DateTime.Now < dtEnd);
        }
    }
}
