/*
 * Drives Form1 through its buttons on a window thread and answers its message boxes from a timer.
 * It then checks the outcome of sync and reset in the database, the result file, the INI file and
 * the server's contact list. The click helper pumps messages itself, because the form's work, its
 * progress reports and its boxes only advance while the message loop runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using YeastarSyncerApp;

namespace YeastarSyncer.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// Clicks the button as a user would and answers every message box with Yes. With
        /// breakConfig, config.ini cannot be read once the first box is answered. Returns the
        /// number of boxes, once the run is over.
        /// </summary>
        private static int Click(Form1 form, string button, bool breakConfig = false)
        {
            var clicked = (Button)form.Controls.Find(button, true)[0];
            // The button's text at rest; the wait below takes the return to this text as the end
            // of the run.
            string idle = clicked.Text;
            var boxes = new HashSet<Form>();
            var answer = new Timer { Interval = 50 };
            answer.Tick += (s, e) =>
            {
                // Every visible form other than the window under test counts as a box. The HashSet
                // counts a box once, even if it is still open on a later tick.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible).ToArray())
                {
                    // Add comes first, so it runs for every box even without breakConfig. The
                    // config breaks on the first box only: the file is moved away and a directory
                    // takes its path, so later reads of it fail.
                    if (boxes.Add(box) && boxes.Count == 1 && breakConfig)
                    {
                        File.Move(TestEnvironment.ConfigPath, TestEnvironment.ConfigPath + ".weg");
                        Directory.CreateDirectory(TestEnvironment.ConfigPath);
                    }
                    box.DialogResult = DialogResult.Yes;
                }
            };
            answer.Start();
            try
            {
                clicked.PerformClick();
                var end = DateTime.Now.AddSeconds(60);
                // Done once at least one box was shown, the button text is back and only the
                // window is open. After 60 s the loop gives up, and the assert below fails if the
                // text has not returned.
                while (!(boxes.Count > 0 && clicked.Text == idle && Application.OpenForms.Count == 1) && DateTime.Now < end)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
            }
            finally
            {
                answer.Dispose();
                if (breakConfig)
                {
                    // The empty directory must be removed before the file can be moved back to its
                    // path.
                    Directory.Delete(TestEnvironment.ConfigPath);
                    File.Move(TestEnvironment.ConfigPath + ".weg", TestEnvironment.ConfigPath);
                }
            }
            Assert.Equal(idle, clicked.Text);
            return boxes.Count;
        }

        private static BackgroundWorker Worker(Form1 form, string name)
        {
            // Reads the private worker field by reflection so the test can watch its progress
            // events.
            return (BackgroundWorker)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void WindowSyncsWithProgressAndDeletesTheContacts()
        {
            TestEnvironment.OnWindowThread(() =>
            {
                using (new TestEnvironment())
                using (var form = new Form1())
                {
                    // With three rows, the expected 33, 66 and 100 match one report per row,
                    // rounded down.
                    TestEnvironment.Sql(@"INSERT INTO NfonKontakte (id, Nachname, Mobil) VALUES (1, 'Muster', '0171 2345678'), (2, 'Beispiel', '089 7654321'), (3, 'Kurz', '12')");
                    form.Show();
                    var progress = new List<int>();
                    Worker(form, "backgroundWorkerSync").ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);

                    Assert.Equal(1, Click(form, "btnSyncContacts"));
                    Assert.EndsWith(";1;2;0;0;0", File.ReadAllLines(TestEnvironment.ResultPath).Last());
                    Assert.Equal(new[] { 33, 66, 100 }, progress);
                    // The test expects the Running flag in the INI file to be back at 0 once the
                    // sync has ended.
                    Assert.Equal("0", form._syncService.Get_INI("Syncer", "Running", ""));

                    Assert.Equal(1, Click(form, "btnReset"));
                    Assert.Empty(Task.Run(() => form._syncService.Get_CompanyContactsList()).Result);
                    // COUNT of a column counts only non-null values, so 0 means every stored id
                    // was cleared.
                    Assert.Equal(0L, TestEnvironment.Sql("SELECT COUNT(YeastarID) FROM NfonKontakte"));
                }
            });
        }

        [Fact]
        public void AFailedSyncOrDeleteIsShown()
        {
            TestEnvironment.OnWindowThread(() =>
            {
                using (new TestEnvironment())
                using (var form = new Form1())
                {
                    form.Show();
                    // Two boxes each: the first, answered Yes, is where the config breaks, and the
                    // test expects a second box that shows the failure.
                    Assert.Equal(2, Click(form, "btnSyncContacts", breakConfig: true));
                    Assert.Equal(2, Click(form, "btnReset", breakConfig: true));
                }
            });
        }
    }
}
