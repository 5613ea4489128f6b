/*
 * Drives a small window that starts, stops and times two long runs on one shared service object: a
 * contact sync and a deletion of company contacts. Each button click first checks the
 * configuration and whether the API is reachable. It then starts its BackgroundWorker, whose
 * DoWork runs the service call on a pool task and blocks until that call ends. Progress flows from
 * the service through SynchronousProgress into ReportProgress and on to the progress bar on the UI
 * thread. The static _shutdownEvent and each button's "Stop" text carry the run state, and each
 * click handler refuses to act while the other worker is busy.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Yeastar_Syncer;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Data.Odbc;
using IniParser;
using IniParser.Model;


namespace YeastarSyncerApp
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Path of config.ini under the common application data folder. It is set once in the
        /// constructor and quoted in the configuration prompts.
        /// </summary>
        private readonly string configFilePath;
        public Service1 _syncService;
        /// <summary>
        /// Manual-reset event shared by both workers and, being static, by every Form1 instance.
        /// Once Set, it stays signaled until a start click calls Reset, and DoWork skips all work
        /// while it is signaled.
        /// </summary>
        public static ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        public string dbServer = "";
        public string dbUsername = "";
        public string dbPassword = "";
        public string databaseName = "";
        public string databasePort = "";

        /// <summary>
        /// Order matters: InitializeComponent must run first, because the colour overrides and
        /// hover colours below read and replace values the designer assigns.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // Replaces the designer's progress bar colours and its preset value of 20, so the bar
            // starts empty and blends into the form background.
            transparentProgressBar1.BackColor = this.BackColor; // Hintergrundfarbe
            transparentProgressBar1.TextColor = Color.FromArgb(255, 255, 255);
            transparentProgressBar1.ProgressColor = Color.FromArgb(246, 171, 0); // Fortschrittsbalken-Farbe
            transparentProgressBar1.Value = 0;
            
            // Hover-Effekt für alle Buttons
            SetButtonHoverColors(btnReset);
            SetButtonHoverColors(btnSyncContacts);
            SetButtonHoverColors(btnSettings);
            SetButtonHoverColors(btnClose);


            _syncService = new Service1();

            // Anwendungsdatenverzeichnis ermitteln
            string appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Yeastar Syncer");
            // CreateDirectory also succeeds when the folder exists; the check only skips the call.
            if (!Directory.Exists(appDataFolder))
            {
                Directory.CreateDirectory(appDataFolder);
            }

            configFilePath = Path.Combine(appDataFolder, "config.ini");

            // A default file is written only when none exists, so existing settings are left
            // untouched here.
            if (!File.Exists(configFilePath))
            {
                _syncService.CreateDefaultConfigFile(configFilePath);
            }

            this.Text = "Kontakte zu Yeastar Syncronisieren";
            // The designer enables these flags only for the reset worker. Without them,
            // ReportProgress would throw on the sync worker and CancelAsync would be refused.
            backgroundWorkerSync.WorkerReportsProgress = true;
            backgroundWorkerSync.WorkerSupportsCancellation = true;


            backgroundWorkerReset.WorkerReportsProgress = true;
            backgroundWorkerReset.WorkerSupportsCancellation = true;
            // The literal 0 is interpolated with the F2 format, giving "Dauer: 0.00 Minuten" with
            // the current culture's decimal separator.
            lblSyncDuration.Text = $"Dauer: {0:F2} Minuten";
        }

        /// <summary>
        /// Derives the hover and pressed colours from the button's current BackColor, overriding
        /// the designer's values. It must be called after InitializeComponent so that BackColor is
        /// already set.
        /// </summary>
        private void SetButtonHoverColors(Button button)
        {
            Color originalColor = button.BackColor;
            Color darkerColor = ControlPaint.Dark(originalColor);

            // Für MouseOver und MouseDown wird dieselbe dunklere Farbe gesetzt
            button.FlatAppearance.MouseOverBackColor = darkerColor;
            button.FlatAppearance.MouseDownBackColor = darkerColor;
        }


        /// <summary>
        /// Reloads the configuration and runs three checks in order: API settings, database
        /// settings with a live connection test, then the mapping fields. The first failure shows a
        /// yes/no prompt and can open the settings dialog. It returns false even if the user fixes
        /// the settings there, so the user must click again. It runs on the UI thread, so the
        /// connection test blocks the window.
        /// </summary>
        private bool CheckConfiguration()
        {
            _syncService.LoadConfiguration();

            if (!_syncService.IsAPIConfigured())
            {
                string message = "API-Konfiguration fehlt oder Datenbankverbindung konnte nicht hergestellt werden." + Environment.NewLine +
                                 "Bitte Daten in der Datei " + configFilePath + " eintragen." + Environment.NewLine + Environment.NewLine +
                                 "Möchten Sie die Konfigurationsdatei jetzt öffnen?";
                var result = MessageBox.Show(message, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    try
                    {
                        // Modal dialog; errors while creating or showing it are reported here
                        // instead of escaping into the click handler.
                        FormSetting settingsForm = new FormSetting();
                        settingsForm.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Die Datei konnte nicht geöffnet werden: " + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                return false; // Abbrechen, da die Konfiguration fehlt
            }

            // Short-circuit: the connection test runs only when the database settings pass the
            // first check.
            if (!_syncService.IsDatabaseConfigured() || !_syncService.TestDatabaseConnection())
            {
                string message = "Datenbankkonfiguration fehlt oder Datenbankverbindung konnte nicht hergestellt werden." + Environment.NewLine +
                                 "Bitte Daten in der Datei " + configFilePath + " eintragen." + Environment.NewLine + Environment.NewLine +
                                 "Möchten Sie die Konfigurationsdatei jetzt öffnen?";
                var result = MessageBox.Show(message, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    try
                    {
                        FormSetting settingsForm = new FormSetting();
                        settingsForm.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Die Datei konnte nicht geöffnet werden: " + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                return false; // Abbrechen, da die Konfiguration fehlt
            }

            if (!_syncService.AreAllFieldsFilled())
            {
                string message = "Mapping Einstellung sind Fehlerhaft." + Environment.NewLine +
                                 "Bitte Daten in der Datei " + configFilePath + " eintragen." + Environment.NewLine + Environment.NewLine +
                                 "Möchten Sie die Konfigurationsdatei jetzt öffnen?";
                var result = MessageBox.Show(message, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    try
                    {
                        FormSetting settingsForm = new FormSetting();
                        settingsForm.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Die Datei konnte nicht geöffnet werden: " + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                return false; // Abbrechen, da die Konfiguration fehlt
            }

            
            return true; // Konfiguration ist vorhanden
        }

        /// <summary>
        /// The button text doubles as state: "Stop" means a sync was started and has not yet
        /// completed. A start passes the configuration check, the reachability check, the busy
        /// checks and a confirmation. A stop signals the shared event and requests cancellation.
        /// </summary>
        private async void BtnSyncContacts_Click(object sender, EventArgs e)
        {
            // Lets pending window messages run before the checks below, which block the UI thread.
            // A running sync can be stopped whatever the checks would say now.
            Application.DoEvents();
            if (btnSyncContacts.Text != "Stop" && !CheckConfiguration()) return;

            // The await frees the UI thread while the URL is probed. A stop skips the probe, so a
            // running sync can be stopped even when the API is unreachable.
            bool isReachable = btnSyncContacts.Text == "Stop" || await _syncService.IsApiBaseUrlReachable();

            if (!isReachable)
            {
                MessageBox.Show("API-URL ist nicht erreichbar.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }


            // Sync and reset must not overlap, so a sync start or stop is refused while the reset
            // worker runs.
            if (backgroundWorkerReset.IsBusy)
            {
                MessageBox.Show($"Löschen der Firmen Kontakte läuft bereits", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (btnSyncContacts.Text == "Stop")
            {
                if (backgroundWorkerSync.IsBusy)
                {
                    // The event reaches the service call already in progress. CancelAsync only
                    // sets CancellationPending, which DoWork reads after that call returns.
                    _shutdownEvent.Set();
                    backgroundWorkerSync.CancelAsync();
                }
            }
            else
            {
                if (backgroundWorkerSync.IsBusy)
                {
                    MessageBox.Show($"Syncronisieren der Kontakte zur Yeastar-Anlage läuft bereits?", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    DialogResult dialogResult = MessageBox.Show("Soll Syncronisieren der Kontakte zur Yeastar-Anlage durchgeführt werden?", this.Text, MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        // Clears a signal left over from an earlier stop; without this, DoWork
                        // would see the event set and return at once.
                        _shutdownEvent.Reset();
                        btnSyncContacts.Text = "Stop";
                        backgroundWorkerSync.WorkerReportsProgress = true;
                        transparentProgressBar1.Value = 0;

                        // RunWorkerAsync throws while the worker is busy. The modal confirmation
                        // box pumps messages, so the state may have changed since the earlier
                        // IsBusy check.
                        if (!backgroundWorkerSync.IsBusy)
                        {
                            backgroundWorkerSync.RunWorkerAsync();
                        }

                    }
                }
            }
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs on a pool thread and does nothing if the shared event is already signaled.
        /// Otherwise it marks the run in the INI file, resets the duration label and blocks on the
        /// service call. In finally it clears the mark and shows the elapsed minutes, so both
        /// happen even when the call throws. For example, 90 seconds gives TotalMinutes 1.5, shown
        /// as 1.50.
        /// </summary>
        private void BackgroundWorkerSync_DoWork(object sender, DoWorkEventArgs e)
        {
            // Controlla se il lavoro è stato annullato prima di iniziare
            if (!_shutdownEvent.WaitOne(0))
            {
                // SynchronousProgress calls back on the reporting thread while this worker still
                // runs, so ReportProgress marshals each value to the UI thread in order and none
                // after the worker has completed.
                var progress = new SynchronousProgress<int>(percent =>
                {
                     backgroundWorkerSync.ReportProgress(percent);
                });

                // Starte den Timer für die Zeitmessung
                var stopwatch = Stopwatch.StartNew();

                // Starte die Synchronisation und warte bis alle Aktionen abgeschlossen sind
                

                try
                {
                    _syncService.Write_INI("Syncer", "Running", "1");

                    // Aktualisiere die Zeitmessung (Dauer wird angezeigt)
                    this.Invoke(new MethodInvoker(() => { lblSyncDuration.Text = $"Dauer: {0:F2} Minuten"; }));


                    // Wait blocks this worker thread until the service returns. An exception
                    // arrives wrapped in AggregateException and reaches RunWorkerCompleted as
                    // e.Error.
                    Task.Run(() => _syncService.SynchronizeContacts(_shutdownEvent, progress)).Wait();

                    // Controlla se il background worker è stato annullato
                    if (backgroundWorkerSync.CancellationPending)
                    {
                        // True only after a stop click called CancelAsync, so RunWorkerCompleted
                        // then sees e.Cancelled.
                        e.Cancel = true;
                    }


                }
                finally
                {
                    // Runs in finally, so the Running flag returns to "0" after success,
                    // cancellation or an exception.
                    _syncService.Write_INI("Syncer", "Running", "0");
                    // Stoppa l'orologio una volta completato il lavoro
                    stopwatch.Stop();

                    
                    // Ferma il timer e ottieni la durata in minuti
                    double elapsedMinutes = stopwatch.Elapsed.TotalMinutes;

                    // Aktualisiere die Zeitmessung (Dauer wird angezeigt)
                    this.Invoke(new MethodInvoker(() => { lblSyncDuration.Text = $"Dauer: {elapsedMinutes:F2} Minuten"; }));

                }
            }

        }

        /// <summary>
        /// Values above 100 are dropped, and the bar keeps its last value.
        /// </summary>
        private void BackgroundWorkerSync_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage <= 100)
            {
                transparentProgressBar1.Value = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// GetBaseException unwraps the AggregateException from Task.Wait, so the dialog shows the
        /// service's own message. Every outcome resets the button text, ending the "Stop" state,
        /// and empties the bar.
        /// </summary>
        private void BackgroundWorkerSync_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("Fehler bei der Synchronisierung der Kontakte: " + e.Error.GetBaseException().Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (e.Cancelled)
            {

            }
            btnSyncContacts.Text = "Kontakte Syncronisieren Starten";
            transparentProgressBar1.Value = 0;
        }

        /// <summary>
        /// Closing is refused while either worker runs. CancelAsync here targets only the sync
        /// worker and only sets CancellationPending; _shutdownEvent stays as it is.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {

            if (backgroundWorkerSync.IsBusy || backgroundWorkerReset.IsBusy)
            {
                backgroundWorkerSync.CancelAsync();
                // If the background thread is running, warn the user and cancel the close operation.
                MessageBox.Show("Hintergrund Prozesse läuft noch. Bitte warten, bis der Vorgang abgeschlossen ist oder den Vorgang abbrechen.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                e.Cancel = true;
            }
            else
            {
                backgroundWorkerSync.Dispose();
            }
        }

        /// <summary>
        /// Same flow as the sync DoWork, with ResetContacts as the service call and
        /// backgroundWorkerReset receiving the progress and the cancel flag.
        /// </summary>
        private void BackgroundWorkerReset_DoWork(object sender, DoWorkEventArgs e)
        {
            // Controlla se il lavoro è stato annullato prima di iniziare
            if (!_shutdownEvent.WaitOne(0))
            {
                var progress = new SynchronousProgress<int>(percent =>
                {
                    backgroundWorkerReset.ReportProgress(percent);
                });

                // Starte den Timer für die Zeitmessung
                var stopwatch = Stopwatch.StartNew();

                // Starte das Löschen und warte bis alle Aktionen abgeschlossen sind


                try
                {
                    _syncService.Write_INI("Syncer", "Running", "1");

                    // Aktualisiere die Zeitmessung (Dauer wird angezeigt)
                    this.Invoke(new MethodInvoker(() => { lblSyncDuration.Text = $"Dauer: {0:F2} Minuten"; }));


                    // Blocks until the reset returns; a thrown exception reaches
                    // RunWorkerCompleted wrapped in AggregateException.
                    Task.Run(() => _syncService.ResetContacts(_shutdownEvent, progress)).Wait();

                    // Controlla se il background worker è stato annullato
                    if (backgroundWorkerReset.CancellationPending)
                    {
                        e.Cancel = true;
                    }


                }
                finally
                {
                    // Runs in finally, so the Running flag is cleared even if the reset throws.
                    _syncService.Write_INI("Syncer", "Running", "0");
                    // Stoppa l'orologio una volta completato il lavoro
                    stopwatch.Stop();


                    // Ferma il timer e ottieni la durata in minuti
                    double elapsedMinutes = stopwatch.Elapsed.TotalMinutes;

                    // Aktualisiere die Zeitmessung (Dauer wird angezeigt)
                    this.Invoke(new MethodInvoker(() => { lblSyncDuration.Text = $"Dauer: {elapsedMinutes:F2} Minuten"; }));

                }
            }
        }

        /// <summary>
        /// Shares the progress bar with the sync worker; the click guards keep the two workers from
        /// running together.
        /// </summary>
        private void BackgroundWorkerReset_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage <= 100)
            {
                transparentProgressBar1.Value = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Restores the reset button's start text, ending its "Stop" state, whatever the outcome.
        /// </summary>
        private void BackgroundWorkerReset_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("Fehler beim Löschen der Firmen Kontakte: " + e.Error.GetBaseException().Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (e.Cancelled)
            {
            }
            btnReset.Text = "Firmen Kontakte Löschen";
            transparentProgressBar1.Value = 0;
        }

        /// <summary>
        /// Mirrors the sync click with the roles swapped: it refuses while a sync runs and uses its
        /// own button text as the "Stop" state.
        /// </summary>
        private async void BtnReset_Click(object sender, EventArgs e)
        {

            // Same reason as in the sync click: pending messages run before the blocking checks.
            Application.DoEvents();

            if (btnReset.Text != "Stop" && !CheckConfiguration()) return;

            bool isReachable = btnReset.Text == "Stop" || await _syncService.IsApiBaseUrlReachable();

            if (!isReachable)
            {
                MessageBox.Show("API-URL ist nicht erreichbar.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }


            if (backgroundWorkerSync.IsBusy)
            {
                MessageBox.Show($"Syncronisieren der Kontakte zu Yeastar läuft bereits", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (btnReset.Text == "Stop")
            {
                if (backgroundWorkerReset.IsBusy)
                {
                    // Signals the same static event the sync uses; the next start click resets it.
                    _shutdownEvent.Set();
                    backgroundWorkerReset.CancelAsync();
                }
            }
            else
            {
                if (backgroundWorkerReset.IsBusy)
                {
                    MessageBox.Show($"Löschen der Firmen Kontakte bereits?", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                }
                else
                {
                    DialogResult dialogResult = MessageBox.Show("Soll Löschen der Firmen Kontakte durchgeführt werden?", this.Text, MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        // Clears any earlier stop signal; otherwise DoWork would return without
                        // doing anything.
                        _shutdownEvent.Reset();
                        btnReset.Text = "Stop";
                        backgroundWorkerReset.WorkerReportsProgress = true;
                        transparentProgressBar1.Value = 0;

                        if (!backgroundWorkerReset.IsBusy)
                        {
                            backgroundWorkerReset.RunWorkerAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The settings dialog is blocked while either worker runs.
        /// </summary>
        private void BtnSettings_Click(object sender, EventArgs e)
        {
            if (backgroundWorkerReset.IsBusy || backgroundWorkerSync.IsBusy)
            {
                MessageBox.Show($"Nicht möglich, Hintergrunddienste laufen", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {

                FormSetting settingsForm = new FormSetting();
                settingsForm.ShowDialog();

            }
        }

        private void TransparentProgressBar1_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Steps the bar from 0 to 100 in 50 ms steps, about five seconds in all. Each await
        /// returns control to the UI thread, so the bar repaints between steps.
        /// </summary>
        private async void Button1_Click(object sender, EventArgs e)
        {
            transparentProgressBar1.Value = 0;
            for (int i = 0; i <= 100; i++)
            {
                transparentProgressBar1.Value = i;
                await Task.Delay(50); // Simuliert Arbeiten
            }
            MessageBox.Show("Test abgeschlossen", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Runs the handler on the thread that reports. Progress would queue it to the thread pool,
        /// where it can run out of order or after the worker has completed, and ReportProgress
        /// then throws there.
        /// </summary>
        private class SynchronousProgress<T> : IProgress<T>
        {
            /// <summary>
            /// Called directly by Report, on whichever thread reports.
            /// </summary>
            private readonly Action<T> handler;

            public SynchronousProgress(Action<T> handler)
            {
                this.handler = handler;
            }

            /// <summary>
            /// No synchronization context is captured, so the handler runs and finishes before
            /// Report returns.
            /// </summary>
            public void Report(T value)
            {
                handler(value);
            }
        }
    }
}
