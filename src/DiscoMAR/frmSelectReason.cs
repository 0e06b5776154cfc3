using System;
using System.Windows.Forms;
namespace DiscoMAR
{
	/// <summary>
	/// Asks why a dose was not administered: one of the med pass reasons or a new one typed in.
	/// </summary>
	public class frmSelectReason : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblReason;
		private System.Windows.Forms.ComboBox cmbReason;
		private System.Windows.Forms.Button btnOK;

		public string reasonList;
		public string selectReason;

		private System.ComponentModel.Container components = null;

		public frmSelectReason()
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
			this.lblReason = new System.Windows.Forms.Label();
			this.cmbReason = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblReason
			// 
			this.lblReason.AutoSize = true;
			this.lblReason.Location = new System.Drawing.Point(17, 19);
			this.lblReason.Name = "lblReason";
			this.lblReason.Size = new System.Drawing.Size(47, 13);
			this.lblReason.TabIndex = 0;
			this.lblReason.Text = "Reason:";
			// 
			// cmbReason
			// 
			this.cmbReason.Location = new System.Drawing.Point(70, 16);
			this.cmbReason.Name = "cmbReason";
			this.cmbReason.Size = new System.Drawing.Size(250, 21);
			this.cmbReason.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(245, 50);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// frmSelectReason
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(340, 87);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.cmbReason);
			this.Controls.Add(this.lblReason);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSelectReason";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Reason";
			this.Load += new System.EventHandler(this.frmSelectReason_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The caller shows the same instance again while the answer is empty, so the answer and
		/// the list start anew on every load.
		/// </summary>
		private void frmSelectReason_Load(object sender, System.EventArgs e)
		{
			selectReason = "";
			if(reasonList == null)
			{
				reasonList = "";
			}
			cmbReason.Items.Clear();
			cmbReason.Items.AddRange(reasonList.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
			cmbReason.Text = "";
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			selectReason = cmbReason.Text.Trim();
			this.Close();
		}
	}
}
