/*
 * Shows a dialog with read-only directions above a grid of options taken from the tab-separated
 * choices string, and puts the picked option text in selChoice when the user clicks Select or
 * double-clicks a cell. Callers set directions and choices before the form loads and read
 * selChoice after it closes. selChoice stays empty if the form closes without a pick.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Timers;
using System.Drawing;

namespace DiscoMAR {
	public class frmGetAChoice : System.Windows.Forms.Form {
		private System.Windows.Forms.ToolStrip tsMain;
		private System.Windows.Forms.ToolStripButton tsBtnSel;
		private System.Windows.Forms.TextBox txtDirections;
		private System.Windows.Forms.GroupBox grpChoices;
		private System.Windows.Forms.DataGridView dgvChoices;
		public string directions;
		public string choices;
		public string selChoice;
		private IContainer components;

		public frmGetAChoice()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGetAChoice));
			tsMain = new ToolStrip();
			tsBtnSel = new ToolStripButton();
			txtDirections = new TextBox();
			grpChoices = new GroupBox();
			dgvChoices = new DataGridView();
			tsMain.SuspendLayout();
			grpChoices.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)dgvChoices).BeginInit();
			SuspendLayout();
			// 
			// tsMain
			// 
			tsMain.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tsMain.AutoSize = false;
			tsMain.Dock = DockStyle.None;
			tsMain.GripStyle = ToolStripGripStyle.Hidden;
			tsMain.Items.AddRange(new ToolStripItem[] { tsBtnSel });
			tsMain.Location = new Point(3, 13);
			tsMain.Name = "tsMain";
			tsMain.Size = new Size(395, 25);
			tsMain.TabIndex = 0;
			tsMain.Text = "toolStrip1";
			// 
			// tsBtnSel
			// 
			tsBtnSel.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnSel.Image")));
			tsBtnSel.ImageTransparentColor = Color.Magenta;
			tsBtnSel.Name = "tsBtnSel";
			tsBtnSel.Size = new Size(58, 22);
			tsBtnSel.Text = "Select";
			tsBtnSel.Click += tsBtnSel_Click;
			// 
			// txtDirections
			// 
			txtDirections.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			txtDirections.Location = new Point(22, 18);
			txtDirections.Multiline = true;
			txtDirections.Name = "txtDirections";
			txtDirections.ReadOnly = true;
			txtDirections.Size = new Size(402, 57);
			txtDirections.TabIndex = 1;
			txtDirections.TabStop = false;
			// 
			// grpChoices
			// 
			grpChoices.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left | AnchorStyles.Right;
			grpChoices.Controls.Add(dgvChoices);
			grpChoices.Controls.Add(tsMain);
			grpChoices.Location = new Point(22, 97);
			grpChoices.Name = "grpChoices";
			grpChoices.Size = new Size(402, 264);
			grpChoices.TabIndex = 2;
			grpChoices.TabStop = false;
			grpChoices.Text = "Choices:";
			// 
			// dgvChoices
			// 
			dgvChoices.AllowUserToAddRows = false;
			dgvChoices.AllowUserToDeleteRows = false;
			dgvChoices.AllowUserToResizeRows = false;
			dgvChoices.Anchor = ((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
			dgvChoices.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			dgvChoices.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dgvChoices.Location = new Point(6, 41);
			dgvChoices.Name = "dgvChoices";
			dgvChoices.RowHeadersVisible = false;
			dgvChoices.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			dgvChoices.ShowEditingIcon = false;
			dgvChoices.Size = new Size(390, 217);
			dgvChoices.TabIndex = 1;
			dgvChoices.CellContentDoubleClick += dgvChoices_CellContentDoubleClick;
			// 
			// frmGetAChoice
			// 
			AutoScaleDimensions = new SizeF(6.0F, 13.0F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(453, 388);
			Controls.Add(grpChoices);
			Controls.Add(txtDirections);
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			Name = "frmGetAChoice";
			Text = "frmGetAChoice";
			Load += frmGetAChoice_Load;
			tsMain.ResumeLayout(false);
			tsMain.PerformLayout();
			grpChoices.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)dgvChoices).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		private void frmGetAChoice_Load(object sender, System.EventArgs e)
		{
			if (string.IsNullOrEmpty(choices)) {
				choices = "";
			}
			selChoice = "";
			if (string.IsNullOrEmpty(directions)) {
				directions = "";
			}
			txtDirections.Text = directions;
			string[] stChoices;
			// Empty entries are dropped, so "a\t\tb" gives two rows, and an empty choices string
			// gives an empty grid.
			stChoices = choices.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			DataGridViewTextBoxColumn colChoice = new DataGridViewTextBoxColumn();
			colChoice.HeaderText = "Choice";
			colChoice.Name = "Choice";
			colChoice.ReadOnly = true;
			colChoice.Visible = true;
			dgvChoices.Columns.Add(colChoice);
			int i = 0;
			int iLimit = stChoices.Length;
			while (i < iLimit) {
				dgvChoices.Rows.Add();
				dgvChoices.Rows[i].Cells[0].Value = stChoices[i];
				i += 1;
			}
		}

		private void tsBtnSel_Click(object sender, System.EventArgs e)
		{
			try {
				// If nothing is picked, for example when there is no current row, the catch shows
				// a prompt and the form stays open.
				selChoice = dgvChoices.Rows[dgvChoices.CurrentRow.Index].Cells[0].Value.ToString();
				Close();
			} catch (Exception) {
				MessageBox.Show("Please make a selection.");
			}
		}

		private void dgvChoices_CellContentDoubleClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
			try {
				selChoice = dgvChoices.Rows[dgvChoices.CurrentRow.Index].Cells[0].Value.ToString();
				Close();
			} catch (Exception) {
				MessageBox.Show("Please make a selection.");
			}
		}

	}
}
