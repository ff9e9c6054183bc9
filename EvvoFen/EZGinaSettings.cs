/*
 * Shows a settings dialog with two modes, picked by the caller through InstallMode before the form
 * is shown. In install mode, Load first gets the Windows password from a login dialog. The user
 * then fills five hint and password rows, and Apply checks them and packs them into public string
 * fields that the caller reads after an OK close. Otherwise, Load lets in only the recorded
 * installer or a qualifying administrator, shrinks the form, and reads the stored language and
 * Ctrl-Alt-Del option. Apply then saves only the options marked as changed, or runs the uninstall
 * path when the uninstall box is checked. Load and the change handlers share the bLoadingSettings
 * flag, and the password boxes and the closing handler share one on-screen keyboard field.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using Microsoft.Win32;
using System.Security.Principal;

using Utilities;
using EZCrypto;

namespace EvvoFen
{
    /// <summary>
    /// Settings form for EZGina. In install mode it collects five hints and passwords and returns
    /// them in public fields. Otherwise it lets the installer or an administrator change language
    /// and Ctrl-Alt-Del, change the password, or uninstall.
    /// </summary>
    public class EZGinaSettings : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the language, Ctrl-Alt-Del, help and set-password controls.
        /// UninstallCheckBox_CheckedChanged enables or disables the whole group at once.
        /// </summary>
        private System.Windows.Forms.GroupBox SettingsGroupBox;
        /// <summary>
        /// Hidden at design time. Load shows it only outside install mode, in the top-left spot the
        /// picture box takes in install mode.
        /// </summary>
        private System.Windows.Forms.GroupBox RemoveGroupBox;
        private System.Windows.Forms.CheckBox UninstallCheckBox;
        private System.Windows.Forms.Button ApplyButton;
        private System.Windows.Forms.Button ExitButton;
        private System.Windows.Forms.ComboBox LanguageComboBox;
        private System.Windows.Forms.Label LanguageLabel;
        private System.Windows.Forms.GroupBox HintsGroupBox;
        /// <summary>
        /// Each of the five rows has a hint box, a password box and a verify box. Password boxes
        /// mask with '%' and verify boxes with '@'. Both kinds share the keyboard Enter and Leave
        /// handlers, and the hint boxes have neither.
        /// </summary>
        private System.Windows.Forms.TextBox VerifyPassword1TextBox;
        private System.Windows.Forms.TextBox Password1TextBox;
        private System.Windows.Forms.TextBox Hint1TextBox;
        private System.Windows.Forms.TextBox VerifyPassword3TextBox;
        private System.Windows.Forms.TextBox Password3TextBox;
        private System.Windows.Forms.TextBox Hint3TextBox;
        private System.Windows.Forms.TextBox VerifyPassword2TextBox;
        private System.Windows.Forms.TextBox Password2TextBox;
        private System.Windows.Forms.TextBox Hint2TextBox;
        private System.Windows.Forms.TextBox VerifyPassword5TextBox;
        private System.Windows.Forms.TextBox Password5TextBox;
        private System.Windows.Forms.TextBox Hint5TextBox;
        private System.Windows.Forms.TextBox VerifyPassword4TextBox;
        private System.Windows.Forms.TextBox Password4TextBox;
        private System.Windows.Forms.TextBox Hint4TextBox;
        /// <summary>
        /// Shares its location with RemoveGroupBox. Install mode shows this picture box, and normal
        /// mode hides it and shows the uninstall group.
        /// </summary>
        private System.Windows.Forms.PictureBox ZenroLiaNET;
        /// <summary>
        /// Its checked state is copied into ezGenaSASCtrlAltDelCheck by Apply. Outside install
        /// mode, Load sets it from the stored option.
        /// </summary>
        private System.Windows.Forms.CheckBox SASCtrlAltDelCheck;
        private Button HelpButton;
        private Button SetPasswordButton;
        /// <summary>
        /// Null whenever no on-screen keyboard is open.
        /// </summary>
        private ezKeyboard AntiKeyLogger = null;


        /// <summary>
        /// Nothing in InitializeComponent assigns this container, which is why Dispose checks it
        /// for null.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Every text lookup goes through this object's string indexer. A null or empty result
        /// makes the code keep the control's current text or an English default. Load sets
        /// CurrentLanguage from storage, the combo box sets it on each selection, and the same
        /// object is passed to the login dialogs.
        /// </summary>
        public MultiLanguage MultiLanguageData = new MultiLanguage();

        /// <summary>
        /// Filled by Apply in install mode and read after the form closes with OK.
        /// </summary>
        public string ezGenaUserData = "";
        /// <summary>
        /// Both come from splitting the Windows account name at its last backslash in Load. Apply
        /// may clear the domain for a local account.
        /// </summary>
        public string ezGenaUserName = "";
        public string ezGenaDomainName = "";

        /// <summary>
        /// Joined hints and concatenated passwords of rows 1, 3 and 5. Only a successful
        /// install-mode Apply sets them.
        /// </summary>
        public string ezGenaInitHints = "";
        public string ezGenaInitPassword = "";
        /// <summary>
        /// Starts true, like the checkbox's design-time state. Outside install mode, Load replaces
        /// it with the stored option.
        /// </summary>
        public bool ezGenaSASCtrlAltDelCheck = true;

        /// <summary>
        /// Must be set before the form loads, because Load, SetControlsLanguage and Apply all
        /// branch on it.
        /// </summary>
        public bool InstallMode = false;
        /// <summary>
        /// These flags are set only by user edits after Load. In normal mode, Apply writes an
        /// option to storage only when its flag is set.
        /// </summary>
        public bool bCtrlAltDelOptionChanged = false;
        public bool bLanguageOptionChanged = false;
        public bool bLoadingSettings = false;

        public bool bFirstHelpInvoke = true;

        /// <summary>
        /// Set only by ExitButton_Click, so it stays empty when the form closes any other way.
        /// </summary>
        public string ErrorMsg = "";
        public string CurrentStatus = "";

        /// <summary>
        /// Filled in Load from the login dialog in install mode. Apply appends it as the last field
        /// of ezGenaUserData.
        /// </summary>
        public string UserPassword = "";
        /// <summary>
        /// If this is left at WinNone, uninstall takes the non-XP path and passes false for Win7.
        /// </summary>
        public OSVersion CurrentOSVersion = OSVersion.WinNone;

        /// <summary>
        /// Builds the controls only. The layout for each mode and the stored settings are applied
        /// later in Load, so the caller can still set InstallMode and CurrentOSVersion before
        /// showing the form.
        /// </summary>
        public EZGinaSettings()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Releases the components container only when disposing is true, then lets the base form
        /// dispose its controls.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Password boxes open the on-screen keyboard on Enter and close it on Leave; hint boxes do
        /// not. Load decides whether the Set Password button and the uninstall group are shown.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EZGinaSettings));
            this.SettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.SetPasswordButton = new System.Windows.Forms.Button();
            this.HelpButton = new Button();
            this.SASCtrlAltDelCheck = new System.Windows.Forms.CheckBox();
            this.LanguageComboBox = new System.Windows.Forms.ComboBox();
            this.LanguageLabel = new System.Windows.Forms.Label();
            this.RemoveGroupBox = new System.Windows.Forms.GroupBox();
            this.UninstallCheckBox = new System.Windows.Forms.CheckBox();
            this.ApplyButton = new System.Windows.Forms.Button();
            this.ExitButton = new System.Windows.Forms.Button();
            this.HintsGroupBox = new System.Windows.Forms.GroupBox();
            this.VerifyPassword5TextBox = new System.Windows.Forms.TextBox();
            this.Password5TextBox = new System.Windows.Forms.TextBox();
            this.Hint5TextBox = new System.Windows.Forms.TextBox();
            this.VerifyPassword4TextBox = new System.Windows.Forms.TextBox();
            this.Password4TextBox = new System.Windows.Forms.TextBox();
            this.Hint4TextBox = new System.Windows.Forms.TextBox();
            this.VerifyPassword3TextBox = new System.Windows.Forms.TextBox();
            this.Password3TextBox = new System.Windows.Forms.TextBox();
            this.Hint3TextBox = new System.Windows.Forms.TextBox();
            this.VerifyPassword2TextBox = new System.Windows.Forms.TextBox();
            this.Password2TextBox = new System.Windows.Forms.TextBox();
            this.Hint2TextBox = new System.Windows.Forms.TextBox();
            this.VerifyPassword1TextBox = new System.Windows.Forms.TextBox();
            this.Password1TextBox = new System.Windows.Forms.TextBox();
            this.Hint1TextBox = new System.Windows.Forms.TextBox();
            this.ZenroLiaNET = new System.Windows.Forms.PictureBox();
            this.SettingsGroupBox.SuspendLayout();
            this.RemoveGroupBox.SuspendLayout();
            this.HintsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ZenroLiaNET)).BeginInit();
            this.SuspendLayout();
            this.SettingsGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.SetPasswordButton,
            this.HelpButton,
            this.SASCtrlAltDelCheck,
            this.LanguageComboBox,
            this.LanguageLabel});
            this.SettingsGroupBox.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.SettingsGroupBox.Location = new System.Drawing.Point(8, 95);
            this.SettingsGroupBox.Name = "SettingsGroupBox";
            this.SettingsGroupBox.Size = new System.Drawing.Size(523, 73);
            this.SettingsGroupBox.TabIndex = 0;
            this.SettingsGroupBox.TabStop = false;
            this.SettingsGroupBox.Text = "Settings";
            this.SetPasswordButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.SetPasswordButton.Location = new System.Drawing.Point(306, 17);
            this.SetPasswordButton.Name = "SetPasswordButton";
            this.SetPasswordButton.Size = new System.Drawing.Size(163, 26);
            this.SetPasswordButton.TabIndex = 10;
            this.SetPasswordButton.Text = "Change user password";
            this.SetPasswordButton.UseVisualStyleBackColor = true;
            this.SetPasswordButton.Visible = false;
            this.SetPasswordButton.Click += new System.EventHandler(SetPasswordButton_Click);
            this.HelpButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("HelpButton.BackgroundImage")));
            this.HelpButton.BackgroundImageLayout = ImageLayout.Stretch;
            this.HelpButton.Cursor = Cursors.Hand;
            this.HelpButton.Location = new System.Drawing.Point(475, 12);
            this.HelpButton.Name = "HelpButton";
            this.HelpButton.Size = new System.Drawing.Size(44, 41);
            this.HelpButton.TabIndex = 9;
            this.HelpButton.UseVisualStyleBackColor = true;
            this.HelpButton.Click += new EventHandler(HelpButton_Click);
            this.SASCtrlAltDelCheck.AutoSize = true;
            this.SASCtrlAltDelCheck.Checked = true;
            this.SASCtrlAltDelCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SASCtrlAltDelCheck.Location = new System.Drawing.Point(10, 46);
            this.SASCtrlAltDelCheck.Name = "SASCtrlAltDelCheck";
            this.SASCtrlAltDelCheck.Size = new System.Drawing.Size(466, 22);
            this.SASCtrlAltDelCheck.TabIndex = 7;
            this.SASCtrlAltDelCheck.Text = "Users must enter Ctrl-Alt-Del to access logon dialog (most secured)";
            this.SASCtrlAltDelCheck.UseVisualStyleBackColor = true;
            this.SASCtrlAltDelCheck.CheckedChanged += new System.EventHandler(this.SASCtrlAltDelCheck_CheckedChanged);
            this.LanguageComboBox.BackColor = System.Drawing.Color.Snow;
            this.LanguageComboBox.FormattingEnabled = true;
            this.LanguageComboBox.Location = new System.Drawing.Point(96, 17);
            this.LanguageComboBox.Name = "LanguageComboBox";
            this.LanguageComboBox.Size = new System.Drawing.Size(204, 26);
            this.LanguageComboBox.TabIndex = 6;
            this.LanguageComboBox.SelectedIndexChanged += new System.EventHandler(this.LanguageComboBox_SelectedIndexChanged);
            this.LanguageLabel.Location = new System.Drawing.Point(14, 19);
            this.LanguageLabel.Name = "LanguageLabel";
            this.LanguageLabel.Size = new System.Drawing.Size(86, 20);
            this.LanguageLabel.TabIndex = 5;
            this.LanguageLabel.Text = "Language:";
            this.LanguageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.RemoveGroupBox.BackgroundImageLayout = ImageLayout.Stretch;
            this.RemoveGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.UninstallCheckBox});
            this.RemoveGroupBox.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.RemoveGroupBox.Location = new System.Drawing.Point(8, 12);
            this.RemoveGroupBox.Name = "RemoveGroupBox";
            this.RemoveGroupBox.Size = new System.Drawing.Size(419, 79);
            this.RemoveGroupBox.TabIndex = 1;
            this.RemoveGroupBox.TabStop = false;
            this.RemoveGroupBox.Text = "Uninstall EZGina";
            this.RemoveGroupBox.Visible = false;
            this.UninstallCheckBox.Location = new System.Drawing.Point(20, 30);
            this.UninstallCheckBox.Name = "UninstallCheckBox";
            this.UninstallCheckBox.Size = new System.Drawing.Size(383, 30);
            this.UninstallCheckBox.TabIndex = 0;
            this.UninstallCheckBox.Text = "Remove ZenroLia Gina from your system";
            this.UninstallCheckBox.UseVisualStyleBackColor = true;
            this.UninstallCheckBox.CheckedChanged += new System.EventHandler(this.UninstallCheckBox_CheckedChanged);
            this.ApplyButton.Location = new System.Drawing.Point(438, 17);
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Size = new System.Drawing.Size(93, 31);
            this.ApplyButton.TabIndex = 2;
            this.ApplyButton.Text = "Apply";
            this.ApplyButton.UseVisualStyleBackColor = true;
            this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
            this.ExitButton.Location = new System.Drawing.Point(438, 54);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Size = new System.Drawing.Size(93, 31);
            this.ExitButton.TabIndex = 3;
            this.ExitButton.Text = "Exit";
            this.ExitButton.UseVisualStyleBackColor = true;
            this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
            this.HintsGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.VerifyPassword5TextBox,
            this.Password5TextBox,
            this.Hint5TextBox,
            this.VerifyPassword4TextBox,
            this.Password4TextBox,
            this.Hint4TextBox,
            this.VerifyPassword3TextBox,
            this.Password3TextBox,
            this.Hint3TextBox,
            this.VerifyPassword2TextBox,
            this.Password2TextBox,
            this.Hint2TextBox,
            this.VerifyPassword1TextBox,
            this.Password1TextBox,
            this.Hint1TextBox});
            this.HintsGroupBox.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.HintsGroupBox.Location = new System.Drawing.Point(8, 178);
            this.HintsGroupBox.Name = "HintsGroupBox";
            this.HintsGroupBox.Size = new System.Drawing.Size(523, 185);
            this.HintsGroupBox.TabIndex = 5;
            this.HintsGroupBox.TabStop = false;
            this.HintsGroupBox.Text = "           Hint                    Password              Verify Password";
            this.VerifyPassword5TextBox.BackColor = System.Drawing.Color.Snow;
            this.VerifyPassword5TextBox.Location = new System.Drawing.Point(335, 149);
            this.VerifyPassword5TextBox.Name = "VerifyPassword5TextBox";
            this.VerifyPassword5TextBox.PasswordChar = '@';
            this.VerifyPassword5TextBox.Size = new System.Drawing.Size(180, 27);
            this.VerifyPassword5TextBox.TabIndex = 23;
            this.VerifyPassword5TextBox.Leave += new System.EventHandler(this.PasswordTextBox_Leave);
            this.VerifyPassword5TextBox.Enter += new System.EventHandler(this.PasswordTextBox_Enter);
            this.Password5TextBox.BackColor = System.Drawing.Color.Snow;
            this.Password5TextBox.Location = new System.Drawing.Point(150, 150);
            this.Password5TextBox.Name = "Password5TextBox";
            this.Password5TextBox.PasswordChar = '%';
            this.Password5TextBox.Size = new System.Drawing.Size(180, 27);
            this.Password5TextBox.TabIndex = 22;
            this.Password5TextBox.Leave += new System.EventHandler(this.PasswordTextBox_Leave);
            this.Password5TextBox.Enter += new System.EventHandler(this.PasswordTextBox_Enter);
            this.Hint5TextBox.BackColor = System.Drawing.Color.Snow;
            this.Hint5TextBox.Location = new System.Drawing.Point(8, 150);
            this.Hint5TextBox.Name = "Hint5TextBox";
            this.Hint5TextBox.Size = new System.Drawing.Size(136, 27);
            this.Hint5TextBox.TabIndex = 21;
            this.VerifyPassword4TextBox.BackColor = System.Drawing.Color.Snow;
            this.VerifyPassword4TextBox.Location = new System.Drawing.Point(335, 117);
            this.VerifyPassword4TextBox.Name = "VerifyPassword4TextBox";
            this.VerifyPassword4TextBox.PasswordChar = '@';
            this.VerifyPassword4TextBox.Size = new System.Drawing.Size(180, 27);
            this.VerifyPassword4TextBox.TabIndex = 20;
            this.VerifyPassword4TextBox.Leave += new System.EventHandler(this.PasswordTextBox_Leave);
            this.VerifyPassword4TextBox.Enter += new System.EventHandler(this.PasswordTextBox_Enter);
            this.Password4TextBox.BackColor = System.Drawing.Color.Snow;
            this.Password4TextBox.Location = new System.Drawing.Point(150, 118);
            this.Password4TextBox.Name = "Password4TextBox";
            this.Password4TextBox.PasswordChar = '%';
            this.Password4TextBox.Size = new System.Drawing.Size(180, 27);
            this.Password4TextBox.TabIndex = 19;
            this.Password4TextBox.Leave += new System.EventHandler(this.PasswordTextBox_Leave);
            this.Password4TextBox.Enter += new System.EventHandler(this.PasswordTextBox_Enter);
            this.Hint4TextBox.BackColor = System.Drawing.Color.Snow;
            this.Hint4TextBox.Location = new System.Drawing.Point(8, 118);
            this.Hint4TextBox.Name = "Hint4TextBox";
            this.Hint4TextBox.Size = new System.Drawing.Size(136, 27);
            this.Hint4TextBox.TabIndex = 18;
            this.VerifyPassword3TextBox.BackColor = System.Drawing.Color.Snow;
            this.VerifyPassword3TextBox.Location = new System.Drawing.Point(335, 85);
            this.VerifyPassword3TextBox.Name = "VerifyPassword3TextBox";
            this.VerifyPassword3TextBox.PasswordChar = '@';
            this.VerifyPassword3TextBox.Size = new System.Drawing.Size(180, 27);
            this.VerifyPassword3TextBox.TabIndex = 17;
            this.VerifyPassword3TextBox.Leave += new System.EventHandler(this.PasswordTextBox_Leave);
            this.VerifyPassword3TextBox.Enter += new System.EventHandler(this.PasswordTextBox_Enter);
            this.Password3TextBox.BackColor = System.Drawing.Color.Snow;
            this.Password3TextBox.Location = new System.Drawing.Point(150, 86);
            this.Password3TextBox.Name = "Password3TextBox";
            this.Password3TextBox.PasswordChar = '%';
            this.Password3TextBox.Size = new System.Drawing.Size(180, 27);
            this.Password3TextBox.TabIndex = 16;
            this.Password3TextBox.Leave += new System.EventHandler(this.PasswordTextBox_Leave);
            this.Password3TextBox.Enter += new System.EventHandler(this.PasswordTextBox_Enter);
            this.Hint3TextBox.BackColor = System.Drawing.Color.Snow;
            this.Hint3TextBox.Location = new System.Drawing.Point(8, 86);
            this.Hint3TextBox.Name = "Hint3TextBox";
            this.Hint3TextBox.Size = new System.Drawing.Size(136, 27);
            this.Hint3TextBox.TabIndex = 15;
            this.VerifyPassword2TextBox.BackColor = System.Drawing.Color.Snow;
            this.VerifyPassword2TextBox.Location = new System.Drawing.Point(335, 53);
            this.VerifyPassword2TextBox.Name = "VerifyPassword2TextBox";
            this.VerifyPassword2TextBox.PasswordChar = '@';
            this.VerifyPassword2TextBox.Size = new System.Drawing.Size(180, 27);
            this.VerifyPassword2TextBox.TabIndex = 14;
            this.VerifyPassword2TextBox.Leave += new System.EventHandler(this.PasswordTextBox_Leave);
            this.VerifyPassword2TextBox.Enter += new System.EventHandler(this.PasswordTextBox_Enter);
            this.Password2TextBox.BackColor = System.Drawing.Color.Snow;
            this.Password2TextBox.Location = new System.Drawing.Point(150, 54);
            this.Password2TextBox.Name = "Password2TextBox";
            this.Password2TextBox.PasswordChar = '%';
            this.Password2TextBox.Size = new System.Drawing.Size(180, 27);
            this.Password2TextBox.TabIndex = 13;
            this.Password2TextBox.Leave += new System.EventHandler(this.PasswordTextBox_Leave);
            this.Password2TextBox.Enter += new System.EventHandler(this.PasswordTextBox_Enter);
            this.Hint2TextBox.BackColor = System.Drawing.Color.Snow;
            this.Hint2TextBox.Location = new System.Drawing.Point(8, 54);
            this.Hint2TextBox.Name = "Hint2TextBox";
            this.Hint2TextBox.Size = new System.Drawing.Size(136, 27);
            this.Hint2TextBox.TabIndex = 12;
            this.VerifyPassword1TextBox.BackColor = System.Drawing.Color.Snow;
            this.VerifyPassword1TextBox.Location = new System.Drawing.Point(334, 21);
            this.VerifyPassword1TextBox.Name = "VerifyPassword1TextBox";
            this.VerifyPassword1TextBox.PasswordChar = '@';
            this.VerifyPassword1TextBox.Size = new System.Drawing.Size(180, 27);
            this.VerifyPassword1TextBox.TabIndex = 11;
            this.VerifyPassword1TextBox.Leave += new System.EventHandler(this.PasswordTextBox_Leave);
            this.VerifyPassword1TextBox.Enter += new System.EventHandler(this.PasswordTextBox_Enter);
            this.Password1TextBox.BackColor = System.Drawing.Color.Snow;
            this.Password1TextBox.Location = new System.Drawing.Point(149, 22);
            this.Password1TextBox.Name = "Password1TextBox";
            this.Password1TextBox.PasswordChar = '%';
            this.Password1TextBox.Size = new System.Drawing.Size(180, 27);
            this.Password1TextBox.TabIndex = 10;
            this.Password1TextBox.Leave += new System.EventHandler(this.PasswordTextBox_Leave);
            this.Password1TextBox.Enter += new System.EventHandler(this.PasswordTextBox_Enter);
            this.Hint1TextBox.BackColor = System.Drawing.Color.Snow;
            this.Hint1TextBox.Location = new System.Drawing.Point(7, 22);
            this.Hint1TextBox.Name = "Hint1TextBox";
            this.Hint1TextBox.Size = new System.Drawing.Size(136, 27);
            this.Hint1TextBox.TabIndex = 9;
            this.ZenroLiaNET.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("ZenroLiaNET.BackgroundImage")));
            this.ZenroLiaNET.BackgroundImageLayout = ImageLayout.Stretch;
            this.ZenroLiaNET.Location = new System.Drawing.Point(8, 12);
            this.ZenroLiaNET.Name = "ZenroLiaNET";
            this.ZenroLiaNET.Size = new System.Drawing.Size(424, 79);
            this.ZenroLiaNET.TabIndex = 6;
            this.ZenroLiaNET.TabStop = false;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Wheat;
            this.ClientSize = new System.Drawing.Size(538, 368);
            this.Controls.Add(this.ZenroLiaNET);
            this.Controls.Add(this.HintsGroupBox);
            this.Controls.Add(this.ExitButton);
            this.Controls.Add(this.ApplyButton);
            this.Controls.Add(this.RemoveGroupBox);
            this.Controls.Add(this.SettingsGroupBox);
            this.MaximumSize = new System.Drawing.Size(546, 533);
            this.Name = "EZGinaSettings";
            this.Text = "EZGina Settings";
            this.Load += new System.EventHandler(this.EZGinaSettings_Load);
            this.FormClosing += new FormClosingEventHandler(this.EZGinaSettings_FormClosing);
            this.SettingsGroupBox.ResumeLayout(false);
            this.SettingsGroupBox.PerformLayout();
            this.RemoveGroupBox.ResumeLayout(false);
            this.HintsGroupBox.ResumeLayout(false);
            this.HintsGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ZenroLiaNET)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Runs when the form first loads. It splits the account name, then either collects the
        /// Windows password (install mode) or checks access and loads the stored options. Last, it
        /// fills the language list and relabels the controls.
        /// </summary>
        private void EZGinaSettings_Load(object sender, System.EventArgs e)
        {
            // While this flag is set, the language and Ctrl-Alt-Del change handlers do not mark
            // changes or enable Apply. This lets Load set those controls from stored values
            // without the form counting them as user edits.
            bLoadingSettings = true;
            // CurrentLanguageItem ends as the last list item whose code equals the current
            // language, or null if none matches.
            LanguageListItem LanguageItem = null;
            LanguageListItem CurrentLanguageItem = null;

            ArrayList LanguageItems = MultiLanguageData.GetLanguages();

            // For "CORP\ann", LastIndexOf returns 4, so the domain is "CORP" and Substring(5)
            // gives "ann".
            string strUserName = WindowsIdentity.GetCurrent().Name;
            int nameIndex = strUserName.LastIndexOf("\\");
            if (nameIndex >= 0)
            {
                ezGenaDomainName = strUserName.Substring(0, nameIndex);
            }
            // A name with no domain part (as under Mono) is the user name itself.
            ezGenaUserName = strUserName.Substring(nameIndex + 1);
          
            // Adds "for: " and the full account name to the design-time title. SetControlsLanguage
            // later replaces or extends this title.
            this.Text = this.Text + "for: " + strUserName;

            if (InstallMode)
            {
                SetPasswordButton.Visible = false;
                // Setting minimum and maximum to the current size stops the user resizing the
                // install-mode form.
                this.MinimumSize = this.Size;
                this.MaximumSize = this.Size;

                // In install mode the Windows password is collected before the form appears. It
                // becomes the last field of the user data.
                UserLoginInformation LoginInformation = new UserLoginInformation();
                LoginInformation.MultiLanguageData = MultiLanguageData;
               
                // ShowDialog is modal, so Load waits here and UserPassword holds the dialog's
                // result before this form appears.
                LoginInformation.ShowDialog();
                UserPassword = LoginInformation.thePassword;

                ZenroLiaNET.Visible = true;
                RemoveGroupBox.Visible = false;
            }
            else
            {
                // Stays disabled until a change handler or the uninstall box enables it, so Apply
                // has something to act on when clicked.
                ApplyButton.Enabled = false;
               
                // The stored language is loaded before the combo box is filled, so the loop below
                // can select the matching item.
                MultiLanguageData.CurrentLanguage = EZCryptoAPI.GetEZGinaLanguage();

                bool IsInstaller = WindowsIdentity.GetCurrent().Name.ToUpper() == EZCryptoAPI.GetEZGenaInstaller().ToUpper();
                if (IsInstaller)
                {
                    SetPasswordButton.Visible = true;
                }

                // The principal policy must be set before Thread.CurrentPrincipal is read. Without
                // it, the cast to WindowsPrincipal on the next line fails.
                AppDomain MyDomain = Thread.GetDomain();
                MyDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                WindowsPrincipal MyPrincipal = (WindowsPrincipal)Thread.CurrentPrincipal;
                bool isAdmin = MyPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
                // Being in the Administrators role is not enough on its own. The uppercased
                // account name must also contain "\ADMINISTRATOR" or "\ADMINISTRADOR" as a
                // substring. The installer account passes whatever its role.
                IsInstaller |= isAdmin && (MyPrincipal.Identity.Name.ToUpper().IndexOf("\\ADMINISTRATOR") >= 0 || MyPrincipal.Identity.Name.ToUpper().IndexOf("\\ADMINISTRADOR") >= 0);

                if (!IsInstaller)
                {
                    // Reuses strUserName for the message text. The title was already built from
                    // the account name above.
                    strUserName = MultiLanguageData["WindowsPrincipal"];
                    if (strUserName == null || strUserName == string.Empty)
                        strUserName = "Only the installer user or 'Administrator' can access EZGina configuration.";

                    EZMessageBox.ShowMessage(strUserName, "EZSettings");
                    // Closing from inside Load with Cancel means a user who is neither the
                    // installer nor an administrator never sees the form.
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    return;
                }
                
                // Normal mode puts the uninstall group where the picture box was and hides the
                // five hint rows, which only install mode uses.
                ZenroLiaNET.Visible = false;
                RemoveGroupBox.Visible = true;
                HintsGroupBox.Visible = false;
                // 546x206 leaves room for only the uninstall and settings groups. Setting minimum
                // and maximum to this size locks it.
                this.Size = new System.Drawing.Size(546, 206);
                this.MinimumSize = this.Size;
                this.MaximumSize = this.Size;
                // The stored option goes into the field first and is then copied to the checkbox.
                // The CheckedChanged event this raises is ignored under the load guard.
                ezGenaSASCtrlAltDelCheck = EZCryptoAPI.GetEZGinaCtrlAltDelOption();
                SASCtrlAltDelCheck.Checked = ezGenaSASCtrlAltDelCheck;
            }

            // Every language is added to the combo box. In install mode, CurrentLanguage was not
            // read from storage above, so it keeps whatever value the caller or MultiLanguage gave
            // it.
            for (int i = 0; i < LanguageItems.Count; i++)
            {
                LanguageItem = ((LanguageListItem)LanguageItems[i]);
                LanguageComboBox.Items.Add(LanguageItem);
                if (LanguageItem.Language_Code == MultiLanguageData.CurrentLanguage)
                    CurrentLanguageItem = LanguageItem;
            }

			// Setting SelectedItem raises SelectedIndexChanged, which relabels the controls under
			// the load guard. If no item matches the stored code, nothing is selected and the
			// default labels stay.
			if (CurrentLanguageItem != null)
			    LanguageComboBox.SelectedItem = CurrentLanguageItem;


            // Called even when no item was selected and the change handler never ran, so the title
            // still gets the account suffix and the Exit or Cancel text is set.
            SetControlsLanguage();

            // Cleared last, so later user edits to the language and Ctrl-Alt-Del controls are
            // tracked.
            bLoadingSettings = false;
        }

        /// <summary>
        /// Applies the current language's text to each labelled control. A control whose lookup is
        /// null or empty keeps its current text, so after a language switch it may still show the
        /// earlier language's text. It is called from Load and on each language change.
        /// </summary>
        public void SetControlsLanguage()
        {
            string strLanguageString = MultiLanguageData["SettingsGroupBox"];
            if (strLanguageString != null && strLanguageString != String.Empty)
            {
                this.SettingsGroupBox.Text = strLanguageString;
                // The title is rebuilt from the translated group title plus the account. With
                // domain "CORP" and user "ann" the suffix is " - CORP\ann", and with an empty
                // domain it is " - \ann".
                this.Text = "EZGena " + strLanguageString + " - " + ezGenaDomainName + "\\" + ezGenaUserName;
            }
            // The account is added to the title once, not again on each later call.
            else if (!this.Text.EndsWith(" - " + ezGenaDomainName + "\\" + ezGenaUserName))
            {
                this.Text = this.Text + " - " + ezGenaDomainName + "\\" + ezGenaUserName;
            }
            
            strLanguageString = MultiLanguageData["RemoveGroupBox"];
            if (strLanguageString != null && strLanguageString != String.Empty)
                this.RemoveGroupBox.Text = strLanguageString;

            strLanguageString = MultiLanguageData["UninstallCheckBox"];
            if (strLanguageString != null && strLanguageString != String.Empty)
                this.UninstallCheckBox.Text = strLanguageString;

            strLanguageString = MultiLanguageData["ApplyButton"];
            if (strLanguageString != null && strLanguageString != String.Empty)
                this.ApplyButton.Text = strLanguageString;

            strLanguageString = MultiLanguageData["SetPasswordButton"];
            if (strLanguageString != null && strLanguageString != String.Empty)
                this.SetPasswordButton.Text = strLanguageString;

            // In install mode this button aborts setup, so it reads Cancel instead of Exit.
            if (InstallMode)
            {
                strLanguageString = MultiLanguageData["EZ_Message_CancelText"];
                if (strLanguageString == null || strLanguageString == string.Empty)
                    strLanguageString = "Cancel";
            }
            else
            {
                strLanguageString = MultiLanguageData["ExitButton"];
                if (strLanguageString == null || strLanguageString == string.Empty)
                    strLanguageString = "Exit";
            }
            this.ExitButton.Text = strLanguageString;
            
            strLanguageString = MultiLanguageData["LanguageLabel"];
            if (strLanguageString != null && strLanguageString != String.Empty)
                this.LanguageLabel.Text = strLanguageString;

            strLanguageString = MultiLanguageData["SASCtrlAltDelCheck"];
            if (strLanguageString != null && strLanguageString != string.Empty)
                this.SASCtrlAltDelCheck.Text = strLanguageString;

            strLanguageString = MultiLanguageData["HintsGroupBox"];
            if (strLanguageString != null && strLanguageString != string.Empty)
                this.HintsGroupBox.Text = strLanguageString;
        }

        /// <summary>
        /// The cast works because Load adds only LanguageListItem objects to the combo box.
        /// </summary>
        private void LanguageComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            LanguageListItem SelectedLanguage = (LanguageListItem)this.LanguageComboBox.SelectedItem;
            MultiLanguageData.CurrentLanguage = SelectedLanguage.Language_Code;
            // The language always changes at once for the labels, but it is only marked for saving
            // when the user picked it.
            if (!bLoadingSettings)
            {
                bLanguageOptionChanged = true;
                ApplyButton.Enabled = true;
            }
            // Relabels right away, whether the change came from the user or from Load.
            SetControlsLanguage();
        }

        private void HelpPictureBox_MouseEnter(object sender, System.EventArgs e)
        {
        }

        private void HelpPictureBox_MouseLeave(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Does one of three things. It uninstalls when the uninstall box is checked. In install
        /// mode it checks the five rows and builds the output fields. Otherwise it saves the
        /// changed options. A failed check or a No answer returns with the form still open.
        /// </summary>
        private void ApplyButton_Click(object sender, System.EventArgs e)
        {
            string strLabelMessage = "";

            if (UninstallCheckBox.Checked)
            {
                // Button captions are replaced only when a translation exists; otherwise the
                // dialog keeps its own texts.
                EZMessageBox YesNoDialog = new EZMessageBox();
                strLabelMessage = MultiLanguageData["EZ_Message_YesText"];
                if (strLabelMessage != null && strLabelMessage != string.Empty)
                    YesNoDialog.YesText = strLabelMessage;

                strLabelMessage = MultiLanguageData["EZ_Message_NoText"];
                if (strLabelMessage != null && strLabelMessage != string.Empty)
                    YesNoDialog.NoText = strLabelMessage;

                strLabelMessage = MultiLanguageData["EZ_Message_17"];
                if (strLabelMessage == null || strLabelMessage == string.Empty)
                    strLabelMessage = "Do you really want to remove EZGina from your system?";

                YesNoDialog.AppLabelText = "EZGina";
                YesNoDialog.Message = strLabelMessage;
                YesNoDialog.MessageMode = MyMessageMode.mode_yesno;

                DialogResult Result = YesNoDialog.ShowDialog();
				// Only an explicit Yes goes on to uninstall. No, or closing the dialog, stops the
				// removal.
				if (Result != DialogResult.Yes)
					return;

                // The registry removal runs first. The NT flag comes from CurrentOSVersion.
                EZGinaRegistryHelper.UnInstallEZGina(CurrentOSVersion == OSVersion.Win7);

                if (CurrentOSVersion == OSVersion.WinXP)
                    EZCryptoAPI.UpdateEZGinaLogonWallPaper(false);

                // The desktop shortcut is removed before the try block, so an error here is not
                // caught by the handler below.
                string DesktopFolderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                if (System.IO.File.Exists(DesktopFolderPath + "\\EZGina.LNK"))
                    System.IO.File.Delete(DesktopFolderPath + "\\EZGina.LNK");

                try
                {
                    // GetTempPath ends with a separator, so the file name is appended directly.
                    string TempFolderPath = System.IO.Path.GetTempPath();
                    // The uninstaller is copied from a fixed path under Program Files into the
                    // temp folder and run from that copy.
                    string EZGinaFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    EZGinaFilePath = EZGinaFilePath + "\\ZenroLia.NET\\EZGina\\UninstallEZGina.exe";

                    // File.Copy without overwrite throws if the target exists, so any earlier copy
                    // is deleted first.
                    if (System.IO.File.Exists(TempFolderPath + "UninstallEZGina.exe"))
                        System.IO.File.Delete(TempFolderPath + "UninstallEZGina.exe");

                    System.IO.File.Copy(EZGinaFilePath, TempFolderPath + "UninstallEZGina.exe");

                    if (CurrentOSVersion == OSVersion.WinXP)
                    {
                        string RegRunPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
                        // Passing true opens the key for writing. If the Run key is missing,
                        // OpenSubKey returns null, the SetValue call below throws, and the catch
                        // reports the error.
                        RegistryKey RegKey = Registry.CurrentUser.OpenSubKey(RegRunPath, true);
                        // On XP the temp copy is registered under the current user's Run key, with
                        // the language code as its argument, so it runs at the next logon.
                        RegKey.SetValue("UninstallEZGina.exe", "\"" + TempFolderPath + "\\UninstallEZGina.exe\" " + MultiLanguageData.CurrentLanguage);
                        
                        strLabelMessage = MultiLanguageData["EZ_Message_18"];
                        if (strLabelMessage == null || strLabelMessage == string.Empty)
                            strLabelMessage = "EZGena was removed successfully. You must re-start your system. Will you like to restart now?";

                        // The restart question comes after the Run entry is written, so answering
                        // No still leaves the uninstaller set for the next logon.
                        if (EZMessageBox.ShowMessage(strLabelMessage, "EZGena", MyMessageMode.mode_yesno) == DialogResult.Yes)
                        {
                            // This restarts at once (-t 0) and forces running applications to
                            // close (-f).
                            System.Diagnostics.Process.Start("shutdown", "-r -f -t 0");
                        }

                        if (RegKey != null)
                        {
                            RegKey.Close();
                        }
                    }
                    else
                    {
                        // On other systems the temp copy runs right away, with the language code
                        // as its argument and no console window.
                        System.Diagnostics.Process uninstallProcess = new System.Diagnostics.Process();
                        uninstallProcess.StartInfo.FileName = TempFolderPath + "UninstallEZGina.exe";
                        uninstallProcess.StartInfo.Arguments = MultiLanguageData.CurrentLanguage;
                        uninstallProcess.StartInfo.CreateNoWindow = true;
                        // Start returns without waiting, so the form closes below while the
                        // uninstaller may still be running.
                        uninstallProcess.Start();
                    }
                }
                catch (Exception err)
                {
                    // The entries are gone already: the user is told that the uninstaller did not run.
                    EZMessageBox.ShowMessage("ERROR starting UninstallEZGina.exe: " + err.Message, "EZGena");
                }

                // Reached after a Yes answer whether or not the uninstaller started. No
                // DialogResult is set here, so a caller using ShowDialog sees Cancel.
                this.Close();
            }
            else
            {
                // Read in both modes. In install mode the caller takes the value from this public
                // field after an OK close.
                ezGenaSASCtrlAltDelCheck = this.SASCtrlAltDelCheck.Checked;

                if (InstallMode)
                {
                    // HintsArrayList holds the hints accepted so far for the uniqueness test. The
                    // two arrays hold hints and passwords by row, where index 0 is row 1.
                    ArrayList HintsArrayList = new ArrayList();
                    string[] HintsArray = new string[5];
                    string[] PasswordsArray = new string[5];

                    // Both templates contain %1, and each failure path swaps in its row number.
                    // For example, a mismatch in row 3 shows "Hint 3 is empty or Password and
                    // Verify Password do not match."
                    strLabelMessage = MultiLanguageData["EZ_Message_19"];
                    if (strLabelMessage == null || strLabelMessage == string.Empty)
                        strLabelMessage = "Hint %1 is empty or Password and Verify Password do not match.";

                    string strLabelMessage2 = MultiLanguageData["EZ_Message_20"];
                    if (strLabelMessage2 == null || strLabelMessage2 == string.Empty)
                        strLabelMessage2 = "Hint %1 already exists. Hints must be unique.";

                    // Row 1 needs a non-empty hint, a non-empty password and an exact match with
                    // its verify box. It has no uniqueness test because no hint comes before it.
                    if (Hint1TextBox.Text == string.Empty || Password1TextBox.Text == string.Empty || Password1TextBox.Text != VerifyPassword1TextBox.Text)
                    {
                        // The shared message template is only changed right before returning, so
                        // "%1" is still there for the next hint's check. If the Replace ran
                        // earlier, later messages would show the wrong hint number.
                        strLabelMessage = strLabelMessage.Replace("%1", "1");
                        EZMessageBox.ShowMessage(strLabelMessage, "EZGena");
                        return;
                    }
                    HintsArrayList.Add(Hint1TextBox.Text);
                    HintsArray[0] = Hint1TextBox.Text;
                    PasswordsArray[0] = Password1TextBox.Text;

                    // Rows 2 to 5 repeat the row-1 test and then check the hint against the hints
                    // already accepted. The first failing row stops Apply, so later rows are not
                    // checked until it is corrected.
                    if (Hint2TextBox.Text == string.Empty || Password2TextBox.Text == string.Empty || Password2TextBox.Text != VerifyPassword2TextBox.Text)
                    {
                        strLabelMessage = strLabelMessage.Replace("%1", "2");
                        EZMessageBox.ShowMessage(strLabelMessage, "EZGena");
                        return;
                    }
                    // This uniqueness test compares exact strings, so "Red" and "red" count as
                    // different hints. Each hint is checked against all the earlier ones.
                    if (HintsArrayList.Contains(Hint2TextBox.Text))
                    {
                        strLabelMessage2 = strLabelMessage2.Replace("%1", "2");
                        EZMessageBox.ShowMessage(strLabelMessage2, "EZGena");
                        return;
                    }
                    HintsArrayList.Add(Hint2TextBox.Text);
                    HintsArray[1] = Hint2TextBox.Text;
                    PasswordsArray[1] = Password2TextBox.Text;

                    if (Hint3TextBox.Text == string.Empty || Password3TextBox.Text == string.Empty || Password3TextBox.Text != VerifyPassword3TextBox.Text)
                    {
                        strLabelMessage = strLabelMessage.Replace("%1", "3");
                        EZMessageBox.ShowMessage(strLabelMessage, "EZGena");
                        return;
                    }
                    if (HintsArrayList.Contains(Hint3TextBox.Text))
                    {
                        strLabelMessage2 = strLabelMessage2.Replace("%1", "3");
                        EZMessageBox.ShowMessage(strLabelMessage2, "EZGena");
                        return;
                    }
                    HintsArrayList.Add(Hint3TextBox.Text);
                    HintsArray[2] = Hint3TextBox.Text;
                    PasswordsArray[2] = Password3TextBox.Text;

                    if (Hint4TextBox.Text == string.Empty || Password4TextBox.Text == string.Empty || Password4TextBox.Text != VerifyPassword4TextBox.Text)
                    {
                        strLabelMessage = strLabelMessage.Replace("%1", "4");
                        EZMessageBox.ShowMessage(strLabelMessage, "EZGena");
                        return;
                    }
                    if (HintsArrayList.Contains(Hint4TextBox.Text))
                    {
                        strLabelMessage2 = strLabelMessage2.Replace("%1", "4");
                        EZMessageBox.ShowMessage(strLabelMessage2, "EZGena");
                        return;
                    }
                    HintsArrayList.Add(Hint4TextBox.Text);
                    HintsArray[3] = Hint4TextBox.Text;
                    PasswordsArray[3] = Password4TextBox.Text;

                    if (Hint5TextBox.Text == string.Empty || Password5TextBox.Text == string.Empty || Password5TextBox.Text != VerifyPassword5TextBox.Text)
                    {
                        strLabelMessage = strLabelMessage.Replace("%1", "5");
                        EZMessageBox.ShowMessage(strLabelMessage, "EZGena");
                        return;
                    }
                    if (HintsArrayList.Contains(Hint5TextBox.Text))
                    {
                        strLabelMessage2 = strLabelMessage2.Replace("%1", "5");
                        EZMessageBox.ShowMessage(strLabelMessage2, "EZGena");
                        return;
                    }
                    // Hint 5 is checked last, so it is compared with hints 1-4 but never added to
                    // the list.
                    HintsArray[4] = Hint5TextBox.Text;
                    PasswordsArray[4] = Password5TextBox.Text;

                    // Only hints 1, 3 and 5 and their passwords go into these two values; hints 2
                    // and 4 do not. Hints are joined with " + " and passwords are joined with no
                    // separator. For example, hints "red", "sea", "sky" with passwords "ab", "cd",
                    // "ef" give "red + sea + sky" and "abcdef".
                    ezGenaInitHints = HintsArray[0] + " + " + HintsArray[2] + " + " + HintsArray[4];
                    ezGenaInitPassword = PasswordsArray[0] + PasswordsArray[2] + PasswordsArray[4];
                    // The user data is one backslash-separated string in a fixed order: ticks,
                    // hints 1-5, passwords 1-5, domain, then the Windows password from the login
                    // dialog. Whatever reads it must use the same order. For example:
                    // "<ticks>\red\hill\sea\tree\sky\ab\x1\cd\y2\ef\\winpw", where the domain is
                    // empty.
                    ezGenaUserData = DateTime.Now.Ticks + "\\";
                    ezGenaUserData = ezGenaUserData + HintsArray[0] + "\\" + HintsArray[1] + "\\" + HintsArray[2] + "\\";
                    ezGenaUserData = ezGenaUserData + HintsArray[3] + "\\" + HintsArray[4] + "\\";
                    ezGenaUserData = ezGenaUserData + PasswordsArray[0] + "\\" + PasswordsArray[1] + "\\" + PasswordsArray[2] + "\\";
                    ezGenaUserData = ezGenaUserData + PasswordsArray[3] + "\\" + PasswordsArray[4] + "\\";
                    // A local account reports the machine name as its domain, so the domain field
                    // is left empty for local accounts.
                    if (ezGenaDomainName.ToUpper() == System.Environment.MachineName.ToUpper())
                        ezGenaDomainName = "";
                    ezGenaUserData = ezGenaUserData + ezGenaDomainName + "\\";
                    ezGenaUserData = ezGenaUserData + UserPassword;

                    // OK tells the caller that the public fields are filled. Each failure path
                    // above returns without setting a result.
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    // Only settings the user actually changed are written. Apply stays disabled
                    // until another change.
                    if (bCtrlAltDelOptionChanged)
                        EZCryptoAPI.SetEZGinaCtrlAltDelOption(ezGenaSASCtrlAltDelCheck, CurrentOSVersion == OSVersion.Win7);

                    if (bLanguageOptionChanged)
                        EZCryptoAPI.SetEZGinaLanguage(MultiLanguageData.CurrentLanguage);

                    // The changed flags stay set, so any later Apply writes those options again
                    // along with new changes.
                    this.ApplyButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Closes with Cancel in both modes. In install mode the output fields then keep their
        /// empty starting values, because only a successful Apply fills them.
        /// </summary>
        private void ExitButton_Click(object sender, System.EventArgs e)
        {
            // The caller can read ErrorMsg after the form closes with Cancel.
            ErrorMsg = MultiLanguageData["EZ_Message_2"];
            if (ErrorMsg == null || ErrorMsg == string.Empty)
                ErrorMsg = "Setup cancelled by user";

            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// This runs when the keyboard closes itself. Clearing the reference makes the next Enter
        /// create a new keyboard instead of reusing a closed one.
        /// </summary>
        private void ezKeyboardClosingCallback()
        {
            AntiKeyLogger = null;
        }

        private void PasswordTextBox_Enter(object sender, System.EventArgs e)
        {
            TextBox PasswordTextBox = (TextBox)sender;

            // Leave on the previous password box closes and clears the keyboard. So a new
            // keyboard, bound to the box just entered, is normally created on each Enter.
            if (AntiKeyLogger == null)
            {
                AntiKeyLogger = new ezKeyboard();
                AntiKeyLogger.EditingBox = PasswordTextBox;
                AntiKeyLogger.ezKeyboardClosingCallback += new ezKeyboard.ezKeyboardClosingEvent(this.ezKeyboardClosingCallback);
            }

            // The keyboard is shown and then moved. For a form at (100, 200) with height 368, it
            // lands at (150, 558).
            AntiKeyLogger.Show();
            // The keyboard is placed 50 px in from the form's left edge and 10 px above its bottom
            // edge.
            AntiKeyLogger.Location = new Point(this.Location.X + 50, this.Location.Y + this.Height - 10);
        }

        /// <summary>
        /// Clearing the field after Close makes the next Enter build a new keyboard bound to its
        /// own box.
        /// </summary>
        private void PasswordTextBox_Leave(object sender, System.EventArgs e)
        {
            if (AntiKeyLogger != null)
            {
                AntiKeyLogger.Close();
                AntiKeyLogger = null;
            }
        }

        private void EZGinaSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Passing null is fine because the Leave handler does not use its arguments. This
            // closes any open keyboard along with the form.
            PasswordTextBox_Leave(null, null);
        }

        /// <summary>
        /// On the first click it decrypts the -EN and -ES help files from their .dat sources into
        /// .html files and rewrites the image paths in both. Each click then opens the page for the
        /// current language with iexplore.exe.
        /// </summary>
        private void HelpButton_Click(object sender, EventArgs e)
        {
            string SpecialFolderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            string FilePath = SpecialFolderPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-EN.dat";
            string HtmlFilePath = SpecialFolderPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-EN.html";

            // The help files are decrypted and rewritten only on the first click for this form
            // instance. The flag is cleared before the work, so a failure is not retried until the
            // form is opened again.
            if (bFirstHelpInvoke)
            {
                bFirstHelpInvoke = false;

                // Any old HTML copy is deleted before the decrypted file is written to that path.
                if (File.Exists(HtmlFilePath))
                    File.Delete(HtmlFilePath);

                RijndaelCrypto DecryptEngine = new RijndaelCrypto();
                DecryptEngine.DecryptFile(FilePath, HtmlFilePath, "<help-file-key>");

                FilePath = SpecialFolderPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-ES.dat";
                HtmlFilePath = SpecialFolderPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-ES.html";
                DecryptEngine.DecryptFile(FilePath, HtmlFilePath, "<help-file-key>");
                
                string SourceFolderName = "images/";
                string DestinationFolderName = "res://" + SpecialFolderPath + "\\ZenroLia.NET\\EZGina\\ezginahelp.dll/JPGS/";
                FileStream HtmlStream = null;
                try
                {
                    HtmlFilePath = SpecialFolderPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-EN.html";
                    // ReadWrite access lets one stream read the whole file and then overwrite it.
                    // The whole length is requested in a single Read call.
                    HtmlStream = new FileStream(HtmlFilePath, FileMode.Open, FileAccess.ReadWrite);
                    byte[] StreamBytes = new byte[HtmlStream.Length];
                    HtmlStream.Read(StreamBytes, 0, StreamBytes.Length);
                    // EZCryptoAPI converts between bytes and text here and back again below. The
                    // replacement is longer than the text it replaces, so the rewritten file grows
                    // with each replaced path.
                    string HtmlString = EZCryptoAPI.ByteToString(StreamBytes);
                    HtmlString = HtmlString.Replace(SourceFolderName, DestinationFolderName);
                    // The file is rewritten in place: seek to the start, write the new bytes, then
                    // SetLength. SetLength cuts off any old bytes past the new end.
                    HtmlStream.Seek(0, SeekOrigin.Begin);
                    StreamBytes = EZCryptoAPI.StringToByte(HtmlString);
                    HtmlStream.Write(StreamBytes, 0, StreamBytes.Length);
                    HtmlStream.SetLength(StreamBytes.Length);
                    HtmlStream.Close();


                    // The -ES file gets the same rewrite. Its stream is left open here and closed
                    // after the try block, the same way as on the error path.
                    HtmlFilePath = SpecialFolderPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-ES.html";
                    HtmlStream = new FileStream(HtmlFilePath, FileMode.Open, FileAccess.ReadWrite);
                    StreamBytes = new byte[HtmlStream.Length];
                    HtmlStream.Read(StreamBytes, 0, StreamBytes.Length);
                    HtmlString = EZCryptoAPI.ByteToString(StreamBytes);
                    HtmlString = HtmlString.Replace(SourceFolderName, DestinationFolderName);
                    HtmlStream.Seek(0, SeekOrigin.Begin);
                    StreamBytes = EZCryptoAPI.StringToByte(HtmlString);
                    HtmlStream.Write(StreamBytes, 0, StreamBytes.Length);
                    HtmlStream.SetLength(StreamBytes.Length);
                }
                catch (Exception)
                {
                }

                // Closes whichever stream the variable still holds, including one left open by an
                // exception. Calling Close again on an already closed -EN stream does nothing.
                if (HtmlStream != null)
                    HtmlStream.Close();
            }
            

            string FileToShow = SpecialFolderPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-EN.html";
            // Language code "1" opens the -ES page. Every other code opens the -EN page.
            if (MultiLanguageData.CurrentLanguage == "1")
                FileToShow = SpecialFolderPath + "\\ZenroLia.NET\\EZGina\\EZGinaHelp-ES.html";

            // Start passes the file path to iexplore.exe as its argument and returns without
            // waiting.
            System.Diagnostics.Process.Start("iexplore.exe", FileToShow);
        }

        /// <summary>
        /// Cuts the stored installer name at its first backslash, so "CORP\ann" becomes "ann". It
        /// then opens the login dialog in non-install mode for that user and reads nothing back
        /// from it.
        /// </summary>
        private void SetPasswordButton_Click(object sender, EventArgs e)
        {
            string GinaInstaller = EZCryptoAPI.GetEZGenaInstaller();

            int nameIndex = GinaInstaller.IndexOf("\\");
            if (nameIndex >= 0)
            {
                GinaInstaller = GinaInstaller.Substring(nameIndex + 1);
            }

            UserLoginInformation LoginInformation = new UserLoginInformation();
            LoginInformation.IsInstallMode = false;
            LoginInformation.GinaInstaller = GinaInstaller;
            LoginInformation.MultiLanguageData = MultiLanguageData;
            
            LoginInformation.ShowDialog();
        }

        /// <summary>
        /// Every toggle enables Apply, including unchecking the box back to its starting state.
        /// </summary>
        private void UninstallCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ApplyButton.Enabled = true;
            // While uninstall is checked, the settings group is disabled, so Apply only does the
            // removal.
            SettingsGroupBox.Enabled = !UninstallCheckBox.Checked;
        }

        private void SASCtrlAltDelCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Changes made by Load are ignored, so only user clicks mark the option as changed.
            if (!bLoadingSettings)
            {
                ApplyButton.Enabled = true;
                bCtrlAltDelOptionChanged = true;
            }
        }
    }
}
