/*
 * Drives a Form1 that holds a sample med pass the way a nurse does: picking values in the
 * Administered column, typing barcodes as key presses, and using toolbar buttons. After each step
 * the tests reload the file from disk, so every check through Stored proves that the edit was
 * written at once, not just shown in the grid. Together the tests pin the row colours, the reason
 * prompt for No, the KOP rule, required user scans, barcode matching and finishing a pass.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace DiscoMAR.Tests
{
    public class DoseTests
    {
        // Picks a value in the grid's Administered drop-down and closes it, as the user does.
        static void Administer(Form1 form, int row, string value)
        {
            DataGridView grid = Ui.Grid(form);
            grid.CurrentCell = grid.Rows[row].Cells["Administered"];
            grid.BeginEdit(true);
            var cmb = (ComboBox)grid.EditingControl;
            cmb.SelectedItem = value;
            // OnDropDownClosed is protected, so it is called through reflection to raise the
            // DropDownClosed event that a real close of the list would raise.
            typeof(ComboBox).GetMethod("OnDropDownClosed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cmb, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Sends each character to the form's OnKeyPress, one at a time; for example "[U100]"
        /// arrives as six key presses, brackets included.
        /// </summary>
        static void Scan(Form1 form, string keys)
        {
            MethodInfo keyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (char c in keys) keyPress.Invoke(form, new object[] { new KeyPressEventArgs(c) });
        }

        /// <summary>
        /// Builds the answer for the reason dialog from the given text, keeping any blanks and
        /// padding so the tests can check trimming and the retry on an empty reason.
        /// </summary>
        static Action<Form> Reason(string reason)
        {
            return d => { Ui.Get<ComboBox>(d, "cmbReason").Text = reason; Ui.Click(d, "OK"); };
        }

        /// <summary>
        /// Reads the file freshly from disk rather than the form's own XmlDocument, so only saved
        /// changes count. A null tlid reads a MedPassDetails field decrypted with the fixed details
        /// key. Otherwise it reads the field of the Dose with that TLID, decrypted with the TLID
        /// itself as the key; for example Stored(form, "T1001", "AdminBy") decrypts
        /// Dose[TLID='T1001']/AdminBy with the key "T1001".
        /// </summary>
        static string Stored(Form1 form, string tlid, string column)
        {
            var doc = new XmlDocument();
            doc.Load(form.xmlFile);
            if (tlid == null)
                return Form1.DecryptString(doc.SelectSingleNode("//MedPass/MedPassDetails/" + column).InnerText, "DEFAULTKEY");
            return Form1.DecryptString(doc.SelectSingleNode("//MedPass/Doses/Dose[TLID='" + tlid + "']/" + column).InnerText, tlid);
        }

        [Fact]
        public void AdministeredYesIsRecordedInTheFile()
        {
            using (Form1 form = Ui.Open(Ui.Sample()))
            {
                Administer(form, 0, "Yes");
                // Yes turns the row PaleGreen and clears Reason, and T1002 below shows that the
                // other doses stay untouched.
                Assert.Equal(Color.PaleGreen, Ui.Grid(form).Rows[0].DefaultCellStyle.BackColor);
                Assert.Equal("", Ui.Grid(form).Rows[0].Cells["Reason"].Value);
                Assert.Equal("Yes", Stored(form, "T1001", "Administered"));
                Assert.Equal("nurse1", Stored(form, "T1001", "AdminBy"));
                // Only the date prefix of the stamp is compared, not the time.
                Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), Stored(form, "T1001", "AdministeredDateTime"));
                Assert.Equal("", Stored(form, "T1002", "Administered"));
                // The first dose entry moves the pass status from Pending to *In-Process*.
                Assert.Equal("*In-Process*", Stored(form, null, "Status"));
            }
        }

        [Fact]
        public void AdministeredNoAsksAgainUntilAReasonIsGivenAndANewReasonJoinsTheList()
        {
            using (Form1 form = Ui.Open(Ui.Sample()))
            {
                object[] offered = null;
                // The first reason is blank after trimming, so the dialog comes back; the second
                // is trimmed to Vomited and accepted.
                Ui.Answer(() => Administer(form, 0, "No"),
                    d => { offered = Ui.Get<ComboBox>(d, "cmbReason").Items.Cast<object>().ToArray(); Reason("  ")(d); },
                    Reason(" Vomited "));
                // Before anything is added, this sample offers only Refused and Asleep.
                Assert.Equal(new object[] { "Refused", "Asleep" }, offered);
                Assert.Equal("Vomited", Ui.Grid(form).Rows[0].Cells["Reason"].Value);
                Assert.Equal(Color.Tomato, Ui.Grid(form).Rows[0].DefaultCellStyle.BackColor);
                Assert.Equal("No", Stored(form, "T1001", "Administered"));
                Assert.Equal("Vomited", Stored(form, "T1001", "Reason"));
                Ui.Answer(() => Administer(form, 1, "No"),
                    d => { offered = Ui.Get<ComboBox>(d, "cmbReason").Items.Cast<object>().ToArray(); Reason("Refused")(d); });
                // A new reason is appended to the end of the list offered for later doses.
                Assert.Equal(new object[] { "Refused", "Asleep", "Vomited" }, offered);
            }
        }

        [Fact]
        public void KopIsKeptOnlyWhereTheDoseAllowsIt()
        {
            using (Form1 form = Ui.Open(Ui.Sample()))
            {
                // Row 2's dose does not allow KOP: a warning names its medication, and answering
                // Yes records the dose as Yes and colours it PaleGreen.
                var seen = Ui.Answer(() => Administer(form, 2, "KOP"), Ui.Press("Yes"));
                Assert.StartsWith("KOP Doses are not allowed for the selected medication: Ibuprofen 200 mg.", seen[0]);
                Assert.Equal("Yes", Stored(form, "T1003", "Administered"));
                Assert.Equal(Color.PaleGreen, Ui.Grid(form).Rows[2].DefaultCellStyle.BackColor);
                // Row 0's dose allows KOP, so no dialog appears and the row turns Pink.
                Assert.Empty(Ui.Answer(() => Administer(form, 0, "KOP")));
                Assert.Equal("KOP", Stored(form, "T1001", "Administered"));
                Assert.Equal(Color.Pink, Ui.Grid(form).Rows[0].DefaultCellStyle.BackColor);
            }
        }

        [Fact]
        public void RequiredUserScanBlocksYesUntilTheUserBarcodeIsScanned()
        {
            using (Form1 form = Ui.Open(Ui.Sample("UserScan", "Y")))
            {
                // With UserScan set to Y, Yes is refused before a user scan; nothing is saved and
                // the cell goes back to empty.
                var seen = Ui.Answer(() => Administer(form, 0, "Yes"), Ui.Press("OK"));
                Assert.Equal(new[] { "You must verify the user before entering a dose." }, seen);
                Assert.Equal("", Stored(form, "T1001", "Administered"));
                Assert.Equal("", Ui.Grid(form).Rows[0].Cells["Administered"].Value);
                // Scanning the user barcode [U100] lifts the block for this file.
                Scan(form, "[U100]");
                Assert.Empty(Ui.Answer(() => Administer(form, 0, "Yes")));
                Assert.Equal("Yes", Stored(form, "T1001", "Administered"));
                // The next file's login asks for a scan again.
                Ui.Answer(Ui.Get<ToolStripButton>(form, "tsBtnOpenFile").PerformClick, Ui.ChooseFile(Ui.Sample("UserScan", "Y")), Ui.Login("UMCadmin", "admin1"));
                seen = Ui.Answer(() => Administer(form, 0, "Yes"), Ui.Press("OK"));
                Assert.Equal(new[] { "You must verify the user before entering a dose." }, seen);
                Assert.Equal("", Stored(form, "T1001", "Administered"));
            }
        }

        [Fact]
        public void CancelledLoginKeepsTheOpenFileAndItsEdits()
        {
            using (Form1 form = Ui.Open(Ui.Sample()))
            {
                string file = form.xmlFile;
                // Cancelling the login for a newly chosen file leaves xmlFile pointing at the file
                // that was already open.
                Ui.Answer(Ui.Get<ToolStripButton>(form, "tsBtnOpenFile").PerformClick, Ui.ChooseFile(Ui.Sample()), Ui.Press("Cancel"));
                Assert.Equal(file, form.xmlFile);
                // Setting the cell value in code is enough for the comment to be saved.
                Ui.Grid(form).Rows[0].Cells["Comments"].Value = "Given late";
                Assert.Equal("Given late", Stored(form, "T1001", "Comments"));
                // Scans still act on the kept file: [B200] verifies T1002's patient.
                Scan(form, "[B200]");
                Assert.Equal("Yes", Stored(form, "T1002", "PtVerified"));
            }
        }

        [Fact]
        public void ADoseWithoutAnAdministeredValueStillOpensAndSavesEdits()
        {
            // Takes T1002's Administered element out of a copy of the sample before opening it.
            string file = Ui.Sample();
            var doc = new XmlDocument();
            doc.Load(file);
            XmlNode administered = doc.SelectSingleNode("//MedPass/Doses/Dose[TLID='T1002']/Administered");
            administered.ParentNode.RemoveChild(administered);
            doc.Save(file);
            using (var form = new Form1())
            {
                form.Show();
                var seen = Ui.Answer(Ui.Get<ToolStripButton>(form, "tsBtnOpenFile").PerformClick, Ui.ChooseFile(file), Ui.Login("nurse1", "pass1"));
                Assert.Equal(2, seen.Count);
                // Row 2 still gets its usual colour and saves edits, so the missing field does not
                // stop the file from loading.
                Assert.Equal(Color.LightSkyBlue, Ui.Grid(form).Rows[2].DefaultCellStyle.BackColor);
                Ui.Grid(form).Rows[2].Cells["Comments"].Value = "Given late";
                Assert.Equal("Given late", Stored(form, "T1003", "Comments"));
            }
        }

        [Fact]
        public void BarcodesVerifyTheUserThePatientAndTheMedication()
        {
            using (Form1 form = Ui.Open(Ui.Sample()))
            {
                DataGridView grid = Ui.Grid(form);
                // The current cell starts on row 1 so that the patient scan can be seen moving it.
                grid.CurrentCell = grid.Rows[1].Cells["Medication"];
                Scan(form, "[U100]");
                // [U100] turns the user box PaleGreen and marks every row UserVerified.
                Assert.Equal(Color.PaleGreen, Ui.Get<TextBox>(form, "txtUser").BackColor);
                Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.Equal("Yes", r.Cells["UserVerified"].Value));
                Scan(form, "[B100]");
                // [B100] matches the patients on rows 0 and 2 only, moves the current cell to row
                // 0, the first match, and saves each match at once.
                Assert.Equal(new object[] { "Yes", "No", "Yes" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["PtVerified"].Value));
                Assert.Equal(0, grid.CurrentCell.RowIndex);
                Assert.Equal("Yes", Stored(form, "T1003", "PtVerified"));
                Scan(form, "[RX300]");
                // [RX300] matches only row 2's medication.
                Assert.Equal(new object[] { "No", "No", "Yes" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["MedVerified"].Value));
                // A barcode that matches nothing brings up a single message.
                var seen = Ui.Answer(() => Scan(form, "[ZZZ]"), Ui.Press("OK"));
                Assert.Equal(new[] { "The scanned barcode does not match any items for this med pass." }, seen);
            }
        }

        [Fact]
        public void UnableToScanTheSelectedMedicationRecordsTheReason()
        {
            using (Form1 form = Ui.Open(Ui.Sample()))
            {
                DataGridView grid = Ui.Grid(form);
                grid.CurrentCell = grid.Rows[1].Cells["Medication"];
                // Unable to Scan first asks what could not be scanned, then which one, then opens
                // a zoom dialog for the reason, whose caption is the third entry.
                var seen = Ui.Answer(Ui.Get<ToolStripButton>(form, "btnUnableToScan").PerformClick,
                    Ui.Choose("Medication"), Ui.Choose("Selected Medication"),
                    d => { Ui.Get<TextBox>(d, "txtZoom").Text = "Label torn: no code"; Ui.Click(d, "OK"); });
                Assert.Equal("Unable to Scan Reason", seen[2]);
                // The reason is stored after "No: " with its colon changed to a full stop, so
                // "Label torn: no code" becomes "No: Label torn. no code"; only the selected row
                // changes.
                Assert.Equal(new object[] { "No", "No: Label torn. no code", "No" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["MedVerified"].Value));
                Assert.Equal("No: Label torn. no code", Stored(form, "T1002", "MedVerified"));
            }
        }

        [Fact]
        public void ZoomEditsOnlyAnEditableTextCell()
        {
            using (Form1 form = Ui.Open(Ui.Sample()))
            {
                DataGridView grid = Ui.Grid(form);
                ToolStripButton zoom = Ui.Get<ToolStripButton>(form, "tsBtnZoom");
                grid.CurrentCell = grid.Rows[1].Cells["Comments"];
                // Comments is editable, so the zoomed text goes back into the cell and the file.
                Ui.Answer(zoom.PerformClick, d => { Ui.Get<TextBox>(d, "txtZoom").Text = "Given with food"; Ui.Click(d, "OK"); });
                Assert.Equal("Given with food", grid.Rows[1].Cells["Comments"].Value);
                Assert.Equal("Given with food", Stored(form, "T1002", "Comments"));
                grid.CurrentCell = grid.Rows[1].Cells["Medication"];
                bool readOnly = false;
                // Medication is read-only: the zoom dialog opens with the column name as its
                // caption and a read-only box, and even text that is set in code and confirmed
                // with OK is discarded.
                var seen = Ui.Answer(zoom.PerformClick, d =>
                {
                    TextBox box = Ui.Get<TextBox>(d, "txtZoom");
                    readOnly = box.ReadOnly;
                    box.Text = "Changed";
                    Ui.Click(d, "OK");
                });
                Assert.Equal(new[] { "Medication" }, seen);
                Assert.True(readOnly);
                Assert.Equal("Insulin", grid.Rows[1].Cells["Medication"].Value);
            }
        }

        [Fact]
        public void FinishMarksUndocumentedDosesNoAndLocksThePass()
        {
            using (Form1 form = Ui.Open(Ui.Sample()))
            {
                Administer(form, 0, "Yes");
                // Two doses are still undocumented. The first answer is No, then the reason Asleep
                // is given, then a last prompt is confirmed with Yes. Both doses end as No, T1003
                // with that reason, while T1001 keeps its Yes.
                var seen = Ui.Answer(Ui.Get<ToolStripButton>(form, "tsBtnFinish").PerformClick,
                    Ui.Press("No"), Reason("Asleep"), Ui.Press("Yes"));
                Assert.StartsWith("You still have 2 undocumented doses.", seen[0]);
                Assert.Equal("No", Stored(form, "T1002", "Administered"));
                Assert.Equal("Asleep", Stored(form, "T1003", "Reason"));
                Assert.Equal("No", Stored(form, "T1003", "Administered"));
                Assert.Equal("Yes", Stored(form, "T1001", "Administered"));
                Assert.Equal("Complete", Stored(form, null, "Status"));
                // A completed pass shows the Locked label and makes the editable columns
                // read-only.
                Assert.True(Ui.Get<ToolStripLabel>(form, "tsLblLocked").Visible);
                Assert.True(Ui.Grid(form).Columns["Administered"].ReadOnly);
                Assert.True(Ui.Grid(form).Columns["Comments"].ReadOnly);
                // A scan after completion must not reopen the pass.
                Scan(form, "[B100]");
                Assert.Equal("Complete", Stored(form, null, "Status"));
                // A second form that opens the saved file also shows the lock and a disabled
                // Finish, so the lock comes from the file and not from the first form's state.
                using (Form1 again = Ui.Open(form.xmlFile))
                {
                    Assert.Equal("No", Ui.Grid(again).Rows[1].Cells["Administered"].Value);
                    Assert.True(Ui.Get<ToolStripLabel>(again, "tsLblLocked").Visible);
                    Assert.False(Ui.Get<ToolStripButton>(again, "tsBtnFinish").Enabled);
                    Assert.True(Ui.Grid(again).Columns["Comments"].ReadOnly);
                }
            }
        }

        [Fact]
        public void FinishIsRefusedWhileDosesAreUndocumentedIfAllMustBeDocumented()
        {
            using (Form1 form = Ui.Open(Ui.Sample("PreventAllNoDoses", "Y")))
            {
                // With PreventAllNoDoses set to Y, Finish stops at a message while any dose has no
                // value, and the status stays Pending.
                var seen = Ui.Answer(Ui.Get<ToolStripButton>(form, "tsBtnFinish").PerformClick, Ui.Press("OK"));
                Assert.StartsWith("You still have 3 undocumented doses.  These doses must be documented", seen[0]);
                Assert.Equal("Pending", Stored(form, null, "Status"));
            }
        }
    }
}
