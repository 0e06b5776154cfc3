/*
 * Shows one grid cell's text for viewing or editing. The caller sets columnName, zoomtext and
 * bReadOnly, and Load copies them into the caption and the multiline box. OK copies the box back
 * into zoomtext and returns DialogResult.OK, while Cancel returns DialogResult.Cancel through
 * CancelButton.
 */
using System;
using System.Windows.Forms;
namespace DiscoMAR
{
	/// <summary>
	/// Shows one cell's text in a larger box; editable unless bReadOnly is set.
	/// </summary>
	public class frmZoom : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtZoom;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public bool bReadOnly;
		public string columnName;
		public string zoomtext;

		private System.ComponentModel.Container components = null;

		public frmZoom()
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
			this.txtZoom = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtZoom
			// 
			this.txtZoom.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.txtZoom.Location = new System.Drawing.Point(12, 12);
			this.txtZoom.Multiline = true;
			this.txtZoom.Name = "txtZoom";
			this.txtZoom.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtZoom.Size = new System.Drawing.Size(410, 200);
			this.txtZoom.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(266, 222);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(347, 222);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// frmZoom
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(434, 257);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtZoom);
			this.MinimizeBox = false;
			this.Name = "frmZoom";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Zoom";
			this.Load += new System.EventHandler(this.frmZoom_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The public fields are read here rather than in the constructor, so they must be set
		/// before the form is shown.
		/// </summary>
		private void frmZoom_Load(object sender, System.EventArgs e)
		{
			this.Text = columnName;
			txtZoom.Text = zoomtext;
			// ReadOnly only blocks typing; text set in code still comes back through OK.
			txtZoom.ReadOnly = bReadOnly;
		}

		/// <summary>
		/// Only OK hands the text back; Cancel leaves zoomtext as it was.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			zoomtext = txtZoom.Text;
			this.DialogResult = DialogResult.OK;
		}
	}
}
