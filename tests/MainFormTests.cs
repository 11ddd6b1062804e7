/*
 * Drives MainForm through the Phone harness, one scenario per test: startup checks, PIN entry, the
 * three folder layouts, refresh, dragging in and out, delete, reconnection, status text, the About
 * box and temp-folder cleanup. Each test sets MTAPI_ variables and queues dialog answers before
 * Start, because startup can show modal dialogs. Assertions read private controls by name and
 * check the phone folder on disk.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MobileFileManager.Tests
{
    public class MainFormTests
    {
        // A tree phone: two folders, one read-only file.
        static Phone TreePhone()
        {
            Phone phone = new Phone("DCIM/a.jpg", "DCIM/locked.jpg", "Music/s.mid", "memo.txt");
            // The read-only attribute is what the tests expect to show as protected and to be
            // skipped by drag-out and delete.
            File.SetAttributes(Path.Combine(phone.Root, "DCIM/locked.jpg"), FileAttributes.ReadOnly);
            return phone;
        }

        static void Type(Form dialog, string pin)
        {
            // The search includes nested controls, and indexing [0] throws if the dialog has no
            // tbSecNum box.
            MaskedTextBox box = (MaskedTextBox)dialog.Controls.Find("tbSecNum", true)[0];
            box.Text = pin;
            // Invoking OnKeyDown with Return submits the typed number as pressing Enter would.
            box.GetType().GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
        }

        [Fact]
        public void StartOpensTheWindowOnlyForALibraryFrom0920To0999()
        {
            using (Phone phone = TreePhone().Start())
            {
                Assert.True(phone.Form.Visible);
                // A normal start is expected to load exactly two icons into ilIcon.
                Assert.Equal(2, phone.Get<ImageList>("ilIcon").Images.Count);
            }
            // 919 and 1000 lie just outside the accepted range, so each should show the version
            // message and end with the form disposed.
            foreach (string version in new[] { "919", "1000" })
            {
                // The OK answer dismisses the version message, which would otherwise block Start.
                using (Phone phone = TreePhone().Answer(DialogResult.OK))
                {
                    Environment.SetEnvironmentVariable("MTAPI_VERSION", version);
                    phone.Start();
                    Assert.StartsWith("M.T.APIのバージョンを確認してください。", phone.Dialogs[0]);
                    Assert.True(phone.Form.IsDisposed);
                }
            }
        }

        [Fact]
        public void DetectionAsksForAPhoneUntilOneIsConnected()
        {
            using (Phone phone = TreePhone())
            {
                Environment.SetEnvironmentVariable("MTAPI_PHONE", phone.Root + "-missing");
                // The answer points MTAPI_PHONE back at the real folder before pressing OK, so the
                // retry finds the phone and the prompt appears only once.
                phone.Answer(f => { Environment.SetEnvironmentVariable("MTAPI_PHONE", phone.Root); f.DialogResult = DialogResult.OK; }).Start();
                Assert.Equal(new[] { "携帯電話を接続してください。" }, phone.Dialogs);
                // The title is expected to include the phone folder's name.
                Assert.Equal("MobileFileManager - Stand-in " + Path.GetFileName(phone.Root), phone.Form.Text);
            }
            // Cancel on the connect prompt is expected to shut the form down.
            using (Phone phone = new Phone().Answer(DialogResult.Cancel))
            {
                Environment.SetEnvironmentVariable("MTAPI_PHONE", phone.Root + "-missing");
                phone.Start();
                Assert.Equal(new[] { "携帯電話を接続してください。" }, phone.Dialogs);
                Assert.True(phone.Form.IsDisposed);
            }
            using (Phone phone = new Phone().Answer(DialogResult.Yes))
            {
                // An unknown model asks whether to quit, and Yes is expected to close the form.
                Environment.SetEnvironmentVariable("MTAPI_MODEL", "unknown");
                phone.Start();
                Assert.Equal(new[] { "自動認識に対応していない携帯電話のようです。\n終了しますか？" }, phone.Dialogs);
                Assert.True(phone.Form.IsDisposed);
            }
        }

        [Fact]
        public void PinDialogSendsTheNumberItTakes()
        {
            using (Phone phone = TreePhone().Answer(f => Type(f, "1234")))
            {
                Environment.SetEnvironmentVariable("MTAPI_SECNUM", "1234");
                phone.Start();
                // The matching PIN leads to the first tree folder, DCIM, whose two files are
                // listed.
                Assert.Equal(new[] { "暗証番号を入力してください" }, phone.Dialogs);
                Assert.Equal(new[] { "a.jpg", "locked.jpg" }, phone.FileNames());
            }
            using (Phone phone = TreePhone().Answer(f => Type(f, "")))
            {
                // An empty entry still gets the listing when the expected number is 0000.
                Environment.SetEnvironmentVariable("MTAPI_SECNUM", "0000");
                phone.Start();
                Assert.Equal(new[] { "a.jpg", "locked.jpg" }, phone.FileNames());
            }
            using (Phone phone = TreePhone().Answer(f => Type(f, "9999")))
            {
                Environment.SetEnvironmentVariable("MTAPI_SECNUM", "1234");
                phone.Start();
                // A wrong number leaves the list empty and puts an error in the status bar.
                Assert.Equal("暗証番号が違います。", phone.Status);
                Assert.Empty(phone.FileNames());
            }
        }

        [Fact]
        public void TreePhoneListsTheSelectedFolder()
        {
            using (Phone phone = TreePhone().Start())
            {
                // Top-level folders appear in the tree in the order DCIM, then Music.
                Assert.Equal(new[] { "DCIM", "Music" }, new[] { phone.Folders.Nodes[0].Text, phone.Folders.Nodes[1].Text });
                ListViewItem locked = phone.Files.Items[1];
                DateTime time = File.GetLastWriteTime(Path.Combine(phone.Root, "DCIM/locked.jpg"));
                // Columns expected: name twice, size from the 15-character content, the protected
                // label, and the write time in the year-month-day format.
                Assert.Equal(new[] { "locked.jpg", "locked.jpg", "15 byte", "プロテクト", time.ToString("yyyy年MM月dd日HH時mm分ss秒") },
                    new[] { locked.SubItems[0].Text, locked.SubItems[1].Text, locked.SubItems[2].Text, locked.SubItems[3].Text, locked.SubItems[4].Text });
                // An unprotected file has an empty protection column.
                Assert.Equal("", phone.Files.Items[0].SubItems[3].Text);
                Assert.NotEqual("", locked.SubItems[5].Text);

                // Changing the tree selection lists that folder once the messages have been
                // pumped.
                phone.Folders.SelectedNode = phone.Folders.Nodes[1];
                phone.Pump();
                Assert.Equal(new[] { "s.mid" }, phone.FileNames());
            }
        }

        [Fact]
        public void ListPhoneShowsEveryFileInDataFolder()
        {
            using (Phone phone = new Phone("a.jpg", "b.mid"))
            {
                // The list model shows one data-folder node holding every file at the phone root.
                Environment.SetEnvironmentVariable("MTAPI_MODEL", "list");
                phone.Start();
                Assert.Equal("データフォルダ", phone.Folders.Nodes[0].Text);
                Assert.Equal(new[] { "a.jpg", "b.mid" }, phone.FileNames());
            }
        }

        [Fact]
        public void TypePhoneListsEachKindAndCopiesItsFiles()
        {
            using (Phone phone = new Phone("Pictures/p.jpg", "Ringtones/r.mid", "Movies/m.3gp"))
            {
                Environment.SetEnvironmentVariable("MTAPI_MODEL", "type");
                phone.Start();
                // The type model maps the Pictures, Ringtones and Movies folders to three kind
                // nodes, and the first kind is selected at start.
                Assert.Equal(new[] { "ピクチャー", "メロディ", "ムービー" }, new[] { phone.Folders.Nodes[0].Text, phone.Folders.Nodes[1].Text, phone.Folders.Nodes[2].Text });
                Assert.Equal(new[] { "p.jpg" }, phone.FileNames());
                // Showing a kind copies its files into TempFolder under the same relative path,
                // and their content equals that path.
                Assert.Equal("Pictures/p.jpg", File.ReadAllText(phone.TempFolder + "Pictures/p.jpg"));

                phone.Folders.SelectedNode = phone.Folders.Nodes[1];
                phone.Pump();
                Assert.Equal(new[] { "r.mid" }, phone.FileNames());
                Assert.True(File.Exists(phone.TempFolder + "Ringtones/r.mid"));
            }
            // A PIN that only the melodies need is asked when they are first selected.
            using (Phone phone = new Phone("Pictures/p.jpg", "Ringtones/r.mid").Answer(f => Type(f, "1234")))
            {
                Environment.SetEnvironmentVariable("MTAPI_MODEL", "type");
                Environment.SetEnvironmentVariable("MTAPI_SECNUM", "1234");
                Environment.SetEnvironmentVariable("MTAPI_SECFUNC", ",516,");
                phone.Start();
                // No PIN is asked at startup, because only the selected melodies need it.
                Assert.Empty(phone.Dialogs);
                phone.Folders.SelectedNode = phone.Folders.Nodes[1];
                phone.Pump();
                Assert.Equal(new[] { "暗証番号を入力してください" }, phone.Dialogs);
                Assert.Equal(new[] { "r.mid" }, phone.FileNames());
            }
        }

        [Fact]
        public void RefreshReadsTheFolderAgain()
        {
            using (Phone phone = TreePhone().Start())
            {
                phone.Write("DCIM/new.jpg", "new");
                phone.Get<Button>("btnRefresh").PerformClick();
                phone.Pump();
                // The file written after startup appears only after Refresh, after the two
                // existing files.
                Assert.Equal(new[] { "a.jpg", "locked.jpg", "new.jpg" }, phone.FileNames());
            }
        }

        [Fact]
        public void DroppedFilesLandInTheSelectedFolder()
        {
            using (Phone phone = TreePhone().Start())
            {
                string local = Path.Combine(phone.Root, "up.txt");
                File.WriteAllText(local, "up");
                // A file-drop data object that allows Copy, as when files are dragged from the
                // shell.
                DragEventArgs drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { local }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
                phone.Raise(phone.Files, "OnDragEnter", drop);
                // DragEnter is expected to accept a file drop by setting the effect to Copy.
                Assert.Equal(DragDropEffects.Copy, drop.Effect);
                phone.Raise(phone.Files, "OnDragDrop", drop);
                // The dropped file lands in the selected folder, DCIM, not in the phone root where
                // the source sits.
                Assert.Equal("up", File.ReadAllText(Path.Combine(phone.Root, "DCIM/up.txt")));
                Assert.Contains("up.txt", phone.FileNames());

                // A path that does not exist should produce the load-failure status text.
                drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { local + "-missing" }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
                phone.Raise(phone.Files, "OnDragDrop", drop);
                Assert.Equal("ファイルの読み込みに失敗しました。", phone.Status);
            }
        }

        [Fact]
        public void DraggingOutCopiesTheUnprotectedFiles()
        {
            using (Phone phone = TreePhone().Start())
            {
                phone.Select("a.jpg", "locked.jpg");
                // The handle is read here on the UI thread so that the worker thread below only
                // posts to it.
                IntPtr handle = phone.Files.Handle;
                new Thread(() =>
                {
                    Thread.Sleep(500);
                    // The worker finds the internal XplatUI class and its four-argument
                    // PostMessage by reflection, then posts a window message to the list half a
                    // second later, while OnItemDrag runs on the test thread.
                    Type xplatui = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
                    MethodInfo post = Array.Find(xplatui.GetMethods(BindingFlags.NonPublic | BindingFlags.Static), m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
                    // The message number is converted to the enum type that PostMessage's second
                    // parameter declares.
                    post.Invoke(null, new object[] { handle, Enum.ToObject(post.GetParameters()[1].ParameterType, 0x0202), IntPtr.Zero, IntPtr.Zero });
                }).Start();
                phone.Raise(phone.Files, "OnItemDrag", new ItemDragEventArgs(MouseButtons.Left, phone.Files.SelectedItems));
                Assert.Equal("DCIM/a.jpg", File.ReadAllText(phone.TempFolder + "a.jpg"));
                // Only the unprotected a.jpg is copied to TempFolder, and the read-only file is
                // left out.
                Assert.False(File.Exists(phone.TempFolder + "locked.jpg"));

                phone.Select("locked.jpg");
                phone.Raise(phone.Files, "OnItemDrag", new ItemDragEventArgs(MouseButtons.Left, phone.Files.SelectedItems));
                // When only protected files are selected, no copy happens and the status bar says
                // so.
                Assert.Equal("コピー可能なファイルが選択されていません。", phone.Status);
            }
        }

        [Fact]
        public void DeleteRemovesTheUnprotectedFiles()
        {
            using (Phone phone = TreePhone().Start())
            {
                Button delete = phone.Get<Button>("btnDelete");
                phone.Select("locked.jpg");
                // Delete stays disabled while every selected file is protected, and one
                // unprotected file in the selection enables it.
                Assert.False(delete.Enabled);
                phone.Select("a.jpg", "locked.jpg");
                Assert.True(delete.Enabled);
                delete.PerformClick();
                phone.Pump();
                Assert.False(File.Exists(Path.Combine(phone.Root, "DCIM/a.jpg")));
                // Clicking Delete removes only a.jpg, so the protected file remains both on disk
                // and in the list.
                Assert.Equal(new[] { "locked.jpg" }, phone.FileNames());
            }
            using (Phone phone = new Phone("last.jpg"))
            {
                Environment.SetEnvironmentVariable("MTAPI_MODEL", "list");
                phone.Start();
                phone.Select("last.jpg");
                phone.Get<Button>("btnDelete").PerformClick();
                phone.Pump();
                Assert.Empty(phone.FileNames());
                // Deleting the last file empties the list and disables Delete again.
                Assert.False(phone.Get<Button>("btnDelete").Enabled);
            }
        }

        [Fact]
        public void ConnectionPhoneListsOnceConnectedAndReconnects()
        {
            using (Phone phone = TreePhone())
            {
                Environment.SetEnvironmentVariable("MTAPI_CONNECT", "1");
                phone.Start();
                Button connect = phone.Get<Button>("btnConnect");
                Assert.Equal(new[] { "a.jpg", "locked.jpg" }, phone.FileNames());
                // With MTAPI_CONNECT set, Connect stays disabled while the phone is reachable.
                Assert.False(connect.Enabled);

                // Pointing the phone at a missing folder makes the next refresh fail with a
                // communication error and enables Connect.
                Environment.SetEnvironmentVariable("MTAPI_PHONE", phone.Root + "-missing");
                phone.Get<Button>("btnRefresh").PerformClick();
                phone.Pump();
                Assert.Equal("通信エラー。", phone.Status);
                Assert.True(connect.Enabled);

                Environment.SetEnvironmentVariable("MTAPI_PHONE", phone.Root);
                phone.Write("DCIM/new.jpg", "new");
                // After the folder is restored, Connect disables itself again, and a refresh then
                // sees the newly written file.
                connect.PerformClick();
                phone.Pump();
                Assert.False(connect.Enabled);
                phone.Get<Button>("btnRefresh").PerformClick();
                phone.Pump();
                Assert.Contains("new.jpg", phone.FileNames());
            }
        }

        [Fact]
        public void StatusBarShowsProgress()
        {
            using (Phone phone = TreePhone().Start())
            {
                System.Collections.Generic.List<string> shown = new System.Collections.Generic.List<string>();
                // Every status change is recorded, so the test sees both the progress text and the
                // final clearing to "".
                phone.Get<ToolStripStatusLabel>("tsslStatus").TextChanged += delegate { shown.Add(phone.Status); };
                phone.Get<Button>("btnRefresh").PerformClick();
                phone.Pump();
                Assert.Equal(new[] { "1フォルダ目：3/3", "" }, shown);
            }
        }

        [Fact]
        public void AboutShowsProductVersionAndCopyright()
        {
            using (Phone phone = TreePhone().Start())
            {
                string shown = null;
                // The About dialog is modal, so the queued answer reads it and closes it before
                // PerformClick returns.
                phone.Answer(f =>
                {
                    shown = f.Text;
                    foreach (Control c in f.Controls)
                        shown += "|" + c.Text;
                    f.DialogResult = DialogResult.OK;
                });
                phone.Get<Button>("btnAbout").PerformClick();
                Assert.Equal("バージョン情報|MobileFileManager|Version 0.9.0.0|(C)2009-2010 TELDENO/ZALVIMEX|OK", shown);
            }
        }

        [Fact]
        public void CloseDeletesTheTempFolder()
        {
            using (Phone phone = TreePhone().Start())
            {
                string temp = phone.TempFolder;
                Assert.True(Directory.Exists(temp));
                // Closing the main window is expected to remove TempFolder. Dispose then finds the
                // form disposed and skips its own Close.
                phone.Form.Close();
                Assert.False(Directory.Exists(temp));
            }
        }
    }
}
