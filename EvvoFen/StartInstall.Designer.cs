namespace EvvoFen
{
    partial class StartInstall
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartInstall));
            this.CancelButton = new System.Windows.Forms.Button();
            this.NextButton = new System.Windows.Forms.Button();
            this.LanguageLabel = new System.Windows.Forms.Label();
            this.LanguageComboBox = new System.Windows.Forms.ComboBox();
            this.ActivationKeyGroupBox = new System.Windows.Forms.GroupBox();
            this.ActivationKeyTextBox = new System.Windows.Forms.TextBox();
            this.FreeTrailKeyButton = new System.Windows.Forms.Button();
            this.HelpButton = new System.Windows.Forms.Button();
            this.ActivationKeyGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // CancelButton
            // 
            this.CancelButton.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CancelButton.Location = new System.Drawing.Point(198, 246);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(120, 30);
            this.CancelButton.TabIndex = 0;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // NextButton
            // 
            this.NextButton.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NextButton.Location = new System.Drawing.Point(336, 246);
            this.NextButton.Name = "NextButton";
            this.NextButton.Size = new System.Drawing.Size(120, 30);
            this.NextButton.TabIndex = 1;
            this.NextButton.Text = "Next";
            this.NextButton.UseVisualStyleBackColor = true;
            this.NextButton.Click += new System.EventHandler(this.NextButton_Click);
            // 
            // LanguageLabel
            // 
            this.LanguageLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LanguageLabel.Location = new System.Drawing.Point(26, 21);
            this.LanguageLabel.Name = "LanguageLabel";
            this.LanguageLabel.Size = new System.Drawing.Size(221, 19);
            this.LanguageLabel.TabIndex = 2;
            this.LanguageLabel.Text = "Choose Default Language:";
            this.LanguageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LanguageComboBox
            // 
            this.LanguageComboBox.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LanguageComboBox.FormattingEnabled = true;
            this.LanguageComboBox.Location = new System.Drawing.Point(253, 18);
            this.LanguageComboBox.Name = "LanguageComboBox";
            this.LanguageComboBox.Size = new System.Drawing.Size(179, 27);
            this.LanguageComboBox.TabIndex = 3;
            this.LanguageComboBox.SelectedIndexChanged += new System.EventHandler(this.LanguageComboBox_SelectedIndexChanged);
            // 
            // ActivationKeyGroupBox
            // 
            this.ActivationKeyGroupBox.Controls.Add(this.ActivationKeyTextBox);
            this.ActivationKeyGroupBox.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ActivationKeyGroupBox.Location = new System.Drawing.Point(5, 62);
            this.ActivationKeyGroupBox.Name = "ActivationKeyGroupBox";
            this.ActivationKeyGroupBox.Size = new System.Drawing.Size(468, 178);
            this.ActivationKeyGroupBox.TabIndex = 6;
            this.ActivationKeyGroupBox.TabStop = false;
            this.ActivationKeyGroupBox.Text = "Enter Activation Key";
            // 
            // ActivationKeyTextBox
            // 
            this.ActivationKeyTextBox.BackColor = System.Drawing.Color.Snow;
            this.ActivationKeyTextBox.Location = new System.Drawing.Point(6, 23);
            this.ActivationKeyTextBox.Multiline = true;
            this.ActivationKeyTextBox.Name = "ActivationKeyTextBox";
            this.ActivationKeyTextBox.Size = new System.Drawing.Size(453, 148);
            this.ActivationKeyTextBox.TabIndex = 5;
            // 
            // FreeTrailKeyButton
            // 
            this.FreeTrailKeyButton.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FreeTrailKeyButton.Location = new System.Drawing.Point(5, 246);
            this.FreeTrailKeyButton.Name = "FreeTrailKeyButton";
            this.FreeTrailKeyButton.Size = new System.Drawing.Size(177, 30);
            this.FreeTrailKeyButton.TabIndex = 7;
            this.FreeTrailKeyButton.Text = "Insert 30 day trial key";
            this.FreeTrailKeyButton.UseVisualStyleBackColor = true;
            this.FreeTrailKeyButton.Click += new System.EventHandler(this.FreeTrailKeyButton_Click);
            // 
            // HelpButton
            // 
            this.HelpButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("HelpButton.BackgroundImage")));
            this.HelpButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.HelpButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.HelpButton.Location = new System.Drawing.Point(6, 7);
            this.HelpButton.Name = "HelpButton";
            this.HelpButton.Size = new System.Drawing.Size(44, 41);
            this.HelpButton.TabIndex = 10;
            this.HelpButton.UseVisualStyleBackColor = true;
            this.HelpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // StartInstall
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.SeaShell;
            this.ClientSize = new System.Drawing.Size(477, 282);
            this.Controls.Add(this.HelpButton);
            this.Controls.Add(this.FreeTrailKeyButton);
            this.Controls.Add(this.ActivationKeyGroupBox);
            this.Controls.Add(this.LanguageComboBox);
            this.Controls.Add(this.LanguageLabel);
            this.Controls.Add(this.NextButton);
            this.Controls.Add(this.CancelButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StartInstall";
            this.Text = "Registration Information";
            this.Load += new System.EventHandler(this.StartInstall_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.StartInstall_FormClosed);
            this.ActivationKeyGroupBox.ResumeLayout(false);
            this.ActivationKeyGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button CancelButton;
        private System.Windows.Forms.Button NextButton;
        private System.Windows.Forms.Label LanguageLabel;
        private System.Windows.Forms.ComboBox LanguageComboBox;
        private System.Windows.Forms.GroupBox ActivationKeyGroupBox;
        private System.Windows.Forms.TextBox ActivationKeyTextBox;
        private System.Windows.Forms.Button FreeTrailKeyButton;
        private System.Windows.Forms.Button HelpButton;
    }
}
