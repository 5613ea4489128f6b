namespace YeastarSyncerApp
{
    partial class Form1
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.btnSyncContacts = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.backgroundWorkerSync = new System.ComponentModel.BackgroundWorker();
            this.btnReset = new System.Windows.Forms.Button();
            this.backgroundWorkerReset = new System.ComponentModel.BackgroundWorker();
            this.lblSyncDuration = new System.Windows.Forms.Label();
            this.btnSettings = new System.Windows.Forms.Button();
            this.transparentProgressBar1 = new YeastarSyncerApp.TransparentProgressBar();
            this.SuspendLayout();
            // 
            // btnSyncContacts
            // 
            this.btnSyncContacts.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(5)))), ((int)(((byte)(153)))), ((int)(((byte)(217)))));
            this.btnSyncContacts.FlatAppearance.BorderSize = 0;
            this.btnSyncContacts.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.btnSyncContacts.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.btnSyncContacts.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSyncContacts.ForeColor = System.Drawing.Color.White;
            this.btnSyncContacts.Location = new System.Drawing.Point(28, 106);
            this.btnSyncContacts.Name = "btnSyncContacts";
            this.btnSyncContacts.Size = new System.Drawing.Size(304, 28);
            this.btnSyncContacts.TabIndex = 0;
            this.btnSyncContacts.Text = "Kontakte Syncronisieren Starten";
            this.btnSyncContacts.UseVisualStyleBackColor = false;
            this.btnSyncContacts.Click += new System.EventHandler(this.BtnSyncContacts_Click);
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(5)))), ((int)(((byte)(153)))), ((int)(((byte)(217)))));
            this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(5)))), ((int)(((byte)(153)))), ((int)(((byte)(217)))));
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.ForeColor = System.Drawing.Color.White;
            this.btnClose.Location = new System.Drawing.Point(202, 140);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(130, 28);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Beenden";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // backgroundWorkerSync
            // 
            this.backgroundWorkerSync.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorkerSync_DoWork);
            this.backgroundWorkerSync.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BackgroundWorkerSync_ProgressChanged);
            this.backgroundWorkerSync.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BackgroundWorkerSync_RunWorkerCompleted);
            // 
            // btnReset
            // 
            this.btnReset.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(5)))), ((int)(((byte)(153)))), ((int)(((byte)(217)))));
            this.btnReset.FlatAppearance.BorderSize = 0;
            this.btnReset.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.btnReset.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.btnReset.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnReset.ForeColor = System.Drawing.Color.White;
            this.btnReset.Location = new System.Drawing.Point(28, 72);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(304, 28);
            this.btnReset.TabIndex = 3;
            this.btnReset.Text = "Firmen Kontakte Löschen";
            this.btnReset.UseVisualStyleBackColor = false;
            this.btnReset.Click += new System.EventHandler(this.BtnReset_Click);
            // 
            // backgroundWorkerReset
            // 
            this.backgroundWorkerReset.WorkerReportsProgress = true;
            this.backgroundWorkerReset.WorkerSupportsCancellation = true;
            this.backgroundWorkerReset.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorkerReset_DoWork);
            this.backgroundWorkerReset.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.BackgroundWorkerReset_ProgressChanged);
            this.backgroundWorkerReset.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BackgroundWorkerReset_RunWorkerCompleted);
            // 
            // lblSyncDuration
            // 
            this.lblSyncDuration.AutoSize = true;
            this.lblSyncDuration.ForeColor = System.Drawing.Color.Gainsboro;
            this.lblSyncDuration.Location = new System.Drawing.Point(25, 16);
            this.lblSyncDuration.Name = "lblSyncDuration";
            this.lblSyncDuration.Size = new System.Drawing.Size(13, 13);
            this.lblSyncDuration.TabIndex = 4;
            this.lblSyncDuration.Text = "0";
            // 
            // btnSettings
            // 
            this.btnSettings.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(179)))), ((int)(((byte)(41)))));
            this.btnSettings.FlatAppearance.BorderSize = 0;
            this.btnSettings.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.btnSettings.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.btnSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSettings.ForeColor = System.Drawing.Color.White;
            this.btnSettings.Location = new System.Drawing.Point(28, 140);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(130, 28);
            this.btnSettings.TabIndex = 5;
            this.btnSettings.Text = "Einstellungen";
            this.btnSettings.UseVisualStyleBackColor = false;
            this.btnSettings.Click += new System.EventHandler(this.BtnSettings_Click);
            // 
            // transparentProgressBar1
            // 
            this.transparentProgressBar1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(50)))), ((int)(((byte)(50)))));
            this.transparentProgressBar1.ForeColor = System.Drawing.Color.White;
            this.transparentProgressBar1.Location = new System.Drawing.Point(28, 38);
            this.transparentProgressBar1.Name = "transparentProgressBar1";
            this.transparentProgressBar1.ProgressColor = System.Drawing.Color.FromArgb(((int)(((byte)(95)))), ((int)(((byte)(66)))), ((int)(((byte)(137)))));
            this.transparentProgressBar1.Size = new System.Drawing.Size(304, 28);
            this.transparentProgressBar1.TabIndex = 7;
            this.transparentProgressBar1.TextColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(215)))));
            this.transparentProgressBar1.Value = 20;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(61)))), ((int)(((byte)(66)))));
            this.ClientSize = new System.Drawing.Size(364, 194);
            this.Controls.Add(this.transparentProgressBar1);
            this.Controls.Add(this.btnSettings);
            this.Controls.Add(this.lblSyncDuration);
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnSyncContacts);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Kontakte Syncronisieren";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnSyncContacts;
        private System.Windows.Forms.Button btnClose;
        private System.ComponentModel.BackgroundWorker backgroundWorkerSync;
        private System.Windows.Forms.Button btnReset;
        private System.ComponentModel.BackgroundWorker backgroundWorkerReset;
        private System.Windows.Forms.Label lblSyncDuration;
        private System.Windows.Forms.Button btnSettings;
        private TransparentProgressBar transparentProgressBar1;
    }
}
