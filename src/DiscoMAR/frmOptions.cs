/*
 * Options dialog that edits connection settings for a hosted server and a local working folder,
 * and saves them to CTDM.ini beside the running assembly. A caller fills the public fields before
 * showing the form. Load copies those fields into the controls. Save and Close validates the
 * controls, copies them back to the fields, writes the file and sets bSave so the caller can tell
 * whether anything was stored. The Hosted radio buttons enable or disable the connection group,
 * and Test Connection runs WinSCP.com as a child process with a short open script to check the
 * entered values.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Diagnostics;
namespace DiscoMAR
{
	/// <summary>
	/// Summary description for frmOptions.
	/// </summary>
	public class frmOptions : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox grpHosted;
		private System.Windows.Forms.RadioButton rdoHostedNo;
		private System.Windows.Forms.RadioButton rdoHostedYes;
		private System.Windows.Forms.GroupBox grpSFTP;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label lblUser;
		private System.Windows.Forms.TextBox txtPort;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.TextBox txtSFTPServer;
		private System.Windows.Forms.Label lblSFTPServer;
		private System.Windows.Forms.TextBox txtCompletedMedPassDirectory;
		private System.Windows.Forms.Label lblCompletedMedPass;
		private System.Windows.Forms.TextBox txtPendingMedPassDirectory;
		private System.Windows.Forms.Label lblPendingMedPass;
		private System.Windows.Forms.Button btnTest;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Label lblLocalMedPassFolder;
		private System.Windows.Forms.TextBox txtMedPassFolder;
		private System.Windows.Forms.Button btnSelFolder;
		private System.Windows.Forms.ToolStrip tsMain;
		private System.Windows.Forms.ToolStripButton tsBtnSaveClose;


		/// <summary>
		/// Set true only after the settings file is written. Set false when a hosted-mode check
		/// fails, which leaves the form open.
		/// </summary>
		public bool bSave;
		/// <summary>
		/// Chooses what is written: when false, only the working folder line follows HOSTED~N.
		/// </summary>
		public bool bHosted;
		public string sftpServer;
		public string sftpUser;
		public string sftpPassword;
		/// <summary>
		/// Kept as text; it is checked as an integer only on save and test, never when loaded.
		/// </summary>
		public string sftpPort;
		public string sftpPendingFolder;
		public string sftpCompleteFolder;
		public string medPassFolder;
		public string sftpKey;
		private System.Windows.Forms.TextBox txtKey;
		private System.Windows.Forms.Label lblKey;




		private System.ComponentModel.Container components = null;

		public frmOptions()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmOptions));
			this.grpHosted = new System.Windows.Forms.GroupBox();
			this.rdoHostedNo = new System.Windows.Forms.RadioButton();
			this.rdoHostedYes = new System.Windows.Forms.RadioButton();
			this.grpSFTP = new System.Windows.Forms.GroupBox();
			this.txtKey = new System.Windows.Forms.TextBox();
			this.lblKey = new System.Windows.Forms.Label();
			this.txtCompletedMedPassDirectory = new System.Windows.Forms.TextBox();
			this.lblCompletedMedPass = new System.Windows.Forms.Label();
			this.txtPendingMedPassDirectory = new System.Windows.Forms.TextBox();
			this.lblPendingMedPass = new System.Windows.Forms.Label();
			this.btnTest = new System.Windows.Forms.Button();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtUser = new System.Windows.Forms.TextBox();
			this.lblUser = new System.Windows.Forms.Label();
			this.txtPort = new System.Windows.Forms.TextBox();
			this.lblPort = new System.Windows.Forms.Label();
			this.txtSFTPServer = new System.Windows.Forms.TextBox();
			this.lblSFTPServer = new System.Windows.Forms.Label();
			this.lblLocalMedPassFolder = new System.Windows.Forms.Label();
			this.txtMedPassFolder = new System.Windows.Forms.TextBox();
			this.btnSelFolder = new System.Windows.Forms.Button();
			this.tsMain = new System.Windows.Forms.ToolStrip();
			this.tsBtnSaveClose = new System.Windows.Forms.ToolStripButton();
			this.grpHosted.SuspendLayout();
			this.grpSFTP.SuspendLayout();
			this.tsMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpHosted
			// 
			this.grpHosted.Controls.Add(this.rdoHostedNo);
			this.grpHosted.Controls.Add(this.rdoHostedYes);
			this.grpHosted.Location = new System.Drawing.Point(12, 30);
			this.grpHosted.Name = "grpHosted";
			this.grpHosted.Size = new System.Drawing.Size(159, 45);
			this.grpHosted.TabIndex = 0;
			this.grpHosted.TabStop = false;
			this.grpHosted.Text = "Hosted/Cloud Environment:";
			// 
			// rdoHostedNo
			// 
			this.rdoHostedNo.AutoSize = true;
			this.rdoHostedNo.Checked = true;
			this.rdoHostedNo.Location = new System.Drawing.Point(74, 19);
			this.rdoHostedNo.Name = "rdoHostedNo";
			this.rdoHostedNo.Size = new System.Drawing.Size(39, 17);
			this.rdoHostedNo.TabIndex = 1;
			this.rdoHostedNo.TabStop = true;
			this.rdoHostedNo.Text = "No";
			this.rdoHostedNo.UseVisualStyleBackColor = true;
			// 
			// rdoHostedYes
			// 
			this.rdoHostedYes.AutoSize = true;
			this.rdoHostedYes.Location = new System.Drawing.Point(15, 19);
			this.rdoHostedYes.Name = "rdoHostedYes";
			this.rdoHostedYes.Size = new System.Drawing.Size(43, 17);
			this.rdoHostedYes.TabIndex = 0;
			this.rdoHostedYes.Text = "Yes";
			this.rdoHostedYes.UseVisualStyleBackColor = true;
			this.rdoHostedYes.CheckedChanged += new System.EventHandler(this.rdoHostedYes_CheckedChanged);
			// 
			// grpSFTP
			// 
			this.grpSFTP.Controls.Add(this.txtKey);
			this.grpSFTP.Controls.Add(this.lblKey);
			this.grpSFTP.Controls.Add(this.txtCompletedMedPassDirectory);
			this.grpSFTP.Controls.Add(this.lblCompletedMedPass);
			this.grpSFTP.Controls.Add(this.txtPendingMedPassDirectory);
			this.grpSFTP.Controls.Add(this.lblPendingMedPass);
			this.grpSFTP.Controls.Add(this.btnTest);
			this.grpSFTP.Controls.Add(this.txtPassword);
			this.grpSFTP.Controls.Add(this.lblPassword);
			this.grpSFTP.Controls.Add(this.txtUser);
			this.grpSFTP.Controls.Add(this.lblUser);
			this.grpSFTP.Controls.Add(this.txtPort);
			this.grpSFTP.Controls.Add(this.lblPort);
			this.grpSFTP.Controls.Add(this.txtSFTPServer);
			this.grpSFTP.Controls.Add(this.lblSFTPServer);
			this.grpSFTP.Enabled = false;
			this.grpSFTP.Location = new System.Drawing.Point(12, 91);
			this.grpSFTP.Name = "grpSFTP";
			this.grpSFTP.Size = new System.Drawing.Size(518, 199);
			this.grpSFTP.TabIndex = 1;
			this.grpSFTP.TabStop = false;
			this.grpSFTP.Text = "Connection Info:";
			// 
			// txtKey
			// 
			this.txtKey.Location = new System.Drawing.Point(64, 88);
			this.txtKey.Name = "txtKey";
			this.txtKey.Size = new System.Drawing.Size(321, 20);
			this.txtKey.TabIndex = 10;
			// 
			// lblKey
			// 
			this.lblKey.AutoSize = true;
			this.lblKey.Location = new System.Drawing.Point(17, 91);
			this.lblKey.Name = "lblKey";
			this.lblKey.Size = new System.Drawing.Size(28, 13);
			this.lblKey.TabIndex = 13;
			this.lblKey.Text = "Key:";
			// 
			// txtCompletedMedPassDirectory
			// 
			this.txtCompletedMedPassDirectory.Location = new System.Drawing.Point(178, 151);
			this.txtCompletedMedPassDirectory.Name = "txtCompletedMedPassDirectory";
			this.txtCompletedMedPassDirectory.Size = new System.Drawing.Size(207, 20);
			this.txtCompletedMedPassDirectory.TabIndex = 12;
			// 
			// lblCompletedMedPass
			// 
			this.lblCompletedMedPass.AutoSize = true;
			this.lblCompletedMedPass.Location = new System.Drawing.Point(17, 154);
			this.lblCompletedMedPass.Name = "lblCompletedMedPass";
			this.lblCompletedMedPass.Size = new System.Drawing.Size(155, 13);
			this.lblCompletedMedPass.TabIndex = 11;
			this.lblCompletedMedPass.Text = "Completed Med Pass Directory:";
			// 
			// txtPendingMedPassDirectory
			// 
			this.txtPendingMedPassDirectory.Location = new System.Drawing.Point(178, 118);
			this.txtPendingMedPassDirectory.Name = "txtPendingMedPassDirectory";
			this.txtPendingMedPassDirectory.Size = new System.Drawing.Size(207, 20);
			this.txtPendingMedPassDirectory.TabIndex = 11;
			// 
			// lblPendingMedPass
			// 
			this.lblPendingMedPass.AutoSize = true;
			this.lblPendingMedPass.Location = new System.Drawing.Point(17, 121);
			this.lblPendingMedPass.Name = "lblPendingMedPass";
			this.lblPendingMedPass.Size = new System.Drawing.Size(144, 13);
			this.lblPendingMedPass.TabIndex = 9;
			this.lblPendingMedPass.Text = "Pending Med Pass Directory:";
			// 
			// btnTest
			// 
			this.btnTest.Image = ((System.Drawing.Image)(resources.GetObject("btnTest.Image")));
			this.btnTest.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnTest.Location = new System.Drawing.Point(394, 53);
			this.btnTest.Name = "btnTest";
			this.btnTest.Size = new System.Drawing.Size(118, 23);
			this.btnTest.TabIndex = 8;
			this.btnTest.Text = "  Test Connection";
			this.btnTest.UseVisualStyleBackColor = true;
			this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(275, 55);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(110, 20);
			this.txtPassword.TabIndex = 7;
			this.txtPassword.UseSystemPasswordChar = true;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(216, 58);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(53, 13);
			this.lblPassword.TabIndex = 6;
			this.lblPassword.Text = "Password";
			// 
			// txtUser
			// 
			this.txtUser.Location = new System.Drawing.Point(64, 55);
			this.txtUser.Name = "txtUser";
			this.txtUser.Size = new System.Drawing.Size(136, 20);
			this.txtUser.TabIndex = 5;
			// 
			// lblUser
			// 
			this.lblUser.AutoSize = true;
			this.lblUser.Location = new System.Drawing.Point(17, 58);
			this.lblUser.Name = "lblUser";
			this.lblUser.Size = new System.Drawing.Size(32, 13);
			this.lblUser.TabIndex = 4;
			this.lblUser.Text = "User:";
			// 
			// txtPort
			// 
			this.txtPort.Location = new System.Drawing.Point(430, 22);
			this.txtPort.Name = "txtPort";
			this.txtPort.Size = new System.Drawing.Size(82, 20);
			this.txtPort.TabIndex = 3;
			this.txtPort.Text = "22";
			this.txtPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// lblPort
			// 
			this.lblPort.AutoSize = true;
			this.lblPort.Location = new System.Drawing.Point(391, 25);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(29, 13);
			this.lblPort.TabIndex = 2;
			this.lblPort.Text = "Port:";
			// 
			// txtSFTPServer
			// 
			this.txtSFTPServer.Location = new System.Drawing.Point(64, 22);
			this.txtSFTPServer.Name = "txtSFTPServer";
			this.txtSFTPServer.Size = new System.Drawing.Size(321, 20);
			this.txtSFTPServer.TabIndex = 1;
			// 
			// lblSFTPServer
			// 
			this.lblSFTPServer.AutoSize = true;
			this.lblSFTPServer.Location = new System.Drawing.Point(17, 25);
			this.lblSFTPServer.Name = "lblSFTPServer";
			this.lblSFTPServer.Size = new System.Drawing.Size(41, 13);
			this.lblSFTPServer.TabIndex = 0;
			this.lblSFTPServer.Text = "Server:";
			// 
			// lblLocalMedPassFolder
			// 
			this.lblLocalMedPassFolder.AutoSize = true;
			this.lblLocalMedPassFolder.Location = new System.Drawing.Point(29, 316);
			this.lblLocalMedPassFolder.Name = "lblLocalMedPassFolder";
			this.lblLocalMedPassFolder.Size = new System.Drawing.Size(118, 13);
			this.lblLocalMedPassFolder.TabIndex = 2;
			this.lblLocalMedPassFolder.Text = "Local Med Pass Folder:";
			// 
			// txtMedPassFolder
			// 
			this.txtMedPassFolder.Location = new System.Drawing.Point(153, 313);
			this.txtMedPassFolder.Name = "txtMedPassFolder";
			this.txtMedPassFolder.ReadOnly = true;
			this.txtMedPassFolder.Size = new System.Drawing.Size(244, 20);
			this.txtMedPassFolder.TabIndex = 3;
			// 
			// btnSelFolder
			// 
			this.btnSelFolder.Image = ((System.Drawing.Image)(resources.GetObject("btnSelFolder.Image")));
			this.btnSelFolder.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnSelFolder.Location = new System.Drawing.Point(406, 311);
			this.btnSelFolder.Name = "btnSelFolder";
			this.btnSelFolder.Size = new System.Drawing.Size(118, 23);
			this.btnSelFolder.TabIndex = 4;
			this.btnSelFolder.Text = "Select Folder";
			this.btnSelFolder.UseVisualStyleBackColor = true;
			this.btnSelFolder.Click += new System.EventHandler(this.btnSelFolder_Click);
			// 
			// tsMain
			// 
			this.tsMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsBtnSaveClose});
			this.tsMain.Location = new System.Drawing.Point(0, 0);
			this.tsMain.Name = "tsMain";
			this.tsMain.Size = new System.Drawing.Size(542, 25);
			this.tsMain.TabIndex = 5;
			this.tsMain.Text = "toolStrip1";
			// 
			// tsBtnSaveClose
			// 
			this.tsBtnSaveClose.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnSaveClose.Image")));
			this.tsBtnSaveClose.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsBtnSaveClose.Name = "tsBtnSaveClose";
			this.tsBtnSaveClose.Size = new System.Drawing.Size(106, 22);
			this.tsBtnSaveClose.Text = "Save and Close";
			this.tsBtnSaveClose.Click += new System.EventHandler(this.tsBtnSaveClose_Click);
			// 
			// frmOptions
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(542, 353);
			this.Controls.Add(this.tsMain);
			this.Controls.Add(this.btnSelFolder);
			this.Controls.Add(this.txtMedPassFolder);
			this.Controls.Add(this.lblLocalMedPassFolder);
			this.Controls.Add(this.grpSFTP);
			this.Controls.Add(this.grpHosted);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmOptions";
			this.Text = "Options";
			this.Load += new System.EventHandler(this.frmOptions_Load);
			this.grpHosted.ResumeLayout(false);
			this.grpHosted.PerformLayout();
			this.grpSFTP.ResumeLayout(false);
			this.grpSFTP.PerformLayout();
			this.tsMain.ResumeLayout(false);
			this.tsMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Load reads the public fields, so they must be assigned before the form is shown. Each
		/// null becomes an empty string, so the text boxes never receive null.
		/// </summary>
		private void frmOptions_Load(object sender, System.EventArgs e)
		{
			if(sftpServer == null)
			{
				sftpServer = "";
			}
			if(sftpUser == null)
			{
				sftpUser = "";
			}
			if(sftpPassword == null)
			{
				sftpPassword = "";
			}
			if(sftpPort == null)
			{
				sftpPort = "";
			}
			if(sftpKey == null)
			{
				sftpKey="";
			}
			if(sftpPendingFolder == null)
			{
				sftpPendingFolder = "";
			}
			if(sftpCompleteFolder == null)
			{
				sftpCompleteFolder = "";
			}
			if(medPassFolder == null)
			{
				medPassFolder = "";
			}
			// Saved connection values are shown only in hosted mode. The working folder applies in
			// both modes, so it is always shown and saved again as it was.
			txtMedPassFolder.Text = medPassFolder;
			if(bHosted == true)
			{
				// Checking Yes raises rdoHostedYes_CheckedChanged, which enables the connection
				// group that the designer starts disabled.
				rdoHostedYes.Checked = true;
				txtSFTPServer.Text = sftpServer;
				txtUser.Text = sftpUser;
				txtPassword.Text = sftpPassword;
				txtPort.Text = sftpPort;
				txtKey.Text = sftpKey;
				txtCompletedMedPassDirectory.Text = sftpCompleteFolder;
				txtPendingMedPassDirectory.Text = sftpPendingFolder;
			}
			else
			{
				rdoHostedNo.Checked = true;
			}
		}

		/// <summary>
		/// Only the Yes button has this handler. Because both buttons share one group, unchecking
		/// Yes also raises it and disables the connection group again.
		/// </summary>
		private void rdoHostedYes_CheckedChanged(object sender, System.EventArgs e)
		{
			if(rdoHostedYes.Checked == true)
			{
				grpSFTP.Enabled = true;
			}
			else
			{
				grpSFTP.Enabled = false;
			}
		}

		private void btnSelFolder_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog fbdFolder = new FolderBrowserDialog();
			fbdFolder.Description="Select Folder";
			fbdFolder.ShowNewFolderButton = true;
			// Cancelling keeps the previous folder. The text box is read-only, so this dialog is
			// the only way to change it.
			if(fbdFolder.ShowDialog() == DialogResult.OK)
			{
				txtMedPassFolder.Text = fbdFolder.SelectedPath;
			}
		}

		/// <summary>
		/// Checks run in a fixed order: server, port, user, completed folder, pending folder. The
		/// first one that is empty shows a message and returns before anything is written. Password
		/// and key may be left empty.
		/// </summary>
		private void tsBtnSaveClose_Click(object sender, System.EventArgs e)
		{
			if(rdoHostedYes.Checked == true)
			{
				if(txtSFTPServer.Text.Trim() == "")
				{
					MessageBox.Show("Please enter a server.");
					bSave = false;
					return;
				}
				else
				{
					int iPort;
					// TryParse rejects non-numeric text, so "22a" fails and "22" passes.
					if(txtPort.Text.Trim() == "" || int.TryParse(txtPort.Text,out iPort)==false)
					{
						MessageBox.Show("Please enter a valid port number.");
						bSave = false;
						return;
					}
					else
					{
						if(txtUser.Text.Trim() == "")
						{
							MessageBox.Show("Please enter a user.");
							bSave = false;
							return;
						}
						else
						{
						
							if(txtCompletedMedPassDirectory.Text.Trim() == "")
							{
								MessageBox.Show("Please enter a completed med pass folder.");
								bSave = false;
								return;
							}
							else
							{
								if(txtPendingMedPassDirectory.Text.Trim() == "")
								{
									MessageBox.Show("Please enter a pending med pass folder.");
									bSave = false;
									return;
								}
								else
								{
									bHosted = true;
									sftpServer = txtSFTPServer.Text;
									sftpUser = txtUser.Text;
									sftpPassword = txtPassword.Text;
									sftpPort = txtPort.Text;
									sftpKey = txtKey.Text;
									sftpPendingFolder = txtPendingMedPassDirectory.Text;
									sftpCompleteFolder = txtCompletedMedPassDirectory.Text;
								}
							}
						}
					}
				}

			}
			else
			{
				// Choosing non-hosted clears every stored connection value, so turning hosted mode
				// on later starts from blank fields.
				bHosted = false;
				sftpServer = "";
				sftpUser = "";
				sftpPassword = "";
				sftpPort = "";
				sftpKey = "";
				sftpPendingFolder = "";
				sftpCompleteFolder = "";
			}
			medPassFolder = txtMedPassFolder.Text;

			// The file is always placed next to the running assembly and overwritten rather than
			// appended, with one KEY~value pair per line, for example PORT~22.
			string sFilename = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			sFilename += "\\CTDM.ini";
			//write it
			StreamWriter sw = new StreamWriter(sFilename, false);
			//write the file

			
			if(bHosted == true)
			{
				sw.WriteLine("HOSTED~Y");
				sw.WriteLine("SERVER~" + sftpServer);
				sw.WriteLine("PORT~" + sftpPort);
				sw.WriteLine("KEY~" + sftpKey);
				sw.WriteLine("USER~" + sftpUser);
				sw.WriteLine("PASSWORD~" + sftpPassword);
				sw.WriteLine("PENDING~" + sftpPendingFolder);
				sw.WriteLine("COMPLETE~" + sftpCompleteFolder);
			}
			else
			{
				sw.WriteLine("HOSTED~N");
			}

			// Written in both modes after the hosted block, so it is always the last line.
			sw.WriteLine("WORKING~" + medPassFolder);

			sw.Close();
			bSave = true;
			this.Close();
		}

		/// <summary>
		/// Repeats the save checks but leaves bSave and the stored fields untouched, so a test
		/// never changes saved settings.
		/// </summary>
		private void btnTest_Click(object sender, System.EventArgs e)
		{
			//test connection to server
			if(txtSFTPServer.Text.Trim() == "")
			{
				MessageBox.Show("Please enter a server.");
				return;
			}
			else
			{
				int iPort;
				if(txtPort.Text.Trim() == "" || int.TryParse(txtPort.Text,out iPort) == false)
				{
					MessageBox.Show("Please enter a valid port number.");
					return;
				}

				if(txtUser.Text.Trim() == "")
				{
					MessageBox.Show("Please enter a user.");
					return;
				}

				if(txtCompletedMedPassDirectory.Text.Trim() == "")
				{
					MessageBox.Show("Please enter a completed med pass folder.");
					return;
				}

				if(txtPendingMedPassDirectory.Text.Trim() == "")
				{
					MessageBox.Show("Please enter a pending med pass folder.");
					return;
				}

			}

			Process process = new Process();
			string sFilename = Assembly.GetExecutingAssembly().Location;
			sFilename = Path.GetDirectoryName(sFilename);
			sFilename += "\\Utilities\\WinSCP.com";
			// Looks first in a Utilities subfolder of the application folder, then in the
			// application folder itself. If neither holds WinSCP.com, the test stops with a
			// message.
			if(!File.Exists(sFilename))
			{
				//try and execute program
				sFilename = Assembly.GetExecutingAssembly().Location;
				sFilename = Path.GetDirectoryName(sFilename);
				sFilename += "\\WinSCP.com";

				if(!File.Exists(sFilename))
				{
					MessageBox.Show("WinSCP executable file (WinSCP.com) not found.\r\nPlease contact PeldeVia Support for assistance");
					return;
				}
				
			}

			process.StartInfo.FileName = sFilename;
			// Shell execute must be off for the standard streams to be redirected, and the script
			// is fed through standard input.
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardInput = true;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.CreateNoWindow = true;
			process.StartInfo.RedirectStandardError = true;
			process.Start();
			
			try
			{
				// Batch abort stops the script at the first error and confirm off suppresses
				// prompts, so a failed open ends the process with a nonzero exit code instead of
				// waiting for input.
				process.StandardInput.WriteLine("option batch abort");
				process.StandardInput.WriteLine("option confirm off");
				string openStr = "";
				// Only the exact text "21" selects plain FTP. Any other port, including " 21" with
				// a space, builds an SFTP address with a host key.
				if(txtPort.Text == "21")
				{
					// User and password are percent-escaped so characters such as @ or : stay
					// inside the credential part. For example, user a@b becomes a%40b.
					openStr = "FTP://" + Uri.EscapeDataString(txtUser.Text) + ":" + Uri.EscapeDataString(txtPassword.Text) + "@" + txtSFTPServer.Text + ":" + txtPort.Text;
				}
				else
				{
					// Double quotes inside the key are doubled so the key stays one quoted
					// argument on the open command.
					openStr = "SFTP://" + Uri.EscapeDataString(txtUser.Text) + ":" + Uri.EscapeDataString(txtPassword.Text) + "@" + txtSFTPServer.Text + ":" + txtPort.Text + " -hostkey=\"" + txtKey.Text.Replace("\"", "\"\"") + "\"";
				}
				process.StandardInput.WriteLine("open " + openStr);
				// Closing standard input ends the script, which lets the process exit so
				// WaitForExit can return.
				process.StandardInput.Close();
				process.WaitForExit();
				// Only exit code 0 counts as a successful connection.
				if(process.ExitCode == 0)
				{
					MessageBox.Show("Success!");
					return;
				}
				else
				{
					MessageBox.Show("Connection Failed.\r\nPlease check your settings and try again.");
				}
			}
			catch(Exception er)
			{
				MessageBox.Show(er.Message);
			}
			finally
			{
				process.Dispose();
			}
		}
	}
}
