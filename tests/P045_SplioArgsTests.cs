/*
 * Tests two scheduled-task settings dialogs through their text load and save interface. The
 * settings are serialised to XML and loaded into the dialog. The test changes its controls, found
 * by name, and reads the saved XML back to check how the dialog normalises an address, refuses a
 * missing value and drops an old full resynchronisation request.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using piu_Splio;
using RepGestionBase.Utilitaire.TacheCron;
using Splio;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    [Collection("WinForms")]
    public class P045_SplioArgsTests
    {
        /// <summary>
        /// Searches the whole control tree and takes the first match; a missing name throws rather
        /// than returning null.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        [Fact]
        public void TheSynchronisationDialogSavesTheServiceWithoutSchemeAndRefusesAMissingUniverse()
        {
            var args = new CronArgsSplio { DSN = "s3.mailing.example", Univers = "boutique", CleAPI = "k-1", ListMagasin = new List<string> { "16387" } };
            using (var dialog = new ArgsSplio())
            {
                ICronConfControl conf = dialog;
                conf.LoadFromString(args.ToXml());
                // The address is typed with a scheme in front, which the saved settings must
                // strip.
                Find<TextBox>(dialog, "vAdresse").Text = "https://s4.mailing.example";

                CronArgsSplio saved = SerializableXml<CronArgsSplio>.LoadFromXML(conf.SaveToString());
                Assert.Equal("s4.mailing.example", saved.DSN);
                Assert.Equal(new List<string> { "16387" }, saved.ListMagasin);

                Find<TextBox>(dialog, "vUnivers").Text = "";
                // With the universe empty the dialog saves nothing at all, an empty string,
                // instead of incomplete settings.
                Assert.Equal("", conf.SaveToString());
            }
        }

        [Fact]
        public void AFullResynchronisationAskedBeforeTheLastRunIsNotAskedAgain()
        {
            var args = new CronArgs10Mag { SynchroTotal = new DateTime(2026, 1, 1) };
            using (var dialog = new Args10Mag())
            {
                // The last run is set before the load, because the load compares the stored
                // request with it.
                dialog.SetLastExecution(new DateTime(2026, 2, 1));
                dialog.LoadFromString(args.ToXml());
                // The stored request is older than the last run, so it was already done: the box
                // comes up unchecked and the saved value is the minimum date.
                Assert.False(Find<CheckBox>(dialog, "vSynchronisationstock").Checked);
                Assert.Equal(DateTime.MinValue, SerializableXml<CronArgs10Mag>.LoadFromXML(dialog.SaveToString()).SynchroTotal);

                Find<CheckBox>(dialog, "vSynchronisationstock").Checked = true;
                // Checking the box again saves a request time later than the last run.
                Assert.True(SerializableXml<CronArgs10Mag>.LoadFromXML(dialog.SaveToString()).SynchroTotal > new DateTime(2026, 2, 1));
            }
        }
    }
}
