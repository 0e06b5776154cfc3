/*
 * Checks opening a med pass file and logging in through Form1. The tests cover what the header and
 * grid show for the sample, and the refusals for a wrong password, a cancelled login and a file
 * without a MedPass root. They also cover the grid lock for a UMC user, the text size setting,
 * find next and previous over visible cells, and a file passed on the command line.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DiscoMAR.Tests
{
    public class OpenAndLoginTests
    {
        [Fact]
        public void OpeningTheSampleAndLoggingInShowsTheDetailsAndTheDoses()
        {
            using (Form1 form = Ui.Open(Ui.Sample()))
            {
                // The header boxes show the decrypted MedPassDetails values, and the user box
                // shows the name used to log in.
                Assert.Equal("Unit B morning pass", Ui.Get<TextBox>(form, "txtDesc").Text);
                Assert.Equal("2026-12-14", Ui.Get<TextBox>(form, "txtDate").Text);
                Assert.Equal("Day 07:00-15:00", Ui.Get<TextBox>(form, "txtShift").Text);
                Assert.Equal("Pending", Ui.Get<TextBox>(form, "txtStatus").Text);
                Assert.Equal("nurse1", Ui.Get<TextBox>(form, "txtUser").Text);
                DataGridView grid = Ui.Grid(form);
                Assert.Equal(15, grid.Columns.Count);
                // RxBarcode is one of the 15 columns but is hidden.
                Assert.False(grid.Columns["RxBarcode"].Visible);
                Assert.Equal(3, grid.Rows.Count);
                Assert.Equal("Insulin", grid.Rows[1].Cells["Medication"].Value);
                Assert.Equal("Count: 3", Ui.Get<ToolStripLabel>(form, "tsLblCount").Text);
                // Rows start LightSkyBlue, except row 1, which is Orange.
                Assert.Equal(Color.LightSkyBlue, grid.Rows[0].DefaultCellStyle.BackColor);
                Assert.Equal(Color.Orange, grid.Rows[1].DefaultCellStyle.BackColor);
                Assert.Equal(Color.LightSkyBlue, grid.Rows[2].DefaultCellStyle.BackColor);
                // The grid lock button stays hidden for an ordinary user.
                Assert.False(Ui.Get<ToolStripButton>(form, "tsBtnUnlockGrid").Visible);
            }
        }

        [Fact]
        public void WrongPasswordCancelAndAFileWithoutMedPassAreRefused()
        {
            string other = Path.Combine(Path.GetDirectoryName(Ui.Sample()), "Other.xml");
            File.WriteAllText(other, "<Other><Doses/></Other>");
            using (var form = new Form1())
            {
                form.Show();
                ToolStripButton open = Ui.Get<ToolStripButton>(form, "tsBtnOpenFile");
                // A wrong password shows its message and leaves the login open; after OK the login
                // is cancelled, so seen[3] is the login's caption and no rows load.
                var seen = Ui.Answer(open.PerformClick, Ui.ChooseFile(Path.Combine(Path.GetDirectoryName(other), "MedPass.xml")),
                    Ui.Login("nurse1", "wrong"), Ui.Press("OK"), Ui.Press("Cancel"));
                Assert.Equal("Invalid user or password.", seen[2]);
                Assert.Equal("Login", seen[3]);
                Assert.Equal(0, Ui.Grid(form).Rows.Count);
                // A file whose root is not MedPass is refused with a message.
                seen = Ui.Answer(open.PerformClick, Ui.ChooseFile(other), Ui.Press("OK"));
                Assert.Equal("The selected file is not a valid MAR xml file.", seen[1]);
            }
        }

        [Fact]
        public void UmcUserLocksAndUnlocksTheGrid()
        {
            // Logging in as UMCadmin shows the lock button, and each click toggles the grid's
            // Enabled state and the Locked label.
            using (Form1 form = Ui.Open(Ui.Sample(), "UMCadmin", "admin1"))
            {
                ToolStripButton lockButton = Ui.Get<ToolStripButton>(form, "tsBtnUnlockGrid");
                Assert.True(lockButton.Visible);
                lockButton.PerformClick();
                Assert.False(Ui.Grid(form).Enabled);
                Assert.True(Ui.Get<ToolStripLabel>(form, "tsLblLocked").Visible);
                lockButton.PerformClick();
                Assert.True(Ui.Grid(form).Enabled);
                Assert.False(Ui.Get<ToolStripLabel>(form, "tsLblLocked").Visible);
            }
        }

        [Fact]
        public void TextSizeChangesTheGridFontAndKeepsTheTextColour()
        {
            using (Form1 form = Ui.Open(Ui.Sample("TextSize", "Medium")))
            {
                DataGridView grid = Ui.Grid(form);
                // Medium gives 10 pt and Large gives 12 pt.
                Assert.Equal(10, grid.DefaultCellStyle.Font.Size);
                // Changing the font must not clear the text colour.
                Assert.False(grid.DefaultCellStyle.ForeColor.IsEmpty);
                int mediumHeight = grid.Rows[0].Height;
                Ui.Get<ToolStripComboBox>(form, "tsCmbTextSize").SelectedItem = "Large";
                Assert.Equal(12, grid.DefaultCellStyle.Font.Size);
                // Mono keeps rows 22 px high and draws no text that does not fit: the rows must grow.
                Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.True(r.Height > mediumHeight));
                Assert.False(grid.DefaultCellStyle.ForeColor.IsEmpty);
            }
        }

        [Fact]
        public void FindNextAndPreviousSearchTheVisibleCells()
        {
            using (Form1 form = Ui.Open(Ui.Sample()))
            {
                DataGridView grid = Ui.Grid(form);
                ToolStripTextBox find = Ui.Get<ToolStripTextBox>(form, "tsTxtFind");
                ToolStripButton next = Ui.Get<ToolStripButton>(form, "tsBtnFindNext");
                ToolStripButton previous = Ui.Get<ToolStripButton>(form, "tsBtnFindPrev");
                // The find box must have a width, or nothing can be typed into it.
                Assert.True(find.Width > 0);
                grid.CurrentCell = grid.Rows[0].Cells["Medication"];
                // Searching "doe" forward from row 0's Medication cell finds it in row 2's
                // Pt_Info.
                find.Text = "doe";
                next.PerformClick();
                Assert.Equal(2, grid.CurrentCell.RowIndex);
                Assert.Equal("Pt_Info", grid.Columns[grid.CurrentCell.ColumnIndex].Name);
                // Searching back from row 2 finds Aspirin on row 0.
                find.Text = "Aspirin";
                previous.PerformClick();
                Assert.Equal(0, grid.CurrentCell.RowIndex);
                // RX300 exists only in the hidden RxBarcode column, so it is not found: only
                // visible cells are searched.
                find.Text = "RX300";
                Assert.Equal("Text not found", Ui.Answer(next.PerformClick, Ui.Press("OK"))[0]);
                find.Text = "";
                // An empty search is refused with its own message.
                Assert.Equal("Please enter text to search for.", Ui.Answer(previous.PerformClick, Ui.Press("OK"))[0]);
            }
        }

        [Fact]
        public void CommandLineFileKeepsThePathsCase()
        {
            // A folder name with a space and capitals shows that the path reaches the program
            // intact.
            string folder = Path.Combine(Path.GetDirectoryName(Ui.Sample()), "Unit B");
            Directory.CreateDirectory(folder);
            File.Copy(Ui.Sample(), Path.Combine(folder, "MedPass.xml"));
            // The whole argument is one quoted string: "FILE -" followed by the full path.
            var start = new ProcessStartInfo("mono", "\"" + typeof(Form1).Assembly.Location + "\" \"FILE -" + folder + "/MedPass.xml\"");
            start.UseShellExecute = false;
            using (Process program = Process.Start(start))
            {
                // Success means the program is still running after 8 s rather than having exited;
                // it is then killed.
                bool ended = program.WaitForExit(8000);
                if (!ended) program.Kill();
                Assert.False(ended);
            }
        }
    }
}
