/*
 * Builds a settings dialog whose text boxes come from one table of INI section and key pairs. The
 * constructor lays the boxes out and fills each one from the INI file through a Service1 instance.
 * Save writes every box back through the same instance and closes the dialog, while Cancel closes
 * it without writing. The API test sends the text now in the three API boxes, saved or not, to
 * TestAPI. Each box is found again by the name built from its section and key, so this one table
 * drives creating, reading and saving alike.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Yeastar_Syncer;

namespace YeastarSyncerApp
{
    /// <summary>
    /// One labelled text box for each key that Service1.LoadConfiguration reads, filled from
    /// config.ini when the dialog opens and written back by "Speichern".
    /// </summary>
    public partial class FormSetting : Form
    {
        /// <summary>
        /// Table order sets the row order within each column. A key added here gets a box and is
        /// loaded and saved with no other change.
        /// </summary>
        private static readonly (string Section, string Key)[] Settings =
        {
            ("API", "BaseUrl"), ("API", "ClientId"), ("API", "ClientSecret"),
            ("Database", "Server"), ("Database", "Username"), ("Database", "Password"), ("Database", "DatabaseName"),
            ("Database", "Port"), ("Database", "Tabelle"), ("Database", "Typ"),
            ("Settings", "Verzögerung"),
            ("Mapping", "Firstname"), ("Mapping", "Lastname"), ("Mapping", "Company"), ("Mapping", "Email"),
            ("Mapping", "Strasse"), ("Mapping", "PLZ"), ("Mapping", "Ort"), ("Mapping", "Telefon_Privat"),
            ("Mapping", "Telefon_Geschaeft"), ("Mapping", "Mobiltelefon1"), ("Mapping", "Mobiltelefon2"),
            ("Mapping", "Fax_Privat"), ("Mapping", "Fax_Geschaeft"), ("Mapping", "SyncField"), ("Mapping", "IDField")
        };

        private readonly Service1 _syncService = new Service1();

        public FormSetting()
        {
            InitializeComponent();

            // The mapping keys fill the right column, all other keys the left one.
            int[] rows = new int[2];
            foreach (var setting in Settings)
            {
                int column = setting.Section == "Mapping" ? 1 : 0;
                // The post-increment uses the row index before counting it. For example, the third
                // non-mapping key has index 2 and sits at 12 + 2 * 26 = 64 pixels.
                int top = 12 + rows[column]++ * 26;
                Controls.Add(new Label
                {
                    Text = setting.Key + ":",
                    ForeColor = Color.Gainsboro,
                    Location = new Point(12 + column * 330, top + 3),
                    Size = new Size(140, 20)
                });
                Controls.Add(new TextBox
                {
                    Name = $"{setting.Section}_{setting.Key}",
                    Text = _syncService.Get_INI(setting.Section, setting.Key, ""),
                    Location = new Point(152 + column * 330, top),
                    Size = new Size(170, 20)
                });
            }
        }

        private string Value(string section, string key)
        {
            // Only pairs from Settings have a box; for any other pair the keyed lookup gives null.
            return Controls[$"{section}_{key}"].Text;
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            foreach (var setting in Settings)
            {
                _syncService.Write_INI(setting.Section, setting.Key, Value(setting.Section, setting.Key));
            }
            this.Close();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private async void BtnTestApi_Click(object sender, EventArgs e)
        {
            string answer;
            try
            {
                // Sends the typed values rather than what config.ini holds, so settings can be
                // tried before saving; any exception's message is shown instead of an answer.
                answer = await _syncService.TestAPI(Value("API", "BaseUrl"), Value("API", "ClientId"), Value("API", "ClientSecret"));
            }
            catch (Exception ex)
            {
                answer = ex.Message;
            }
            MessageBox.Show(answer, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
