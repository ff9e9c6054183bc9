/*
 * Drives the setup program's forms in-process against the real registry and file system. A Dialogs
 * script handles each expected form or message box in order and records message texts. Install
 * writes the logon module, registry keys, trial marker, shortcut and encrypted user data, and
 * later tests read these back through EZCryptoAPI or change them through the settings form.
 * Because all tests share machine-wide state, every test instance clears it in both its
 * constructor and Dispose.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using EvvoFen;
using EZCrypto;
using Microsoft.Win32;
using Utilities;
using Xunit;

namespace Security.Tests
{
    public class EvvoFenTests : IDisposable
    {
        /// <summary>
        /// The provider key and the CLSID key removed in Dispose use the same GUID, and the
        /// uninstall test checks that both are gone.
        /// </summary>
        private const string Provider = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\Credential Providers\\{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}";
        private const string UninstallEntry = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\EZGina Logon";
        private static readonly string Shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "EZGina.LNK");
        /// <summary>
        /// Named by an HMAC of fixed strings, so every run uses the same root path; the leading
        /// slash is dropped where the name is handed to the setup form.
        /// </summary>
        private static readonly string TrialMarker = "/" + EZCryptoAPI.HashToHexString(EZCryptoAPI.SHA1HMAC("trial", "EZGina.dll"));

        // The folder the installer unpacks the setup program into.
        private const string InstallFolder = "/ZenroLia.NET/EZGina";
        // The setup program's own folder, where the logon-module stand-ins lie beside it.
        private static readonly string ProgramFolder = TestPlatform.BuildFolder("EvvoFen");

        public EvvoFenTests()
        {
            // xUnit creates a new instance per test and calls Dispose after it; clearing here too
            // removes leftovers from an aborted earlier run.
            Dispose();
            // The desktop folder may be missing on a test machine, and the install writes its
            // shortcut there.
            Directory.CreateDirectory(Path.GetDirectoryName(Shortcut));
        }

        // Leaves the machine as before the install: no product keys, logon module, trial marker,
        // shortcut or installed folder.
        public void Dispose()
        {
            if (Directory.Exists(InstallFolder))
                Directory.Delete(InstallFolder, true);
            // The false argument makes a missing key no error, so Dispose also works on a clean
            // machine.
            Registry.LocalMachine.DeleteSubKeyTree(EZCryptoAPI.EZGinaRegistrySubkey, false);
            Registry.LocalMachine.DeleteSubKeyTree(Provider, false);
            Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}", false);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallEntry, false);
            // File.Delete does nothing for a missing file, so every path is listed without checks.
            foreach (string file in new[] { "/EZGina7.dll", "/EZGina.dll", TrialMarker, Shortcut })
                File.Delete(file);
        }

        private static void RunProgram()
        {
            // Main is non-public and reached through reflection; invoking it with no arguments
            // works only while it takes no parameters.
            typeof(EvvoFen.EvvoFen).Assembly.GetType("EvvoFen.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }

        private static readonly string[] Hints = { "red", "hill", "sea", "tree", "sky" };
        private static readonly string[] Passwords = { "ab", "x1", "cd", "y2", "ef" };
        // The logon-module password: the passwords of hints 1, 3 and 5 joined.
        private const string LogonPassword = "abcdef";

        /// <summary>
        /// The two rows give language codes "0" and "1", and only two captions have Spanish text,
        /// which is enough to see a switch; other lookups return nothing, so the built-in texts
        /// stay.
        /// </summary>
        private static MultiLanguage TwoLanguages()
        {
            MultiLanguage languages = new MultiLanguage();
            DataTable table = languages.LanguageDataSet.Tables.Add(MultiLanguage.Language_Table);
            table.Columns.Add(MultiLanguage.Field_Language);
            table.Columns.Add(MultiLanguage.Field_Language_Code);
            table.Rows.Add("English", "0");
            table.Rows.Add("Espanol", "1");
            languages.UpdateLanguage("NextButton", "1", "Siguiente");
            languages.UpdateLanguage("ApplyButton", "1", "Aplicar");
            return languages;
        }

        /// <summary>
        /// The handler also checks install mode, where the logon-password box is hidden. With
        /// verify set to "wim", the OK click produces the mismatch message instead of closing the
        /// dialog.
        /// </summary>
        private static Dialogs WindowsPassword(Dialogs dialogs, string verify)
        {
            return dialogs.Then<UserLoginInformation>(login =>
            {
                Assert.False(Dialogs.Find(login, "EZGinaPasswordTextBox").Visible);
                Dialogs.Type(login, "PasswordTextBox", "win");
                Dialogs.Type(login, "VerifyPasswordTextBox", verify);
                Dialogs.Click(login, "OkButton");
            });
        }

        private static void FillHints(EZGinaSettings settings)
        {
            // Each row gets matching password and verify text, so only the hint contents decide
            // whether Apply succeeds.
            for (int i = 0; i < 5; i++)
            {
                Dialogs.Type(settings, "Hint" + (i + 1) + "TextBox", Hints[i]);
                Dialogs.Type(settings, "Password" + (i + 1) + "TextBox", Passwords[i]);
                Dialogs.Type(settings, "VerifyPassword" + (i + 1) + "TextBox", Passwords[i]);
            }
        }

        // The dialogs of an install behind the licence check: the Windows password, the hints, and
        // the restart question at the end, answered No.
        private static Dialogs InstallSteps(Dialogs dialogs)
        {
            return WindowsPassword(dialogs, "win")
                .Then<EZGinaSettings>(settings => { FillHints(settings); Dialogs.Click(settings, "ApplyButton"); })
                .Answer(DialogResult.No);
        }

        // What EvvoFen_Load does behind a verified key, which no key is here: the settings dialog
        // in install mode, then the worker, with the fields that the key would have set.
        private static void Install(bool trial)
        {
            EZGinaSettings settings = new EZGinaSettings();
            settings.InstallMode = true;
            settings.CurrentOSVersion = OSVersion.Win7;
            // Fails early if the scripted settings dialog did not accept its input, before any
            // file or registry work.
            Assert.Equal(DialogResult.OK, settings.ShowDialog());

            EvvoFen.EvvoFen setup = new EvvoFen.EvvoFen();
            // ezApplicationPath is private; pointing it at the build folder makes the worker copy
            // the module files from there.
            typeof(EvvoFen.EvvoFen).GetField("ezApplicationPath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(setup, ProgramFolder);
            setup.CurrentOSVersion = OSVersion.Win7;
            setup.ActivationKey = "KEY";
            setup.ActivationHMAC = "HMAC";
            setup.ezGenaIsTrialKey = trial;
            // TrialMarker without its leading slash; the first test then finds the marker file at
            // the root.
            setup.ezGenaTrialFingerPrint = TrialMarker.Substring(1);
            setup.ezGenaUserData = settings.ezGenaUserData;
            setup.ezGenaUserName = settings.ezGenaUserName;
            setup.ezGenaDomainName = settings.ezGenaDomainName;
            setup.ezGenaInitHints = settings.ezGenaInitHints;
            setup.ezGenaInitPassword = settings.ezGenaInitPassword;
            setup.ezGenaSASCtrlAltDelCheck = settings.ezGenaSASCtrlAltDelCheck;
            // Both handlers run on the test thread with null arguments, so the install has
            // finished when Install returns.
            Private.Call(setup, "backgroundWorker1_DoWork", null, null);
            Private.Call(setup, "backgroundWorker1_RunWorkerCompleted", null, null);
        }

        private static string UserName
        {
            get { return WindowsIdentity.GetCurrent().Name.Split('\\').Last(); }
        }

        // The installer's stored hints and data, decrypted with the keys the worker used.
        private static string[] StoredUserData(string hintsKey, string password)
        {
            string domain;
            string[] stored = EZCryptoAPI.ReadGenaUserData(UserName, out domain).Split('\\');
            RijndaelCrypto rijndael = new RijndaelCrypto();
            // Index 0 is the hints text and index 1 the field list, which ends with the Windows
            // password.
            return new[]
            {
                Encoding.Unicode.GetString(rijndael.Decrypt(EZCryptoAPI.Base64Decode(stored[0]), EZCryptoAPI.StringToByte(hintsKey))),
                Encoding.Unicode.GetString(rijndael.Decrypt(EZCryptoAPI.Base64Decode(stored[1]), EZCryptoAPI.StringToByte(password)))
            };
        }

        [Fact]
        public void InstallBehindTheCheckChecksItsInputAndSetsUpTheLogonModule()
        {
            // A mismatched verify first produces the password error, which is answered OK.
            Dialogs dialogs = WindowsPassword(new Dialogs(), "wim")
                .Answer(DialogResult.OK);
            // The settings form is then applied three times: with empty hints, with hint 4
            // repeating "hill", and corrected to "tree"; each of the first two produces one
            // message.
            dialogs = WindowsPassword(dialogs, "win")
                .Then<EZGinaSettings>(settings => Dialogs.Click(settings, "ApplyButton"))
                .Answer(DialogResult.OK)
                .Then<EZGinaSettings>(settings =>
                {
                    FillHints(settings);
                    Dialogs.Type(settings, "Hint4TextBox", "hill");
                    Dialogs.Click(settings, "ApplyButton");
                })
                .Answer(DialogResult.OK)
                .Then<EZGinaSettings>(settings => { Dialogs.Type(settings, "Hint4TextBox", "tree"); Dialogs.Click(settings, "ApplyButton"); })
                .Answer(DialogResult.No);
            dialogs.Run(() => Install(true));

            // The messages arrive in this order, ending with the restart question, which is
            // answered No so that no restart follows.
            Assert.Equal(new[]
            {
                "The password is empty or Password and Verify Password do not match.",
                "Hint 1 is empty or Password and Verify Password do not match.",
                "Hint 4 already exists. Hints must be unique.",
                "Setup finished installing EZGina! EZGena will be functional de next time you boot your computer. Will you like to restart now?"
            }, dialogs.Messages);

            // The module copied to the root carries the version resource of the build's module
            // file.
            Assert.Equal("Pelvalio Software Solutions", System.Diagnostics.FileVersionInfo.GetVersionInfo("/EZGina7.dll").CompanyName);
            Assert.True(File.Exists(TrialMarker));
            Assert.Equal("EZGina7.dll", EZGinaRegistryHelper.GetCurrentGina(true));
            Assert.Equal("EZGina7.dll", Registry.ClassesRoot.OpenSubKey("CLSID\\{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}\\InprocServer32").GetValue(""));
            // The uninstall command points at the installed folder, quoted and written with
            // backslashes.
            Assert.Equal("\"\\ZenroLia.NET\\EZGina\\EvvoFen.exe\"", Registry.LocalMachine.OpenSubKey(UninstallEntry).GetValue("UninstallString"));

            // The stored installer is the full domain-qualified name, unlike the short name the
            // user data is filed under.
            Assert.Equal(WindowsIdentity.GetCurrent().Name, EZCryptoAPI.GetEZGenaInstaller());
            Assert.Equal("0", EZCryptoAPI.GetEZGinaLanguage());
            // Ctrl-Alt-Del stays required by default, which appears as DisableCAD 0.
            Assert.True(EZCryptoAPI.GetEZGinaCtrlAltDelOption());
            Assert.Equal(0, Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System").GetValue("DisableCAD"));
            // A fresh trial reports 30 days left.
            Assert.Equal(30, EZCryptoAPI.GetEZGinaTrialPeriod());

            string trialDate = (string)Registry.LocalMachine.OpenSubKey(EZCryptoAPI.EZGinaRegistrySubkey).GetValue("TrialDate");
            // For a trial the hints key is the HMAC followed by the stored trial date; the data
            // opens with the logon password "ab"+"cd"+"ef".
            string[] stored = StoredUserData("HMAC" + trialDate, LogonPassword);
            // Hints 1, 3 and 5 joined with " + ".
            Assert.Equal("red + sea + sky", stored[0]);
            // The domain field is empty, which is why two backslashes come before the Windows
            // password.
            Assert.EndsWith("\\red\\hill\\sea\\tree\\sky\\ab\\x1\\cd\\y2\\ef\\\\win", stored[1]);

            // The desktop shortcut targets the program in the folder it was run from.
            Assert.Contains(ProgramFolder + "\\EvvoFen.exe", File.ReadAllText(Shortcut));
        }

        [Fact]
        public void FullKeyReplacesTheTrialOfAnInstalledCopy()
        {
            InstallSteps(new Dialogs()).Run(() => Install(true));

            // After a full key the trial period reads -1, and the hints open with the new HMAC
            // alone, with no date appended.
            Assert.True(EZCryptoAPI.ApplyNewEZGinaActivationKey("FULLKEY", "NEWHMAC"));
            Assert.Equal(-1, EZCryptoAPI.GetEZGinaTrialPeriod());
            Assert.Equal("red + sea + sky", StoredUserData("NEWHMAC", LogonPassword)[0]);

            EvvoFen.EvvoFen setup = new EvvoFen.EvvoFen();
            setup.ezGenaTrialFingerPrint = TrialMarker.Substring(1);
            // UpdateTrialFingerPrint is private; given the marker name, it removes the marker
            // file.
            Private.Call(setup, "UpdateTrialFingerPrint");
            Assert.False(File.Exists(TrialMarker));

            // The hints no longer open with the old key, so a second replacement from the trial fails.
            EZCryptoAPI.SetGinaTrialDate("x");
            Assert.False(EZCryptoAPI.ApplyNewEZGinaActivationKey("OTHER", "OTHERHMAC"));
            // A failed replacement leaves the stored activation key as it was.
            Assert.Equal("FULLKEY", Registry.LocalMachine.OpenSubKey(EZCryptoAPI.EZGinaRegistrySubkey).GetValue("ActivationKey"));
        }

        [Fact]
        public void TrialDaysRunOutAfterThirty()
        {
            // Dispose removed the subkey, so with no trial date the period reads -1.
            Assert.Equal(-1, EZCryptoAPI.GetEZGinaTrialPeriod());
            EZCryptoAPI.SetGinaTrialDate(DateTime.Now.AddDays(-10).ToLongDateString() + " " + DateTime.Now.ToShortTimeString());
            // Ten days into thirty leaves 20.
            Assert.Equal(20, EZCryptoAPI.GetEZGinaTrialPeriod());
            EZCryptoAPI.SetGinaTrialDate(DateTime.Now.AddDays(-31).ToString());
            // Past thirty days the count stops at 0 and does not go negative; an unreadable date
            // also counts as expired.
            Assert.Equal(0, EZCryptoAPI.GetEZGinaTrialPeriod());
            EZCryptoAPI.SetGinaTrialDate("not a date");
            Assert.Equal(0, EZCryptoAPI.GetEZGinaTrialPeriod());
        }

        [Fact]
        public void InstalledCopyOffersTheKeyWithoutTrialThenSavesItsSettings()
        {
            // After the install, RunProgram finds an installed copy: the key form has its trial
            // button disabled, and cancelling it leads to the settings form outside install mode.
            Dialogs dialogs = InstallSteps(new Dialogs())
                .Then<StartInstall>(keys =>
                {
                    Assert.False(Dialogs.Find(keys, "FreeTrailKeyButton").Enabled);
                    Dialogs.Click(keys, "CancelButton");
                })
                .Then<EZGinaSettings>(settings =>
                {
                    Assert.True(Dialogs.Find(settings, "SetPasswordButton").Visible);
                    Assert.True(Dialogs.Find(settings, "RemoveGroupBox").Visible);
                    Assert.False(Dialogs.Find(settings, "HintsGroupBox").Visible);
                    // Apply stays disabled until a setting changes; unchecking the box enables it,
                    // and a successful Apply disables it again.
                    Assert.False(Dialogs.Find(settings, "ApplyButton").Enabled);
                    ((CheckBox)Dialogs.Find(settings, "SASCtrlAltDelCheck")).Checked = false;
                    Dialogs.Click(settings, "ApplyButton");
                    Assert.False(Dialogs.Find(settings, "ApplyButton").Enabled);
                    Dialogs.Click(settings, "ExitButton");
                });
            dialogs.Run(() => { Install(true); RunProgram(); });

            // Unchecking the option is stored as DisableCAD 1.
            Assert.False(EZCryptoAPI.GetEZGinaCtrlAltDelOption());
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System").GetValue("DisableCAD"));
        }

        [Fact]
        public void SettingsSaveTheLanguageForTheInstallerAndRefuseOthers()
        {
            // Makes the current user the installer so that the settings form opens instead of
            // refusing.
            EZCryptoAPI.SetEZGenaInstaller(WindowsIdentity.GetCurrent().Name);
            Dialogs dialogs = new Dialogs()
                .Then<EZGinaSettings>(settings =>
                {
                    ((ComboBox)Dialogs.Find(settings, "LanguageComboBox")).SelectedIndex = 1;
                    // Changing the combo box retranslates the captions at once, before Apply.
                    Assert.Equal("Aplicar", Dialogs.Find(settings, "ApplyButton").Text);
                    Dialogs.Click(settings, "ApplyButton");
                    Dialogs.Click(settings, "ExitButton");
                })
                .Answer(DialogResult.OK);
            dialogs.Run(() =>
            {
                EZGinaSettings settings = new EZGinaSettings();
                settings.MultiLanguageData = TwoLanguages();
                settings.ShowDialog();
                Assert.Equal("1", EZCryptoAPI.GetEZGinaLanguage());

                // With another user as installer the form refuses with one message, answered OK,
                // and ShowDialog returns Cancel.
                EZCryptoAPI.SetEZGenaInstaller("someone-else");
                Assert.Equal(DialogResult.Cancel, new EZGinaSettings().ShowDialog());
            });
            Assert.Equal(new[] { "Only the installer user or 'Administrator' can access EZGina configuration." }, dialogs.Messages);
        }

        [Fact]
        public void InstallerChangesTheStoredWindowsPassword()
        {
            // After a non-trial install, the settings form's SetPasswordButton opens the login
            // form outside install mode.
            Dialogs dialogs = InstallSteps(new Dialogs())
                .Then<EZGinaSettings>(settings => Dialogs.Click(settings, "SetPasswordButton"))
                .Then<UserLoginInformation>(login =>
                {
                    Dialogs.Type(login, "PasswordTextBox", "new");
                    Dialogs.Type(login, "VerifyPasswordTextBox", "new");
                    // "abcdeX" fails the logon-password check, so the invalid-password message
                    // appears and the form stays open with "new" still in both password boxes.
                    Dialogs.Type(login, "EZGinaPasswordTextBox", "abcdeX");
                    Dialogs.Click(login, "OkButton");
                })
                .Answer(DialogResult.OK)
                .Then<UserLoginInformation>(login => { Dialogs.Type(login, "EZGinaPasswordTextBox", LogonPassword); Dialogs.Click(login, "OkButton"); })
                .Then<EZGinaSettings>(settings => Dialogs.Click(settings, "ExitButton"));
            // Install(false) makes the hints key the plain "HMAC" that StoredUserData uses below;
            // the second login handler only retypes the logon password because the other boxes
            // kept their text.
            dialogs.Run(() => { Install(false); new EZGinaSettings().ShowDialog(); });

            // Index 0 is the restart question from InstallSteps.
            Assert.Equal("The EZGina password is not valid.", dialogs.Messages[1]);
            // Only the last field changed, from "win" to "new".
            Assert.EndsWith("\\ef\\\\new", StoredUserData("HMAC", LogonPassword)[1]);
        }

        [Fact]
        public void UninstallAsksThenRemovesTheEntriesTheShortcutTheLogonModuleAndTheProgram()
        {
            // The installed folder, as the installer unpacks it, with the uninstaller beside the program.
            Directory.CreateDirectory(InstallFolder);
            // The copy puts the uninstaller that the settings form starts into the install folder.
            foreach (string file in Directory.GetFiles(ProgramFolder))
                File.Copy(file, Path.Combine(InstallFolder, Path.GetFileName(file)), true);
            // Three Apply clicks with uninstall checked: the first prompt is answered No, and the
            // box after the second Apply is closed by its close box, which returns Cancel. Neither
            // removes anything, as the third handler checks before the last Apply, which is
            // answered Yes.
            Dialogs dialogs = InstallSteps(new Dialogs())
                .Then<EZGinaSettings>(settings =>
                {
                    ((CheckBox)Dialogs.Find(settings, "UninstallCheckBox")).Checked = true;
                    Dialogs.Click(settings, "ApplyButton");
                })
                .Answer(DialogResult.No)
                .Then<EZGinaSettings>(settings => Dialogs.Click(settings, "ApplyButton"))
                .Then<EZMessageBox>(box => box.Close())
                .Then<EZGinaSettings>(settings =>
                {
                    Assert.NotNull(Registry.LocalMachine.OpenSubKey(UninstallEntry));
                    Assert.True(File.Exists("/EZGina7.dll") && File.Exists(InstallFolder + "/EvvoFen.exe"));
                    Dialogs.Click(settings, "ApplyButton");
                })
                .Answer(DialogResult.Yes);
            // The settings form is shown after Install, so it finds the installed copy and offers
            // removal.
            dialogs.Run(() => { Install(true); new EZGinaSettings { CurrentOSVersion = OSVersion.Win7 }.ShowDialog(); });
            // The uninstaller runs on after the dialog has closed.
            for (int i = 0; i < 100 && Directory.Exists(InstallFolder); i++)
                System.Threading.Thread.Sleep(100);

            // The last recorded message is the removal prompt, answered Yes.
            Assert.Equal("Do you really want to remove EZGina from your system?", dialogs.Messages.Last());
            Assert.Null(Registry.LocalMachine.OpenSubKey(EZCryptoAPI.EZGinaRegistrySubkey));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Provider));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("CLSID\\{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallEntry));
            Assert.False(File.Exists(Shortcut));
            Assert.False(Directory.Exists(InstallFolder));
            Assert.False(File.Exists("/EZGina7.dll"));
            // Uninstall leaves the trial marker in place.
            Assert.True(File.Exists(TrialMarker));

            // After a partial uninstall that left the provider key absent, the rest still goes.
            Registry.ClassesRoot.CreateSubKey("CLSID\\{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}\\InprocServer32").Close();
            Registry.LocalMachine.CreateSubKey(UninstallEntry).Close();
            // Returns true even though the provider key is already gone, and still removes the
            // keys that remain.
            Assert.True(EZGinaRegistryHelper.UnInstallEZGina(true));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("CLSID\\{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallEntry));
        }

        [Fact]
        public void WorkerThatCannotCopyTheLogonModuleTellsSoOnTheFormThreadAndEndsSetup()
        {
            // Thread ids are recorded to show that the message box ran on the form's thread, not
            // the worker's.
            int formThread = 0, messageThread = 0;
            Dialogs dialogs = new Dialogs();
            dialogs.Then<EZMessageBox>(box =>
            {
                messageThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
                dialogs.Messages.Add(box.Message);
                // This handler records the message itself; "OKButton" is the name EZMessageBox
                // gives its OK button.
                Dialogs.Click(box, "OKButton");
            });
            dialogs.Run(() =>
            {
                // Setup from a program folder without the logon module.
                EvvoFen.EvvoFen setup = new EvvoFen.EvvoFen();
                // An empty folder holds no module file, so the copy fails.
                typeof(EvvoFen.EvvoFen).GetField("ezApplicationPath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(setup, TestPlatform.NewFolder("empty"));
                setup.CurrentOSVersion = OSVersion.Win7;
                // Reading Handle creates the window, giving the form a thread that calls can be
                // marshalled to.
                IntPtr handle = setup.Handle;
                formThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
                // DoWork on a pool thread, then the completed handler on the form's, as the worker runs them.
                System.Threading.Tasks.Task work = System.Threading.Tasks.Task.Run(() => Private.Call(setup, "backgroundWorker1_DoWork", null, null));
                while (!work.IsCompleted)
                {
                    // Pumps messages while the worker runs, so a call marshalled to the form
                    // thread can complete instead of blocking.
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                Private.Call(setup, "backgroundWorker1_RunWorkerCompleted", null, null);
            });

            Assert.Equal(new[] { "Failed to copy the EZGina.dll to the system foler." }, dialogs.Messages);
            Assert.Equal(formThread, messageThread);
            // The failed copy ends setup before any registry subkey is written.
            Assert.Null(Registry.LocalMachine.OpenSubKey(EZCryptoAPI.EZGinaRegistrySubkey));
        }

        [Fact]
        public void KeyDialogSwitchesLanguageOpensHelpAndReportsItsCancelAndCloseBox()
        {
            string pages = Path.Combine(TestPlatform.NewFolder("browser"), "pages");
            // The file read at the end of the test is named by this variable and is polled for up
            // to five seconds.
            Environment.SetEnvironmentVariable("IEXPLORE_LOG", pages);
            StartInstall keys = new StartInstall();
            keys.MultiLanguageData = TwoLanguages();
            Dialogs dialogs = new Dialogs().Then<StartInstall>(form =>
            {
                ((ComboBox)Dialogs.Find(form, "LanguageComboBox")).SelectedIndex = 1;
                Assert.Equal("Siguiente", Dialogs.Find(form, "NextButton").Text);
                Dialogs.Click(form, "HelpButton");
                // Closing through the close box must report Cancel and set the same error text
                // that CancelButton sets.
                form.Close();
            });
            StartInstall cancelled = new StartInstall();
            dialogs.Then<StartInstall>(form => Dialogs.Click(form, "CancelButton"));
            dialogs.Run(() =>
            {
                Assert.Equal(DialogResult.Cancel, keys.ShowDialog());
                Assert.Equal(DialogResult.Cancel, cancelled.ShowDialog());
            });

            // The selected language stays on the shared MultiLanguage data after the dialog
            // closes.
            Assert.Equal("1", keys.MultiLanguageData.CurrentLanguage);
            Assert.Equal("Setup cancelled by user", keys.ErrorMsg);
            Assert.Equal("Setup cancelled by user", cancelled.ErrorMsg);
            for (int i = 0; i < 50 && !File.Exists(pages); i++)
                System.Threading.Thread.Sleep(100);
            // With Spanish selected, help opens the "-ES" page.
            Assert.Contains("EZGinaHelp-ES.html", File.ReadAllText(pages));
        }

        [Fact]
        public void ClosingSetupMidwayAsksToAbort()
        {
            // The first abort prompt is answered No and the second Yes.
            Dialogs dialogs = new Dialogs().Answer(DialogResult.No).Answer(DialogResult.Yes);
            dialogs.Run(() =>
            {
                EvvoFen.EvvoFen setup = new EvvoFen.EvvoFen();
                // New arguments for each call, so a Cancel set by the first call cannot carry into
                // the second.
                FormClosingEventArgs keep = new FormClosingEventArgs(CloseReason.UserClosing, false);
                Private.Call(setup, "EvvoFen_FormClosing", setup, keep);
                Assert.True(keep.Cancel);
                FormClosingEventArgs abort = new FormClosingEventArgs(CloseReason.UserClosing, false);
                Private.Call(setup, "EvvoFen_FormClosing", setup, abort);
                Assert.False(abort.Cancel);
            });
            // Index 1 is the second prompt; both calls ask the same question.
            Assert.Equal("Setup has not completed. Abort installation?", dialogs.Messages[1]);
        }

        [Fact]
        public void PasswordBoxesOpenTheOnScreenKeyboard()
        {
            string typed = null;
            Dialogs dialogs = WindowsPassword(new Dialogs(), "win")
                .Then<EZGinaSettings>(settings =>
                {
                    // Enter and Leave are called directly, with the box as sender, as a focus
                    // change would call them.
                    Private.Call(settings, "PasswordTextBox_Enter", Dialogs.Find(settings, "Password2TextBox"), EventArgs.Empty);
                    ezKeyboard keyboard = Application.OpenForms.OfType<ezKeyboard>().Single();
                    // Clicking the keyboard's "z" key types into the box that opened the keyboard.
                    keyboard.Controls.OfType<Button>().First(b => b.Text == "z").PerformClick();
                    typed = Dialogs.Find(settings, "Password2TextBox").Text;
                    Private.Call(settings, "PasswordTextBox_Leave", Dialogs.Find(settings, "Password2TextBox"), EventArgs.Empty);
                    // Leave closes the keyboard, so no instance remains open.
                    Assert.Empty(Application.OpenForms.OfType<ezKeyboard>());
                    Dialogs.Click(settings, "ExitButton");
                });
            EZGinaSettings cancelled = null;
            dialogs.Run(() =>
            {
                cancelled = new EZGinaSettings { InstallMode = true };
                // Exit in install mode returns Cancel and sets ErrorMsg.
                Assert.Equal(DialogResult.Cancel, cancelled.ShowDialog());
            });
            Assert.Equal("z", typed);
            Assert.Equal("Setup cancelled by user", cancelled.ErrorMsg);
        }

        [Fact]
        public void FreshInstallRefusesTheKeyThatDoesNotVerifyAndEnds()
        {
            Dialogs dialogs = new Dialogs()
                .Then<StartInstall>(keys =>
                {
                    // With nothing installed, the trial button is enabled, and clicking it fills
                    // in the trial key.
                    Assert.True(Dialogs.Find(keys, "FreeTrailKeyButton").Enabled);
                    Dialogs.Click(keys, "FreeTrailKeyButton");
                    Assert.Equal(UtilitiesTests.TrialKey, Dialogs.Find(keys, "ActivationKeyTextBox").Text);
                    Dialogs.Click(keys, "NextButton");
                })
                .Answer(DialogResult.OK);
            dialogs.Run(RunProgram);

            // The key does not verify here, so setup shows the refusal, answered OK, and writes
            // neither registry data nor the module.
            Assert.Equal(new[] { "The key entered does not appear to be valid. Please contact customer support." }, dialogs.Messages);
            Assert.Null(Registry.LocalMachine.OpenSubKey(EZCryptoAPI.EZGinaRegistrySubkey));
            Assert.False(File.Exists("/EZGina7.dll"));
        }
    }
}
