using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DiscoMAR;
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
                seen.Add(TextOf(dialog));
                if (queue.Count > 0) queue.Dequeue()(dialog); else dialog.Close();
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
    }
}
