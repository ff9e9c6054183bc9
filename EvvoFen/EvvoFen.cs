/*
 * Runs a setup form that installs a GINA DLL into the Windows system folder, or, when that DLL is
 * already registered and present, offers key activation and the settings dialog instead. The Load
 * handler picks the OS branch from the major version and relaunches elevated on 6.x when needed.
 * It then decides whether setup is already done and walks the user through the key and settings
 * dialogs, copying their results into the public fields. A BackgroundWorker checks admin rights,
 * copies the DLL, writes registry values, encrypted user data and a desktop shortcut, and marks
 * each row with a check or cross image on the form thread. RunWorkerCompleted registers a COM
 * assembly with RegAsm and offers a restart; the ExitApp flag, shared by worker, timer and closing
 * handler, lets the form close without the abort prompt.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Resources;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Security;
using System.Security.Principal;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using IWshRuntimeLibrary;
using EZCrypto;
using Utilities;

namespace EvvoFen
{
	/// <summary>
	/// Progress form for setup: five rows of icon plus label, a looping progress bar and a worker
	/// that does the install steps.
	/// </summary>
	public class EvvoFen : System.Windows.Forms.Form
	{
		#region EZConstructors
		/// <summary>
		/// Only builds the controls; all setup work starts in the Load handler.
		/// </summary>
		public EvvoFen()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		
		#endregion

		#region EZProperties
		//-----------------------------------------------------------------------------------
		// Class' private member variables
		//-----------------------------------------------------------------------------------
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Each label/picture pair is one setup row; the picture starts with a resource image and
		/// later shows CheckedBitmap or XBitmap.
		/// </summary>
		private System.Windows.Forms.Label CheckAdminPrivilegeLabel;
		private System.Windows.Forms.PictureBox AdminImage;
		private System.Windows.Forms.Label CopyingFilesLabel;
		private System.Windows.Forms.PictureBox CopyingFileImage;
		private System.Windows.Forms.Label ApplyingSettingsLabel;
		private System.Windows.Forms.PictureBox ApplySettingsImages;
		private System.Windows.Forms.Label UpdatingRegistryLabel;
		private System.Windows.Forms.PictureBox UpdatingRegistryImage;
		private System.Windows.Forms.Label DefaultLanguageLabel;
		private System.Windows.Forms.PictureBox DefaultLanguageImage;
		/// <summary>
		/// Ticks every 100 ms while the worker runs, to animate the bar and to close the form once
		/// ExitApp is set.
		/// </summary>
		private System.Windows.Forms.Timer MyTimer;
		private System.Windows.Forms.ProgressBar MyProgressBar;
		/// <summary>
		/// Runs backgroundWorker1_DoWork off the form thread; its completion handler finishes
		/// setup.
		/// </summary>
		private System.ComponentModel.BackgroundWorker backgroundWorker1;

		/// <summary>
		/// Cross and check images read from embedded resources in Load; either stays null if its
		/// resource is not found, which leaves the row's picture empty.
		/// </summary>
		protected Bitmap XBitmap;
		protected Bitmap CheckedBitmap;
		protected MultiLanguage MultiLanguageData = new MultiLanguage();
		/// <summary>
		/// Folder of the running executable, without a trailing separator; source of the DLLs and
		/// the language file.
		/// </summary>
		protected string ezApplicationPath = "";
		/// <summary>
		/// Set when setup must end; the closing handler then lets the form close without asking,
		/// and both the timer and RunWorkerCompleted close on it. The worker writes it from its own
		/// thread.
		/// </summary>
		private bool ExitApp = false;

		/// <summary>
		/// Filled from the StartInstall dialog and read by the worker when writing activation data.
		/// </summary>
		public string ActivationKey = "";
		public string ActivationHMAC = "";
		/// <summary>
		/// Filled from the settings dialog; the worker encrypts the hints and user data before
		/// storing them.
		/// </summary>
		public string ezGenaUserData = "";
		public string ezGenaUserName = "";
		public string ezGenaDomainName = "";
		public string ezGenaInitHints = "";
		public bool ezGenaSASCtrlAltDelCheck = false;
		public string ezGenaInitPassword = "";
		/// <summary>
		/// Hex text of a fixed HMAC, used as a marker file name in the system folder to tell
		/// whether a trial key was used before.
		/// </summary>
		public string ezGenaTrialFingerPrint = "";
		public bool ezGenaIsTrialKey = false;
		/// <summary>
		/// WinNone until Load sets WinXP or Win7; every later branch between the two DLL names
		/// depends on it.
		/// </summary>
		public OSVersion	CurrentOSVersion = OSVersion.WinNone;
		#endregion

		#region EZClassOverrides
		//-----------------------------------------------------------------------------------
		// Override Dispose
		//-----------------------------------------------------------------------------------
		protected override void Dispose( bool disposing )
		{
			// Only on explicit disposal are the container's components, such as the timer,
			// released.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			
			base.Dispose( disposing );
		}

		#endregion

		#region EZInitializations
		/// <summary>
		/// Designer-style layout: rows stacked at y = 29, 67, 105, 143 and 181 (38 px apart), icons
		/// at x 36 and labels at x 74, with the bar below at y 239. Label texts here are defaults
		/// that Load replaces from the language file when an entry exists.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

			//-------------------------------------------------------------
			//Dynamically load resources based on the current language
			//-------------------------------------------------------------
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EvvoFen));

			//-------------------------------------------------------------
			//Obtain setup form controls
			//-------------------------------------------------------------
			this.CheckAdminPrivilegeLabel = new System.Windows.Forms.Label();
			this.AdminImage = new System.Windows.Forms.PictureBox();
			this.CopyingFilesLabel = new System.Windows.Forms.Label();
			this.CopyingFileImage = new System.Windows.Forms.PictureBox();
			this.ApplyingSettingsLabel = new System.Windows.Forms.Label();
			this.ApplySettingsImages = new System.Windows.Forms.PictureBox();
			this.UpdatingRegistryLabel = new System.Windows.Forms.Label();
			this.UpdatingRegistryImage = new System.Windows.Forms.PictureBox();
			this.DefaultLanguageLabel = new System.Windows.Forms.Label();
			this.DefaultLanguageImage = new System.Windows.Forms.PictureBox();
			this.MyTimer = new System.Windows.Forms.Timer(this.components);
			this.MyProgressBar = new System.Windows.Forms.ProgressBar();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			((System.ComponentModel.ISupportInitialize)(this.AdminImage)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.CopyingFileImage)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ApplySettingsImages)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.UpdatingRegistryImage)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DefaultLanguageImage)).BeginInit();
			this.SuspendLayout();
			// 
			// CheckAdminPrivilegeLabel
			// 
			this.CheckAdminPrivilegeLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.CheckAdminPrivilegeLabel.Location = new System.Drawing.Point(74, 67);
			this.CheckAdminPrivilegeLabel.Name = "CheckAdminPrivilegeLabel";
			this.CheckAdminPrivilegeLabel.Size = new System.Drawing.Size(299, 32);
			this.CheckAdminPrivilegeLabel.TabIndex = 4;
			this.CheckAdminPrivilegeLabel.Text = "Checking For Administrator Privilege...";
			this.CheckAdminPrivilegeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// AdminImage
			// 
			this.AdminImage.ErrorImage = null;
			this.AdminImage.Image = ((System.Drawing.Image)(resources.GetObject("AdminImage.Image")));
			this.AdminImage.Location = new System.Drawing.Point(36, 67);
			this.AdminImage.Name = "AdminImage";
			this.AdminImage.Size = new System.Drawing.Size(32, 32);
			this.AdminImage.TabIndex = 3;
			this.AdminImage.TabStop = false;
			// 
			// CopyingFilesLabel
			// 
			this.CopyingFilesLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.CopyingFilesLabel.Location = new System.Drawing.Point(74, 105);
			this.CopyingFilesLabel.Name = "CopyingFilesLabel";
			this.CopyingFilesLabel.Size = new System.Drawing.Size(299, 32);
			this.CopyingFilesLabel.TabIndex = 8;
			this.CopyingFilesLabel.Text = "Copying Files...";
			this.CopyingFilesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// CopyingFileImage
			// 
			this.CopyingFileImage.ErrorImage = null;
			this.CopyingFileImage.Image = ((System.Drawing.Image)(resources.GetObject("CopyingFileImage.Image")));
			this.CopyingFileImage.Location = new System.Drawing.Point(36, 105);
			this.CopyingFileImage.Name = "CopyingFileImage";
			this.CopyingFileImage.Size = new System.Drawing.Size(32, 32);
			this.CopyingFileImage.TabIndex = 7;
			this.CopyingFileImage.TabStop = false;
			// 
			// ApplyingSettingsLabel
			// 
			this.ApplyingSettingsLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ApplyingSettingsLabel.Location = new System.Drawing.Point(74, 143);
			this.ApplyingSettingsLabel.Name = "ApplyingSettingsLabel";
			this.ApplyingSettingsLabel.Size = new System.Drawing.Size(299, 32);
			this.ApplyingSettingsLabel.TabIndex = 10;
			this.ApplyingSettingsLabel.Text = "Applying Settings...";
			this.ApplyingSettingsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ApplySettingsImages
			// 
			this.ApplySettingsImages.ErrorImage = null;
			this.ApplySettingsImages.Image = ((System.Drawing.Image)(resources.GetObject("ApplySettingsImages.Image")));
			this.ApplySettingsImages.Location = new System.Drawing.Point(36, 143);
			this.ApplySettingsImages.Name = "ApplySettingsImages";
			this.ApplySettingsImages.Size = new System.Drawing.Size(32, 32);
			this.ApplySettingsImages.TabIndex = 9;
			this.ApplySettingsImages.TabStop = false;
			// 
			// UpdatingRegistryLabel
			// 
			this.UpdatingRegistryLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.UpdatingRegistryLabel.Location = new System.Drawing.Point(74, 181);
			this.UpdatingRegistryLabel.Name = "UpdatingRegistryLabel";
			this.UpdatingRegistryLabel.Size = new System.Drawing.Size(299, 32);
			this.UpdatingRegistryLabel.TabIndex = 12;
			this.UpdatingRegistryLabel.Text = "Updating The Registry...";
			this.UpdatingRegistryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// UpdatingRegistryImage
			// 
			this.UpdatingRegistryImage.ErrorImage = null;
			this.UpdatingRegistryImage.Image = ((System.Drawing.Image)(resources.GetObject("UpdatingRegistryImage.Image")));
			this.UpdatingRegistryImage.Location = new System.Drawing.Point(36, 181);
			this.UpdatingRegistryImage.Name = "UpdatingRegistryImage";
			this.UpdatingRegistryImage.Size = new System.Drawing.Size(32, 32);
			this.UpdatingRegistryImage.TabIndex = 11;
			this.UpdatingRegistryImage.TabStop = false;
			// 
			// DefaultLanguageLabel
			// 
			this.DefaultLanguageLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.DefaultLanguageLabel.Location = new System.Drawing.Point(74, 29);
			this.DefaultLanguageLabel.Name = "DefaultLanguageLabel";
			this.DefaultLanguageLabel.Size = new System.Drawing.Size(299, 32);
			this.DefaultLanguageLabel.TabIndex = 14;
			this.DefaultLanguageLabel.Text = "Initializing Language...";
			this.DefaultLanguageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// DefaultLanguageImage
			// 
			this.DefaultLanguageImage.ErrorImage = null;
			this.DefaultLanguageImage.Image = ((System.Drawing.Image)(resources.GetObject("DefaultLanguageImage.Image")));
			this.DefaultLanguageImage.Location = new System.Drawing.Point(36, 29);
			this.DefaultLanguageImage.Name = "DefaultLanguageImage";
			this.DefaultLanguageImage.Size = new System.Drawing.Size(32, 32);
			this.DefaultLanguageImage.TabIndex = 13;
			this.DefaultLanguageImage.TabStop = false;
			// 
			// MyTimer
			// 
			this.MyTimer.Tick += new System.EventHandler(this.MyTimer_Tick);
			// 
			// MyProgressBar
			// 
			this.MyProgressBar.BackColor = System.Drawing.Color.LightCyan;
			this.MyProgressBar.Location = new System.Drawing.Point(36, 239);
			this.MyProgressBar.Name = "MyProgressBar";
			this.MyProgressBar.Size = new System.Drawing.Size(337, 23);
			this.MyProgressBar.TabIndex = 15;
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
			// 
			// EvvoFen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.LightSkyBlue;
			this.ClientSize = new System.Drawing.Size(409, 287);
			this.Controls.Add(this.MyProgressBar);
			this.Controls.Add(this.DefaultLanguageLabel);
			this.Controls.Add(this.DefaultLanguageImage);
			this.Controls.Add(this.UpdatingRegistryLabel);
			this.Controls.Add(this.UpdatingRegistryImage);
			this.Controls.Add(this.ApplyingSettingsLabel);
			this.Controls.Add(this.ApplySettingsImages);
			this.Controls.Add(this.CopyingFilesLabel);
			this.Controls.Add(this.CopyingFileImage);
			this.Controls.Add(this.CheckAdminPrivilegeLabel);
			this.Controls.Add(this.AdminImage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EvvoFen";
			this.Text = "Setup";
			this.Load += new System.EventHandler(this.EvvoFen_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EvvoFen_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.AdminImage)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.CopyingFileImage)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ApplySettingsImages)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.UpdatingRegistryImage)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DefaultLanguageImage)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		#region EZMainEventHandlers
		/// <summary>
		/// Decides between the installed path (activation plus settings, then exit) and the install
		/// path (key, settings, then the worker). Every exit sets ExitApp before Close so the
		/// closing handler does not ask whether to abort.
		/// </summary>
		private void EvvoFen_Load(object sender, System.EventArgs e)
		{
			//-----------------------------------------------------------------
			//Get our local application path
			//-----------------------------------------------------------------
			ezApplicationPath = Application.ExecutablePath;
			// Keeps only the folder of the running executable, whose path may be written with
			// backslashes or, under Mono, slashes. If neither is found, the full path is left as it is.
			int nLastSlash = ezApplicationPath.LastIndexOfAny(new char[] { '\\', '/' });
			// For "C:\App\setup.exe" the last separator is at index 6, leaving "C:\App".
			if (nLastSlash >= 0)
				ezApplicationPath = ezApplicationPath.Substring(0, nLastSlash);

			//-----------------------------------------------------------------
			//Load language xml file
			//-----------------------------------------------------------------
			MultiLanguageData.LoadXml(ezApplicationPath + @"\EZLogonLang.dat");

			//-----------------------------------------------------------------
			//Check the current OS version
			//-----------------------------------------------------------------
			string strMessage = "";
			// Major 5 gives the XP branch; any 6.x gives the Win7 branch; every other major
			// version, higher ones included, is refused.
			OperatingSystem os = System.Environment.OSVersion;
			if (os.Version.Major == 5)
				CurrentOSVersion = OSVersion.WinXP; 
			else if (os.Version.Major == 6)
			{
				//Wait until the Vista log screen clears...
				Thread.Sleep(250);
				// The principal policy must be set before Thread.CurrentPrincipal can be cast to
				// WindowsPrincipal for the role test.
				CurrentOSVersion = OSVersion.Win7;
				AppDomain ad = Thread.GetDomain();
				ad.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
				WindowsPrincipal currentPrincipal = (WindowsPrincipal) Thread.CurrentPrincipal;

				//If the user is not at least an admin request the necesary privilege to install EZGina
				if ( false == currentPrincipal.IsInRole(WindowsBuiltInRole.Administrator) )
				{
					// Relaunches this executable with the shell "runas" verb, which asks for
					// elevation; this instance then closes whether or not the prompt was accepted.
					Process proc = new Process();
					proc.StartInfo.FileName = Application.ExecutablePath;
					proc.StartInfo.UseShellExecute = true;
					proc.StartInfo.Verb = @"runas";
					proc.EnableRaisingEvents = false;
					try
					{
						proc.Start();
					}
					catch (Win32Exception)
					{
						// The user declined the elevation prompt: nothing is started.
					}

					ExitApp = true;
					Close();
					return;
				}
			}
			else
			{
				ExitApp = true;
				// Localized lookups fall back to built-in English text when the entry is missing
				// or empty; the same pattern follows throughout.
				strMessage = MultiLanguageData["EZ_Message_21"];
				if (strMessage == null || strMessage == String.Empty)
					strMessage = @"Unsupported Windows' Version.";
				EZMessageBox.ShowMessage(strMessage);

				Close();
				return;
			}

			//-----------------------------------------------------------------
			//Read the checked bitmap image from resources
			//-----------------------------------------------------------------
			System.IO.Stream st = GetResourceStream("missing.bmp");
			// A missing resource leaves the bitmap null instead of throwing.
			if (st != null)
				XBitmap = new Bitmap(st);
			st = GetResourceStream("checkedimg.bmp");
			if (st != null)
				CheckedBitmap = new Bitmap(st);

			//------------------------------------------------------------------------ 
			//Determine if we are done installing 
			//------------------------------------------------------------------------ 
			bool bDoneInstalling = false;
			string strWinSystemDir = "";
			FileVersionInfo fileVersionInfo = null;

			// The fingerprint is the same on every run because both HMAC inputs are constants.
			byte[] hmacForTrial = EZCryptoAPI.SHA1HMAC("trial", "EZGina.dll");
			ezGenaTrialFingerPrint = EZCryptoAPI.HashToHexString(hmacForTrial);
			string strInstalledGina = Utilities.EZGinaRegistryHelper.GetCurrentGina(CurrentOSVersion == OSVersion.Win7);
			// A null answer from the registry helper stops setup; an empty or other name only
			// means "not installed".
			if (strInstalledGina == null)
			{
				ExitApp = true;
				strMessage = MultiLanguageData["EZ_Message_22"];
				if (strMessage == null || strMessage == String.Empty)
					strMessage = @"Error reading the system registry";
				EZMessageBox.ShowMessage(strMessage);
				Close();
				return;
			}

			strWinSystemDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
			// Setup counts as done only when the registry names this DLL (case-insensitive), the
			// file exists in the system folder and its version info carries the expected company
			// name; any one missing sends the user down the install path.
			if (CurrentOSVersion == OSVersion.Win7)
			{
				if (File.Exists(strWinSystemDir + @"\EZGina7.dll"))
					fileVersionInfo = FileVersionInfo.GetVersionInfo(strWinSystemDir + @"\EZGina7.dll");
				if (
					strInstalledGina != null && 
					strInstalledGina.ToUpper() == @"EZGina7.dll".ToUpper() &&
					fileVersionInfo != null &&
					fileVersionInfo.CompanyName.IndexOf(@"Pelvalio Software Solutions") >= 0
					)
					bDoneInstalling = true;
			}
			else
			{
				if (File.Exists(strWinSystemDir + @"\EZGina.dll"))
					fileVersionInfo = FileVersionInfo.GetVersionInfo(strWinSystemDir + @"\EZGina.dll");
				if (
					strInstalledGina != null && 
					strInstalledGina.ToUpper() == @"EZGina.dll".ToUpper() &&
					fileVersionInfo != null &&
					fileVersionInfo.CompanyName.IndexOf(@"Pelvalio Software Solutions") >= 0
					)
					bDoneInstalling = true;
			}


			//------------------------------------------------------------------------ 
			//Create an instance of the EZLogonMethod class
			//------------------------------------------------------------------------ 
			EZGinaSettings ezLogonMethod = new EZGinaSettings();
			ezLogonMethod.CurrentOSVersion = CurrentOSVersion;

			//------------------------------------------------------------------------ 
			//If we are done installing and ready, provide our logon method form
			//------------------------------------------------------------------------ 
			if (bDoneInstalling == true)
			{
				// Activation is offered only when the trial-period call returns zero or more;
				// otherwise the settings dialog opens directly.
				if (EZCryptoAPI.GetEZGinaTrialPeriod() >= 0)
				{
					StartInstall siWelcome = new StartInstall();
					// On an installed copy a trial key is not accepted: choosing one only shows a
					// message.
					siWelcome.DisableTrialButton = true;
					siWelcome.MultiLanguageData = MultiLanguageData;
					if (siWelcome.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						ActivationKey = siWelcome.ActivationKey;
						ActivationHMAC = siWelcome.ActivationHMAC;
						ezGenaIsTrialKey = siWelcome.IsTrialKey;
						if (ezGenaIsTrialKey)
						{
							strMessage = MultiLanguageData["EZ_Message_27"];
							if (strMessage == null || strMessage == String.Empty)
								strMessage = @"Trial Key already in use.";
							ShowMessageDlg(strMessage);
						}
						else if (EZCryptoAPI.ApplyNewEZGinaActivationKey(ActivationKey, ActivationHMAC))
						{
							// A successful paid activation removes the trial marker file, since
							// IsTrialKey is false here.
							UpdateTrialFingerPrint();

							strMessage = MultiLanguageData["EZ_Message_28"];
							if (strMessage == null || strMessage == String.Empty)
								strMessage = "Your EZGina program has been activated. Thank you.";
							ShowMessageDlg(strMessage);
						}
						else
						{
							//Provide feedback
							strMessage = "ERROR: Failed to apply activation key.";
							// Language code "1" selects a built-in alternate text, as this message
							// has no language-file entry.
							if (MultiLanguageData.CurrentLanguage == "1")
								strMessage = "ERROR: No se pudo activar su programa.";
							ShowMessageDlg(strMessage);
						}
					}
					else if (siWelcome.ErrorMsg != String.Empty)
						ShowMessageDlg(siWelcome.ErrorMsg);
				}

				// Opens settings in non-install mode; its result is ignored and the form exits
				// either way.
				ezLogonMethod.MultiLanguageData = MultiLanguageData;
				ezLogonMethod.InstallMode = false;
				ezLogonMethod.ShowDialog();

				DialogResult = System.Windows.Forms.DialogResult.OK;
				ExitApp = true;
				Close();
				return;
			}

			//------------------------------------------------------------------------ 
			//Establish labels text using our language file
			//------------------------------------------------------------------------ 
			strMessage = MultiLanguageData["DefaultLanguageLabel"];
			if (strMessage != null && strMessage != String.Empty)
				DefaultLanguageLabel.Text = strMessage;
			// Labels are set before StartInstall opens and again after it closes, because that
			// dialog can change MultiLanguageData's current language.
			strMessage = MultiLanguageData["CheckAdminPrivilegeLabel"];
			if (strMessage != null && strMessage != String.Empty)
				CheckAdminPrivilegeLabel.Text = strMessage;
			strMessage = MultiLanguageData["CopyingFilesLabel"];
			if (strMessage != null && strMessage != String.Empty)
				CopyingFilesLabel.Text = strMessage;
			strMessage = MultiLanguageData["ApplyingSettingsLabel"];
			if (strMessage != null && strMessage != String.Empty)
				ApplyingSettingsLabel.Text = strMessage;
			strMessage = MultiLanguageData["UpdatingRegistryLabel"];
			if (strMessage != null && strMessage != String.Empty)
				UpdatingRegistryLabel.Text = strMessage;

			//------------------------------------------------------------------------ 
			//Provide our own GUI to ask for the activation key
			//------------------------------------------------------------------------ 
			StartInstall siStartInstall = new StartInstall();
			siStartInstall.MultiLanguageData = MultiLanguageData;
			// Any result other than OK ends setup, showing the dialog's ErrorMsg.
			if (siStartInstall.ShowDialog() != System.Windows.Forms.DialogResult.OK)
			{
				DialogResult = System.Windows.Forms.DialogResult.OK;
				ExitApp = true;
				ShowMessageDlg(siStartInstall.ErrorMsg);
				Close();
				return;
			}

			//------------------------------------------------------------------------ 
			//Re-read the labels in case the user changed language
			//on the StartInstall form
			//------------------------------------------------------------------------ 
			strMessage = MultiLanguageData["DefaultLanguageLabel"];
			if (strMessage != null && strMessage != String.Empty)
				DefaultLanguageLabel.Text = strMessage;
			strMessage = MultiLanguageData["CheckAdminPrivilegeLabel"];
			if (strMessage != null && strMessage != String.Empty)
				CheckAdminPrivilegeLabel.Text = strMessage;
			strMessage = MultiLanguageData["CopyingFilesLabel"];
			if (strMessage != null && strMessage != String.Empty)
				CopyingFilesLabel.Text = strMessage;
			strMessage = MultiLanguageData["ApplyingSettingsLabel"];
			if (strMessage != null && strMessage != String.Empty)
				ApplyingSettingsLabel.Text = strMessage;
			strMessage = MultiLanguageData["UpdatingRegistryLabel"];
			if (strMessage != null && strMessage != String.Empty)
				UpdatingRegistryLabel.Text = strMessage;

			//------------------------------------------------------------------------ 
			//Save current settings
			//------------------------------------------------------------------------ 
			ActivationKey = siStartInstall.ActivationKey;
			ActivationHMAC = siStartInstall.ActivationHMAC;
			ezGenaIsTrialKey = siStartInstall.IsTrialKey;

			//------------------------------------------------------------------------ 
			//If we detect that this is a trial installation attempt,
			//but we can determine that the trial key has been used in the
			//past, deny provide this feedback
			//------------------------------------------------------------------------ 
			if (ezGenaIsTrialKey)
			{
				// The marker file left by an earlier trial install blocks a second trial on this
				// machine.
				if (File.Exists(strWinSystemDir + @"\" + ezGenaTrialFingerPrint))
				{
					strMessage = MultiLanguageData["EZ_Message_29"];
					if (strMessage == null || strMessage == String.Empty)
						strMessage = @"You have already used the trial key on this computer. You need to purchase an Activation Key.";
					DialogResult = System.Windows.Forms.DialogResult.OK;
					ExitApp = true;
					ShowMessageDlg(strMessage);
					Close();
					return;
				}
			}

			//------------------------------------------------------------------------ 
			//Show Logon Method form
			//------------------------------------------------------------------------ 
			ezLogonMethod.bFirstHelpInvoke = siStartInstall.bFirstHelpInvoke;
			ezLogonMethod.MultiLanguageData = MultiLanguageData;
			// InstallMode true; only OK continues, anything else ends setup with the dialog's
			// ErrorMsg.
			ezLogonMethod.InstallMode = true;
			if (ezLogonMethod.ShowDialog() != System.Windows.Forms.DialogResult.OK)
			{
				DialogResult = System.Windows.Forms.DialogResult.OK;
				ExitApp = true;
				ShowMessageDlg(ezLogonMethod.ErrorMsg);
				Close();
				return;
			}

			//------------------------------------------------------------------------ 
			//Save current settings
			//------------------------------------------------------------------------ 
			ezGenaUserData = ezLogonMethod.ezGenaUserData;
			ezGenaUserName = ezLogonMethod.ezGenaUserName;
			ezGenaDomainName = ezLogonMethod.ezGenaDomainName;
			ezGenaInitHints = ezLogonMethod.ezGenaInitHints;
			ezGenaInitPassword = ezLogonMethod.ezGenaInitPassword;
			ezGenaSASCtrlAltDelCheck = ezLogonMethod.ezGenaSASCtrlAltDelCheck;
			// The language row is marked done here, before the worker takes over the other rows.
			DefaultLanguageImage.Image = CheckedBitmap;

			backgroundWorker1.WorkerReportsProgress = true;
			backgroundWorker1.WorkerSupportsCancellation = true;
			// Progress is animated by the timer, not by worker reports: at 100 ms and +5 per tick
			// the bar cycles once about every two seconds.
			backgroundWorker1.RunWorkerAsync();

			MyTimer.Interval = 100;
			MyTimer.Start();
		}



		/// <summary>
		/// Keeps the trial marker in step with the key type: a non-trial key deletes it, a trial
		/// key creates it by copying the source DLL under the fingerprint name if it is absent.
		/// Every exception is swallowed, so callers never see a failure here.
		/// </summary>
		private void UpdateTrialFingerPrint()
		{
			string strWinSystemDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
			try
			{
				if (ezGenaIsTrialKey == false)
				{
					try
					{
						File.Delete(strWinSystemDir + @"\" + ezGenaTrialFingerPrint);
					}
					catch(Exception)
					{
					}
				}
				else if (File.Exists(strWinSystemDir + @"\" + ezGenaTrialFingerPrint) == false)
				{
					File.Copy(ezApplicationPath + @"\EZGina.dll", strWinSystemDir + @"\" + ezGenaTrialFingerPrint);
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Runs on a pool thread, in order: admin check, DLL copy, settings and registry, desktop
		/// shortcut. An admin or copy failure sets ExitApp and returns early; a settings failure
		/// only marks that row with the cross and continues.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			string strMessage="";
			bool bIsAdmin = false;
			string strException = "";
			// Check for administrator privileges
			try
			{
				AppDomain ad = Thread.GetDomain();
				ad.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
				WindowsPrincipal currentPrincipal =
					(WindowsPrincipal) Thread.CurrentPrincipal;

				bIsAdmin = currentPrincipal.IsInRole(
						WindowsBuiltInRole.Administrator);
			}
			catch (Exception ex)
			{
				// The exception text is kept so the refusal message below can show it.
				strException = ex.Message;
			}
			if (bIsAdmin == true)
				OnFormThread(delegate { AdminImage.Image = CheckedBitmap; });
			else
			{
				OnFormThread(delegate { AdminImage.Image = XBitmap; });
				// The timer is stopped while the dialog is up; after it closes, ExitApp is set and
				// the timer restarted so the next tick closes the form.
				OnFormThread(MyTimer.Stop);
				strMessage = MultiLanguageData["EZ_Message_3"];
				if (strMessage == null || strMessage == String.Empty)
					strMessage = @"You do not have the necessary user privilege to install this program. Setup stopped.";
				OnFormThread(delegate { ShowMessageDlg(strMessage + @" exeception: " + strException); });
				ExitApp = true;
				OnFormThread(MyTimer.Start);
				return;
			}

			// Copy the GINA file
			bool bFileCopyError = false;
			string strWinSystemDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);

			try
			{
				// Runs before the copy so a trial key's marker exists even if the copy fails.
				UpdateTrialFingerPrint();

				if (CurrentOSVersion == OSVersion.Win7)
				{ 
					// File.Copy without overwrite throws if the target exists, so the old DLL is
					// first deleted or, if deletion throws, renamed to a backup name.
					if (File.Exists(strWinSystemDir + @"\EZGina7.dll"))
					{
						try
						{
							File.Delete(strWinSystemDir + @"\EZGina7.dll");
						}
						catch(Exception)
						{
							// A backup left by an earlier run makes way for this one.
							File.Delete(strWinSystemDir + @"\EZGina1234.dll");
							File.Move(strWinSystemDir + @"\EZGina7.dll", strWinSystemDir + @"\EZGina1234.dll");
						}
					}
					File.Copy(ezApplicationPath + @"\EZGina7.dll", strWinSystemDir + @"\EZGina7.dll");
				}
				else
				{ 
					if (File.Exists(strWinSystemDir + @"\EZGina.dll"))
					{
						try
						{
							File.Delete(strWinSystemDir + @"\EZGina.dll");
						}
						catch(Exception)
						{
							File.Delete(strWinSystemDir + @"\EZGina1234.dll");
							File.Move(strWinSystemDir + @"\EZGina.dll", strWinSystemDir + @"\EZGina1234.dll");
						}
					}
					File.Copy(ezApplicationPath + @"\EZGina.dll", strWinSystemDir + @"\EZGina.dll");
				}
			}
			catch(Exception)
			{
				// Any failure in the block, a failed backup rename included, ends setup here.
				bFileCopyError = true;
			}

			if (bFileCopyError == true)
			{
				OnFormThread(delegate { CopyingFileImage.Image = XBitmap; });
				strMessage = MultiLanguageData["EZ_Message_11"];
				if (strMessage == null || strMessage == String.Empty)
					strMessage = "Failed to copy the EZGina.dll to the system foler.";
				OnFormThread(delegate { ShowMessageDlg(strMessage); });

				ExitApp = true;
				return;
			}
			OnFormThread(delegate { CopyingFileImage.Image = CheckedBitmap; });

			// Update the registry
			try
			{
				// Points the system's GINA setting at the DLL for the current OS branch.
				Utilities.EZGinaRegistryHelper.SetCurrentGina(CurrentOSVersion == OSVersion.Win7);

				string strTrialDate = "";
				if (ezGenaIsTrialKey == true)
				{
					// Local date and time text; it is stored as the trial date and also used in
					// the key that encrypts the hints below. For a non-trial key it stays empty,
					// so that key is the HMAC alone.
					DateTime dThisTrialTime = DateTime.Now;
					strTrialDate = dThisTrialTime.ToLongDateString() + " " + DateTime.Now.ToShortTimeString();
					EZCryptoAPI.SetGinaTrialDate(strTrialDate);
					EZCryptoAPI.UpdateEZGinaRunningDate(ActivationHMAC, strTrialDate, strTrialDate);
				}
				EZCryptoAPI.SetEZGinaCtrlAltDelOption(ezGenaSASCtrlAltDelCheck, CurrentOSVersion == OSVersion.Win7);
				EZCryptoAPI.SetEZGinaLanguage(MultiLanguageData.CurrentLanguage);
				EZCryptoAPI.UpdateEZGinaActivationKey(ActivationKey, ActivationHMAC);
				// Records the account name of whoever ran the install.
				EZCryptoAPI.SetEZGenaInstaller(WindowsIdentity.GetCurrent().Name);
				if (CurrentOSVersion == OSVersion.WinXP)
				{
					// Update the next time Windows logs on
					EZCryptoAPI.UpdateEZGinaLogonWallPaper(true);
				}

				// Update the trial key file
				RijndaelCrypto myEnhRijndael = new RijndaelCrypto();
				// Hints are encrypted with a key from ActivationHMAC plus the trial date, user
				// data with the initial password; each ciphertext is Base64-encoded.
				byte[] ezEncrypted = myEnhRijndael.Encrypt(EZCryptoAPI.StringToUTF16ByteArray(ezGenaInitHints), EZCryptoAPI.StringToByte(ActivationHMAC + strTrialDate));
				ezGenaInitHints = EZCryptoAPI.Base64Encode(ezEncrypted);
				ezEncrypted = myEnhRijndael.Encrypt(EZCryptoAPI.StringToUTF16ByteArray(ezGenaUserData), EZCryptoAPI.StringToByte(ezGenaInitPassword));
				// Stored form is "<hints>\<userdata>", both Base64, joined by a single backslash.
				ezGenaUserData = ezGenaInitHints + "\\" + EZCryptoAPI.Base64Encode(ezEncrypted);
					
				EZCryptoAPI.WriteGenaUserData(ezGenaUserName, ezGenaDomainName, ezGenaUserData);
					
				OnFormThread(delegate { ApplySettingsImages.Image = CheckedBitmap; });
			}
			catch(Exception)
			{
				OnFormThread(delegate { ApplySettingsImages.Image = XBitmap; });
			}

			//create the shortcut on the desktop
			try
			{
				// The shortcut points back at this setup executable; run again, Load sees the DLL
				// installed and takes the activation and settings path.
				string strFileName = ezApplicationPath + @"\EvvoFen.exe";
				string strShortCutPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
				WshShellClass lnk = new WshShellClass();
				IWshShortcut MyShortcut = (IWshShortcut)lnk.CreateShortcut(strShortCutPath + @"\EZGina.LNK");

				MyShortcut.TargetPath = strFileName;
				MyShortcut.Save();
			}
			catch(Exception)
			{
				//No big deal
			}

			// The registry row is marked done after the shortcut step, whatever the settings
			// step's outcome.
			OnFormThread(MyTimer.Stop);
			OnFormThread(delegate { UpdatingRegistryImage.Image = CheckedBitmap; });
		}

		/// <summary>
		/// The worker runs on a pool thread: what it does to the form, its images, timer and
		/// dialogs, it does on the form's own thread.
		/// </summary>
		private void OnFormThread(MethodInvoker action)
		{
			// Invoke blocks until the delegate has run, so a dialog shown this way holds the
			// worker until dismissed.
			if (InvokeRequired)
				Invoke(action);
			else
				action();
		}

		/// <summary>
		/// Runs after DoWork returns. It registers the COM assembly, then offers a reboot, unless
		/// the worker stopped setup (ExitApp), which only closes the form.
		/// </summary>
		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			string strMessage = "";
			if (ExitApp)
			{
				Close();
				return;
			}

			try
			{
				//----------------------------------------------------------------------------
				//Register our EZGinaCrypto.dll COM object and make it visible to COM clients.
				//This assembly needs to be made visible in order to create instances from 
				//other applications like remote desktop, vista login, etc.
				//----------------------------------------------------------------------------
				string strFrameworkPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
				// Cuts the system folder at "system32" and drops the separator before it:
				// "C:\Windows\system32" has it at index 11, giving Substring(0, 10) =
				// "C:\Windows".
				int nSearchStringPosition = strFrameworkPath.ToUpper().IndexOf(@"system32".ToUpper());
				if (nSearchStringPosition >= 0)
					strFrameworkPath = strFrameworkPath.Substring(0, nSearchStringPosition - 1);
				string strRegAsmExeFullName = strFrameworkPath + @"\Microsoft.NET\Framework\v2.0.50727\RegAsm.exe";

				//Register our EZGinaCrypto.dll object
				Process runRegAsm = new Process();
				runRegAsm.StartInfo.FileName = strRegAsmExeFullName;
				// The DLL path is quoted for spaces; /codebase records its file location with the
				// COM registration.
				runRegAsm.StartInfo.Arguments = "\"" + ezApplicationPath + @"\EZGinaCrypto.dll" + "\" /codebase";
				runRegAsm.StartInfo.CreateNoWindow = true;
				runRegAsm.Start();
				do
				{
					//Deadlock if we don't wait for regasm to finish
				}while(runRegAsm.HasExited == false);
				// A nonzero RegAsm exit code shows a message but setup still goes on to the
				// restart prompt.
				if (runRegAsm.ExitCode != 0)
				{
					strMessage = MultiLanguageData["EZ_Message_23"];
					if (strMessage == null || strMessage == String.Empty)
						strMessage = @"Failed EZGinaCrypto.dll registration";
					EZMessageBox.ShowMessage(strMessage);
				}
			}
			catch(Exception)
			{
				//No big deal
			}

			// Fills the bar; the worker already stopped the timer, so the value stays at 100.
			MyProgressBar.Value = 100;
			strMessage = MultiLanguageData["EZ_Message_15"];
			if (strMessage == null || strMessage == String.Empty)
				strMessage = "Setup finished installing EZGina! EZGena will be functional de next time you boot your computer. Will you like to restart now?";
			if (EZMessageBox.ShowMessage(strMessage, "EZGena", Utilities.MyMessageMode.mode_yesno) == DialogResult.Yes)
			{
				Process runShutdown = new Process();
				runShutdown.StartInfo.FileName = @"shutdown";
				// Restart (-r), force running programs closed (-f), with no delay (-t 0).
				runShutdown.StartInfo.Arguments = @"-r -f -t 0";
				runShutdown.Start();
			}
			DialogResult = System.Windows.Forms.DialogResult.OK;
			ExitApp = true;
			Close();
		}

		private void MyTimer_Tick(object sender, System.EventArgs e)
		{
			// After Close the closing handler stops the timer, so this closes once.
			if (ExitApp)
				Close();

			// Wraps to zero: at 95, (95 + 5) % 100 = 0.
			MyProgressBar.Value = (MyProgressBar.Value + 5) % 100;
			Refresh();
		}

		/// <summary>
		/// Returns the first manifest resource whose full name ends with the given name, or null;
		/// suffix matching allows for the namespace prefix on resource names.
		/// </summary>
		private System.IO.Stream GetResourceStream(string resource)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			foreach(string strResource in assembly.GetManifestResourceNames())
				if(strResource.EndsWith(resource))
					return assembly.GetManifestResourceStream(strResource);
			return null;
		}

		/// <summary>
		/// Default title and OK-only mode.
		/// </summary>
		protected DialogResult ShowMessageDlg(string msg)
		{
			return ShowMessageDlg(msg, "ZenroLiaLogon", MyMessageMode.mode_ok);
		}

		/// <summary>
		/// Button captions come from the language file when present; otherwise EZMessageBox keeps
		/// its own.
		/// </summary>
		protected DialogResult ShowMessageDlg(string msg, string title, Utilities.MyMessageMode mode)
		{
			EZMessageBox messageBox = new EZMessageBox();
			string strMessage = MultiLanguageData["EZ_Message_YesText"];
			if (strMessage != null && strMessage != String.Empty)
				messageBox.YesText = strMessage;
			strMessage = MultiLanguageData["EZ_Message_NoText"];
			if (strMessage != null && strMessage != String.Empty)
				messageBox.NoText = strMessage;
			strMessage = MultiLanguageData["EZ_Message_OkText"];
			if (strMessage != null && strMessage != String.Empty)
				messageBox.OkText = strMessage;
			strMessage = MultiLanguageData["EZ_Message_CancelText"];
			if (strMessage != null && strMessage != String.Empty)
				messageBox.CancelText = strMessage;
			strMessage = MultiLanguageData["EZ_Message_YesToAllText"];
			if (strMessage != null && strMessage != String.Empty)
				messageBox.YesToAllText = strMessage;

			messageBox.AppLabelText = title;
			messageBox.Message = msg;
			messageBox.MessageMode = mode;

			return messageBox.ShowDialog();
		}

		#endregion

		private void EvvoFen_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// The timer stops first so no tick fires while the abort question is open.
			MyTimer.Stop();
			// An ExitApp close or a Windows shutdown is never questioned.
			if (ExitApp || e.CloseReason == CloseReason.WindowsShutDown)
			{
				DialogResult = System.Windows.Forms.DialogResult.OK;
				return;								
			}

			string strMessage = MultiLanguageData["EZ_Message_4"];
			if (strMessage == null || strMessage == String.Empty)
				strMessage = "Setup has not completed. Abort installation?";
			// Answering No cancels the close and restarts the timer; any other answer lets the
			// form close.
			if (ShowMessageDlg(strMessage, "ZenroLiaLogon", MyMessageMode.mode_yesno) == DialogResult.No)
			{
				MyTimer.Start();
				e.Cancel = true;
				return;
			}
			DialogResult = System.Windows.Forms.DialogResult.OK;
		}
	}
}
