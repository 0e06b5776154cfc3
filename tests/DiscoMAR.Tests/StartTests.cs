/*
 * Checks that the main form shows the upload and download toolbar buttons only when CTDM.ini
 * beside the executable holds HOSTED~Y, and that starting it creates the MedPass folder. The ini
 * file and the folder are removed first, so the first form starts with no settings file.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace DiscoMAR.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsHostedButtonsOnlyWithHostedSettingsAndMakesTheMedPassFolder()
        {
            string ini = Path.Combine(Ui.ExeFolder, "CTDM.ini");
            string medPass = Path.Combine(Ui.ExeFolder, "MedPass");
            File.Delete(ini);
            if (Directory.Exists(medPass)) Directory.Delete(medPass, true);
            using (var form = new Form1())
            {
                form.Show();
                Assert.False(Ui.Get<ToolStripButton>(form, "tsBtnUpload").Visible);
                Assert.False(Ui.Get<ToolStripButton>(form, "tsBtnDownload").Visible);
                // The folder is expected even though no ini file exists.
                Assert.True(Directory.Exists(medPass));
            }
            // The ini file is deleted in finally, so a failed assertion does not leave the hosted
            // setting behind.
            File.WriteAllText(ini, "HOSTED~Y\r\n");
            try
            {
                using (var form = new Form1())
                {
                    form.Show();
                    Assert.True(Ui.Get<ToolStripButton>(form, "tsBtnUpload").Visible);
                    Assert.True(Ui.Get<ToolStripButton>(form, "tsBtnDownload").Visible);
                }
            }
            finally { File.Delete(ini); }
        }
    }
}
