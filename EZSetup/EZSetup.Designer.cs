namespace EZSetup {
    partial class EZSetup {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // MyTimer was created with components, so disposing components also stops and releases
            // the timer.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // The base class releases the form's own controls and window handle.
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.ExtractingFilesLabel = new System.Windows.Forms.Label();
            this.MyProgressBar = new System.Windows.Forms.ProgressBar();
            this.MyTimer = new System.Windows.Forms.Timer(this.components);
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // ExtractingFilesLabel
            // 
            this.ExtractingFilesLabel.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ExtractingFilesLabel.Location = new System.Drawing.Point(12, 22);
            this.ExtractingFilesLabel.Name = "ExtractingFilesLabel";
            this.ExtractingFilesLabel.Size = new System.Drawing.Size(303, 30);
            this.ExtractingFilesLabel.TabIndex = 0;
            this.ExtractingFilesLabel.Text = "Extracting files....";
            this.ExtractingFilesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MyProgressBar
            // 
            this.MyProgressBar.Location = new System.Drawing.Point(15, 68);
            this.MyProgressBar.Name = "MyProgressBar";
            this.MyProgressBar.Size = new System.Drawing.Size(294, 23);
            this.MyProgressBar.TabIndex = 1;
            // 
            // MyTimer
            // 
            this.MyTimer.Tick += new System.EventHandler(this.MyTimer_Tick);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // EZSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(327, 113);
            this.Controls.Add(this.MyProgressBar);
            this.Controls.Add(this.ExtractingFilesLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EZSetup";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.EZSetup_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label ExtractingFilesLabel;
        private System.Windows.Forms.ProgressBar MyProgressBar;
        private System.Windows.Forms.Timer MyTimer;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
    }
}
