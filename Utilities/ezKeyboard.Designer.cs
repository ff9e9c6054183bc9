namespace Utilities
{
	partial class ezKeyboard
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ezKeyboard));
			this.AntiCaptureTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// AntiCaptureTimer
			// 
			this.AntiCaptureTimer.Interval = 20;
			this.AntiCaptureTimer.Tick += new System.EventHandler(this.AntiCaptureTimer_Tick);
			// 
			// ezKeyboard
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ClientSize = new System.Drawing.Size(414, 139);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(420, 175);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(420, 175);
			this.Name = "ezKeyboard";
			this.ShowIcon = false;
			this.Text = "ezKeyboard";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.ezKeyboard_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ezKeyboard_FormClosed);
			this.ResumeLayout(false);
		}
	}
}
