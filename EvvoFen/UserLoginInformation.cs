/*
 * Collects a new Windows password, typed twice, in a modal dialog whose OK handler accepts it only
 * when both boxes match and are not empty. In install mode the caller reads the password back from
 * thePassword after DialogResult.OK. Otherwise the Load handler shows a third box for the
 * logon-module password, and OK first rewrites the user data stored under GinaInstaller, closing
 * only when that succeeds. Callers set IsInstallMode, GinaInstaller and MultiLanguageData before
 * ShowDialog, because Load reads them once.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Utilities;
using EZCrypto;

namespace EvvoFen
{
    /// <summary>
    /// Asks for the Windows password twice. In install mode it returns it in thePassword. Otherwise
    /// it also asks for the logon-module password (the passwords of hints 1, 3 and 5 joined), and
    /// stores the new Windows password as the last field of GinaInstaller's user data.
    /// </summary>
    public class UserLoginInformation : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.TextBox PasswordTextBox;
        private System.Windows.Forms.Label VerifyPasswordLabel;
        private System.Windows.Forms.TextBox VerifyPasswordTextBox;
        private System.Windows.Forms.Label EZGinaPasswordLabel;
        private System.Windows.Forms.TextBox EZGinaPasswordTextBox;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button ExitButton;

        /// <summary>
        /// Translation lookup keyed by control name or message id; a null or empty result means the
        /// built-in text stays.
        /// </summary>
        public MultiLanguage MultiLanguageData = new MultiLanguage();
        /// <summary>
        /// Set only after a successful OK, so it stays empty when the dialog is cancelled or closed
        /// by its close box.
        /// </summary>
        public string thePassword = "";
        public bool IsInstallMode = true;
        /// <summary>
        /// Name of the user whose stored data is read and rewritten; outside install mode it is
        /// also added to the window title.
        /// </summary>
        public string GinaInstaller = "";

        public UserLoginInformation()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.VerifyPasswordLabel = new System.Windows.Forms.Label();
            this.VerifyPasswordTextBox = new System.Windows.Forms.TextBox();
            this.EZGinaPasswordLabel = new System.Windows.Forms.Label();
            this.EZGinaPasswordTextBox = new System.Windows.Forms.TextBox();
            this.OkButton = new System.Windows.Forms.Button();
            this.ExitButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.PasswordLabel.Location = new System.Drawing.Point(12, 20);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(170, 22);
            this.PasswordLabel.Text = "Windows password:";
            this.PasswordTextBox.Location = new System.Drawing.Point(190, 18);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.PasswordChar = '*';
            this.PasswordTextBox.Size = new System.Drawing.Size(200, 22);
            this.VerifyPasswordLabel.Location = new System.Drawing.Point(12, 55);
            this.VerifyPasswordLabel.Name = "VerifyPasswordLabel";
            this.VerifyPasswordLabel.Size = new System.Drawing.Size(170, 22);
            this.VerifyPasswordLabel.Text = "Verify password:";
            this.VerifyPasswordTextBox.Location = new System.Drawing.Point(190, 53);
            this.VerifyPasswordTextBox.Name = "VerifyPasswordTextBox";
            this.VerifyPasswordTextBox.PasswordChar = '*';
            this.VerifyPasswordTextBox.Size = new System.Drawing.Size(200, 22);
            this.EZGinaPasswordLabel.Location = new System.Drawing.Point(12, 90);
            this.EZGinaPasswordLabel.Name = "EZGinaPasswordLabel";
            this.EZGinaPasswordLabel.Size = new System.Drawing.Size(170, 22);
            this.EZGinaPasswordLabel.Text = "EZGina password:";
            this.EZGinaPasswordTextBox.Location = new System.Drawing.Point(190, 88);
            this.EZGinaPasswordTextBox.Name = "EZGinaPasswordTextBox";
            this.EZGinaPasswordTextBox.PasswordChar = '*';
            this.EZGinaPasswordTextBox.Size = new System.Drawing.Size(200, 22);
            this.OkButton.Location = new System.Drawing.Point(190, 125);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(95, 30);
            this.OkButton.Text = "OK";
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            this.ExitButton.Location = new System.Drawing.Point(295, 125);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Size = new System.Drawing.Size(95, 30);
            this.ExitButton.Text = "Cancel";
            this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
            this.AcceptButton = this.OkButton;
            this.BackColor = System.Drawing.Color.Wheat;
            this.ClientSize = new System.Drawing.Size(404, 168);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.PasswordLabel, this.PasswordTextBox, this.VerifyPasswordLabel, this.VerifyPasswordTextBox,
            this.EZGinaPasswordLabel, this.EZGinaPasswordTextBox, this.OkButton, this.ExitButton});
            this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserLoginInformation";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Windows Password";
            this.Load += new System.EventHandler(this.UserLoginInformation_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Controls are translated by their Name, so renaming a control makes it lose its
        /// translation without any error.
        /// </summary>
        private void UserLoginInformation_Load(object sender, EventArgs e)
        {
            // Outside install mode the extra box is shown, and UpdateUserPassword uses its text as
            // the decryption key.
            EZGinaPasswordLabel.Visible = !IsInstallMode;
            EZGinaPasswordTextBox.Visible = !IsInstallMode;

            // A missing or empty translation keeps the designer text.
            foreach (Control control in new Control[] { this, PasswordLabel, VerifyPasswordLabel, EZGinaPasswordLabel })
            {
                string l = MultiLanguageData[control.Name];
                if (l != null && l != String.Empty)
                    control.Text = l;
            }

            // OK and Cancel are looked up by shared message ids rather than control names.
            string strText = MultiLanguageData["EZ_Message_OkText"];
            if (strText != null && strText != String.Empty)
                OkButton.Text = strText;
            strText = MultiLanguageData["EZ_Message_CancelText"];
            if (strText != null && strText != String.Empty)
                ExitButton.Text = strText;

            // Appended after the translation loop, so a translated title still ends with the user
            // name.
            if (!IsInstallMode)
                this.Text = this.Text + " - " + GinaInstaller;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            string strMessage = "";

            // The comparison is exact and case-sensitive: "win" against "wim" stops here, before
            // any stored data is touched.
            if (PasswordTextBox.Text == String.Empty || PasswordTextBox.Text != VerifyPasswordTextBox.Text)
            {
                strMessage = MultiLanguageData["EZ_Message_24"];
                if (strMessage == null || strMessage == String.Empty)
                    strMessage = "The password is empty or Password and Verify Password do not match.";
                EZMessageBox.ShowMessage(strMessage, "EZGena");
                return;
            }

            // Short-circuit evaluation: in install mode the stored data is never opened, so the
            // logon box may stay empty.
            if (!IsInstallMode && !UpdateUserPassword())
            {
                strMessage = MultiLanguageData["EZ_Message_25"];
                if (strMessage == null || strMessage == String.Empty)
                    strMessage = "The EZGina password is not valid.";
                EZMessageBox.ShowMessage(strMessage, "EZGena");
                return;
            }

            // Reached only after both checks, so a failed update leaves thePassword unchanged and
            // keeps the dialog open for another try.
            thePassword = PasswordTextBox.Text;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// The stored data is "hints\data", data being encrypted with the logon-module password:
        /// ticks, hints 1-5, passwords 1-5, domain and the Windows password, which is replaced.
        /// False when the password does not open it.
        /// </summary>
        private bool UpdateUserPassword()
        {
            string domain;
            // Needs exactly one backslash between the hints part and the data part; any other
            // count, including an empty read that splits into one element, returns false.
            string[] stored = EZCryptoAPI.ReadGenaUserData(GinaInstaller, out domain).Split('\\');
            if (stored.Length != 2)
                return false;

            RijndaelCrypto rijndael = new RijndaelCrypto();
            // The typed text itself becomes the key, so a wrong password is caught either by the
            // null check or by the field comparison below.
            byte[] key = EZCryptoAPI.StringToByte(EZGinaPasswordTextBox.Text);
            byte[] data = rijndael.Decrypt(EZCryptoAPI.Base64Decode(stored[1]), key);
            if (data == null)
                return false;

            // The limit of 13 keeps any backslash inside the last field, the Windows password.
            // Example: passwords ab, x1, cd, y2, ef sit at indices 6 to 10, so the check expects
            // "ab"+"cd"+"ef" = "abcdef".
            string[] fields = Encoding.Unicode.GetString(data).Split(new char[] { '\\' }, 13);
            if (fields.Length != 13 || fields[6] + fields[8] + fields[10] != EZGinaPasswordTextBox.Text)
                return false;

            // Only the Windows password changes; ticks, hints, passwords and domain are
            // re-encrypted unchanged, with the same key.
            fields[12] = PasswordTextBox.Text;
            data = rijndael.Encrypt(EZCryptoAPI.StringToUTF16ByteArray(String.Join("\\", fields)), key);
            // The hints part is written back untouched, so it still opens with whatever key it was
            // stored under.
            EZCryptoAPI.WriteGenaUserData(GinaInstaller, domain, stored[0] + "\\" + EZCryptoAPI.Base64Encode(data));
            return true;
        }

        private void ExitButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
