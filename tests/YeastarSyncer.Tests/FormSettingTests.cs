/*
 * Checks three things about the settings dialog: it shows the value already in config.ini, a
 * cancel leaves the file unchanged, and typed values reach the file only through Save, which also
 * hides the dialog. Boxes are looked up by their section_key names.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;
using Yeastar_Syncer;
using YeastarSyncerApp;

namespace YeastarSyncer.Tests
{
    public class FormSettingTests
    {
        private static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void TypedValuesArriveInConfigIniOnlyWhenSaved()
        {
            TestEnvironment.OnWindowThread(() =>
            {
                // Starting with no config file, the only Database Server value is the one written
                // next.
                File.Delete(TestEnvironment.ConfigPath);
                new Service1().Write_INI("Database", "Server", "alt");

                using (var form = new FormSetting())
                {
                    form.Show();
                    Assert.Equal("alt", Find(form, "Database_Server").Text);
                    Find(form, "Database_Server").Text = "verworfen";
                    ((Button)Find(form, "btnCancel")).PerformClick();
                }
                Assert.Equal("alt", new Service1().Get_INI("Database", "Server", ""));

                using (var form = new FormSetting())
                {
                    form.Show();
                    Find(form, "Database_Server").Text = "db.firma.de";
                    Find(form, "Settings_Verzögerung").Text = "15";
                    Find(form, "Mapping_IDField").Text = "KundenNr";
                    ((Button)Find(form, "btnSave")).PerformClick();
                    // Save closes the form, so it is no longer visible before the using block
                    // disposes it.
                    Assert.False(form.Visible);
                }
                var service = new Service1();
                Assert.Equal("db.firma.de", service.Get_INI("Database", "Server", ""));
                Assert.Equal("15", service.Get_INI("Settings", "Verzögerung", ""));
                Assert.Equal("KundenNr", service.Get_INI("Mapping", "IDField", ""));
            });
        }
    }
}
