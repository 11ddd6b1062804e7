/*
 * Builds a temporary phone for each test: a fresh folder named by MTAPI_PHONE, filled with files
 * whose contents are their own relative paths, plus a Windows Forms timer that answers dialogs.
 * Tests queue answers, set other MTAPI_ variables, then call Start, which shows MainForm and pumps
 * messages. The timer fires only while a message loop runs, in Pump or inside a modal dialog. Get
 * and the properties read MainForm's private fields by reflection, and Dispose closes the form and
 * removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MobileFileManager.Tests
{
    // A phone folder for the M.T.API stand-in, and MainForm started on it as Program.Main does.
    public class Phone : IDisposable
    {
        /// <summary>
        /// These are cleared in both the constructor and Dispose, so no setting from one test leaks
        /// into the next.
        /// </summary>
        static readonly string[] Settings = { "MTAPI_PHONE", "MTAPI_MODEL", "MTAPI_CONNECT", "MTAPI_SECNUM", "MTAPI_SECFUNC", "MTAPI_VERSION" };
        public readonly string Root = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Dialogs = new List<string>();
        readonly Queue<Action<Form>> answers = new Queue<Action<Form>>();
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        public MainForm Form;

        public Phone(params string[] files)
        {
            foreach (string name in Settings)
                Environment.SetEnvironmentVariable(name, null);
            Environment.SetEnvironmentVariable("MTAPI_PHONE", Root);
            Directory.CreateDirectory(Root);
            // Each file holds its own name, so "DCIM/locked.jpg" is 15 bytes long, and a copy can
            // be checked by reading the name back.
            foreach (string file in files)
                Write(file, file);
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    // Form is null until MainForm's constructor returns, so a dialog shown during
                    // construction still matches. With no answer queued, the dialog stays open.
                    // Only one dialog is answered per tick.
                    if (f != Form && f.Visible && answers.Count > 0)
                    {
                        // Records a private msgbox_text field when the dialog type has one,
                        // otherwise the window title.
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        Dialogs.Add(text != null ? (string)text.GetValue(f) : f.Text);
                        answers.Dequeue()(f);
                        return;
                    }
                }
            };
            timer.Start();
        }

        public void Write(string name, string text)
        {
            string path = Path.Combine(Root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        // The next dialog that shows is answered by this action.
        public Phone Answer(Action<Form> action)
        {
            // Answers are used in queue order, one per dialog.
            answers.Enqueue(action);
            return this;
        }

        public Phone Answer(DialogResult result)
        {
            return Answer(f => f.DialogResult = result);
        }

        public Phone Start()
        {
            Form = new MainForm();
            Form.Show();
            Pump();
            return this;
        }

        public T Get<T>(string name) where T : class
        {
            // A wrong field name makes GetField return null, and the call fails with
            // NullReferenceException.
            return (T)Form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public string Status { get { return Get<ToolStripStatusLabel>("tsslStatus").Text; } }
        /// <summary>
        /// Backslashes become slashes because tests append relative paths straight onto this value.
        /// </summary>
        public string TempFolder { get { return Get<string>("TempFolder").Replace('\\', '/'); } }
        public ListView Files { get { return Get<ListView>("lvFile"); } }
        public TreeView Folders { get { return Get<TreeView>("tvFolder"); } }

        public List<string> FileNames()
        {
            List<string> names = new List<string>();
            foreach (ListViewItem item in Files.Items)
                names.Add(item.Text);
            return names;
        }

        // Lets the message loop run until the stand-in's messages are handled.
        public void Pump()
        {
            // Ten rounds of a 30 ms sleep and DoEvents, about 300 ms, during which the answer
            // timer can also tick.
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(30);
                Application.DoEvents();
            }
        }

        // Calls a protected On... method of a control, as Windows Forms does for a user's action.
        public void Raise(Control control, string method, EventArgs e)
        {
            // The method is looked up by the exact runtime type of e, so e must be the type the
            // On... method declares.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
            Pump();
        }

        public void Select(params string[] names)
        {
            foreach (ListViewItem item in Files.Items)
                item.Selected = Array.IndexOf(names, item.Text) >= 0;
            Pump();
        }

        public void Dispose()
        {
            // The timer is disposed first so that no queued answer runs during teardown.
            timer.Dispose();
            if (Form != null && !Form.IsDisposed)
                Form.Close();
            Pump();
            foreach (string name in Settings)
                Environment.SetEnvironmentVariable(name, null);
            foreach (string file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(Root, true);
        }
    }
}
