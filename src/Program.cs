/*
 * Drives a batch that turns data files into drawings through an automated drawing application, run
 * either as a console command or from a window. At start-up it launches that application hidden
 * and records its process id. Each batch then connects over automation, records the connected
 * process id, and hands each data file to the drawing routines. Messages go to the window or the
 * console and always to a log file. Shutdown quits the application, kills only processes whose ids
 * were recorded, and deletes the paths listed in TemporaryFiles; this runs after a batch and again
 * at application exit.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using MicroStationDGN;
using Application = System.Windows.Forms.Application;

namespace ZalroTec
{
    static class Program
    {
        /// <summary>
        /// Automation connector whose Application property becomes MSApp in ProcessFiles.
        /// </summary>
        public static ApplicationObjectConnectorClass MSAppConClass = null;
        /// <summary>
        /// Non-null once a batch has connected; KillUstn quits through it.
        /// </summary>
        public static MicroStationDGN.Application MSApp = null;
        /// <summary>
        /// Process started by OpenWithStartInfo; KillUstn only closes this handle, and the kill is
        /// done by id.
        /// </summary>
        public static Process MSProcess = null;
        /// <summary>
        /// Id of the process launched at start-up, or -1 when none was started or it has been
        /// cleaned up.
        /// </summary>
        public static Int64 Ms_Pid_one = -1;
        /// <summary>
        /// Id reported by the connected application, recorded so that instance can be killed too
        /// even if it is not the launched one.
        /// </summary>
        public static Int64 Ms_Pid_two = -1;
        /// <summary>
        /// Also used as the console title, which SetConsoleWindowVisibility uses to find the
        /// console window.
        /// </summary>
        public static string Program_Name_and_Version = "SELLANO UPLIFT PLOT (Program ID FS005, Version 2011-Jan-26)";
        /// <summary>
        /// Paths deleted, and the list cleared, by CleanUpTempFiles during shutdown.
        /// </summary>
        public static List<string> TemporaryFiles = new List<string>();

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool AllocConsole();


        /// <summary>
        /// Returns IntPtr.Zero when no top-level window matches.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);


        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);


        /// <summary>
        /// Finds the executable path in a registry type-library entry and starts it hidden with the
        /// -automation argument. If the key is absent nothing starts and the ids stay as they were;
        /// a failed start is swallowed and leaves both ids at -1.
        /// </summary>
        public static void OpenWithStartInfo()
        {
            Microsoft.Win32.RegistryKey rk;
            rk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"TypeLib\{CF9F97BF-39F2-4B8E-835C-8BE9E99DAF5B}\8.0\0\win32");
            if (rk != null)
            {
                string ustationPath = rk.GetValue("").ToString().Trim();

                ustationPath = ustationPath.ToLower().Replace("-automation", "");
                ustationPath = ustationPath.Replace("/automation", "");
                ustationPath = ustationPath.Trim();

                ProcessStartInfo p = new ProcessStartInfo(ustationPath);
                p.CreateNoWindow = true;
                p.WindowStyle = ProcessWindowStyle.Hidden;
                p.Arguments = @"-automation";

                try
                {
                    // Reset first so a failed start leaves no stale id that KillAllUstnInstances
                    // could match.
                    Ms_Pid_one = -1;
                    Ms_Pid_two = -1;
                    MSProcess = Process.Start(p);
                    Ms_Pid_one = MSProcess.Id;
                }
                catch (Exception )
                {
                }
            }
        }

        /// <summary>
        /// Only processes with the matching image name and one of the two recorded ids are killed,
        /// so other running instances are left alone; an id of -1 never matches.
        /// </summary>
        static private void KillAllUstnInstances()
        {
            Process[] p = Process.GetProcessesByName("ustation");

            foreach (Process proc in p)
            {
                try
                {
                    if (proc.Id == Ms_Pid_one || proc.Id == Ms_Pid_two)
                    {
                        proc.Kill();
                        // Waits so the process is gone before temporary files it may hold are
                        // deleted.
                        proc.WaitForExit();
                    }
                }
                catch
                {
                }
            }

            // Cleared so a repeated shutdown does not try to kill recycled ids.
            Ms_Pid_one = -1;
            Ms_Pid_two = -1;

        }

        /// <summary>
        /// Failed deletes are ignored; clearing the list afterwards keeps a second shutdown from
        /// retrying the same paths.
        /// </summary>
        static void CleanUpTempFiles()
        {
            foreach(string sFilename in TemporaryFiles)
            {
                try
                {
                    System.IO.File.Delete(sFilename);
                }
                catch
                {
                }
            }
            TemporaryFiles.Clear();
        }

        /// <summary>
        /// Asks the application to quit, then kills the recorded processes and removes temporary
        /// files. Errors from the quit are swallowed so the kill and cleanup still run, which also
        /// covers a second call after the application is already gone.
        /// </summary>
        public static void KillUstn()
        {
            try
            {
                if (MSApp != null)
                {
                    ((_Application)MSApp).Quit();
                    if(MSProcess != null)
                        MSProcess.Close();
                }
            }
            catch
            {
            }

            KillAllUstnInstances();
            CleanUpTempFiles();
        }


        /// <summary>
        /// Registered in Main so shutdown runs when the window's message loop ends.
        /// </summary>
        static private void OnApplicationExit(Object sender, EventArgs e)
        {
            KillUstn();
        }


        /// <summary>
        /// A missing key gives an empty string, which ConsoleMain treats as not set.
        /// </summary>
        public static string GetSetting(string sSettingName)
        {
            if (System.Configuration.ConfigurationManager.AppSettings[sSettingName] != null)
            {
                return System.Configuration.ConfigurationManager.AppSettings[sSettingName];
            }

            return string.Empty;
        }

        /// <summary>
        /// A missing or unparsable value gives 0, e.g. "abc" yields 0.
        /// </summary>
        public static int GetIntSetting(string sSettingName)
        {
            int iValue = 0;

            if (System.Configuration.ConfigurationManager.AppSettings[sSettingName] != null)
            {
                int.TryParse(System.Configuration.ConfigurationManager.AppSettings[sSettingName], out iValue);
            }

            return iValue;
        }

        /// <summary>
        /// Accepts what bool.TryParse accepts, plus yes/no in any case and 1/0; anything else, or a
        /// missing key, gives false. For example "Yes" becomes true and "maybe" stays false because
        /// the failed TryParse set bValue to false.
        /// </summary>
        public static bool GetBooleanSetting(string sSettingName)
        {
            bool bValue = false;

            if(System.Configuration.ConfigurationManager.AppSettings[sSettingName] != null)
            {
                if(!bool.TryParse(System.Configuration.ConfigurationManager.AppSettings[sSettingName], out bValue))
                {
                    // string is not true or false
                    if(System.Configuration.ConfigurationManager.AppSettings[sSettingName].ToLower() == "true")
                    {
                        bValue = true;
                    }
                    else if(System.Configuration.ConfigurationManager.AppSettings[sSettingName].ToLower() == "false")
                    {
                        bValue = false;
                    }
                    else if (System.Configuration.ConfigurationManager.AppSettings[sSettingName].ToLower() == "yes")
                    {
                        bValue = true;
                    }
                    else if (System.Configuration.ConfigurationManager.AppSettings[sSettingName].ToLower() == "no")
                    {
                        bValue = false;
                    }
                    else if (System.Configuration.ConfigurationManager.AppSettings[sSettingName] == "1")
                    {
                        bValue = true;
                    }
                    else if (System.Configuration.ConfigurationManager.AppSettings[sSettingName] == "0")
                    {
                        bValue = false;
                    }

                }
            }

            return bValue;
        }

        /// <summary>
        /// Any exception, including one from the drawing of a single file, ends the whole batch
        /// with the same start-up error message. In that case KillUstn is not called from here and
        /// is left to application exit. The window hands in its BackgroundWorker, to which each
        /// drawing reports its progress; the console passes null.
        /// </summary>
        public static void ProcessFiles(ArrayList alFiles, string sSeedFile, string sCellLibrary, string sOutputFolder, System.ComponentModel.BackgroundWorker bgw)
        {
            try
            {
                int iFilesProcessed = 0;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Spins for three seconds before connecting, giving the instance launched at
                // start-up time to come up.
                do{
                }while (sw.ElapsedMilliseconds < 3000); // 3 seconds
                sw.Stop();
                MSApp = new MicroStationDGN.ApplicationClass();
                MSAppConClass = new ApplicationObjectConnectorClass();
                MSApp = MSAppConClass.Application;
                // Recorded so shutdown can kill the instance actually connected to.
                Ms_Pid_two = MSApp.ProcessID;

                foreach (string sFile in alFiles)
                {
                    iFilesProcessed++;
                    UpdateOutput(string.Format("Processing {0}", sFile));
                    // Files that yield no records are skipped without a message or drawing.
                    ArrayList alILIData = DataFileParser.OpenAndReadFile(sFile);
                    if (alILIData.Count > 0)
                    {
                        // By default the drawing goes beside the data file with a .dgn extension;
                        // e.g. "C:\data\run1.txt" gives "C:\data\run1.dgn", or "D:\out\run1.dgn"
                        // when the output folder is "D:\out" and exists.
                        string sOutputFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(sFile), System.IO.Path.GetFileNameWithoutExtension(sFile)) + ".dgn";
                        if (!string.IsNullOrEmpty(sOutputFolder) && !sOutputFolder.Contains("*") && System.IO.Directory.Exists(sOutputFolder))
                        {
                            sOutputFile = System.IO.Path.Combine(sOutputFolder, System.IO.Path.GetFileNameWithoutExtension(sFile)) + ".dgn";
                        }
                        // Short-circuits: a new file is drawn at once, AlwaysOverwrite skips the
                        // prompt, and only otherwise is the user asked.
                        if (!System.IO.File.Exists(sOutputFile) || GetBooleanSetting("AlwaysOverwrite") || MessageBox.Show(string.Format("'{0}' exists.  Overwrite?", sOutputFile), "Uplift Plot", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            DrawingRoutines.MakeDrawing(sFile, sSeedFile, sCellLibrary, alILIData, sOutputFile, bgw);
                        }
                    }
                }
                UpdateOutput("Processing complete");
                // Reached only when every file succeeded; an exception skips it.
                KillUstn();
            }
            catch
            {
                UpdateOutput("Error starting MicroStation process.");
            }
        }

        /// <summary>
        /// Appends the message, with the date and time, to ZalroTec.log beside the executable. A
        /// log that can't be written is skipped.
        /// </summary>
        public static void WriteLog(string sMessage)
        {
            try
            {
                System.IO.File.AppendAllText(System.IO.Path.ChangeExtension(Application.ExecutablePath, ".log"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, sMessage, Environment.NewLine));
            }
            catch
            {
            }
        }

        /// <summary>
        /// ThisForm is set only in window mode, so console runs print instead; every message is
        /// logged either way.
        /// </summary>
        public static void UpdateOutput(string sMessage)
        {
            if (ThisForm != null)
            {
                ThisForm.UpdateOutput(sMessage);
            }
            else
            {
                Console.WriteLine(sMessage);
            }
            WriteLog(sMessage);
        }

        /// <summary>
        /// Checks that the seed file and cell library exist, then gathers the data files: every
        /// match of a wildcard, or the one file. What is missing is reported, and the list is then
        /// empty. The console and the window both start a batch through it.
        /// </summary>
        public static ArrayList GetDataFiles(string sDataFile, string sSeedFile, string sCellLibrary)
        {
            // Stays empty whenever a seed file, cell library or data file is missing, which
            // callers use as the signal not to start a batch.
            ArrayList alFiles = new ArrayList();
            // check to make sure we have all the files we need
            if (System.IO.File.Exists(sSeedFile) && System.IO.File.Exists(sCellLibrary))
            {
                // are we calling the console version directly (as opposed to following the macros proc) 
                if (sDataFile.Contains("*"))
                {
                    // wildcard
                    string sDataFolder = System.IO.Path.GetDirectoryName(sDataFile);
                    // A bare pattern such as "*.dat" has no folder part, so the working directory
                    // is searched.
                    if (string.IsNullOrEmpty(sDataFolder))
                    {
                        sDataFolder = ".";
                    }
                    // Only "*" marks a pattern; a name with just "?" is treated as a literal file.
                    string[] sFiles = System.IO.Directory.GetFiles(sDataFolder, System.IO.Path.GetFileName(sDataFile));
                    foreach (string sFile in sFiles)
                    {
                        alFiles.Add(sFile);
                    }
                }
                else if (System.IO.File.Exists(sDataFile))
                {
                    alFiles.Add(sDataFile);
                }

                if (alFiles.Count == 0)
                {
                    if (sDataFile.Contains("*"))
                    {
                        UpdateOutput(string.Format("No files found matching '{0}'", sDataFile));
                    }
                    else
                    {
                        UpdateOutput(string.Format("Data file '{0}' not found", sDataFile));
                    }
                }
            }
            else
            {
                // Both checks are repeated so each missing file gets its own message.
                if (!System.IO.File.Exists(sSeedFile))
                {
                    UpdateOutput(string.Format("Seed file '{0}' not found", sSeedFile));
                }
                if (!System.IO.File.Exists(sCellLibrary))
                {
                    UpdateOutput(string.Format("Cell library '{0}' not found", sCellLibrary));
                }
            }
            return alFiles;
        }

        /// <summary>
        /// Settings from the configuration file are read first and then overridden by command-line
        /// flags.
        /// </summary>
        private static void ConsoleMain(string[] sArgs)
        {
            
            // Check Settings
            string sDataFile = GetSetting("DataFile");
            string sSeedFile = GetSetting("SeedFile");
            string sCellLibrary = GetSetting("CellLibrary");
            string sOutputFolder = GetSetting("OutputFolder");

            // check command line args
            // The last argument can only be a flag's value, so a flag given last is ignored.
            for (int i = 0; i < sArgs.Length - 1; i++)
            {
                // Each matched flag consumes the next argument; e.g. "-console -i x.dat" skips
                // "-console" and sets the data file to "x.dat".
                if (sArgs[i].ToLower() == "-i")
                {
                    sDataFile = sArgs[++i];
                }
                else if (sArgs[i].ToLower() == "-s")
                {
                    sSeedFile = sArgs[++i];
                }
                else if (sArgs[i].ToLower() == "-c")
                {
                    sCellLibrary = sArgs[++i];
                }
                else if (sArgs[i].ToLower() == "-o")
                {
                    sOutputFolder = sArgs[++i];
                }
            }

            // check to see if we have everything we need
            if (!string.IsNullOrEmpty(sDataFile) && !string.IsNullOrEmpty(sSeedFile) && !string.IsNullOrEmpty(sCellLibrary))
            {
                ArrayList alFiles = GetDataFiles(sDataFile, sSeedFile, sCellLibrary);
                if (alFiles.Count > 0)
                {
                    ProcessFiles(alFiles, sSeedFile, sCellLibrary, sOutputFolder, null);
                }
            }
            else
            {
                // tell admin or user they're doing this wrong
                Console.WriteLine("Usage:\n\nZalroTec -console -i {\"Input File.dat\" | \"Input folder\\*.ext\"}");
                Console.WriteLine("\t-s \"Seed File Name.dgn\" -c \"Cell Library Name.cel\"");
                Console.WriteLine("\t-o \"Output\\Folder\\Name\"");
                Console.WriteLine("\nAll options can be set in configuration file ZalroTec.exe.config");
                Console.WriteLine("\nEnter to continue...");
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Set by Main before the window runs; UpdateOutput uses it to choose where messages go.
        /// </summary>
        public static MainDlg ThisForm = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] sArgs)
        {
            // Registered before anything else so the application started next is cleaned up on
            // exit.
            Application.ApplicationExit += new System.EventHandler(OnApplicationExit);
            // Runs in both modes, before any arguments are checked, so an instance exists even
            // when only the usage text is printed.
            OpenWithStartInfo();
            // Must be set before SetConsoleWindowVisibility, which finds the console by this exact
            // title.
            Console.Title = Program_Name_and_Version;

            // should we use the ConsoleUI? (better for script mode)
            if (System.Environment.CommandLine.ToLower().Contains("-console") || GetBooleanSetting("Console") || sArgs.Length > 0)
            {
                // Any argument at all selects console mode, even without -console.
                ConsoleMain(sArgs);
            }
            else
            {
                SetConsoleWindowVisibility(false, Console.Title);

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                ThisForm = new MainDlg();
                Application.Run(ThisForm);
            }
            return;
        }

        /// <summary>
        /// Looks up the window by its exact title, so any other top-level window with the same
        /// title could be affected; with no match nothing happens.
        /// </summary>
        public static void SetConsoleWindowVisibility(bool visible, string title)
        {
            IntPtr hWnd = FindWindow(null, title);
            if (hWnd != IntPtr.Zero)
            {
                if (!visible)
                    //Hide the window
                    ShowWindow(hWnd, 0); // 0 = SW_HIDE
                else
                    //Show window again
                    ShowWindow(hWnd, 1); //1 = SW_SHOWNORMAL
            }
        }

    }

}
