/*
 * Runs the setup form that collects a default language and an activation key, then hands the
 * results back through public fields once the form closes. On load it fills the language list from
 * MultiLanguageData, selects the current language and applies translated captions; picking another
 * language updates MultiLanguageData and applies the captions again. Next checks the key with
 * EZCryptoAPI and records the key, HMAC, trial flag, DialogResult and any ErrorMsg. Cancel and
 * closing the window record a cancel message unless DisableTrialButton is set, which must be
 * assigned before the form loads. The help button prepares the help pages on its first click and
 * opens them in a browser.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using System.Diagnostics; 
using EZCrypto;
using Utilities;

using System.IO;

namespace EvvoFen
{ 
    public partial class StartInstall : System.Windows.Forms.Form
    {
        /// <summary>
        /// The indexer looks up text by control name or message id; a null or empty result means
        /// the existing text stays.
        /// </summary>
        public MultiLanguage MultiLanguageData = new MultiLanguage();

        /// <summary>
        /// These four fields are the form's results, read by the caller after it closes.
        /// </summary>
        public string ActivationKey = "";
        public string ActivationHMAC = "";
        /// <summary>
        /// NextButton_Click overwrites this through the key check's out parameter.
        /// </summary>
        public bool IsTrialKey = true;
        public string ErrorMsg = "";

        /// <summary>
        /// Makes the help-file preparation run once per form instance.
        /// </summary>
        public bool bFirstHelpInvoke = true;

        /// <summary>
        /// Read only in the Load handler, so setting it after the form has loaded does not change
        /// the controls.
        /// </summary>
        public bool DisableTrialButton = false;
         
        public StartInstall()
        {
            InitializeComponent();
        }

        private void StartInstall_Load(object sender, EventArgs e)
        {
            // One flag locks both the trial button and the language choice.
            FreeTrailKeyButton.Enabled = !DisableTrialButton;
            LanguageComboBox.Enabled = !DisableTrialButton;
            
            LanguageListItem CurrentLanguageItem = null;
            ArrayList Languages = MultiLanguageData.GetLanguages();
            // If two items share the current code, the last one is selected.
            for (int i=0; i<Languages.Count; i++)
            {
                if (((LanguageListItem)Languages[i]).Language_Code == MultiLanguageData.CurrentLanguage)
                {
                    CurrentLanguageItem = (LanguageListItem)Languages[i];
                }

                LanguageComboBox.Items.Add(Languages[i]);
            }

            // Setting SelectedItem raises SelectedIndexChanged, which also applies the captions;
            // the call below covers the case where nothing matched.
            if (CurrentLanguageItem != null)
            {
                LanguageComboBox.SelectedItem = CurrentLanguageItem;
            }

            SetMultiLanguageText();
        }

        /// <summary>
        /// Each control's Name is its lookup key. A missing entry keeps whatever text the control
        /// already shows, so a language without an entry keeps the previous language's caption.
        /// </summary>
        public void SetMultiLanguageText()
        {
            string text = MultiLanguageData[this.Name];
            if (text != null && text != String.Empty)
            {
                this.Text = text;
            }

            text = MultiLanguageData[LanguageLabel.Name];
            if (text != null && text != String.Empty)
            {
                LanguageLabel.Text = text;
            }

            text = MultiLanguageData[ActivationKeyGroupBox.Name];
            if (text != null && text != String.Empty)
            {
                ActivationKeyGroupBox.Text = text;
            }

            text = MultiLanguageData[FreeTrailKeyButton.Name];
            if (text != null && text != String.Empty)
            {
                FreeTrailKeyButton.Text = text;
            }


            text = MultiLanguageData[CancelButton.Name];
            if (text != null && text != String.Empty)
            {
                CancelButton.Text = text;
            }

            text = MultiLanguageData[NextButton.Name];
            if (text != null && text != String.Empty)
            {
                NextButton.Text = text;
            }
          
        }

        /// <summary>
        /// With DisableTrialButton set, ErrorMsg is left as it is, and FormClosed leaves it
        /// unchanged too.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            if (!DisableTrialButton)
            {
                ErrorMsg = MultiLanguageData["EZ_Message_2"];
                if (ErrorMsg == null || ErrorMsg == String.Empty)
                {
                    ErrorMsg = "Setup cancelled by user";
                }
            }
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// DialogResult starts as OK and drops to Cancel only if the check fails. ErrorMsg is
        /// cleared so an older message does not linger.
        /// </summary>
        private void NextButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
             ErrorMsg = "";
            string EZGinaActivationHMAC = "";
            
            
            if (!EZCryptoAPI.CheckEZGinaActivationKey(ActivationKeyTextBox.Text, out EZGinaActivationHMAC, out IsTrialKey))
            {
                ErrorMsg = MultiLanguageData["EZ_Message_1"];
                if (ErrorMsg == null || ErrorMsg == String.Empty)
                {
                    ErrorMsg = "The key entered does not appear to be valid. Please contact customer support.";
                }
                DialogResult = DialogResult.Cancel;
            }

            // The key and HMAC are stored even when the check failed.
            ActivationKey = ActivationKeyTextBox.Text;
            ActivationHMAC = EZGinaActivationHMAC;
            this.Close();
        }

        private void LanguageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            LanguageListItem CurrentLanguageItem = (LanguageListItem)LanguageComboBox.SelectedItem;
            // SelectedItem is null when the selection is cleared.
            if (CurrentLanguageItem == null)
            {
                return;
            }

            MultiLanguageData.CurrentLanguage = CurrentLanguageItem.Language_Code;
            SetMultiLanguageText();
        }

        /// <summary>
        /// Covers closing by the title bar, which sets no message. After a failed Next, ErrorMsg is
        /// already filled, so the invalid-key text is kept.
        /// </summary>
        private void StartInstall_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!DisableTrialButton && DialogResult != DialogResult.OK && ErrorMsg == String.Empty)
            {
                ErrorMsg = MultiLanguageData["EZ_Message_2"];
                if (ErrorMsg == null || ErrorMsg == String.Empty)
                {
                    ErrorMsg = "Setup cancelled by user";
                }
            }
        }

        /// <summary>
        /// Only fills the text box; the key is checked when Next is pressed.
        /// </summary>
        private void FreeTrailKeyButton_Click(object sender, EventArgs e)
        {
            ActivationKeyTextBox.Text = "9C4B9110F91EF89281139FEE0C4859565CC14128&RVpHaW5hVHJpYWxLZXlARVotUHJpdmFjeS5uZXQ=&My8xMi8yMDEwIDQ6NDk6NDggUE0=&F9JxVYfmpw3Ql2jjr1EWkDnqASKciMJTxTMZKhw3vqBuRhJoxJmWurCMz0IB9M2zeLaqc8Y4ScX+10NUmaagteIHtpHlYM7a7AzVfdZA2S0w8dxIb78PR6tPTRBYVkgbHnmmS9M5t6IcRNUbCHmg6vnTvoKtsCjNSgryylK91Fg=";
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            string ProgramFilesPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);

            string encryptedarchive = ProgramFilesPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-EN.dat";
            string decryptedarchive = ProgramFilesPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-EN.html";

            // Only the English page is deleted before decrypting; both .dat files are decrypted
            // into .html pages beside them.
            if (bFirstHelpInvoke == true)
            {
                bFirstHelpInvoke = false;
                if (File.Exists(decryptedarchive))
                {
                    File.Delete(decryptedarchive);
                }

                RijndaelCrypto rCrypt = new RijndaelCrypto();
                rCrypt.DecryptFile(encryptedarchive, decryptedarchive, "HELP_ARCHIVE_KEY_PLACEHOLDER");

                encryptedarchive = ProgramFilesPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-ES.dat";
                decryptedarchive = ProgramFilesPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-ES.html";
                rCrypt.DecryptFile(encryptedarchive, decryptedarchive, "HELP_ARCHIVE_KEY_PLACEHOLDER");



                string toReplace = "images/";
                string newValue = "res://" + ProgramFilesPath + "\\ZenroLia.NET\\EZGina\\ezginahelp.dll/";
                newValue += "JPGS/";


                FileStream fs = null;
                try
                {
                    decryptedarchive = ProgramFilesPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-EN.html";
                    fs = new FileStream(decryptedarchive, FileMode.Open, FileAccess.ReadWrite);
                    Byte[] bContent = new Byte[fs.Length];
                    fs.Read(bContent, 0, bContent.Length);
                    string strContent = EZCryptoAPI.ByteToString(bContent);
                    strContent = strContent.Replace(toReplace, newValue);
                    // The content is rewritten in place from the start, and SetLength cuts off
                    // leftover bytes if the new bytes are shorter.
                    fs.Seek(0, SeekOrigin.Begin);
                    bContent = EZCryptoAPI.StringToByte(strContent);
                    fs.Write(bContent, 0, bContent.Length);
                    fs.SetLength(bContent.Length);
                    fs.Close();

                    decryptedarchive = ProgramFilesPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-ES.html";
                    fs = new FileStream(decryptedarchive, FileMode.Open, FileAccess.ReadWrite);
                    bContent = new Byte[fs.Length];
                    fs.Read(bContent, 0, bContent.Length);
                    strContent = EZCryptoAPI.ByteToString(bContent);
                    strContent = strContent.Replace(toReplace, newValue);
                    fs.Seek(0, SeekOrigin.Begin);
                    bContent = EZCryptoAPI.StringToByte(strContent);
                    fs.Write(bContent, 0, bContent.Length);
                    fs.SetLength(bContent.Length);

                }
                catch (Exception)
                {
 
                }

                // Any exception in the rewrite is swallowed and the page still opens. This closes
                // whichever stream was open last; closing an already closed stream does nothing.
                if (fs != null) 
                {
                    fs.Close();
                }
            }

            string page = ProgramFilesPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-EN.html";
            // Language code "1" opens the -ES page; every other code opens the English one.
            if (MultiLanguageData.CurrentLanguage == "1")
            {
                page = ProgramFilesPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-ES.html";
            }

            // Dispose frees only this Process object; the browser keeps running.
            Process browserProcess = new Process();
            browserProcess.StartInfo.FileName = "iexplore.exe";
            // The page is quoted, so a folder with spaces reaches the browser as one argument.
            browserProcess.StartInfo.Arguments = "\"" + page + "\"";
            browserProcess.EnableRaisingEvents = false;
            browserProcess.Start();
            browserProcess.Dispose();
        }
    }
}
