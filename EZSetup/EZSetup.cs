/*
 * Runs as a self-extracting installer, or in pack mode when given exactly one argument. On start
 * it may first relaunch itself elevated. In pack mode it gzips each file in the given folder and
 * closes. Otherwise it reads its settings from an embedded Installation.xml and creates the
 * install folder. A background worker then writes the embedded .zip resources into that folder and
 * unpacks them, while a timer animates the progress bar. When the worker finishes, the configured
 * file is started and the form closes.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace EZSetup {
    public partial class EZSetup : Form {
        /// <summary>
        /// Set only when the OS major version is 6, and then used only to add an administrator hint
        /// to the folder error.
        /// </summary>
        bool IsWin7;
        /// <summary>
        /// Holds the strings read from the embedded Installation.xml, looked up by key.
        /// </summary>
        public MultiLanguage MultiLanguage = new MultiLanguage();
        /// <summary>
        /// Stays empty until Load has created the folders; the worker methods read it, so it must
        /// be set before the worker starts.
        /// </summary>
        public string InstallPath = "";
        public EZSetup() {
            InitializeComponent();
        }

        private void EZSetup_Load(object sender, EventArgs e) {
            OperatingSystem osInfo = System.Environment.OSVersion;
            // Only major version 6 goes through the administrator check; every other version skips
            // straight to pack or install.
            if (osInfo.Version.Major == 6) {
                // Wait for eveerything to calm down and start up
                System.Threading.Thread.Sleep(250);
                IsWin7 = true;
                // Windows 7 or other OS that needs privilege elevation
                AppDomain currentDomain = System.Threading.Thread.GetDomain();

                currentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
                var principal = (System.Security.Principal.WindowsPrincipal)System.Threading.Thread.CurrentPrincipal;
                if (!principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator)) {
                    // elevate privs...
                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    proc.StartInfo.FileName = Application.ExecutablePath;
                    proc.StartInfo.UseShellExecute = true;
                    proc.StartInfo.Verb = "runas";
                    // The elevated copy gets this copy's arguments, each quoted (a trailing
                    // backslash doubled, so it does not escape the quote), so that pack mode still
                    // finds its folder.
                    string[] startArgs = Environment.GetCommandLineArgs();
                    for (int i = 1; i < startArgs.Length; i++)
                        proc.StartInfo.Arguments += "\"" + startArgs[i] + (startArgs[i].EndsWith("\\") ? "\\" : "") + "\" ";
                    proc.EnableRaisingEvents = false;
                    try {
                        proc.Start();
                    } catch (Win32Exception) {
                        // The user declined the elevation prompt: nothing is started.
                    }
                    // This copy closes and returns at once, so only the elevated copy goes on to
                    // install or pack.
                    this.Close();
                    return;
                }
            }
            string TargetPath = "";
            string[] args = Environment.GetCommandLineArgs();
            // Exactly one argument selects pack mode; no arguments, or more than one, installs
            // instead.
            if (args != null && args.Length == 2) {
                TargetPath = args[1];
                // Only top-level files are packed, each to a sibling named file + ".zip"; a path
                // that is not a folder just closes the form.
                if (Directory.Exists(TargetPath)) {
                    string[] TargetFiles = Directory.GetFiles(TargetPath);
                    foreach (string sourceFile in TargetFiles) {
                        TargetPath = sourceFile + ".zip";
                        ManagedCryptoAPI.GZipCompressFile(sourceFile, TargetPath);
                    }
                }
                this.Close();
            } else {
                // The resource is matched by name suffix, since manifest names carry a namespace
                // prefix; if it is not found, no settings are loaded.
                Stream s = GetResourceStream("Installation.xml");
                if (s != null) {
                    this.MultiLanguage.LanguageDataSet.ReadXml(s);
                }
                Text = this.MultiLanguage["Title"];
                ExtractingFilesLabel.Text = this.MultiLanguage["ExtractingFilesLabel"];
                TargetPath = this.MultiLanguage["ExtractingFolder"];
                // A value of "0" means Program Files, "1" means the Personal folder and "2" means
                // the TEMP variable; any other value is used as the base path itself.
                if (TargetPath == "0") {
                    TargetPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                } else {
                    if (TargetPath == "1") {
                        TargetPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    } else {
                        if (TargetPath == "2") {
                            TargetPath = Environment.GetEnvironmentVariable("TEMP");
                        }
                    }
                }
                // The target is base\fixed folder\ProductName, and each level is created if it is
                // missing.
                TargetPath += @"\ZenroLia.NET";
                try {
                    if (!Directory.Exists(TargetPath)) {
                        Directory.CreateDirectory(TargetPath);
                    }
                    TargetPath = TargetPath + @"\" + this.MultiLanguage["ProductName"];
                    if (!Directory.Exists(TargetPath)) {
                        Directory.CreateDirectory(TargetPath);
                    }
                } catch (Exception err) {
                    string ErrMsg = "ERROR creating application folder(s): " + err.Message;
                    if (IsWin7) {
                        ErrMsg = ErrMsg + " : In Windows 7 you may have to run the program as Administrator by right clicking on it.";
                    }
                    MessageBox.Show(ErrMsg);
                    // Abort is set so that a caller checking the dialog result can tell that the
                    // install failed.
                    DialogResult = DialogResult.Abort;
                    this.Close();
                    return;
                }
                InstallPath = TargetPath;
                backgroundWorker1.WorkerReportsProgress = true;
                backgroundWorker1.WorkerSupportsCancellation = true;
                // The timer starts after the worker, and it animates the bar only; the bar does
                // not measure real progress.
                backgroundWorker1.RunWorkerAsync();
                MyTimer.Interval = 100;
                MyTimer.Start();
            }
        }

        /// <summary>
        /// Runs after DoWork has returned or thrown, with any exception in e.Error.
        /// </summary>
        void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            string sLaunch = this.MultiLanguage["SpawnFile"];
            // Files that could not be extracted are not started.
            if (e.Error != null) {
                MessageBox.Show("ERROR extracting files: " + e.Error.Message);
                sLaunch = null;
            }
            // A missing or empty SpawnFile finishes the install without starting anything.
            if (sLaunch != null && sLaunch != String.Empty) {
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                // The full path, since under Mono InstallPath is written with backslashes from the
                // root, which a started program cannot find its own folder from.
                proc.StartInfo.FileName = Path.GetFullPath(InstallPath + @"\" + sLaunch);
                if (IsWin7) {
                    proc.EnableRaisingEvents = false;
                }
                proc.Start();
            }
            Close();
        }

        /// <summary>
        /// The order matters: DecompressFile finds its input by scanning InstallPath for .zip
        /// files, which only exist once ExtractCompressedResources has written them.
        /// </summary>
        void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e) {
            ExtractCompressedResources();
            DecompressFile();
        }

        /// <summary>
        /// Every .zip in InstallPath is unpacked, including any left there before this run. The
        /// last extension is stripped, so "app.exe.zip" becomes "app.exe". Each archive is deleted
        /// only after it unpacks successfully.
        /// </summary>
        private void DecompressFile() {
            int LastPos;
            string OutFileName = "";
            if (Directory.Exists(InstallPath)) {
                string[] TargetFiles = Directory.GetFiles(InstallPath, @"*.zip");
                foreach (string sourceFile in TargetFiles) {
                    OutFileName = sourceFile;
                    LastPos = sourceFile.LastIndexOf(@".");
                    if (LastPos >= 0) {
                        OutFileName = sourceFile.Substring(0, LastPos);
                    }
                    // A file that cannot be unpacked stops the worker, so nothing half-unpacked is started.
                    if (!ManagedCryptoAPI.GZipDecompressFile(sourceFile, OutFileName))
                        throw new IOException("Could not unpack " + sourceFile);
                    File.Delete(sourceFile);
                }
            }
        }

        /// <summary>
        /// Returns the first resource whose full name ends with the given text, or null if none
        /// does.
        /// </summary>
        private System.IO.Stream GetResourceStream(string resource) {
            System.Reflection.Assembly objAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            string[] arResources = objAssembly.GetManifestResourceNames();
            foreach (string strResource in arResources) {
                if (strResource.EndsWith(resource)) {
                    return objAssembly.GetManifestResourceStream(strResource);
                }
            }
            return null;
        }

        private void MyTimer_Tick(object sender, EventArgs e) {
            // The bar cycles in steps of 5; at 95 the sum 100 wraps to 0, so it never reaches 100.
            MyProgressBar.Value = (MyProgressBar.Value + 5) % 100;
            this.Refresh();
        }

        /// <summary>
        /// Copies each embedded resource ending in .zip, matched case-insensitively, into
        /// InstallPath. The "EZSetup.Resources." prefix is removed from the name, so
        /// "EZSetup.Resources.app.exe.zip" is written as "app.exe.zip".
        /// </summary>
        private void ExtractCompressedResources() {
            Assembly a = Assembly.GetExecutingAssembly();
            string[] resources = a.GetManifestResourceNames();
            string NewName = "";
            foreach (string resource in resources) {
                if (resource.ToUpper().EndsWith(@".ZIP")) {
                    NewName = resource.Replace(@"EZSetup.Resources.", "");
                    string FileName = InstallPath + @"\" + NewName;
                    FileInfo outFile = new System.IO.FileInfo(FileName);
                    // OpenWrite does not truncate an existing file, so deleting it first keeps a
                    // longer old copy from leaving stray bytes after the new data.
                    if (outFile.Exists)
                        outFile.Delete();
                    FileStream outStream = outFile.OpenWrite();
                    Stream rStream = a.GetManifestResourceStream(resource);
                    byte[] buffer = new byte[4096];
                    int bytesRead;
                    // The resource is copied in 4096-byte chunks until Read returns 0 at the end
                    // of the stream.
                    while ((bytesRead = rStream.Read(buffer, 0, buffer.Length)) > 0)
                        outStream.Write(buffer, 0, bytesRead);
                    outStream.Close();
                    rStream.Close();
                }
            }
        }
    }
}
