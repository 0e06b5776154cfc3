/*
 * Exercises hosted mode against a local SFTP server. Each test writes the settings file that Form1
 * reads, works the Options, Download or Upload buttons, then checks the files on both sides. The
 * remote folders are also read and written as local paths, so the server must serve this machine's
 * own file system. Dispose deletes the settings file after every test, so each test starts without
 * one unless it writes its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DiscoMAR.Tests
{
    // Runs against the local SFTP server that tests/sftp-server.sh starts.
    public class HostedTests : IDisposable
    {
        /// <summary>
        /// Remote folders for files waiting to be downloaded and for uploaded ones.
        /// </summary>
        const string Pending = "/home/medpass/pending", Completed = "/home/medpass/completed";
        /// <summary>
        /// Settings file beside the program, one NAME~value pair per line.
        /// </summary>
        static readonly string Ini = Path.Combine(Ui.ExeFolder, "CTDM.ini");
        /// <summary>
        /// Read once when the class loads, so the server must already be running and have written
        /// its host key.
        /// </summary>
        static readonly string HostKey = File.ReadAllText("/tmp/discomar-sftp/hostkey").Trim();
        /// <summary>
        /// The sample's folder also serves as the local working folder for med pass files.
        /// </summary>
        readonly string working = Path.GetDirectoryName(Ui.Sample());

        public void Dispose() { File.Delete(Ini); }

        /// <summary>
        /// Writes a complete hosted setup in the same line order that the Options dialog saves, as
        /// the hosted options test asserts.
        /// </summary>
        void HostedSettings(string password = "medpass1")
        {
            File.WriteAllLines(Ini, new[] { "HOSTED~Y", "SERVER~127.0.0.1", "PORT~2222", "KEY~" + HostKey, "USER~medpass",
                "PASSWORD~" + password, "PENDING~" + Pending, "COMPLETE~" + Completed, "WORKING~" + working });
        }

        /// <summary>
        /// The named control may be a plain Button or a tool strip item; both are clicked through
        /// PerformClick.
        /// </summary>
        static void Click(Form d, string button)
        {
            object control = Ui.Get<object>(d, button);
            if (control is Button) ((Button)control).PerformClick(); else ((ToolStripItem)control).PerformClick();
        }

        [Fact]
        public void OptionsInLocalModeKeepTheMedPassFolder()
        {
            // Local mode needs only the HOSTED and WORKING lines.
            File.WriteAllLines(Ini, new[] { "HOSTED~N", "WORKING~" + working });
            using (var form = new Form1())
            {
                form.Show();
                string shown = null;
                Ui.Answer(Ui.Get<ToolStripButton>(form, "tsBtnOptions").PerformClick,
                    d => { shown = Ui.Get<TextBox>(d, "txtMedPassFolder").Text; Click(d, "tsBtnSaveClose"); });
                Assert.Equal(working, shown);
                // Saving unchanged writes back the same two lines and keeps the folder as
                // medPassFolder.
                Assert.Equal(new[] { "HOSTED~N", "WORKING~" + working }, File.ReadAllLines(Ini));
                Assert.Equal(working, form.medPassFolder);
            }
        }

        [Fact]
        public void OptionsInHostedModeCheckTheFieldsThenSaveThem()
        {
            using (var form = new Form1())
            {
                form.Show();
                // Switching to hosted mode with empty fields is refused one field at a time: first
                // the missing server, then a port such as "22x" that is not a number.
                var seen = Ui.Answer(Ui.Get<ToolStripButton>(form, "tsBtnOptions").PerformClick,
                    d => { Ui.Get<RadioButton>(d, "rdoHostedYes").Checked = true; Click(d, "tsBtnSaveClose"); },
                    Ui.Press("OK"),
                    d => { Ui.Get<TextBox>(d, "txtSFTPServer").Text = "127.0.0.1"; Ui.Get<TextBox>(d, "txtPort").Text = "22x"; Click(d, "tsBtnSaveClose"); },
                    Ui.Press("OK"),
                    d =>
                    {
                        // The two refused saves have written no settings file.
                        Assert.False(File.Exists(Ini));
                        Ui.Get<TextBox>(d, "txtPort").Text = "2222";
                        Ui.Get<TextBox>(d, "txtUser").Text = "medpass";
                        Ui.Get<TextBox>(d, "txtPassword").Text = "medpass1";
                        Ui.Get<TextBox>(d, "txtKey").Text = HostKey;
                        Ui.Get<TextBox>(d, "txtPendingMedPassDirectory").Text = Pending;
                        Ui.Get<TextBox>(d, "txtCompletedMedPassDirectory").Text = Completed;
                        Click(d, "tsBtnSaveClose");
                    });
                Assert.Equal("Please enter a server.", seen[1]);
                Assert.Equal("Please enter a valid port number.", seen[3]);
                // WORKING is filled from the form's current folder, because the dialog never set
                // one.
                Assert.Equal(new[] { "HOSTED~Y", "SERVER~127.0.0.1", "PORT~2222", "KEY~" + HostKey, "USER~medpass", "PASSWORD~medpass1",
                    "PENDING~" + Pending, "COMPLETE~" + Completed, "WORKING~" + form.medPassFolder }, File.ReadAllLines(Ini));
                Assert.True(form.bHosted);
                Assert.Equal("2222", form.sftpPort);
                // Hosted mode shows the upload and download buttons.
                Assert.True(Ui.Get<ToolStripButton>(form, "tsBtnUpload").Visible);
                Assert.True(Ui.Get<ToolStripButton>(form, "tsBtnDownload").Visible);
            }
        }

        [Fact]
        public void TestConnectionOpensASessionOnTheServer()
        {
            HostedSettings();
            // WinSCP's console program is expected in Utilities beside the executable.
            string winscp = Path.Combine(Ui.ExeFolder, "Utilities", "WinSCP.com");
            using (var form = new Form1())
            {
                form.Show();
                // Three checks run in one dialog: good settings, a wrong password, and a missing
                // WinSCP.com. The program file is moved away and then back so that later tests
                // still find it.
                var seen = Ui.Answer(Ui.Get<ToolStripButton>(form, "tsBtnOptions").PerformClick,
                    d => Click(d, "btnTest"), Ui.Press("OK"),
                    d => { Ui.Get<TextBox>(d, "txtPassword").Text = "wrong"; Click(d, "btnTest"); }, Ui.Press("OK"),
                    d => { File.Move(winscp, winscp + ".away"); Click(d, "btnTest"); }, Ui.Press("OK"),
                    d => { File.Move(winscp + ".away", winscp); d.Close(); });
                Assert.Equal("Success!", seen[1]);
                Assert.Equal("Connection Failed.\r\nPlease check your settings and try again.", seen[3]);
                Assert.StartsWith("WinSCP executable file (WinSCP.com) not found.", seen[5]);
            }
        }

        [Fact]
        public void DownloadMovesTheChosenFileIntoTheMedPassFolderAndOpensIt()
        {
            HostedSettings();
            string name = "Ward_" + Path.GetFileName(working) + ".xml";
            File.Copy(Ui.Sample(), Path.Combine(Pending, name));
            // A non-XML file in the same folder must not be offered.
            File.WriteAllText(Path.Combine(Pending, "notes.txt"), "not a med pass");
            // A listing longer than a pipe holds: the program must read what WinSCP prints.
            string[] listed = Enumerable.Range(0, 300).Select(i => Path.Combine(Pending, i + new string('x', 230) + ".txt")).ToArray();
            foreach (string file in listed) File.WriteAllText(file, "");
            // Ends a hung WinSCP session after 20 s, so that the fault fails the test instead of stopping the run.
            using (new System.Threading.Timer(_ => Process.Start("pkill", "-f Utilities/WinSCP.com"), null, 20000, -1))
            using (var form = new Form1())
            {
                form.Show();
                string[] offered = null;
                Ui.Answer(Ui.Get<ToolStripButton>(form, "tsBtnDownload").PerformClick,
                    d =>
                    {
                        offered = Ui.Get<DataGridView>(d, "dgvChoices").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
                        Ui.Choose(name)(d);
                    },
                    d => { if (d is LoginForm) Ui.Login("nurse1", "pass1")(d); else d.Close(); });
                Assert.Contains(name, offered);
                Assert.DoesNotContain("notes.txt", offered);
                // Download moves the file rather than copying it, so the remote copy is gone.
                Assert.False(File.Exists(Path.Combine(Pending, name)));
                Assert.True(File.Exists(Path.Combine(working, name)));
                // The downloaded sample opens with its three doses.
                Assert.Equal(3, Ui.Grid(form).Rows.Count);
            }
            // Removes the 300 filler files so later listings stay short.
            foreach (string file in listed) File.Delete(file);
        }

        [Fact]
        public void UploadMovesTheOpenFileToTheCompletedFolder()
        {
            HostedSettings();
            string file = Ui.Sample();
            string remote = Path.Combine(Completed, "Completed_" + Path.GetFileName(file));
            // Clears an upload left by an earlier run, so the existence check below shows that
            // this run wrote the file.
            File.Delete(remote);
            using (var form = new Form1())
            {
                form.Show();
                ToolStripButton upload = Ui.Get<ToolStripButton>(form, "tsBtnUpload");
                // With no file open, Upload stops at a message.
                Assert.Equal(new[] { "There is no file to upload." }, Ui.Answer(upload.PerformClick, Ui.Press("OK")));
                Ui.Answer(Ui.Get<ToolStripButton>(form, "tsBtnOpenFile").PerformClick, Ui.ChooseFile(file), Ui.Login("nurse1", "pass1"));
                // Confirms the upload, then dismisses the success message.
                var seen = Ui.Answer(upload.PerformClick, Ui.Press("Yes"), Ui.Press("OK"));
                Assert.Equal("Med Pass File Uploaded", seen[1]);
                Assert.True(File.Exists(remote));
                // Upload moves the file: the local copy is gone, and the form clears the grid,
                // xmlFile and the Finish button.
                Assert.False(File.Exists(file));
                Assert.Equal(0, Ui.Grid(form).Rows.Count);
                Assert.Equal("", form.xmlFile);
                Assert.False(Ui.Get<ToolStripButton>(form, "tsBtnFinish").Enabled);
            }
        }
    }
}
