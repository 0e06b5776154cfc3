using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiscoMAR.Tests
{
    /// <summary>
    /// Drives the program's forms: answers modal dialogs in order from a timer and reads private controls.
    /// </summary>
    static class Ui
    {
        public static readonly string ExeFolder = Path.GetDirectoryName(typeof(Form1).Assembly.Location);

        // Runs action; each answer handles the next modal dialog that comes on top. Returns the dialogs' texts.
        public static List<string> Answer(Action action, params Action<Form>[] answers)
        {
            var seen = new List<string>();
            var queue = new Queue<Action<Form>>(answers);
            Form top = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (dialog == top) return;
                top = dialog;
                if (dialog == null) return;
                // A dialog that is hidden and shown again (the same instance) is a new dialog.
                EventHandler hidden = null;
                hidden = (o, a) => { if (!dialog.Visible) { dialog.VisibleChanged -= hidden; if (top == dialog) top = null; } };
                dialog.VisibleChanged += hidden;
                seen.Add(TextOf(dialog));
                // Answered from the dialog's own queue, so that the timer also reaches a dialog the answer opens.
                Action<Form> answer = queue.Count > 0 ? queue.Dequeue() : d => d.Close();
                dialog.BeginInvoke(answer, dialog);
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            Assert.Empty(queue);
            return seen;
        }

        static string TextOf(Form dialog)
        {
            FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return message != null ? (string)message.GetValue(dialog) : dialog.Text;
        }

        public static T Get<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c)) yield return child;
            }
        }

        public static void Click(Form dialog, string text)
        {
            All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
        }

        public static Action<Form> Press(string text) { return d => Click(d, text); }

        // A copy of the sample in a new folder (the program writes into the file it opens), with
        // the given MedPassDetails values re-encrypted.
        public static string Sample(params string[] detailAndValue)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "MedPass.xml");
            var doc = new System.Xml.XmlDocument();
            doc.Load(Path.Combine(Path.GetDirectoryName(typeof(Ui).Assembly.Location), "MedPass.xml"));
            for (int i = 0; i < detailAndValue.Length; i += 2)
                doc.SelectSingleNode("//MedPass/MedPassDetails/" + detailAndValue[i]).InnerText = Form1.EncryptString(detailAndValue[i + 1], "DEFAULTKEY");
            doc.Save(file);
            return file;
        }

        // Picks a row of frmGetAChoice and presses Select.
        public static Action<Form> Choose(string choice)
        {
            return d =>
            {
                DataGridView choices = Get<DataGridView>(d, "dgvChoices");
                choices.CurrentCell = choices.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == choice).Cells[0];
                Get<ToolStripButton>(d, "tsBtnSel").PerformClick();
            };
        }

        public static Action<Form> ChooseFile(string file)
        {
            return d =>
            {
                All(d).First(c => c.GetType() == typeof(ComboBox) && !c.Text.StartsWith("DiscoMAR")).Text = file;
                Click(d, "Open");
            };
        }

        public static Action<Form> Login(string user, string password)
        {
            return d =>
            {
                Get<TextBox>(d, "txtUser").Text = user;
                Get<TextBox>(d, "txtPassword").Text = password;
                Click(d, "Login");
            };
        }

        // Shows Form1 as Program does, opens the file with the Open File button and logs in.
        public static Form1 Open(string file, string user = "nurse1", string password = "pass1")
        {
            var form = new Form1();
            form.Show();
            Answer(() => Get<ToolStripButton>(form, "tsBtnOpenFile").PerformClick(), ChooseFile(file), Login(user, password));
            return form;
        }

        public static DataGridView Grid(Form1 form) { return Get<DataGridView>(form, "dgvDoses"); }
    }
}
