/*
 * Edits a dose grid backed by an XML file whose element values, apart from each dose's TLID, are
 * stored encrypted. fillFromXMLFile validates and parses the file, gates it behind LoginForm,
 * reads settings from MedPassDetails, builds columns from Columns and decrypts each Dose into a
 * row tagged with its TLID. Cell edits, drop-down choices, barcode scans and the finish step
 * re-encrypt values into that document and save it to xmlFile at once, mostly through
 * updateDoseXMLValue. Form1_Load defaults the settings from an INI file before any file opens, and
 * the transfer buttons script a WinSCP console session through standard input and read its XML
 * log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace DiscoMAR
{
    public class Form1 : Form
    {
#region VariableDefinitions
        private Label lblDate;
        private TextBox txtDate;
        private Label lblShift;
        private TextBox txtShift;
        private Label lblUser;
        private TextBox txtUser;
        private Label lblStatus;
        private TextBox txtStatus;
        private ToolStrip tsMain;
        private GroupBox grpDoses;
        private DataGridView dgvDoses;
        private ToolStrip tsDoses;
        private ToolStripButton tsBtnFinish;
        private ToolStripLabel tsLblCount;
        private ToolStripButton tsBtnOpenFile;

        /// <summary>
        /// Set while fillFromXMLFile writes cells, so dgvDoses_CellValueChanged returns at once
        /// instead of re-encrypting and saving every loaded value. It is cleared at the end of a
        /// load, on the invalid-file return and before a read error is rethrown.
        /// </summary>
        private bool bFillingGrid;
        /// <summary>
        /// Name of the grid column that scanned patient barcodes are compared with in
        /// Form1_KeyPress; taken from the AccountNumDescription detail when the file has one,
        /// otherwise BookingNum as set in Form1_Load.
        /// </summary>
        private string accountDesc;

        /// <summary>
        /// Path that every save writes to. Form1_Load turns null into an empty string, and an empty
        /// value is how tsBtnUpload_Click knows nothing is loaded; fillFromXMLFile sets it after a
        /// successful login, and the command line can set it before the first load.
        /// </summary>
        public string xmlFile;
        /// <summary>
        /// Outer XML of the first element whose name contains MedPass, captured by the validation
        /// pass in fillFromXMLFile and then parsed again into the document.
        /// </summary>
        string xmlText;
        /// <summary>
        /// True once the logged-in user's own barcode has been scanned; every load resets it, so
        /// each file needs a fresh user scan when user scanning is required.
        /// </summary>
        bool bUserVerified;
        /// <summary>
        /// The three Required/Enabled pairs come from the UserScan, MedScan and PtScan details: Y
        /// sets both, O sets only Enabled, and anything else clears both. Enabled governs barcode
        /// matching and the Unable to Scan button; Required governs the Administered gate and red
        /// versus yellow cell colouring. A file without one of these details leaves that pair as
        /// the previous load set it.
        /// </summary>
        bool bUserScanRequired;
        bool bUserScanEnabled;
        bool bMedScanRequired;
        bool bMedScanEnabled;
        bool bPtScanRequired;
        bool bPtScanEnabled;
        /// <summary>
        /// When true, tsBtnFinish_Click refuses to finish while any dose has an empty Administered
        /// value instead of offering to mark those doses No; only a decrypted PreventAllNoDoses
        /// value of exactly Y sets it.
        /// </summary>
        bool bPreventAllNoDoses;

        /// <summary>
        /// Shows the Upload and Download buttons; Form1_Load resets it to false before reading the
        /// HOSTED line of the INI file, and tsBtnOptions_Click can change it.
        /// </summary>
        public bool bHosted;
        /// <summary>
        /// Connection settings that the transfer handlers splice into the WinSCP open command; a
        /// port of exactly 21 selects FTP and any other value selects SFTP with sftpKey as the host
        /// key. Form1_Load turns nulls into empty strings so string operations on them do not
        /// throw.
        /// </summary>
        public string sftpServer;
        public string sftpUser;
        public string sftpPassword;
        public string sftpPort;
        public string sftpPendingFolder;
        public string sftpCompleteFolder;
        public string sftpKey;
        /// <summary>
        /// Local folder for med pass files: the open dialog starts here and downloads are saved
        /// here. When the INI gives none, Form1_Load uses a MedPass folder beside the executable
        /// and tries to create it.
        /// </summary>
        public string medPassFolder;
        /// <summary>
        /// Account number of the logged-in user from LoginForm; a scan matches the user only when
        /// its text equals this exactly.
        /// </summary>
        string userBarcode;
        /// <summary>
        /// Parsed document whose values stay encrypted and which every edit changes and saves.
        /// fillFromXMLFile replaces it only after a successful login, so a cancelled login leaves
        /// the previous file's document in use.
        /// </summary>
        private XmlDocument xmlDoc;
        /// <summary>
        /// Editing control of the drop-down cell being edited, captured in
        /// dgvDoses_EditingControlShowing; ComboBox_DropDownClosed reads the chosen text from it.
        /// </summary>
        private ComboBox cmb;
        private TextBox txt;
        private GroupBox grpLegend;
        private Label lblOrange;
        private TextBox txtLegOrange;
        private Label lblBlue;
        private TextBox txtLegBlue;
        private Label lblPink;
        private Label lblRed;
        private Label lblGreen;
        private TextBox txtLegPink;
        private TextBox txtLegRed;
        private TextBox txtLegGreen;
        private ToolStripLabel tsLblLocked;
        private GroupBox grpMedPassDetails;
        private ToolStripButton tsBtnUnlockGrid;
        /// <summary>
        /// Tab-separated reasons offered by frmSelectReason, loaded from the Reasons detail;
        /// reasons typed during the session are appended in memory with a trailing tab.
        /// </summary>
        string reasonList;
        private TextBox txtDesc;
        private Label lblDesc;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton tsBtnZoom;
        /// <summary>
        /// Keystroke collector for scanners, created fresh on each successful load and given the
        /// start and end characters from the file; Form1_KeyPress feeds it every key.
        /// </summary>
        private BarCode barcode;
        private Label lblYellow;
        private TextBox txtLegYellow;
        private ToolStripButton btnUnableToScan;
        private ToolStripButton tsBtnDownload;
        private ToolStripButton tsBtnUpload;
        private ToolStripButton tsBtnOptions;
        /// <summary>
        /// Reader on the current file's path, opened again by fillFromXMLFile after validation;
        /// tsBtnUpload_Click closes it before handing the file to WinSCP.
        /// </summary>
        XmlTextReader reader;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripLabel tsLblTextSize;
        private ToolStripComboBox tsCmbTextSize;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripLabel tsLblFind;
        private ToolStripTextBox tsTxtFind;
        private ToolStripButton tsBtnFindPrev;
        private ToolStripButton tsBtnFindNext;
        private System.ComponentModel.Container components;
#endregion

        public Form1()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout; grid columns are not defined here because fillFromXMLFile
        /// creates them per file. KeyPreview lets Form1_KeyPress see scanner keystrokes before the
        /// focused control, EditOnEnter opens a cell's editor, and with it the drop-down handlers,
        /// as soon as the cell is entered, and Finish starts disabled until a loaded file's status
        /// is not Complete.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.lblDate = new System.Windows.Forms.Label();
            this.txtDate = new System.Windows.Forms.TextBox();
            this.lblShift = new System.Windows.Forms.Label();
            this.txtShift = new System.Windows.Forms.TextBox();
            this.lblUser = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.tsMain = new System.Windows.Forms.ToolStrip();
            this.tsBtnFinish = new System.Windows.Forms.ToolStripButton();
            this.tsBtnOpenFile = new System.Windows.Forms.ToolStripButton();
            this.tsBtnUnlockGrid = new System.Windows.Forms.ToolStripButton();
            this.tsBtnDownload = new System.Windows.Forms.ToolStripButton();
            this.tsBtnUpload = new System.Windows.Forms.ToolStripButton();
            this.tsBtnOptions = new System.Windows.Forms.ToolStripButton();
            this.grpDoses = new System.Windows.Forms.GroupBox();
            this.tsDoses = new System.Windows.Forms.ToolStrip();
            this.tsLblCount = new System.Windows.Forms.ToolStripLabel();
            this.tsLblLocked = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsBtnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnUnableToScan = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsLblTextSize = new System.Windows.Forms.ToolStripLabel();
            this.tsCmbTextSize = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsLblFind = new System.Windows.Forms.ToolStripLabel();
            this.tsTxtFind = new System.Windows.Forms.ToolStripTextBox();
            this.tsBtnFindPrev = new System.Windows.Forms.ToolStripButton();
            this.tsBtnFindNext = new System.Windows.Forms.ToolStripButton();
            this.dgvDoses = new System.Windows.Forms.DataGridView();
            this.grpLegend = new System.Windows.Forms.GroupBox();
            this.lblYellow = new System.Windows.Forms.Label();
            this.txtLegYellow = new System.Windows.Forms.TextBox();
            this.lblOrange = new System.Windows.Forms.Label();
            this.txtLegOrange = new System.Windows.Forms.TextBox();
            this.lblBlue = new System.Windows.Forms.Label();
            this.txtLegBlue = new System.Windows.Forms.TextBox();
            this.lblPink = new System.Windows.Forms.Label();
            this.lblRed = new System.Windows.Forms.Label();
            this.lblGreen = new System.Windows.Forms.Label();
            this.txtLegPink = new System.Windows.Forms.TextBox();
            this.txtLegRed = new System.Windows.Forms.TextBox();
            this.txtLegGreen = new System.Windows.Forms.TextBox();
            this.grpMedPassDetails = new System.Windows.Forms.GroupBox();
            this.lblDesc = new System.Windows.Forms.Label();
            this.txtDesc = new System.Windows.Forms.TextBox();
            this.tsMain.SuspendLayout();
            this.grpDoses.SuspendLayout();
            this.tsDoses.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDoses)).BeginInit();
            this.grpLegend.SuspendLayout();
            this.grpMedPassDetails.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDate
            // 
            this.lblDate.AutoSize = true;
            this.lblDate.Location = new System.Drawing.Point(6, 54);
            this.lblDate.Name = "lblDate";
            this.lblDate.Size = new System.Drawing.Size(33, 13);
            this.lblDate.TabIndex = 0;
            this.lblDate.Text = "Date:";
            // 
            // txtDate
            // 
            this.txtDate.Location = new System.Drawing.Point(76, 51);
            this.txtDate.Name = "txtDate";
            this.txtDate.ReadOnly = true;
            this.txtDate.Size = new System.Drawing.Size(115, 20);
            this.txtDate.TabIndex = 1;
            this.txtDate.TabStop = false;
            // 
            // lblShift
            // 
            this.lblShift.AutoSize = true;
            this.lblShift.Location = new System.Drawing.Point(209, 54);
            this.lblShift.Name = "lblShift";
            this.lblShift.Size = new System.Drawing.Size(31, 13);
            this.lblShift.TabIndex = 2;
            this.lblShift.Text = "Shift:";
            // 
            // txtShift
            // 
            this.txtShift.Location = new System.Drawing.Point(256, 51);
            this.txtShift.Name = "txtShift";
            this.txtShift.ReadOnly = true;
            this.txtShift.Size = new System.Drawing.Size(146, 20);
            this.txtShift.TabIndex = 3;
            this.txtShift.TabStop = false;
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new System.Drawing.Point(7, 81);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(32, 13);
            this.lblUser.TabIndex = 4;
            this.lblUser.Text = "User:";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(76, 78);
            this.txtUser.Name = "txtUser";
            this.txtUser.ReadOnly = true;
            this.txtUser.Size = new System.Drawing.Size(115, 20);
            this.txtUser.TabIndex = 5;
            this.txtUser.TabStop = false;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(209, 81);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(40, 13);
            this.lblStatus.TabIndex = 6;
            this.lblStatus.Text = "Status:";
            // 
            // txtStatus
            // 
            this.txtStatus.Location = new System.Drawing.Point(256, 78);
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.Size = new System.Drawing.Size(146, 20);
            this.txtStatus.TabIndex = 7;
            this.txtStatus.TabStop = false;
            // 
            // tsMain
            // 
            this.tsMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsBtnFinish,
            this.tsBtnOpenFile,
            this.tsBtnUnlockGrid,
            this.tsBtnDownload,
            this.tsBtnUpload,
            this.tsBtnOptions});
            this.tsMain.Location = new System.Drawing.Point(0, 0);
            this.tsMain.Name = "tsMain";
            this.tsMain.Size = new System.Drawing.Size(984, 25);
            this.tsMain.TabIndex = 8;
            this.tsMain.Text = "toolStrip1";
            // 
            // tsBtnFinish
            // 
            this.tsBtnFinish.Enabled = false;
            this.tsBtnFinish.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnFinish.Image")));
            this.tsBtnFinish.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnFinish.Name = "tsBtnFinish";
            this.tsBtnFinish.Size = new System.Drawing.Size(111, 22);
            this.tsBtnFinish.Text = "Finish Med Pass";
            this.tsBtnFinish.Click += new System.EventHandler(this.tsBtnFinish_Click);
            // 
            // tsBtnOpenFile
            // 
            this.tsBtnOpenFile.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnOpenFile.Image")));
            this.tsBtnOpenFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnOpenFile.Name = "tsBtnOpenFile";
            this.tsBtnOpenFile.Size = new System.Drawing.Size(77, 22);
            this.tsBtnOpenFile.Text = "Open File";
            this.tsBtnOpenFile.Click += new System.EventHandler(this.tsBtnOpenFile_Click);
            // 
            // tsBtnUnlockGrid
            // 
            this.tsBtnUnlockGrid.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnUnlockGrid.Image")));
            this.tsBtnUnlockGrid.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnUnlockGrid.Name = "tsBtnUnlockGrid";
            this.tsBtnUnlockGrid.Size = new System.Drawing.Size(119, 22);
            this.tsBtnUnlockGrid.Text = "Lock/Unlock Grid";
            this.tsBtnUnlockGrid.Visible = false;
            this.tsBtnUnlockGrid.Click += new System.EventHandler(this.tsBtnUnlockGrid_Click);
            // 
            // tsBtnDownload
            // 
            this.tsBtnDownload.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnDownload.Image")));
            this.tsBtnDownload.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnDownload.Name = "tsBtnDownload";
            this.tsBtnDownload.Size = new System.Drawing.Size(134, 22);
            this.tsBtnDownload.Text = "Download Med Pass";
            this.tsBtnDownload.Click += new System.EventHandler(this.tsBtnDownload_Click);
            // 
            // tsBtnUpload
            // 
            this.tsBtnUpload.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnUpload.Image")));
            this.tsBtnUpload.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnUpload.Name = "tsBtnUpload";
            this.tsBtnUpload.Size = new System.Drawing.Size(118, 22);
            this.tsBtnUpload.Text = "Upload Med Pass";
            this.tsBtnUpload.Click += new System.EventHandler(this.tsBtnUpload_Click);
            // 
            // tsBtnOptions
            // 
            this.tsBtnOptions.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnOptions.Image")));
            this.tsBtnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnOptions.Name = "tsBtnOptions";
            this.tsBtnOptions.Size = new System.Drawing.Size(69, 22);
            this.tsBtnOptions.Text = "Options";
            this.tsBtnOptions.Click += new System.EventHandler(this.tsBtnOptions_Click);
            // 
            // grpDoses
            // 
            this.grpDoses.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpDoses.Controls.Add(this.tsDoses);
            this.grpDoses.Controls.Add(this.dgvDoses);
            this.grpDoses.Location = new System.Drawing.Point(16, 153);
            this.grpDoses.Name = "grpDoses";
            this.grpDoses.Size = new System.Drawing.Size(956, 532);
            this.grpDoses.TabIndex = 9;
            this.grpDoses.TabStop = false;
            this.grpDoses.Text = "Doses:";
            // 
            // tsDoses
            // 
            this.tsDoses.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tsDoses.AutoSize = false;
            this.tsDoses.Dock = System.Windows.Forms.DockStyle.None;
            this.tsDoses.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsDoses.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsLblCount,
            this.tsLblLocked,
            this.toolStripSeparator1,
            this.tsBtnZoom,
            this.btnUnableToScan,
            this.toolStripSeparator2,
            this.tsLblTextSize,
            this.tsCmbTextSize,
            this.toolStripSeparator3,
            this.tsLblFind,
            this.tsTxtFind,
            this.tsBtnFindPrev,
            this.tsBtnFindNext});
            this.tsDoses.Location = new System.Drawing.Point(3, 13);
            this.tsDoses.Name = "tsDoses";
            this.tsDoses.Size = new System.Drawing.Size(949, 25);
            this.tsDoses.TabIndex = 0;
            this.tsDoses.Text = "toolStrip1";
            // 
            // tsLblCount
            // 
            this.tsLblCount.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsLblCount.Name = "tsLblCount";
            this.tsLblCount.Size = new System.Drawing.Size(52, 22);
            this.tsLblCount.Text = "Count: 0";
            // 
            // tsLblLocked
            // 
            this.tsLblLocked.Name = "tsLblLocked";
            this.tsLblLocked.Size = new System.Drawing.Size(61, 22);
            this.tsLblLocked.Text = "*LOCKED*";
            this.tsLblLocked.Visible = false;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsBtnZoom
            // 
            this.tsBtnZoom.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnZoom.Image")));
            this.tsBtnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnZoom.Name = "tsBtnZoom";
            this.tsBtnZoom.Size = new System.Drawing.Size(129, 22);
            this.tsBtnZoom.Text = "Zoom Selected Cell";
            this.tsBtnZoom.Click += new System.EventHandler(this.tsBtnZoom_Click);
            // 
            // btnUnableToScan
            // 
            this.btnUnableToScan.Image = ((System.Drawing.Image)(resources.GetObject("btnUnableToScan.Image")));
            this.btnUnableToScan.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnUnableToScan.Name = "btnUnableToScan";
            this.btnUnableToScan.Size = new System.Drawing.Size(106, 22);
            this.btnUnableToScan.Text = "Unable to Scan";
            this.btnUnableToScan.Visible = false;
            this.btnUnableToScan.Click += new System.EventHandler(this.btnUnableToScan_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsLblTextSize
            // 
            this.tsLblTextSize.Name = "tsLblTextSize";
            this.tsLblTextSize.Size = new System.Drawing.Size(54, 22);
            this.tsLblTextSize.Text = "Text Size:";
            // 
            // tsCmbTextSize
            // 
            this.tsCmbTextSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tsCmbTextSize.Items.AddRange(new object[] {
            "Small",
            "Medium",
            "Large",
            "Extra Large"});
            this.tsCmbTextSize.Name = "tsCmbTextSize";
            this.tsCmbTextSize.Size = new System.Drawing.Size(121, 25);
            this.tsCmbTextSize.SelectedIndexChanged += new System.EventHandler(this.tsCmbTextSize_SelectedIndexChanged);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // tsLblFind
            // 
            this.tsLblFind.Name = "tsLblFind";
            this.tsLblFind.Size = new System.Drawing.Size(33, 22);
            this.tsLblFind.Text = "Find:";
            // 
            // tsTxtFind
            // 
            this.tsTxtFind.Name = "tsTxtFind";
            this.tsTxtFind.Size = new System.Drawing.Size(100, 25);
            this.tsTxtFind.TextBox.MinimumSize = new System.Drawing.Size(100, 0);
            // 
            // tsBtnFindPrev
            // 
            this.tsBtnFindPrev.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnFindPrev.Image")));
            this.tsBtnFindPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnFindPrev.Name = "tsBtnFindPrev";
            this.tsBtnFindPrev.Size = new System.Drawing.Size(72, 22);
            this.tsBtnFindPrev.Text = "Previous";
            this.tsBtnFindPrev.Click += new System.EventHandler(this.tsBtnFindPrev_Click);
            // 
            // tsBtnFindNext
            // 
            this.tsBtnFindNext.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnFindNext.Image")));
            this.tsBtnFindNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnFindNext.Name = "tsBtnFindNext";
            this.tsBtnFindNext.Size = new System.Drawing.Size(51, 22);
            this.tsBtnFindNext.Text = "Next";
            this.tsBtnFindNext.Click += new System.EventHandler(this.tsBtnFindNext_Click);
            // 
            // dgvDoses
            // 
            this.dgvDoses.AllowUserToAddRows = false;
            this.dgvDoses.AllowUserToDeleteRows = false;
            this.dgvDoses.AllowUserToResizeRows = false;
            this.dgvDoses.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvDoses.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgvDoses.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgvDoses.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDoses.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvDoses.Location = new System.Drawing.Point(3, 41);
            this.dgvDoses.MultiSelect = false;
            this.dgvDoses.Name = "dgvDoses";
            this.dgvDoses.RowHeadersVisible = false;
            this.dgvDoses.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvDoses.ShowEditingIcon = false;
            this.dgvDoses.Size = new System.Drawing.Size(949, 485);
            this.dgvDoses.TabIndex = 1;
            this.dgvDoses.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvDoses_CellValueChanged);
            this.dgvDoses.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgvDoses_EditingControlShowing);
            // 
            // grpLegend
            // 
            this.grpLegend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.grpLegend.Controls.Add(this.lblYellow);
            this.grpLegend.Controls.Add(this.txtLegYellow);
            this.grpLegend.Controls.Add(this.lblOrange);
            this.grpLegend.Controls.Add(this.txtLegOrange);
            this.grpLegend.Controls.Add(this.lblBlue);
            this.grpLegend.Controls.Add(this.txtLegBlue);
            this.grpLegend.Controls.Add(this.lblPink);
            this.grpLegend.Controls.Add(this.lblRed);
            this.grpLegend.Controls.Add(this.lblGreen);
            this.grpLegend.Controls.Add(this.txtLegPink);
            this.grpLegend.Controls.Add(this.txtLegRed);
            this.grpLegend.Controls.Add(this.txtLegGreen);
            this.grpLegend.Location = new System.Drawing.Point(589, 30);
            this.grpLegend.Name = "grpLegend";
            this.grpLegend.Size = new System.Drawing.Size(383, 81);
            this.grpLegend.TabIndex = 10;
            this.grpLegend.TabStop = false;
            this.grpLegend.Text = "Legend:";
            // 
            // lblYellow
            // 
            this.lblYellow.AutoSize = true;
            this.lblYellow.Location = new System.Drawing.Point(246, 18);
            this.lblYellow.Name = "lblYellow";
            this.lblYellow.Size = new System.Drawing.Size(110, 13);
            this.lblYellow.TabIndex = 11;
            this.lblYellow.Text = "Not Verified (Optional)";
            // 
            // txtLegYellow
            // 
            this.txtLegYellow.BackColor = System.Drawing.Color.Yellow;
            this.txtLegYellow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLegYellow.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLegYellow.Location = new System.Drawing.Point(222, 15);
            this.txtLegYellow.Name = "txtLegYellow";
            this.txtLegYellow.ReadOnly = true;
            this.txtLegYellow.Size = new System.Drawing.Size(18, 18);
            this.txtLegYellow.TabIndex = 10;
            this.txtLegYellow.TabStop = false;
            // 
            // lblOrange
            // 
            this.lblOrange.AutoSize = true;
            this.lblOrange.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOrange.Location = new System.Drawing.Point(246, 58);
            this.lblOrange.Name = "lblOrange";
            this.lblOrange.Size = new System.Drawing.Size(110, 13);
            this.lblOrange.TabIndex = 9;
            this.lblOrange.Text = "Administer as Needed";
            // 
            // txtLegOrange
            // 
            this.txtLegOrange.BackColor = System.Drawing.Color.Orange;
            this.txtLegOrange.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLegOrange.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLegOrange.Location = new System.Drawing.Point(222, 55);
            this.txtLegOrange.Name = "txtLegOrange";
            this.txtLegOrange.ReadOnly = true;
            this.txtLegOrange.Size = new System.Drawing.Size(18, 18);
            this.txtLegOrange.TabIndex = 8;
            this.txtLegOrange.TabStop = false;
            // 
            // lblBlue
            // 
            this.lblBlue.AutoSize = true;
            this.lblBlue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblBlue.Location = new System.Drawing.Point(246, 38);
            this.lblBlue.Name = "lblBlue";
            this.lblBlue.Size = new System.Drawing.Size(122, 13);
            this.lblBlue.TabIndex = 7;
            this.lblBlue.Text = "Dose to be Administered";
            // 
            // txtLegBlue
            // 
            this.txtLegBlue.BackColor = System.Drawing.Color.LightSkyBlue;
            this.txtLegBlue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLegBlue.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLegBlue.Location = new System.Drawing.Point(222, 35);
            this.txtLegBlue.Name = "txtLegBlue";
            this.txtLegBlue.ReadOnly = true;
            this.txtLegBlue.Size = new System.Drawing.Size(18, 18);
            this.txtLegBlue.TabIndex = 6;
            this.txtLegBlue.TabStop = false;
            // 
            // lblPink
            // 
            this.lblPink.AutoSize = true;
            this.lblPink.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPink.Location = new System.Drawing.Point(29, 58);
            this.lblPink.Name = "lblPink";
            this.lblPink.Size = new System.Drawing.Size(124, 13);
            this.lblPink.TabIndex = 5;
            this.lblPink.Text = "Dose Dispensed as KOP";
            // 
            // lblRed
            // 
            this.lblRed.AutoSize = true;
            this.lblRed.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRed.Location = new System.Drawing.Point(29, 38);
            this.lblRed.Name = "lblRed";
            this.lblRed.Size = new System.Drawing.Size(187, 13);
            this.lblRed.TabIndex = 4;
            this.lblRed.Text = "NOT Administered/Verifield (Required)";
            // 
            // lblGreen
            // 
            this.lblGreen.AutoSize = true;
            this.lblGreen.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblGreen.Location = new System.Drawing.Point(29, 18);
            this.lblGreen.Name = "lblGreen";
            this.lblGreen.Size = new System.Drawing.Size(107, 13);
            this.lblGreen.TabIndex = 3;
            this.lblGreen.Text = "Administered/Verified";
            // 
            // txtLegPink
            // 
            this.txtLegPink.BackColor = System.Drawing.Color.Pink;
            this.txtLegPink.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLegPink.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLegPink.Location = new System.Drawing.Point(6, 55);
            this.txtLegPink.Name = "txtLegPink";
            this.txtLegPink.ReadOnly = true;
            this.txtLegPink.Size = new System.Drawing.Size(18, 18);
            this.txtLegPink.TabIndex = 2;
            this.txtLegPink.TabStop = false;
            // 
            // txtLegRed
            // 
            this.txtLegRed.BackColor = System.Drawing.Color.Tomato;
            this.txtLegRed.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLegRed.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLegRed.Location = new System.Drawing.Point(6, 35);
            this.txtLegRed.Name = "txtLegRed";
            this.txtLegRed.ReadOnly = true;
            this.txtLegRed.Size = new System.Drawing.Size(18, 18);
            this.txtLegRed.TabIndex = 1;
            this.txtLegRed.TabStop = false;
            // 
            // txtLegGreen
            // 
            this.txtLegGreen.BackColor = System.Drawing.Color.PaleGreen;
            this.txtLegGreen.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtLegGreen.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLegGreen.Location = new System.Drawing.Point(6, 15);
            this.txtLegGreen.Name = "txtLegGreen";
            this.txtLegGreen.ReadOnly = true;
            this.txtLegGreen.Size = new System.Drawing.Size(18, 18);
            this.txtLegGreen.TabIndex = 0;
            this.txtLegGreen.TabStop = false;
            // 
            // grpMedPassDetails
            // 
            this.grpMedPassDetails.Controls.Add(this.lblDesc);
            this.grpMedPassDetails.Controls.Add(this.txtDesc);
            this.grpMedPassDetails.Controls.Add(this.lblDate);
            this.grpMedPassDetails.Controls.Add(this.txtDate);
            this.grpMedPassDetails.Controls.Add(this.lblShift);
            this.grpMedPassDetails.Controls.Add(this.txtStatus);
            this.grpMedPassDetails.Controls.Add(this.txtShift);
            this.grpMedPassDetails.Controls.Add(this.lblStatus);
            this.grpMedPassDetails.Controls.Add(this.lblUser);
            this.grpMedPassDetails.Controls.Add(this.txtUser);
            this.grpMedPassDetails.Location = new System.Drawing.Point(16, 30);
            this.grpMedPassDetails.Name = "grpMedPassDetails";
            this.grpMedPassDetails.Size = new System.Drawing.Size(417, 117);
            this.grpMedPassDetails.TabIndex = 11;
            this.grpMedPassDetails.TabStop = false;
            this.grpMedPassDetails.Text = "Med Pass Details:";
            // 
            // lblDesc
            // 
            this.lblDesc.AutoSize = true;
            this.lblDesc.Location = new System.Drawing.Point(7, 28);
            this.lblDesc.Name = "lblDesc";
            this.lblDesc.Size = new System.Drawing.Size(63, 13);
            this.lblDesc.TabIndex = 8;
            this.lblDesc.Text = "Description:";
            // 
            // txtDesc
            // 
            this.txtDesc.Location = new System.Drawing.Point(76, 25);
            this.txtDesc.Name = "txtDesc";
            this.txtDesc.ReadOnly = true;
            this.txtDesc.Size = new System.Drawing.Size(326, 20);
            this.txtDesc.TabIndex = 9;
            this.txtDesc.TabStop = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 712);
            this.Controls.Add(this.grpMedPassDetails);
            this.Controls.Add(this.grpLegend);
            this.Controls.Add(this.grpDoses);
            this.Controls.Add(this.tsMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "Form1";
            this.Text = "PeldeVia Disconnected MAR";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Form1_KeyPress);
            this.tsMain.ResumeLayout(false);
            this.tsMain.PerformLayout();
            this.grpDoses.ResumeLayout(false);
            this.tsDoses.ResumeLayout(false);
            this.tsDoses.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDoses)).EndInit();
            this.grpLegend.ResumeLayout(false);
            this.grpLegend.PerformLayout();
            this.grpMedPassDetails.ResumeLayout(false);
            this.grpMedPassDetails.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Lets the user pick an .xml file, starting in medPassFolder when one is set, and loads
        /// it; any exception from the load, such as malformed XML, is shown as a message.
        /// </summary>
        private void tsBtnOpenFile_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                if(medPassFolder.Length > 0)
                    dlg.InitialDirectory = medPassFolder;
                dlg.Filter = "DiscoMAR Export Files (*.xml)|*.xml;";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    fillFromXMLFile(dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads one med pass file in stages: a streaming read checks that some element name
        /// contains MedPass and keeps its XML, the kept XML is parsed and shown to LoginForm, and
        /// only after a successful login are the details, columns and doses decrypted into the
        /// grid. Detail and column values share one fixed key, the barcode delimiters each have
        /// their own key, and each dose field is keyed by its row's TLID.
        /// </summary>
        private void fillFromXMLFile(string xmlFilePath)
        {
            // Raised before any grid change so the cell writes below do not trigger saves through
            // dgvDoses_CellValueChanged.
            bFillingGrid = true;
            this.tsLblLocked.Visible = false;
            string key = "DEFAULTKEY";
            bool bValidXML = false;
            reader = new XmlTextReader(xmlFilePath);
            //Make sure it is a valid XMl File..
            try
            {
                // The first matching element wins and ReadOuterXml takes it with all its children.
                // A name such as MedPassFile passes this check, but the later XPath queries look
                // for an element named exactly MedPass, so such a file loads no details, columns
                // or doses unless an element of that exact name sits inside it.
                if (reader.Read())
                {
                    do
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Contains("MedPass"))
                        {
                            bValidXML = true;
                            xmlText = reader.ReadOuterXml();
                            break;
                        }
                    } while (reader.Read());
                }
            }
            catch (Exception)
            {
                // Closes the reader and clears the fill flag before rethrowing, so the caller's
                // message box reports the read error and later edits still save.
                reader.Close();
                bFillingGrid = false;
                throw;
            }
            reader.Close();
            // With no MedPass element, nothing in the grid, document or settings has changed yet,
            // so returning here leaves the previous file in place.
            if (!bValidXML)
            {
                MessageBox.Show("The selected file is not a valid MAR xml file.");
                bFillingGrid = false;
                return;
            }
            //Used MemoryStream to enable parsing of encoded string data for BarCode
            //DataSet values with special characters are XML Encoded....
            MemoryStream ms = new MemoryStream(System.Text.Encoding.Default.GetBytes(xmlText));

            // Kept in the reader field for tsBtnUpload_Click to close; the document itself comes
            // from the in-memory copy.
            reader = new XmlTextReader(xmlFilePath);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(ms);
            XPathNavigator xmlNav = xmlDoc.CreateNavigator();
            // LoginForm sees the parsed document before this form accepts it; bSuccessfulLogin,
            // CurrentUser and CurrentUserAcctNum are read back after the modal dialog closes.
            LoginForm frm = new LoginForm();
            frm.xmlDoc = xmlDoc;
            frm.ShowDialog();
            if (frm.bSuccessfulLogin)
            {
                xmlFile = xmlFilePath;
                this.xmlDoc = xmlDoc;
                barcode = new BarCode();
                this.txtUser.Text = frm.CurrentUser;
                userBarcode = frm.CurrentUserAcctNum;
                bUserVerified = false;
                //Check to see if CurrentUser is a UMC user to show the Lock/Unlock button..
                if (frm.CurrentUser.StartsWith("UMC"))
                {
                    this.tsBtnUnlockGrid.Visible = true;
                }
                else
                {
                    this.tsBtnUnlockGrid.Visible = false;
                }
                // Columns are cleared along with rows because each file defines its own columns in
                // its Columns section.
                dgvDoses.Rows.Clear();
                dgvDoses.Columns.Clear();
                reasonList = "";

                //Try this to see if it's a MedPass...
                XPathNavigator navDetails = xmlNav.SelectSingleNode("//MedPass/MedPassDetails");
                // Each recognised child of MedPassDetails is decrypted by element name, in any
                // order. Unknown elements are ignored, and missing ones leave the text boxes and
                // flags as the previous load set them.
                if (navDetails != null)
                {
                    XPathNodeIterator xmlIterator = navDetails.SelectChildren(XPathNodeType.Element);
                    if (xmlIterator != null)
                    {
                        if (xmlIterator.MoveNext())
                        {
                            do
                            {
                                XPathNavigator xmlNode = xmlIterator.Current;
                                if (xmlNode.Name == "Date")
                                {
                                    txtDate.Text = DecryptString(xmlNode.Value, key);
                                }
                                if (xmlNode.Name == "Shift")
                                {
                                    txtShift.Text = DecryptString(xmlNode.Value, key);
                                }
                                if (xmlNode.Name == "Status")
                                {
                                    txtStatus.Text = DecryptString(xmlNode.Value, key);
                                }
                                if (xmlNode.Name == "Reasons")
                                {
                                    reasonList = DecryptString(xmlNode.Value, key);
                                }
                                if (xmlNode.Name == "Description")
                                {
                                    txtDesc.Text = DecryptString(xmlNode.Value, key);
                                }
                                if (xmlNode.Name == "BarcodeStartChar")
                                {
                                    // The scanner's start and end characters use their own fixed
                                    // keys rather than the shared one; without these elements the
                                    // new BarCode keeps whatever its constructor gave them.
                                    barcode.m_StartChar = DecryptString(xmlNode.Value, "STARTCHAR");
                                }
                                if (xmlNode.Name == "BarcodeEndChar")
                                {
                                    barcode.m_EndChar = DecryptString(xmlNode.Value, "ENDCHAR");
                                }
                                if (xmlNode.Name == "MedScan")
                                {
                                    string medScanRequired = DecryptString(xmlNode.Value, key);
                                    // Maps Y to required, O to optional and any other value to
                                    // disabled; UserScan and PtScan below use the same mapping.
                                    // Only MedScan tints txtUser here, red for required and yellow
                                    // for optional, and a disabled value leaves the previous tint.
                                    if (medScanRequired == "Y")
                                    {
                                        //Color User Label Tomato to indicate Scan Required
                                        this.txtUser.BackColor = Color.Tomato;
                                        this.bMedScanRequired = true;
                                        this.bMedScanEnabled = true;
                                    }
                                    else if (medScanRequired == "O")
                                    {
                                        this.txtUser.BackColor = Color.Yellow;
                                        this.bMedScanRequired = false;
                                        this.bMedScanEnabled = true;
                                    }
                                    else
                                    {
                                        bMedScanEnabled = false;
                                        bMedScanRequired = false;
                                    }
                                }
                                if (xmlNode.Name == "UserScan")
                                {
                                    string userScanRequired = DecryptString(xmlNode.Value, key);
                                    if (userScanRequired == "Y")
                                    {
                                        //We don't color User Label since we don't know know who the user is yet..
                                        this.bUserScanRequired = true;
                                        this.bUserScanEnabled = true;
                                    }
                                    else if(userScanRequired == "O")
                                    {
                                        this.bUserScanRequired = false;
                                        this.bUserScanEnabled = true;
                                    }
                                    else
                                    {
                                        bUserScanEnabled = false;
                                        bUserScanRequired = false;
                                    }
                                }
                                if (xmlNode.Name == "PtScan")
                                {
                                    string ptScanRequired = DecryptString(xmlNode.Value, key);
                                    if (ptScanRequired == "Y")
                                    {
                                        this.bPtScanRequired = true;
                                        this.bPtScanEnabled = true;
                                    }
                                    else if(ptScanRequired == "O")
                                    {
                                        this.bPtScanRequired = false;
                                        this.bPtScanEnabled = true;
                                    }
                                    else
                                    {
                                        bPtScanEnabled = false;
                                        bPtScanRequired = false;
                                    }
                                }
                                if (xmlNode.Name == "PreventAllNoDoses")
                                {
                                    if (DecryptString(xmlNode.Value, key) == "Y")
                                        bPreventAllNoDoses = true;
                                    else
                                        bPreventAllNoDoses = false;
                                }
                                if (xmlNode.Name == "AccountNumDescription")
                                {
                                    this.accountDesc = DecryptString(xmlNode.Value, key);
                                }
                                // Selects the matching entry in the toolbar size box and applies
                                // the same point sizes as tsCmbTextSize_SelectedIndexChanged:
                                // Medium 10, Large 12, Extra Large 14, anything else 8, keeping
                                // the grid's current font family.
                                if (xmlNode.Name == "TextSize")
                                {
                                    string textSize = DecryptString(xmlNode.Value, key);

                                    DataGridViewCellStyle dcs = new DataGridViewCellStyle(this.dgvDoses.DefaultCellStyle);
                                    this.tsCmbTextSize.Text = textSize;
                                    if (textSize == "Medium")
                                    {
                                        dcs.Font = new Font(this.dgvDoses.DefaultCellStyle.Font.Name, 10);
                                    }
                                    else if (textSize == "Large")
                                    {
                                        dcs.Font = new Font(this.dgvDoses.DefaultCellStyle.Font.Name, 12);
                                    }
                                    else if (textSize == "Extra Large")
                                    {
                                        dcs.Font = new Font(this.dgvDoses.DefaultCellStyle.Font.Name, 14);
                                    }
                                    else
                                    {
                                        dcs.Font = new Font(this.dgvDoses.DefaultCellStyle.Font.Name, 8);
                                    }
                                    dgvDoses.DefaultCellStyle = dcs;
                                }
                            } while (xmlIterator.MoveNext());
                        }
                    }
                }
                // The Unable to Scan button appears when any of the three scans is enabled,
                // whether required or optional.
                if (bPtScanEnabled || bUserScanEnabled || bMedScanEnabled)
                {
                    btnUnableToScan.Visible = true;
                }
                else
                {
                    btnUnableToScan.Visible = false;
                }

                //Iterate thru Columns
                DataGridViewTextBoxColumn tbC;
                DataGridViewComboBoxColumn cboC;
                string colName = "", colHeader = "", colVisible = "", colReadOnly = "", colPossibleValues = "", cType = "";
                XPathNodeIterator nav;
                XPathNavigator navTemp;

                XPathNavigator navCols = xmlNav.SelectSingleNode("//MedPass/Columns");
                if (navCols != null)
                {
                    // Each Column element describes one grid column through child elements, and
                    // the order of the Column elements sets the column order in the grid.
                    XPathNodeIterator navIteratorColumns = navCols.SelectChildren("Column", navCols.NamespaceURI);
                    if (navIteratorColumns.MoveNext())
                    {
                        do
                        {
                            // All six attributes are reset for each column so an element missing
                            // from one definition does not inherit the previous column's value.
                            colPossibleValues = "";
                            colHeader = colPossibleValues;
                            colVisible = colPossibleValues;
                            colReadOnly = colPossibleValues;
                            cType = colPossibleValues;
                            colName = colPossibleValues;
                            nav = navIteratorColumns.Current.SelectChildren(System.Xml.XPath.XPathNodeType.Element);
                            if (nav.MoveNext())
                            {
                                do
                                {
                                    navTemp = nav.Current;
                                    if (navTemp.Name == "Column_Type")
                                    {
                                        cType = DecryptString(navTemp.Value, key);
                                    }
                                    else if (navTemp.Name == "Column_Name")
                                    {
                                        colName = DecryptString(navTemp.Value, key);
                                    }
                                    else if (navTemp.Name == "Column_Header")
                                    {
                                        colHeader = DecryptString(navTemp.Value, key);
                                    }
                                    else if (navTemp.Name == "Column_Visible")
                                    {
                                        colVisible = DecryptString(navTemp.Value, key);
                                    }
                                    else if (navTemp.Name == "Column_ReadOnly")
                                    {
                                        colReadOnly = DecryptString(navTemp.Value, key);
                                    }
                                    else if (navTemp.Name == "Column_PossibleValues")
                                    {
                                        colPossibleValues = DecryptString(navTemp.Value, key);
                                    }
                                } while (nav.MoveNext());
                            }

                            // Only a Column_Type of exactly ComboBox makes a drop-down column; any
                            // other or missing type gives a text column. Visibility is turned off
                            // only by exactly No and read-only on only by exactly Yes, so an empty
                            // value means visible and editable.
                            if (cType == "ComboBox")
                            {
                                cboC = new DataGridViewComboBoxColumn();
                                cboC.Name = colName;
                                cboC.HeaderText = colHeader;
                                if (colVisible == "No")
                                {
                                    cboC.Visible = false;
                                }
                                else
                                {
                                    cboC.Visible = true;
                                }
                                if (colReadOnly == "Yes")
                                {
                                    cboC.ReadOnly = true;
                                }
                                else
                                {
                                    cboC.ReadOnly = false;
                                }
                                // Drop-down items are the tab-separated possible values with empty
                                // entries dropped, so Yes, tab, No, two tabs, KOP gives the three
                                // items Yes, No and KOP.
                                string[] ctArray = colPossibleValues.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < ctArray.Length; i++)
                                {
                                    cboC.Items.Add(ctArray[i]);
                                }
                                dgvDoses.Columns.Add(cboC);
                            }
                            else
                            {
                                tbC = new DataGridViewTextBoxColumn();
                                tbC.Name = colName;
                                tbC.HeaderText = colHeader;
                                if (colVisible == "No")
                                {
                                    tbC.Visible = false;
                                }
                                else
                                {
                                    tbC.Visible = true;
                                }
                                if (colReadOnly == "Yes")
                                {
                                    tbC.ReadOnly = true;
                                }
                                else
                                {
                                    tbC.ReadOnly = false;
                                }
                                dgvDoses.Columns.Add(tbC);
                                // This one column gets displayed-cells sizing and wrapping instead
                                // of the grid-wide AllCells sizing.
                                if (colName == "AdditionalAccountNum")
                                {
                                    dgvDoses.Columns["AdditionalAccountNum"].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                                    dgvDoses.Columns["AdditionalAccountNum"].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                                }
                            }
                        } while (navIteratorColumns.MoveNext());
                    }
                }
                // A Complete file opens locked: Finish is disabled and disableColumns makes
                // Administered and Comments read-only. Both branches look those columns up by
                // name, so a file whose Columns lack either one stops loading with an exception
                // here.
                if (txtStatus.Text == "Complete")
                {
                    tsBtnFinish.Enabled = false;
                    this.disableColumns();
                    this.tsLblLocked.Visible = true;
                }
                else
                {
                    tsBtnFinish.Enabled = true;
                    this.enableColumns();
                }
                //Iterate thru Doses..
                XPathNavigator navDoses = xmlNav.SelectSingleNode("//MedPass/Doses");
                // Each Dose element becomes one new row, and its child elements are matched to
                // grid columns by element name.
                if (navDoses != null)
                {
                    XPathNodeIterator doseIterator = navDoses.SelectChildren("Dose", navDoses.NamespaceURI);
                    while (doseIterator.MoveNext())
                    {
                        XPathNavigator navDose = doseIterator.Current;
                        dgvDoses.Rows.Add();
                        XPathNodeIterator doseFieldIterator = navDose.SelectChildren(XPathNodeType.Element);
                        while (doseFieldIterator.MoveNext())
                        {
                            try
                            {
                                XPathNavigator doseField = doseFieldIterator.Current;
                                // The TLID is stored unencrypted in the row's Tag and is the key
                                // for the dose's other fields, so it must come before them in the
                                // Dose element. A field read before the TLID, or one whose name
                                // has no column, throws and is skipped by the empty catch.
                                if (doseField.Name == "TLID")
                                {
                                    dgvDoses.Rows[dgvDoses.Rows.Count - 1].Tag = doseField.Value;
                                }
                                else
                                {
                                    dgvDoses.Rows[dgvDoses.Rows.Count - 1].Cells[doseField.Name].Value = DecryptString(doseField.Value, dgvDoses.Rows[dgvDoses.Rows.Count - 1].Tag.ToString());
                                }
                            }
                            catch (Exception ) { }
                        }
                    }
                    // Row colours follow the legend: Administered Yes is green, No red, KOP pink;
                    // otherwise a PRN value starting with Y gives orange and anything else blue.
                    // PRN, PtVerified and MedVerified are read with ToString, so each dose needs
                    // those fields whenever their check is reached.
                    string strAdministered;
                    //Set the color for each Dose based upon the administered value...
                    for (int i = 0; i < dgvDoses.Rows.Count; i++)
                    {
                        strAdministered = Convert.ToString(dgvDoses.Rows[i].Cells["Administered"].Value);
                        if (strAdministered == "Yes")
                        {
                            dgvDoses.Rows[i].DefaultCellStyle.BackColor = Color.PaleGreen;
                        }
                        else if (strAdministered == "No")
                        {
                            dgvDoses.Rows[i].DefaultCellStyle.BackColor = Color.Tomato;
                        }
                        else if (strAdministered == "KOP")
                        {
                            dgvDoses.Rows[i].DefaultCellStyle.BackColor = Color.Pink;
                        }
                        else if (dgvDoses.Rows[i].Cells["PRN"].Value.ToString().StartsWith("Y"))
                        {
                            dgvDoses.Rows[i].DefaultCellStyle.BackColor = Color.Orange;
                        }
                        else
                        {
                            dgvDoses.Rows[i].DefaultCellStyle.BackColor = Color.LightSkyBlue;
                        }
                        // StartsWith No also catches the No-plus-reason values written by
                        // btnUnableToScan_Click, so those cells stay red or yellow after reloading
                        // even though the Administered gate accepts them.
                        if (bPtScanEnabled && dgvDoses.Rows[i].Cells["PtVerified"].Value.ToString().StartsWith("No"))
                        {
                            if (bPtScanRequired)
                            {
                                dgvDoses.Rows[i].Cells["PtVerified"].Style.BackColor = Color.Tomato;
                            }
                            else
                            {
                                dgvDoses.Rows[i].Cells["PtVerified"].Style.BackColor = Color.Yellow;
                            }
                        }
                        if (bMedScanEnabled && dgvDoses.Rows[i].Cells["MedVerified"].Value.ToString().StartsWith("No"))
                        {
                            if (bMedScanRequired)
                            {
                                dgvDoses.Rows[i].Cells["MedVerified"].Style.BackColor = Color.Tomato;
                            }
                            else
                            {
                                dgvDoses.Rows[i].Cells["MedVerified"].Style.BackColor = Color.Yellow;
                            }
                        }
                    }

                }
                // The count covers every dose row, whatever its state.
                this.tsLblCount.Text = "Count: " + dgvDoses.Rows.Count;
            }
            bFillingGrid = false;
        }

        /// <summary>
        /// Saves edits to text columns: after the KOP check it writes the cell's new text into the
        /// matching field of the dose with this row's TLID. Drop-down columns are skipped because
        /// ComboBox_DropDownClosed saves those itself, and the fill flag skips cells written during
        /// a load.
        /// </summary>
        private void dgvDoses_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (bFillingGrid)
                return;
            if (dgvDoses.Columns[e.ColumnIndex].GetType().ToString().ToUpper().Contains("COMBOBOX"))
                return;
            // Reached for Administered only when the file defines it as a text column. Assigning
            // Yes or No below re-enters this handler, which saves the replacement; the outer call
            // then saves the same value again.
            if (dgvDoses.Columns[e.ColumnIndex].Name == "Administered" &&
                dgvDoses.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString() == "KOP" &&
                dgvDoses.Rows[e.RowIndex].Cells["AllowKOP"].Value.ToString() == "No")
            {
                // Moving the current cell to column 1 ends editing of the Administered cell before
                // the prompt appears.
                dgvDoses.CurrentCell = dgvDoses.Rows[e.RowIndex].Cells[1];
                String message = "KOP Doses are not allowed for the selected medication: " + dgvDoses.Rows[e.RowIndex].Cells["Medication"].Value.ToString() + " " + dgvDoses.Rows[e.RowIndex].Cells["Strength"].Value.ToString();
                message += ".\r\nChoose Yes if dose was administered or No if dose was not administered.";
                if (MessageBox.Show(message, "Choose whether dose was administered", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    dgvDoses.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = "Yes";
                }
                else
                {
                    dgvDoses.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = "No";
                }
            }
            updateDoseXMLValue(dgvDoses.Rows[e.RowIndex].Tag.ToString(), dgvDoses.Columns[e.ColumnIndex].Name, dgvDoses.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString());

        }

        /// <summary>
        /// Finds the Dose whose TLID matches by walking its children in order: the TLID element
        /// turns matching on or off, and later children are handled only while it is on. In the
        /// matched dose the element named colName receives the value encrypted with the TLID as
        /// key, AdministeredDateTime is restamped with the current time, and the file is saved
        /// after each change. It then moves the status to in-process.
        /// </summary>
        private void updateDoseXMLValue(string tlid, string colName, string colValue)
        {
            XPathNavigator xmlDose;
            xmlDose = this.xmlDoc.CreateNavigator().SelectSingleNode("//MedPass/Doses");
            bool bMatchedDose;
            if (xmlDose != null)
            {
                XPathNodeIterator xmlDoseIterator = xmlDose.SelectChildren("Dose", xmlDose.NamespaceURI);
                while (xmlDoseIterator.MoveNext())
                {
                    bMatchedDose = false;
                    XPathNodeIterator doseFieldIterator = xmlDoseIterator.Current.SelectChildren(XPathNodeType.Element);
                    while (doseFieldIterator.MoveNext())
                    {
                        try
                        {
                            XPathNavigator xmlDoseNode = doseFieldIterator.Current;
                            // Children before the TLID element are skipped, so a field placed
                            // ahead of the TLID can never be updated.
                            if(xmlDoseNode.Name == "TLID" && xmlDoseNode.Value == tlid)
                            {
                                bMatchedDose = true;
                            }
                            else if(xmlDoseNode.Name == "TLID" && xmlDoseNode.Value != tlid)
                            {
                                bMatchedDose = false;
                                continue;
                            }
                            else if (bMatchedDose == false)
                            {
                                continue;
                            }
                            if (xmlDoseNode.Name == colName)
                            {
                                // The dose's TLID is the key, matching how fillFromXMLFile
                                // decrypted the field.
                                colValue = EncryptString(colValue, tlid);
                                xmlDoseNode.SetValue(colValue);
                                //Save each time..
                                xmlDoc.Save(xmlFile);
                            }
                            // Any update to any field of a dose, including AdminBy, rewrites this
                            // timestamp in 24-hour local time.
                            if (xmlDoseNode.Name == "AdministeredDateTime")
                            {
                                //perform XML Updates..
                                String now = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                colValue = EncryptString(now, tlid);
                                xmlDoseNode.SetValue(colValue);
                                //Save each time..
                                xmlDoc.Save(xmlFile);
                            }
                        }

                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
            }

            // Any status other than the in-process text or Complete becomes in-process both in the
            // file and in txtStatus, while Complete is left alone; the loop stops after the first
            // Status element it changes.
            XPathNavigator navDetails = xmlDoc.CreateNavigator().SelectSingleNode("//MedPass/MedPassDetails");
            XPathNodeIterator detailIterator = navDetails.SelectChildren(System.Xml.XPath.XPathNodeType.Element);
            if (navDetails != null)
            {
                while (detailIterator.MoveNext())
                {
                    XPathNavigator xmlNode = detailIterator.Current;
                    if (xmlNode.Name == "Status" && DecryptString(xmlNode.Value, "DEFAULTKEY") != "*In-Process*" && DecryptString(xmlNode.Value, "DEFAULTKEY") != "Complete")
                    {
                        colValue = EncryptString("*In-Process*", "DEFAULTKEY");
                        //Update the Status in the XML and the TextBox
                        xmlNode.SetValue(colValue);
                        this.txtStatus.Text = "*In-Process*";
                        try
                        {
                            xmlDoc.Save(xmlFile);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error Saving XML Document:\r\n" + ex.Message);
                        }
                        break;
                    }
                }
            }

        }
        

        /// <summary>
        /// Runs when a cell's editor appears and keeps a reference to it: drop-down editors get the
        /// SelectedIndexChanged and DropDownClosed handlers, and text editors are kept in txt.
        /// Columns are told apart by class name, so DataGridViewComboBoxColumn matches COMBOBOX and
        /// DataGridViewTextBoxColumn matches TEXT.
        /// </summary>
        private void dgvDoses_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (dgvDoses.Columns[dgvDoses.CurrentCell.ColumnIndex].GetType().ToString().ToUpper().Contains("COMBOBOX"))
            {
                cmb = (ComboBox)e.Control;
                if (cmb != null)
                {
                    // First remove event handler to keep from attaching multiples
                    cmb.SelectedIndexChanged -= new EventHandler(ComboBox_SelectedIndexChanged);
                    cmb.SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);
                    cmb.DropDownClosed -= new EventHandler(ComboBox_DropDownClosed);
                    cmb.DropDownClosed += new EventHandler(ComboBox_DropDownClosed);
                }
            }
            else if (dgvDoses.Columns[dgvDoses.CurrentCell.ColumnIndex].GetType().ToString().ToUpper().Contains("TEXT"))
            {
                txt = (TextBox)e.Control;
            }
        }

        void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Do not call updateDoseXMLValue here...  This gets called while filling the grid..
        }
        /// <summary>
        /// Saves a drop-down choice in the Administered column once the list closes. Drop-down
        /// columns are skipped by dgvDoses_CellValueChanged, so the two updateDoseXMLValue calls at
        /// the end are what reach the file, and choices in other drop-down columns stay in the grid
        /// only. A rejected Yes or KOP blanks the cell in the grid while the file keeps its
        /// previous value.
        /// </summary>
        void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Commits the selection into the grid cell before the checks below may overwrite it.
            dgvDoses.EndEdit();
            int rowNum = dgvDoses.CurrentCell.RowIndex;
            string strReason;
            int colNum = dgvDoses.CurrentCell.ColumnIndex;
            // Closing the list without a choice does nothing.
            if (cmb.Text.Length == 0)
                return;
            //Check Administered Yes/No/KOP against...
            if (dgvDoses.Columns[colNum].Name == "Administered")
            {
                if (cmb.Text == "Yes" || cmb.Text == "KOP")
                {
                    // Each gate compares the verification cell with exactly No, so the
                    // No-plus-reason text from btnUnableToScan_Click lets the dose through. The
                    // user gate applies only until the user's barcode has been scanned for this
                    // file.
                    if (this.bUserScanRequired && !bUserVerified)
                    {
                        if (dgvDoses.Rows[rowNum].Cells["UserVerified"].Value.ToString() == "No")
                        {
                            MessageBox.Show("You must verify the user before entering a dose.");
                            dgvDoses.Rows[rowNum].Cells[colNum].Value = "";
                            return;
                        }
                    }
                    if (this.bPtScanRequired)
                    {
                        //If Pt Scan Required then make sure it's marked as Yes BEFORE you allow Administered to be marked Yes/KOP
                        if (dgvDoses.Rows[rowNum].Cells["PtVerified"].Value.ToString() == "No")
                        {
                            MessageBox.Show("You must verify the patient before entering a dose.");
                            dgvDoses.Rows[rowNum].Cells[colNum].Value = "";
                            return;
                        }
                    }
                    if (this.bMedScanRequired)
                    {
                        //If Med Scan Required then make sure it's marked as Yes BEFORE you allow Administered to be marked Yes/KOP
                        if (dgvDoses.Rows[rowNum].Cells["MedVerified"].Value.ToString() == "No")
                        {
                            MessageBox.Show("You must verify the medication before entering a dose.");
                            dgvDoses.Rows[rowNum].Cells[colNum].Value = "";
                            return;
                        }
                    }
                }
                // Setting cmb.Text as well as the cell makes the colouring and saving below act on
                // the replacement, so answering No here also brings up the reason prompt.
                if (dgvDoses.Columns[colNum].Name == "Administered" && cmb.Text == "KOP" &&
                    dgvDoses.Rows[rowNum].Cells["AllowKOP"].Value.ToString() == "No")
                {
                    dgvDoses.CurrentCell = dgvDoses.Rows[rowNum].Cells[1];
                    String message = "KOP Doses are not allowed for the selected medication: " + dgvDoses.Rows[rowNum].Cells["Medication"].Value.ToString() + " " + dgvDoses.Rows[rowNum].Cells["Strength"].Value.ToString();
                    message += ".\r\nChoose Yes if dose was administered or No if dose was not administered.";
                    if (MessageBox.Show(message, "Choose whether dose was administered", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        dgvDoses.Rows[rowNum].Cells[colNum].Value = "Yes";
                        cmb.Text = "Yes";
                    }
                    else
                    {
                        dgvDoses.Rows[rowNum].Cells[colNum].Value = "No";
                        cmb.Text = "No";
                    }
                }
                // Yes and KOP clear Reason while No demands one; Reason is set in the grid and
                // reaches the file through dgvDoses_CellValueChanged when Reason is a text column.
                if (dgvDoses.Columns[colNum].Name == "Administered")
                {
                    if (cmb.Text == "Yes")
                    {
                        dgvDoses.Rows[rowNum].DefaultCellStyle.BackColor = Color.PaleGreen;
                        dgvDoses.Rows[rowNum].Cells["Reason"].Value = "";
                    }
                    else if (cmb.Text == "No")
                    {
                        dgvDoses.Rows[rowNum].DefaultCellStyle.BackColor = Color.Tomato;
                        //Prompt for/Enter in Reason....
                        frmSelectReason frm = new frmSelectReason();
                        frm.reasonList = this.reasonList;
                        strReason = "";
                        // The dialog is shown again until it returns a non-empty reason, so a No
                        // dose cannot be left without one.
                        while (strReason == "")
                        {
                            frm.ShowDialog();
                            strReason = frm.selectReason;
                        }
                        dgvDoses.Rows[rowNum].Cells["Reason"].Value = strReason;
                        // New reasons join the in-memory list with a trailing tab: a list of
                        // Refused without a tab plus Asleep becomes Refused, tab, Asleep, tab. The
                        // list is not written back to the file here.
                        if (!reasonList.Contains(strReason + "\t"))
                        {
                            if (!reasonList.EndsWith("\t"))
                            {
                                this.reasonList += "\t";
                            }
                            this.reasonList += strReason + "\t";
                        }
                    }
                    else if (cmb.Text == "KOP")
                    {
                        dgvDoses.Rows[rowNum].DefaultCellStyle.BackColor = Color.Pink;
                        dgvDoses.Rows[rowNum].Cells["Reason"].Value = "";
                    }
                    
                    //Register/Update XML Value BEFORE saving....
                    updateDoseXMLValue(dgvDoses.Rows[rowNum].Tag.ToString(), "AdminBy", txtUser.Text);
                    // AdminBy is written first, then the Administered value itself; each call
                    // restamps AdministeredDateTime and saves the file.
                    updateDoseXMLValue(dgvDoses.Rows[rowNum].Tag.ToString(), dgvDoses.Columns[colNum].Name, cmb.Text);
                    return;
                }
            }        
        }

        /// <summary>
        /// Finishes the pass in two steps. First it counts rows with an empty Administered value;
        /// these block finishing when bPreventAllNoDoses is set, or after a confirmation are marked
        /// No with one shared reason. Then it finds the Status detail and, after a second
        /// confirmation, encrypts Complete into it, saves and locks the grid. The undocumented rows
        /// are saved as No before that second confirmation, so declining it keeps them as No.
        /// </summary>
        private void tsBtnFinish_Click(object sender, EventArgs e)
        {
            // Moving to the Pt_Info cell of the current row ends any open edit so its value is
            // counted; this expects both a Pt_Info column and a current row.
            dgvDoses.CurrentCell = dgvDoses.Rows[dgvDoses.CurrentRow.Index].Cells["Pt_Info"];
            int iNotEntered = 0;
            List<int> iList = new List<int>();
            String strAdministered = null; 
            for (int i = 0; i < dgvDoses.Rows.Count; i++)
            {
                //Try is to resolve issue with KOP page crashing when encountering Doses with empty Administered column..
                try
                {
                    // A null Administered value throws, shows its message for that row and is
                    // counted as undocumented.
                    strAdministered = dgvDoses.Rows[i].Cells["Administered"].Value.ToString();
                }
                catch (Exception ex) {MessageBox.Show(ex.Message); strAdministered = "";}
                if (strAdministered == "")
                {
                    iList.Add(i);
                    iNotEntered++;
                }
            }
            if (iNotEntered > 0)
            {
                // With three blank rows the message reports 3 undocumented doses and the method
                // returns without changing anything.
                if (bPreventAllNoDoses)
                {
                    MessageBox.Show("You still have " + iNotEntered + " undocumented doses.  These doses must be documented (Marked as Yes, No, or KOP) before finishing the med pass.");
                    return;
                }
                else
                {
                    String strMessage = "You still have " + iNotEntered + " undocumented doses.\r\n";
                    strMessage += "Would you like to return and document them?\r\n";
                    strMessage += "If not, they will be assigned an Administered value of \"No\" and you will be prompted to choose or enter a reason why the doses ";
                    strMessage += " were not administered.\r\n\r\nChoose Yes to return and document these doses.\r\n\r\nChoose No to mark these doses as Not Administered.";
                    if (MessageBox.Show(strMessage, "Undocumented Doses", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        return;
                    }
                    frmSelectReason frm = new frmSelectReason();
                    frm.reasonList = this.reasonList;
                    string strReason = "";
                    while (strReason == "")
                    {
                        frm.ShowDialog();
                        strReason = frm.selectReason;
                    }
                    // When Administered is a drop-down column, dgvDoses_CellValueChanged skips it,
                    // so the value is saved explicitly here; the Reason write reaches the file
                    // through that handler when Reason is a text column.
                    for (int i = 0; i < iList.Count; i++)
                    {
                        dgvDoses.Rows[iList[i]].Cells["Administered"].Value = "No";
                        dgvDoses.Rows[iList[i]].Cells["Reason"].Value = strReason;
                        updateDoseXMLValue(dgvDoses.Rows[iList[i]].Tag.ToString(), "Administered", "No");
                        dgvDoses.Rows[iList[i]].DefaultCellStyle.BackColor = Color.Tomato;
                    }
                }
            }

            // A Complete status stops the loop with a notice, and declining the confirmation stops
            // it too.
            XPathNavigator navDetails = xmlDoc.CreateNavigator().SelectSingleNode("//MedPass/MedPassDetails");
            XPathNodeIterator detailIterator = navDetails.SelectChildren(System.Xml.XPath.XPathNodeType.Element);
            if (navDetails != null)
            {
                if (detailIterator.MoveNext())
                {
                    do
                    {
                        XPathNavigator xmlNode = detailIterator.Current;
                        if (xmlNode.Name == "Status" && DecryptString(xmlNode.Value, "DEFAULTKEY") == "Complete")
                        {
                            MessageBox.Show("This Med Pass has already been marked complete.");
                            break;
                        }

                        if (xmlNode.Name == "Status")
                        {
                            if (MessageBox.Show("This will mark the current Med Pass as complete.\r\n" +
                                "No doses will be allowed to be entered/modified after doing this.\r\n" +
                                "Are you sure you want to continue?", "Confirm Finish Med Pass", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                            {
                                break;
                            }
                            //Update the Status in the XML and the TextBox
                            xmlNode.SetValue(EncryptString("Complete", "DEFAULTKEY"));
                            this.txtStatus.Text = "Complete";
                            this.tsLblLocked.Visible = true;
                            xmlDoc.Save(xmlFile);
                            tsBtnFinish.Enabled = false;
                            this.disableColumns();
                            
                        }
                    } while (detailIterator.MoveNext());
                }
            }
        }

        /// <summary>
        /// Toggles the whole grid's Enabled state and the locked label; it changes neither the
        /// saved status nor the read-only columns. The button is shown only for users whose name
        /// starts with the prefix tested in fillFromXMLFile.
        /// </summary>
        private void tsBtnUnlockGrid_Click(object sender, EventArgs e)
        {
            if (dgvDoses.Enabled)
            {
                dgvDoses.Enabled = false;
                this.tsLblLocked.Visible = true;
            }
            else
            {
                dgvDoses.Enabled = true;
                this.tsLblLocked.Visible = false;
            }
        }


        /// <summary>
        /// Prepares settings before any file is opened: public fields still null get empty
        /// defaults, so values assigned before the form loads survive, then CTDM.ini beside the
        /// executable overrides them, the local folder is chosen, and a FILE - command-line
        /// argument loads a file straight away.
        /// </summary>
        void Form1_Load(object sender, EventArgs e)
        {
            this.ActiveControl = tsMain;
            
            // Reset before reading the INI so a missing file or missing HOSTED line hides the
            // transfer buttons.
            this.bHosted = false;
            if (this.accountDesc == null)
                this.accountDesc = "BookingNum";
            if (this.xmlFile == null)
                this.xmlFile = "";
            if (this.sftpServer == null)
                this.sftpServer = "";
            if (this.sftpUser == null)
                this.sftpUser = "";
            if (this.sftpKey == null)
                this.sftpKey = "";
            if (this.sftpPassword == null)
                this.sftpPassword = "";
            if (this.sftpPort == null)
                this.sftpPort = "";
            if (this.sftpPendingFolder == null)
                this.sftpPendingFolder = "";
            if (this.sftpCompleteFolder == null)
                this.sftpCompleteFolder = "";
            if (this.medPassFolder == null)
                this.medPassFolder = "";
            this.tsCmbTextSize.Text = "Small";

            String settingsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            settingsPath += "\\CTDM.ini";
            if (File.Exists(settingsPath))
            {
                this.loadFromINI(settingsPath);
            }
            if (this.bHosted)
            {
                this.tsBtnUpload.Visible = true;
                this.tsBtnDownload.Visible = true;
            }
            else
            {
                this.tsBtnUpload.Visible = false;
                this.tsBtnDownload.Visible = false;
            }

            //Check to see if MedPass folder exists...
            if (medPassFolder == "")
            {
                // With no working folder configured, a MedPass folder beside the executable is
                // used, and a failure to create it is ignored.
                string mfPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                mfPath += "\\MedPass";
                medPassFolder = mfPath;
                if (!Directory.Exists(medPassFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(medPassFolder);
                    }
                    catch (Exception ) {  }
                }
            }
            // The prefix FILE - is matched case-insensitively and contains a space, so the
            // argument must be quoted to arrive as one element; for example file -pass.xml yields
            // pass.xml.
            string[] cmdArgs = Environment.GetCommandLineArgs();
            for (int i = 0; i < cmdArgs.Length; i++)
            {
                if (cmdArgs[i].ToUpper().StartsWith("FILE -"))
                {
                    this.xmlFile = cmdArgs[i].Substring("FILE -".Length);
                    break;
                }
            }
            if (xmlFile.Length > 0)
            {
                this.fillFromXMLFile(this.xmlFile);
            }
        }

        /// <summary>
        /// Reverses EncryptString: pads the key with spaces to 16 characters and packs it into four
        /// words, drops the 16-character length header when character 15 is a colon, turns each
        /// following group of 16 hex digits into two words, deciphers them and appends the eight
        /// resulting bytes as characters until a zero byte. For example, the 32-character output
        /// for Yes has 14 spaces, 3 and a colon, then one block whose bytes are Y, e, s and zeros,
        /// giving back Yes.
        /// </summary>
        public static string DecryptString(string encryptedString, string key)
        {
            string rString = "";
            int i;
            uint[] dw1 = new uint[2];
            int j;
            uint[] skey;
            int k;
            uint w2;
            uint w1;
            int x7;
            int x6;
            int x5;
            int x4;
            int x3;
            int x2;
            int x1;
            int x0;
            int nl;
            int jj;
            uint[] buff;
            int sl;
            skey = new uint[4];
            buff = new uint[2];

            // Keys longer than 16 characters contribute only their first 16 to the packing below.
            if (key.Length < 16)
            {
                while (key.Length < 16)
                {
                    key += " ";
                }
            }

            skey[0] = 0;
            skey[1] = 0;
            skey[2] = 0;
            skey[3] = 0;

            // Packs four characters per word with the first character highest: a key starting AB
            // followed by spaces gives word 0 as 0x41422020.
            for (j = 0; j < 16; j++)
            {
                k = j >> 2;
                if ((j & 3) != 0)
                {
                    skey[k] = skey[k] * 256;
                }
                skey[k] = key[j] + skey[k];
            }
            // Anything shorter than one header or block decrypts to an empty string.
            if (encryptedString.Length < 16)
            {
                return "";
            }
            // Without a colon at index 15 the whole string is read as hex blocks.
            if (encryptedString[15] == ':')
            {
                sl = -1;
                int.TryParse(encryptedString.Substring(0, 15), out sl);
                encryptedString = encryptedString.Substring(16);
            }
            // Only whole 16-digit groups are read; leftover digits at the end are ignored.
            nl = encryptedString.Length / 16;
            for (jj = 0; jj < nl; jj++)
            {
                dw1[0] = 0;
                dw1[1] = 0;
                j = 0;
                w2 = (uint)(jj * 16);
                // Builds two 32-bit words from 8 hex digits each, two digits per byte, most
                // significant first.
                while (j < 2)
                {
                    k = 0;
                    i = (int)w2;
                    while (k < 4)
                    {
                        if (k > 0)
                        {
                            dw1[j] = dw1[j] * 256;
                        }
                        x0 = encryptedString[i];
                        x3 = x0 - 48;
                        // Digits 0 to 9 fall below 10 after subtracting 48; any other character is
                        // treated as an uppercase letter with 55 subtracted, so A to F give 10 to
                        // 15. Lowercase letters would decode wrongly, so input must be in the
                        // uppercase form EncryptString writes.
                        if ((uint)x3 > 9)
                        {
                            dw1[j] = (uint)((x0 - 55) * 16) + dw1[j];
                        }
                        else
                        {
                            dw1[j] = (uint)(x3 * 16) + dw1[j];
                        }

                        x1 = encryptedString[i + 1];
                        x4 = x1 - 48;
                        if ((uint)x4 > 9)
                        {
                            dw1[j] = (uint)(x1 - 55) + dw1[j];
                        }
                        else
                        {
                            dw1[j] = (uint)x4 + dw1[j];
                        }
                        k++;
                        i += 2;
                    }
                    j += 1;
                    w2 = (uint)i;
                }
                decipher(dw1, ref buff, skey);
                w2 = buff[1];
                x7 = (int)w2 & 255;
                x6 = (int)(w2 >> 8) & 255;
                x5 = (int)(w2 >> 16) & 255;
                x4 = (int)(w2 >> 24);
                w1 = buff[0];
                x3 = (int)w1 & 255;
                x2 = (int)(w1 >> 8) & 255;
                x1 = (int)(w1 >> 16) & 255;
                x0 = (int)(w1 >> 24);
                // The first zero byte ends the whole result, so the zero padding of the last block
                // is dropped, and a plain text that itself contained a zero character would be cut
                // there.
                if (x0 == 0) break;
                rString += (new string((char)x0, 1));
                if (x1 == 0) break;
                rString += (new string((char)x1, 1));
                if (x2 == 0) break;
                rString += (new string((char)x2, 1));
                if (x3 == 0) break;
                rString += (new string((char)x3, 1));
                if (x4 == 0) break;
                rString += (new string((char)x4, 1));
                if (x5 == 0) break;
                rString += (new string((char)x5, 1));
                if (x6 == 0) break;
                rString += (new string((char)x6, 1));
                if (x7 == 0) break;
                rString += (new string((char)x7, 1));
            }
            return rString;
        }

        /// <summary>
        /// Pads and packs the key like DecryptString, splits the text into blocks of eight
        /// characters, packs each into two words with zeros filling a short last block, enciphers
        /// it and writes each word as eight uppercase hex digits. The result starts with the
        /// character count right-aligned in 15 places plus a colon. For example, 3 characters need
        /// one block and yield 16 header characters plus 16 hex digits, while 9 characters need two
        /// blocks.
        /// </summary>
        public static string EncryptString(string plainString, string key)
        {
            uint[] data;
            int i;
            uint[] skey;
            int j;
            int x;
            uint[] result;
            int l = plainString.Length;
            int ll;
            string str1;
            string str2;
            int k;

            string hexSt = "";
            data = new uint[2];
            result = new uint[2];
            skey = new uint[4];
            
            if (key.Length < 16)
            {
                while (key.Length < 16)
                {
                    key += " ";
                }
            }
            skey[0] = 0;
            skey[1] = 0;
            skey[2] = 0;
            skey[3] = 0;

            for (k = 0; k < 16; k++)
            {
                x = k >> 2;
                if ((k & 3) != 0)
                {
                    skey[x] = skey[x] * 256;
                }
                skey[x] = key[k] + skey[x];
            }
            // The block count is the length divided by 8, rounded up: 8 gives 1 and 9 gives 2.
            if (l % 8 != 0)
            {
                ll = (l / 8) + 1;
            }
            else
            {
                ll = l / 8;
            }

            // i starts at 2 so that i - 2 is the block's first character index; each bound check
            // leaves a zero byte where the text has run out.
            for (i = 2, j = 0; j < ll; i += 8, j++)
            {
                data[0] = 0;
                data[1] = 0;
                if ((i - 2) < l)
                {
                    // Character codes are multiplied into byte positions, so the packing assumes
                    // codes up to 255 to keep each character within its own byte.
                    data[0] = plainString[i - 2] * 16777216u + data[0];
                }
                if ((i - 1) < l)
                {
                    data[0] = plainString[i - 1] * 65536u + data[0];
                }
                if (i < l)
                {
                    data[0] = plainString[i] * 256u + data[0];
                }
                if ((i + 1) < l)
                {
                    data[0] = plainString[i + 1] + data[0];
                }
                if ((i + 2) < l)
                {
                    data[1] = plainString[i + 2] * 16777216u + data[1];
                }
                if ((i + 3) < l)
                {
                    data[1] = plainString[i + 3] * 65536u + data[1];
                }
                if ((i + 4) < l)
                {
                    data[1] = plainString[i + 4] * 256u + data[1];
                }
                if ((i + 5) < l)
                {
                    data[1] = plainString[i + 5] + data[1];
                }

                encipher(data, ref result, skey);
                // Zero-padding to eight digits keeps every block exactly 16 digits wide, which the
                // fixed 16-digit stepping in DecryptString relies on.
                str2 = string.Format("{0:X}", result[0]);
                if (str2.Length < 8)
                {
                    do
                    {
                        str2 = "0" + str2;
                    } while (str2.Length < 8);
                }
                str1 = string.Format("{0:X}", result[1]);
                if (str1.Length < 8)
                {
                    do
                    {
                        str1 = "0" + str1;
                    } while (str1.Length < 8);
                }
                hexSt = hexSt + str2 + str1;
            }
            return (string.Format("{0,15:D}:", l) + hexSt);
        }

        /// <summary>
        /// Runs a whole file through a Rijndael encryptor or decryptor. The password's characters
        /// are cut to their low byte and hashed with SHA-512; bytes 0 to 31 become the key and
        /// bytes 32 to 47 the IV, which fits RijndaelManaged's default 128-bit block. Input is read
        /// in 4096-byte chunks into a CryptoStream that writes the output file, and any failure is
        /// shown in a message box and returns false.
        /// </summary>
        bool EncryptDecryptFile(string inputfile, ref string outputfile, string password, bool bDecrypt)
        {
            try
            {
                // First we need to turn the password into a byte array.
                char[] passwordChars = password.ToCharArray();
                byte[] keyValue = new byte[passwordChars.Length];
                for (int i = 0; i < passwordChars.Length; i++)
                {
                    keyValue[i] = (byte)passwordChars[i];
                }
                byte[] hashKey = new SHA512Managed().ComputeHash(keyValue);
                byte[] Key = new byte[32];
                for (int i = 0; i <= 31; i++)
                {
                    Key[i] = hashKey[i];
                }
                byte[] IV = new byte[16];
                for (int i = 32; i <= 47; i++)
                {
                    IV[i - 32] = hashKey[i];
                }

                FileStream fs = new FileStream(inputfile, FileMode.Open, FileAccess.Read);

                FileStream fsOut = new FileStream(outputfile, FileMode.OpenOrCreate, FileAccess.Write);
                // OpenOrCreate keeps an existing file's bytes, so the length is reset to zero to
                // stop a longer old file leaving a tail after the new output.
                fsOut.SetLength(0);

                byte[] buffer = new byte[4096];
                int read;
                int filelen = (int)fs.Length;
                int totalRead = 0;
                RijndaelManaged RMCrypto = new RijndaelManaged();

                CryptoStream cs;
                if (bDecrypt)
                {
                    cs = new CryptoStream(fsOut,
                        RMCrypto.CreateDecryptor(Key, IV),
                        CryptoStreamMode.Write);
                }
                else
                {
                    cs = new CryptoStream(fsOut,
                    RMCrypto.CreateEncryptor(Key, IV),
                    CryptoStreamMode.Write);
                }

                while (totalRead < (filelen))
                {
                    read = fs.Read(buffer, 0, buffer.Length);
                    cs.Write(buffer, 0, read);

                    totalRead += read;
                }
                // Closing the CryptoStream first writes its final padded block into fsOut before
                // the file streams close.
                cs.Close();
                fs.Close();
                fsOut.Close();

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Encrypting entry point: the shared routine with bDecrypt false.
        /// </summary>
        private bool EncryptFile(string inputfile, ref string outputfile, string password)
        {
            return this.EncryptDecryptFile(inputfile, ref outputfile, password, false);
        }

        /// <summary>
        /// Decrypting entry point: the shared routine with bDecrypt true.
        /// </summary>
        private bool DecryptFile(string inputfile, ref string outputfile, string password)
        {
            return this.EncryptDecryptFile(inputfile, ref outputfile, password, true);
        }
        /// <summary>
        /// Undoes one encipher call on a two-word block with the four-word key: the 32 rounds run
        /// backwards, updating y before z and stepping sum down by delta. The starting sum is delta
        /// added 32 times with 32-bit wraparound, 32 × 2654435769 = 84941944608 less 19 ×
        /// 4294967296, which is exactly where encipher's sum ends. The result goes into w, a
        /// two-element array the caller supplies.
        /// </summary>
        public static void decipher(uint[] v, ref uint[] w, uint[] k)
        {
            uint y;
            uint z = v[0];
            y = v[1];
            uint sum = 3337565984;
            uint delta = 2654435769;
            uint round;
            uint k0 = k[0];
            uint k1 = k[1];
            uint k2 = k[2];
            uint k3 = k[3];

            for (round = 32; round > 0; round--)
            {
                y -= ((z >> 5) + k3) ^ (z * 16 + k2) ^ (sum + z);
                z -= ((y >> 5) + k1) ^ (y * 16 + k0) ^ (sum + y);
                sum -= delta;
            }
            w[0] = z;
            w[1] = y;
        }
        /// <summary>
        /// Encrypts a two-word block in 32 rounds: sum grows by delta first, then z is mixed from y
        /// and the key's first two words, then y from the new z and the last two. All arithmetic is
        /// unsigned and wraps at 32 bits.
        /// </summary>
        public static void encipher(uint[] v, ref uint[] w, uint[] k)
        {
            uint y;
            uint z = v[0];
            y = v[1];
            uint sum = 0;
            uint delta = 2654435769;
            uint round;
            uint k0 = k[0];
            uint k1 = k[1];
            uint k2 = k[2];
            uint k3 = k[3];

            for (round = 32; round > 0; round--)
            {
                sum += delta;
                z += ((y >> 5) + k1) ^ (y * 16 + k0) ^ (sum + y);
                y += ((z >> 5) + k3) ^ (z * 16 + k2) ^ (sum + z);
            }

            w[0] = z;
            w[1] = y;
        }

        /// <summary>
        /// Shows the current cell's text in frmZoom, read-only when the column is read-only or a
        /// drop-down. Moving the current cell to Medication first ends any edit in progress; an
        /// accepted edit is written back to the cell, which saves it through
        /// dgvDoses_CellValueChanged for text columns, and the selection then returns to the
        /// original cell.
        /// </summary>
        private void tsBtnZoom_Click(object sender, EventArgs e)
        {
            int colNum = dgvDoses.CurrentCell.ColumnIndex;
            int rowNum = dgvDoses.CurrentCell.RowIndex;
            this.dgvDoses.CurrentCell = this.dgvDoses.Rows[rowNum].Cells["Medication"];
            frmZoom frm = new frmZoom();
            frm.bReadOnly = dgvDoses.Columns[colNum].ReadOnly;
            if (dgvDoses.Columns[colNum].GetType().ToString().ToUpper().Contains("COMBOBOX"))
                frm.bReadOnly = true;
            frm.columnName = dgvDoses.Columns[colNum].HeaderText;
            frm.zoomtext = dgvDoses.Rows[rowNum].Cells[colNum].Value.ToString();
            frm.ShowDialog();
            if(!frm.bReadOnly && frm.DialogResult == DialogResult.OK)
                this.dgvDoses.Rows[rowNum].Cells[colNum].Value = frm.zoomtext;
            this.dgvDoses.CurrentCell = this.dgvDoses.Rows[rowNum].Cells[colNum];
        }

        /// <summary>
        /// Every keystroke reaches this handler through KeyPreview. BarCode decides whether the key
        /// belongs to a scan and should be swallowed; once a scan is complete, its text is tried as
        /// the user barcode, then against the patient column named by accountDesc, then against
        /// every row's RxBarcode list. One scan can verify several rows and count as both patient
        /// and medication. Any exception, including one raised before a file has loaded, is
        /// swallowed.
        /// </summary>
        private void Form1_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                int verCount;
                e.Handled = barcode.ProcessKeyPress(e.KeyChar.ToString());

                //Handle Barcode Scanners..
                if (!this.barcode.bCapturingBarCode)
                {
                    verCount = 0;
                    if (barcode.m_bEndKeyPressed)
                    {
                        //Match User or Available Scanned BarCodes
                        //For Example if Patient Scan is enabled then assume that scanned barcode will match patient's accountdesc Column...
                        if (bUserScanEnabled || bPtScanEnabled || bMedScanEnabled)
                        {
                            // The user is matched only until verified; after that, a scan of the
                            // user's barcode falls through to the patient and medication checks
                            // and reports no match unless those columns hold the same text.
                            if (!this.bUserVerified && bUserScanEnabled)
                            {
                                if (this.barcode.m_BarCodeText == this.userBarcode)
                                {
                                    verCount += 1;
                                    bUserVerified = true;
                                    //Color the User BOX Green to identify User..
                                    this.txtUser.BackColor = Color.PaleGreen;
                                    //Try to Verify all possible rows...
                                    for (int i = 0; i < dgvDoses.Rows.Count; i++)
                                    {
                                        dgvDoses.Rows[i].Cells["UserVerified"].Value = "Yes";
                                    }
                                    barcode.m_bEndKeyPressed = false;
                                    return;
                                }
                            }
                            //Check patient first on current row..., if it doesn't match then check ENTIRE PATIENT COLUMN
                            //     and if it does match select it and move the cursor selection to that cell..
                            String sPlist = dgvDoses.Rows[dgvDoses.CurrentRow.Index].Cells[accountDesc].Value.ToString();
                            // Every row whose patient value equals the scan is verified, but only
                            // the first becomes the current cell and is scrolled to the top.
                            int matchRow = -1;
                            for (int i = 0; i < dgvDoses.Rows.Count; i++)
                            {
                                if (dgvDoses.Rows[i].Cells[accountDesc].Value.ToString() == barcode.m_BarCodeText)
                                {
                                    verCount += 1;
                                    if (matchRow < 0)
                                    {
                                        matchRow = i;
                                        dgvDoses.CurrentCell = dgvDoses.Rows[i].Cells[accountDesc];
                                        dgvDoses.FirstDisplayedScrollingRowIndex = i;
                                    }
                                    dgvDoses.Rows[i].Cells["PtVerified"].Value = "Yes";
                                    dgvDoses.Rows[i].Cells["PtVerified"].Style.BackColor = Color.PaleGreen;
                                }
                            }
                            // RxBarcode holds tab-separated codes, so one dose can accept any of
                            // several medication barcodes.
                            string rxBarcodes = "";
                            for (int i = 0; i < dgvDoses.Rows.Count; i++)
                            {
                                rxBarcodes = dgvDoses.Rows[i].Cells["RxBarcode"].Value.ToString();
                                string[] sList = rxBarcodes.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                for (int z = 0; z < sList.Length; z++)
                                {
                                    if (sList[z] == barcode.m_BarCodeText)
                                    {
                                        verCount += 1;
                                        dgvDoses.Rows[i].Cells["MedVerified"].Value = "Yes";
                                        dgvDoses.Rows[i].Cells["MedVerified"].Style.BackColor = Color.PaleGreen;
                                    }
                                }
                            }
                            //If unable to find any matches the report...
                            if (verCount <= 0)
                            {
                                MessageBox.Show("The scanned barcode does not match any items for this med pass.");
                            }
                            barcode.m_bEndKeyPressed = false;
                        }
                    }

                }
            }
            catch (Exception ) { }
            
        }

        /// <summary>
        /// Records that something cannot be scanned: the user picks among the enabled scan types,
        /// then all rows or the selected row, then types a reason, and the matching verification
        /// cells get No: followed by the reason. That text starts with No, so a reload colours it
        /// as unverified, yet it is not exactly No, so the Administered gate accepts it. The writes
        /// reach the file through dgvDoses_CellValueChanged when these are text columns.
        /// </summary>
        private void btnUnableToScan_Click(object sender, EventArgs e)
        {
            string choice, choices;
            int iChoiceCount = 0;
            choices = "";
            if (bPtScanEnabled)
            {
                iChoiceCount = 1;
                choices += "Patient\t";
            }
            if (bUserScanEnabled)
            {
                iChoiceCount += 1;
                choices += "User\t";
            }
            if (bMedScanEnabled)
            {
                iChoiceCount += 1;
                choices += "Medication\t";
            }
            choice = "";
            if (iChoiceCount == 0)
            {
                MessageBox.Show("Barcode scanning is not enabled in your installation.");
                return;
            }
            else if (iChoiceCount > 0)
            {
                frmGetAChoice frmC = new frmGetAChoice();
                frmC.choices = choices;
                frmC.directions = "Please select the entity you are unable to scan.";
                frmC.selChoice = "";
                frmC.Text = "Select Entity";
                frmC.ShowDialog();
                if (frmC.selChoice == "")
                    return;
                choice = frmC.selChoice;
            }
            // With one enabled type the chooser still appears, but its answer is replaced by the
            // list itself with the trailing tab trimmed, for example Patient.
            if (iChoiceCount == 1)
            {
                //Some chicanery to remove trailing "\t"
                choice = choices.Trim();
            }
            frmGetAChoice frm = new frmGetAChoice();
            // For Patient this offers All Patients and Selected Patient; a choice starting with
            // All applies to every row.
            frm.choices = "All " + choice + "s\tSelected " + choice;
            frm.directions = "Please select if you are unable to scan all of the items or only the selected item.";
            frm.Text = "Select all or selected";
            frm.ShowDialog();
            if (frm.selChoice == "")
                return;
            string strUnable = frm.selChoice.StartsWith("All") ? "All" : "Selected";
            frmZoom frmReason = new frmZoom();
            frmReason.zoomtext = "";
            frmReason.columnName = "Unable to Scan Reason";
            // Reopened until the reason is non-empty, so this step cannot be cancelled.
            while (frmReason.zoomtext == "")
            {
                frmReason.ShowDialog();
            }
            if (strUnable == "All")
            {
                for (int i = 0; i < dgvDoses.Rows.Count; i++)
                {
                    if (choice == "User")
                    {
                        // A reason of torn: faded becomes No: torn. faded, so the colon after No
                        // is the only one in the value.
                        dgvDoses.Rows[i].Cells["UserVerified"].Value = "No: " + frmReason.zoomtext.Replace(":", ".");
                    }
                    else if (choice == "Patient")
                    {
                        dgvDoses.Rows[i].Cells["PtVerified"].Value = "No: " + frmReason.zoomtext.Replace(":", ".");
                    }
                    else if (choice == "Medication")
                    {
                        dgvDoses.Rows[i].Cells["MedVerified"].Value = "No: " + frmReason.zoomtext.Replace(":", ".");
                    }
                }
            }
            else if (strUnable == "Selected")
            {
                if (choice == "User")
                {
                    dgvDoses.Rows[dgvDoses.CurrentRow.Index].Cells["UserVerified"].Value = "No: " + frmReason.zoomtext.Replace(":", ".");
                }
                else if (choice == "Patient")
                {
                    dgvDoses.Rows[dgvDoses.CurrentRow.Index].Cells["PtVerified"].Value = "No: " + frmReason.zoomtext.Replace(":", ".");
                }
                else if (choice == "Medication")
                {
                    dgvDoses.Rows[dgvDoses.CurrentRow.Index].Cells["MedVerified"].Value = "No: " + frmReason.zoomtext.Replace(":", ".");
                }
            }
        }

        /// <summary>
        /// Locks the two columns a user edits when documenting doses; other columns keep the
        /// read-only setting the file gave them.
        /// </summary>
        private void disableColumns()
        {
            dgvDoses.Columns["Administered"].ReadOnly = true;
            dgvDoses.Columns["Comments"].ReadOnly = true;
        }

        /// <summary>
        /// Reverses disableColumns; both expect the file to define Administered and Comments
        /// columns.
        /// </summary>
        private void enableColumns()
        {
            dgvDoses.Columns["Administered"].ReadOnly = false;
            dgvDoses.Columns["Comments"].ReadOnly = false;
        }

        /// <summary>
        /// Reads lines of the form NAME~value: the name is matched case-insensitively at the start
        /// of the line and the value is everything after the first tilde, kept as written. Unknown
        /// lines are ignored and a later line for the same name overrides an earlier one. A read
        /// error is reported, and settings read before it are kept.
        /// </summary>
        private void loadFromINI(string iniFilePath)
        {
            try
            {
                string textLine;
                int sepIndex;
                string subString; 
                StreamReader objReader = new StreamReader(iniFilePath);
                subString = "";
                textLine = subString;
                while (true)
                {
                    textLine = objReader.ReadLine();
                    if (textLine == null)
                    {
                        break;
                    }
                    if (textLine.ToUpper().StartsWith("HOSTED~"))
                    {
                        sepIndex = textLine.IndexOf("~");
                        subString = textLine.Substring(sepIndex + 1);
                        // Only an exact uppercase Y enables hosting; y or Yes leave it off.
                        if(subString == "Y")
                            this.bHosted = true;
                        else
                            this.bHosted = false;
                    }
                    else if (textLine.ToUpper().StartsWith("SERVER~"))
                    {
                        sepIndex = textLine.IndexOf("~");
                        subString = textLine.Substring(sepIndex + 1);
                        this.sftpServer = subString;
                    }
                    else if (textLine.ToUpper().StartsWith("PORT~"))
                    {
                        sepIndex = textLine.IndexOf("~");
                        subString = textLine.Substring(sepIndex + 1);
                        this.sftpPort = subString;
                    }
                    else if (textLine.ToUpper().StartsWith("USER~"))
                    {
                        sepIndex = textLine.IndexOf("~");
                        subString = textLine.Substring(sepIndex + 1);
                        this.sftpUser = subString;
                    }
                    else if (textLine.ToUpper().StartsWith("PASSWORD~"))
                    {
                        sepIndex = textLine.IndexOf("~");
                        subString = textLine.Substring(sepIndex + 1);
                        this.sftpPassword = subString;
                    }
                    else if (textLine.ToUpper().StartsWith("KEY~"))
                    {
                        sepIndex = textLine.IndexOf("~");
                        subString = textLine.Substring(sepIndex + 1);
                        this.sftpKey = subString;
                    }
                    else if (textLine.ToUpper().StartsWith("PENDING~"))
                    {
                        sepIndex = textLine.IndexOf("~");
                        subString = textLine.Substring(sepIndex + 1);
                        this.sftpPendingFolder = subString;
                    }
                    else if (textLine.ToUpper().StartsWith("COMPLETE~"))
                    {
                        sepIndex = textLine.IndexOf("~");
                        subString = textLine.Substring(sepIndex + 1);
                        this.sftpCompleteFolder = subString;
                    }
                    else if (textLine.ToUpper().StartsWith("WORKING~"))
                    {
                        sepIndex = textLine.IndexOf("~");
                        subString = textLine.Substring(sepIndex + 1);
                        this.medPassFolder = subString;
                    }
                }
                objReader.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reading the configuration settings:\r\n" + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Edits copies of the settings in frmOptions and takes them back only when that form
        /// reports bSave, then refreshes the transfer buttons.
        /// </summary>
        private void tsBtnOptions_Click(object sender, EventArgs e)
        {
            frmOptions frm = new frmOptions();
            frm.bHosted = this.bHosted;
            frm.sftpServer = this.sftpServer;
            frm.sftpPort = this.sftpPort;
            frm.sftpUser = this.sftpUser;
            frm.sftpKey = this.sftpKey;
            frm.sftpPassword = this.sftpPassword;
            frm.sftpCompleteFolder = this.sftpCompleteFolder;
            frm.sftpPendingFolder = this.sftpPendingFolder;
            frm.medPassFolder = this.medPassFolder;
            frm.ShowDialog();
            if (frm.bSave)
            {
                this.bHosted = frm.bHosted;
                this.sftpServer = frm.sftpServer;
                this.sftpPort = frm.sftpPort;
                this.sftpUser = frm.sftpUser;
                this.sftpKey = frm.sftpKey;
                this.sftpPassword = frm.sftpPassword;
                this.sftpCompleteFolder = frm.sftpCompleteFolder;
                this.sftpPendingFolder = frm.sftpPendingFolder;
                this.medPassFolder = frm.medPassFolder;
                if (this.bHosted)
                {
                    this.tsBtnUpload.Visible = true;
                    this.tsBtnDownload.Visible = true;
                }
                else
                {
                    this.tsBtnUpload.Visible = false;
                    this.tsBtnDownload.Visible = false;
                }
            }
        }

        /// <summary>
        /// Lists XML files in the remote pending folder with one WinSCP session, lets the user
        /// choose one, downloads it with a second session that deletes the remote copy, and loads
        /// it. Both sessions are scripted through standard input and report through the log file,
        /// whose w:file and w:message elements are read after the process exits.
        /// </summary>
        private void tsBtnDownload_Click(object sender, EventArgs e)
        {
            string wscpLogFile = "log.xml";
            Process p = new Process();
            Assembly assembly = Assembly.GetExecutingAssembly();
            string wscpFilePath = Path.GetDirectoryName(assembly.Location);

            // WinSCP.com is looked for first in the Utilities subfolder, then beside the
            // executable.
            wscpFilePath += "\\Utilities\\WinSCP.com";
            if(!File.Exists(wscpFilePath))
            {
                wscpFilePath = Path.GetDirectoryName(assembly.Location);
                wscpFilePath += "\\WinSCP.com";
                if(!File.Exists(wscpFilePath))
                {
                    MessageBox.Show("WinSCP executable file (WinSCP.com) not found.\r\nPlease contact PeldeVia Support for assistance");
                    return;
                }
            }
            string errorStr = "";
            p.StartInfo.FileName = wscpFilePath;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            // The log path is relative, so log.xml is written and read in the current working
            // directory.
            p.StartInfo.Arguments = "/log=" + wscpLogFile;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardError = true;
            p.Start();
            try
            {
                // batch abort makes the script stop at the first failing command, which shows up
                // as a non-zero exit code; confirm off suppresses prompts.
                p.StandardInput.WriteLine("option batch abort");
                p.StandardInput.WriteLine("option confirm off");
                string openStr = "";
                // Port 21 exactly selects plain FTP; every other port uses SFTP and pins the
                // server with sftpKey as the host key.
                if (sftpPort == "21")
                {
                    openStr = "FTP://" + sftpUser + ":" + sftpPassword + "@" + sftpServer + ":" + sftpPort;
                }
                else
                {
                    openStr = "SFTP://" + sftpUser + ":" + sftpPassword + "@" + sftpServer + ":" + sftpPort + " -hostkey=" + '\"' + sftpKey + '\"';
                }
                p.StandardInput.WriteLine("open " + openStr);
                string downloadStr = sftpPendingFolder;
                // The listing path uses backslashes with a leading one, so pending/in becomes
                // \pending\in; an empty folder lists the session's start directory.
                if (downloadStr.Length > 0)
                {
                    downloadStr = downloadStr.Replace("/", "\\");
                    if (!downloadStr.StartsWith("\\"))
                        downloadStr = "\\" + downloadStr;
                    p.StandardInput.WriteLine("ls " + downloadStr);
                }
                else
                    p.StandardInput.WriteLine("ls");

                // Closing standard input ends the script, and reading all output before
                // WaitForExit keeps the process from stalling on a full output pipe.
                p.StandardInput.Close();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();

                string fileList = "", fileName;
                XPathDocument xmlLogDoc = new XPathDocument(wscpLogFile);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
                nsmgr.AddNamespace("w", "http://winscp.net/schema/session/1.0");

                XPathNavigator xmlNav = xmlLogDoc.CreateNavigator();
                
                if (p.ExitCode != 0)
                {
                    MessageBox.Show("Error occurred.");
                    //Print errorMessage from xmlFile
                    foreach (XPathNavigator nav in xmlNav.Select("//w:message", nsmgr))
                    {
                        errorStr += nav.Value;
                        errorStr += "\r\n";
                    }
                    MessageBox.Show("Failed to retrieve list of files.");
                }
                else
                {
                    XPathNodeIterator files = xmlNav.Select("//w:file",nsmgr);
                    

                    //Parse each file for a subdir.. filename = \dir
                    //              for file..  filename = filename.Txt...
                    // and set fileList accordingly..
                    errorStr += "There are " + files.Count + " files and subdirectories.\r\n";
                    // Keeps only entries ending in .XML in any case, skipping the parent entry and
                    // names without a dot, and joins them with tabs for frmGetAChoice.
                    foreach (XPathNavigator nav in files)
                    {
                        fileName = nav.SelectSingleNode("w:filename/@value", nsmgr).Value;
                        if (fileName == "..")
                            continue;
                        if (!nav.SelectSingleNode("w:filename/@value", nsmgr).Value.Contains("."))
                        {
                            continue;
                        }
                        if (nav.SelectSingleNode("w:filename/@value", nsmgr).Value.ToUpper().EndsWith(".XML"))
                        {
                            fileList += nav.SelectSingleNode("w:filename/@value", nsmgr).Value;
                            fileList += "\t";
                        }
                        
                    }
                    if (fileList.Length > 0)
                    {
                        //Prompt user to choose a file to download...
                        frmGetAChoice frm = new frmGetAChoice();
                        frm.choices = fileList;
                        frm.directions = "Please Choose a Med Pass File to Load";
                        frm.Text = "Choose Med Pass File";
                        frm.ShowDialog();
                        if (frm.selChoice.Length > 0)
                        {
                            String localFolder = this.medPassFolder;
                            if(!localFolder.EndsWith("\\"))
                                localFolder += "\\";
                            p = new Process();
                            p.StartInfo.FileName = wscpFilePath;
                            p.StartInfo.UseShellExecute = false;
                            p.StartInfo.RedirectStandardInput = true;
                            p.StartInfo.Arguments = "/log=" + wscpLogFile;
                            p.StartInfo.RedirectStandardOutput = true;
                            p.StartInfo.CreateNoWindow = true;
                            p.StartInfo.RedirectStandardError = true;
                            p.Start();
                            p.StandardInput.WriteLine("option batch abort");
                            p.StandardInput.WriteLine("option confirm off");
                            p.StandardInput.WriteLine("option transfer binary");
                            p.StandardInput.WriteLine("open " + openStr);
                            p.StandardInput.WriteLine("ls " + downloadStr);
                            //Make sure the Download Folder ends with "/" before get...
                            downloadStr = downloadStr.Replace("\\", "/");
                            if (!downloadStr.EndsWith("/"))
                                downloadStr += "/";
                            // Double quotes in the name are doubled because the name sits inside a
                            // quoted argument.
                            string escapedName = frm.selChoice.Replace("\"", "\"\"");
                            // -delete removes the remote file after the transfer, so a downloaded
                            // pass no longer appears in later listings.
                            string strDownLoad = "get -delete " + "\"" + downloadStr + escapedName + "\"" + "  " + "\"" + localFolder + escapedName + "\"";
                            p.StandardInput.WriteLine(strDownLoad);
                            p.StandardInput.Close();
                            p.StandardOutput.ReadToEnd();
                            p.WaitForExit();
                            if (p.ExitCode != 0)
                            {
                                xmlNav = new XPathDocument(wscpLogFile).CreateNavigator();
                                foreach (XPathNavigator nav in xmlNav.Select("//w:message", nsmgr))
                                {
                                    errorStr += nav.Value;
                                    errorStr += "\r\n";
                                }
                                MessageBox.Show("Error occurred:\r\n" + errorStr);
                            }
                            // The load runs after an error message too, so a failed download then
                            // shows up as a load error through the outer catch.
                            this.fillFromXMLFile(medPassFolder + "\\" + frm.selChoice);
                        }
                    }
                    else
                    {
                        MessageBox.Show("No Med Pass Files Available.");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sends the current file to the remote complete folder as Completed_ plus its name, with
        /// put -delete removing the local copy after transfer. The grid is emptied and the reader
        /// closed before the put; on failure the log's messages are shown and the file is reloaded,
        /// and on success xmlFile is cleared and Finish disabled.
        /// </summary>
        private void tsBtnUpload_Click(object sender, EventArgs e)
        {
            //xmlFile is the netpath of the xmlfile and is populated in fillFromXMLFile which is called after opening the selected file...
            if (this.xmlFile.Length == 0)
            {
                MessageBox.Show("There is no file to upload.");
                return;
            }
            string errorStr, wscpLogFile="log.xml";
            string strWarning;
            strWarning =  "This will close the current Med Pass File and transfer it to the server.\r\n" +
                          "The file will no longer be accessible on this computer.\r\n";
            strWarning += "\r\nAre you sure you want to continue?";
            if (MessageBox.Show(strWarning, "Confirm File Upload", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            Assembly assembly = Assembly.GetExecutingAssembly();
            string wscpFilePath = Path.GetDirectoryName(assembly.Location);
            wscpFilePath += "\\Utilities\\WinSCP.com";
            if (!File.Exists(wscpFilePath))
            {
                wscpFilePath = Path.GetDirectoryName(assembly.Location);
                wscpFilePath += "\\WinSCP.com";
                if (!File.Exists(wscpFilePath))
                {
                    MessageBox.Show("WinSCP executable file (WinSCP.com) not found.\r\nPlease contact PeldeVia Support for assistance");
                    return;
                }
            }

            errorStr = "";
            Process p = new Process();
            p.StartInfo.FileName = wscpFilePath;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.Arguments = "/log=" + wscpLogFile;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardError = true;
            p.Start();
            {
                try
                {
                    p.StandardInput.WriteLine("option batch abort");
                    p.StandardInput.WriteLine("option confirm off");
                    p.StandardInput.WriteLine("option transfer binary");
                    string openStr = "";
                    if (sftpPort == "21")
                    {
                        openStr = "FTP://" + sftpUser + ":" + sftpPassword + "@" + sftpServer + ":" + sftpPort;
                    }
                    else
                    {
                        openStr = "SFTP://" + sftpUser + ":" + sftpPassword + "@" + sftpServer + ":" + sftpPort + " -hostkey=" + '\"' + sftpKey + '\"';
                    }
                    p.StandardInput.WriteLine("open " + openStr);
                    // The target folder gets forward slashes and a leading one: done\out becomes
                    // /done/out, and the file lands at /done/out/Completed_ plus the local name.
                    string uploadStr = sftpCompleteFolder;
                    if (uploadStr.Length > 0)
                    {
                        uploadStr = uploadStr.Replace("\\", "/");
                        if (!uploadStr.StartsWith("/"))
                            uploadStr = "/" + uploadStr;
                        string fileName = Path.GetFileName(xmlFile);
                        string strUpload;
                        strUpload = "put -delete " + "\"" + xmlFile + "\"" + "  " + "\"" + uploadStr + "/Completed_" + fileName + "\"";
                        // Closed and cleared before the put so the form no longer uses the file
                        // WinSCP is about to delete.
                        this.reader.Close();
                        this.dgvDoses.DataSource = null;
                        this.dgvDoses.Rows.Clear();
                        this.dgvDoses.Columns.Clear();
                        p.StandardInput.WriteLine(strUpload);

                        p.StandardInput.Close();
                        p.WaitForExit();

                        XPathDocument xmlLogDoc = new XPathDocument(wscpLogFile);
                        XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
                        nsmgr.AddNamespace("w", "http://winscp.net/schema/session/1.0");
                        XPathNavigator xmlNav = xmlLogDoc.CreateNavigator();
                        
                        if (p.ExitCode != 0)
                        {
                            //Print errorMessage from xmlFile
                            foreach (XPathNavigator nav in xmlNav.Select("//w:message", nsmgr))
                            {
                                errorStr += nav.Value;
                                errorStr += "\r\n";
                            }

                            MessageBox.Show("Error occurred.\r\n" + errorStr);
                            // The grid was already cleared, so a failed upload reloads xmlFile,
                            // which passes through LoginForm again.
                            this.fillFromXMLFile(this.xmlFile);
                        }
                        else
                        {
                            foreach (XPathNavigator nav in xmlNav.Select("//w:message", nsmgr))
                            {
                                errorStr += nav.Value;
                                errorStr += "\r\n";
                            }
                            MessageBox.Show("Med Pass File Uploaded");
                            this.xmlFile = "";
                            tsBtnFinish.Enabled = false;
                        }
                    }
                    else
                    {
                        MessageBox.Show("No Completed Med Pass Folder selected.\r\nPlease Click Options and enter a folder.");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Applies the chosen size to the grid's default style: Medium 10, Large 12, Extra Large 14
        /// points, anything else 8. Rows get a minimum height of the font's line height plus 10
        /// pixels, for example 26 for a 16-pixel font, both on the template for new rows and on
        /// every existing row, and the columns are resized to fit.
        /// </summary>
        private void tsCmbTextSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataGridViewCellStyle dcs = new DataGridViewCellStyle(this.dgvDoses.DefaultCellStyle);
            if (this.tsCmbTextSize.Text == "Medium")
            {
                dcs.Font = new Font(this.dgvDoses.DefaultCellStyle.Font.Name, 10);
            }
            else if (this.tsCmbTextSize.Text == "Large")
            {
                dcs.Font = new Font(this.dgvDoses.DefaultCellStyle.Font.Name, 12);
            }
            else if (this.tsCmbTextSize.Text == "Extra Large")
            {
                dcs.Font = new Font(this.dgvDoses.DefaultCellStyle.Font.Name, 14);
            }
            else
            {
                dcs.Font = new Font(this.dgvDoses.DefaultCellStyle.Font.Name, 8);
            }
            this.dgvDoses.DefaultCellStyle = dcs;
            this.dgvDoses.RowTemplate.MinimumHeight = dcs.Font.Height + 10;
            foreach (DataGridViewRow row in this.dgvDoses.Rows)
                row.MinimumHeight = dcs.Font.Height + 10;
            this.dgvDoses.AutoResizeColumns();
        }

        /// <summary>
        /// Searches upward from the row above the selected cell, checking visible columns left to
        /// right in each row for the text without regard to case, and makes the first hit current.
        /// With no selected cell the search starts from the last row. The selected row itself is
        /// not searched and the search does not wrap to the bottom.
        /// </summary>
        private void tsBtnFindPrev_Click(object sender, EventArgs e)
        {
            if (this.tsTxtFind.Text.Length == 0)
            {
                MessageBox.Show("Please enter text to search for.");
                return;
            }
            int k, j, selectedRow;
            try
            {
                selectedRow = dgvDoses.SelectedCells[0].RowIndex;
            }
            catch (Exception)
            {
                selectedRow = dgvDoses.Rows.Count;
            }
            j = selectedRow - 1;
            while (j >= 0)
            {
                for (k = 0; k < dgvDoses.Columns.Count; k++)
                {
                    if (dgvDoses.Columns[k].Visible && dgvDoses.Rows[j].Cells[k].Value.ToString().ToUpper().Contains(this.tsTxtFind.Text.ToUpper()))
                    {
                        //Found It
                        dgvDoses.CurrentCell = dgvDoses.Rows[j].Cells[k];
                        return;
                    }
                }
                j--;
            }
            MessageBox.Show("Text not found");
        }
        /// <summary>
        /// Mirror of tsBtnFindPrev_Click going down: it starts at the row below the selected cell,
        /// or at row 0 when nothing is selected, and stops at the last row.
        /// </summary>
        private void tsBtnFindNext_Click(object sender, EventArgs e)
        {
            if (this.tsTxtFind.Text.Length == 0)
            {
                MessageBox.Show("Please enter text to search for.");
                return;
            }
            int k, j;
            int selectedRow = 0;
            try
            {
                selectedRow = dgvDoses.SelectedCells[0].RowIndex;
            }
            catch (Exception)
            {
                selectedRow = -1;
            }
            j = selectedRow + 1;
            while (j < dgvDoses.Rows.Count)
            {
                for (k = 0; k < dgvDoses.Columns.Count; k++)
                {
                    if (dgvDoses.Columns[k].Visible && dgvDoses.Rows[j].Cells[k].Value.ToString().ToUpper().Contains(this.tsTxtFind.Text.ToUpper()))
                    {
                        //Found It
                        dgvDoses.CurrentCell = dgvDoses.Rows[j].Cells[k];
                        return;
                    }
                }
                j++;
            }
            MessageBox.Show("Text not found");

        }
    }
}
