/*
 * Tests for the report formaters, driven through a real preview window and through CSV output in
 * memory. Sales builds the shared sample data, and Find fetches controls by name. The preview test
 * swaps the global CurrentUser.Params for its own separators and restores it in a finally block.
 * The Csv helper collects a CSVFormater's output as lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM.Impressions;
using MelnoBex;
using Parametre;
using VReport;
using VReport.Configuration;
using VReport.Constantes;
using VReport.Formaters;
using VReport.Gestion.Impression;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so the window and CurrentUser.Params
    /// are not shared with other tests while one runs.
    /// </summary>
    [Collection("WinForms")]
    public class P051_VReportFormatersTests
    {
        /// <summary>
        /// Builds one level and two columns with one row per store. Row i holds 1234.5 times i as
        /// CA and 1000.25 as Marge, so store 2 holds 2469.0.
        /// </summary>
        static DataSet Sales(int stores)
        {
            var data = new DataSet { Title = "Ventes par magasin" };
            data._LevelsDef.Add(new LevelParameter("Magasin", ElementFieldType.Reference));
            data._ColumnsDef.Add(new ColumnParameter("CA", ElementFieldType.Money, 0));
            data._ColumnsDef.Add(new ColumnParameter("Marge", ElementFieldType.Decimal, 1));
            for (int i = 1; i <= stores; i++)
                data.AddRow(new object[] { "M" + i }, 1234.5m * i, 1000.25m);
            return data;
        }

        /// <summary>
        /// Searches all nested children; Single throws unless exactly one control has the name.
        /// </summary>
        static T Find<T>(Control window, string name) where T : Control
        {
            return (T)window.Controls.Find(name, true).Single();
        }

        [Fact]
        public void PreviewWindowShowsPagesAppliesActionsAndExportsCsv()
        {
            // Kept so the finally block can restore the global params that other tests read.
            var before = CurrentUser.Params;
            var user = new UiTest.UserParams();
            user.Values["SepOptionsListes"] = ";";
            user.Values["Paramsspedecimal"] = ",";
            CurrentUser.Params = user;
            string file = Path.GetTempFileName();
            try
            {
                var formater = new PrintableFormater();
                formater.Render(Sales(80));
                // The action's value is tied to FontSize in both directions, which lets the
                // preview's numeric box read and change the formater.
                formater.PreviewActions.Add(new ReportFormaterPreviewAction("Taille", ReportFormaterPreviewAction.TypeAction.Integer, null));
                formater.PreviewActions[0].GetValueEvent += (a, args) => args.Value = (int)formater.FontSize;
                formater.PreviewActions[0].SetValueEvent += (a, args) => formater.FontSize = (int)args.Value;

                using (var window = VPreviewWindow.CreatePreviewBox(formater))
                {
                    var preview = Find<VPreviewControl>(window, "vPreviewControl1");
                    // Rendering may complete on later message loop turns, so the window's events
                    // are pumped until the layout settles.
                    UiTest.PumpUntil(() => formater.PageCount == 1);
                    Assert.Equal("Ventes par magasin", window.Text);

                    Find<VCheckBox>(window, "vCheckBoxTGN").Checked = true;
                    UiTest.PumpUntil(() => Find<VLabel>(window, "vLabelNoPage").Text == "/ 2");
                    // CurrentPage counts from zero while the page box counts from one, so the last
                    // of two pages reads 1 here and 2 below.
                    Find<VButton>(window, "vButtonPageEnd").PerformClick();
                    Assert.Equal(1, preview.CurrentPage);
                    UiTest.PumpUntil(() => Find<VNumericUpDown>(window, "vNumericUpDownNoPage").ValueInt == 2);

                    // The size action of the formater makes the pages again with bigger rows.
                    var size = window.Controls.Find("vPanelSpecPrev", true).Single().Controls.OfType<VNumericUpDown>().Single();
                    // The box starts from the formater's FontSize, which is 9 here.
                    Assert.Equal(9, size.ValueInt);
                    size.ValueInt = 20;
                    Assert.Equal(20f, formater.FontSize);
                    UiTest.PumpUntil(() => Find<VLabel>(window, "vLabelNoPage").Text == "/ 4");
                    // After the pages are made again, the preview is back on the first page.
                    Assert.Equal(0, preview.CurrentPage);

                    Assert.True(preview.SupportCSVExportation());
                    preview.ExportToCSV(file);
                    window.Close();
                }
                string[] lines = File.ReadAllLines(file);
                // One header line plus the 80 store rows.
                Assert.Equal(81, lines.Length);
                Assert.Equal("Magasin;CA;Marge", lines[0]);
                // Index 2 is store 2, written with the user's ";" separator and "," decimal mark.
                Assert.Equal("M2;2469,0;1000,25", lines[2]);
            }
            finally
            {
                CurrentUser.Params = before;
                File.Delete(file);
            }
        }

        [Fact]
        public void CsvFormaterWritesUserSeparatorsWithoutGroupingDigits()
        {
            var data = new DataSet();
            data._LevelsDef.Add(new LevelParameter("Famille", ElementFieldType.Reference));
            data._DetailsDef.Add(new DetailParameter("Article", ElementFieldType.Reference));
            data._ColumnsDef.Add(new ColumnParameter("Marge", ElementFieldType.Decimal, 0));
            data._ColumnsDef.Add(new ColumnParameter("Taux", ElementFieldType.Percentage, 1));
            data._ColumnsDef.Add(new ColumnParameter("Coef", ElementFieldType.Multiplic, 2) { Visible = false });
            // The detail key contains quotes, and the hidden Coef column must stay out of the
            // output.
            data.AddRow(new object[] { "Robes", "Robe \"été\"" }, 12345.678m, 0.125m, 2m);

            var user = new UiTest.UserParams();
            user.Values["SepOptionsListes"] = ",";
            user.Values["Paramscote"] = "\"";
            user.Values["Paramsspedecimal"] = ".";
            // The user quote wraps text fields and doubles embedded quotes. The decimal 12345.678
            // rounds to 12345.68 with no digit grouping, and the percentage 0.125 becomes 12.50.
            Assert.Equal(new[] { "\"Famille\",\"Article\",\"Marge\",\"Taux\"", "\"Robes\",\"Robe \"\"été\"\"\",12345.68,12.50" }, Csv(user, f => f.Render(data)));

            // Without any setting, a comma separates the fields and a point marks the decimals.
            var printable = new PrintableFormater();
            printable.Render(data);
            // Index 1 is the data row; with default params no quotes are added.
            Assert.Equal("Robes,Robe \"été\",12345.68,12.50", Csv(new DefaultParamsValues(), f => f.Render(printable))[1]);

            // Written to a stream, the rows are all there once the export ends.
            var raw = new MemoryStream();
            // The stream constructor is given no writer to flush, so the export itself must push
            // every row out.
            new CSVFormater(raw, new DefaultParamsValues()).Render(printable);
            Assert.EndsWith("Robes,Robe \"été\",12345.68,12.50" + Environment.NewLine, System.Text.Encoding.UTF8.GetString(raw.ToArray()));
        }

        static string[] Csv(TemplateObjet.ParamsControl.IParamsValues user, Action<CSVFormater> render)
        {
            var stream = new MemoryStream();
            // Flush is needed before ToArray, or buffered text would be missing.
            var writer = new StreamWriter(stream);
            render(new CSVFormater(writer, user));
            writer.Flush();
            // TrimEnd drops the final newline so Split yields no empty last line.
            return new StreamReader(new MemoryStream(stream.ToArray())).ReadToEnd().TrimEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        [Fact]
        public void DataSetAndFormatersRefuseWrongInput()
        {
            var data = Sales(1);
            // The row gives two keys for one level and one value for two columns.
            Assert.Throws<ArgumentException>(() => data.AddRow(new object[] { "M1", "extra" }, 1m));
            Assert.Throws<ArgumentNullException>(() => new PrintableFormater().Render(null));
            using (var preview = new VPreviewControl())
            {
                // A control with no formater offers no CSV export and throws when asked for one.
                Assert.False(preview.SupportCSVExportation());
                Assert.Throws<NotSupportedException>(() => preview.ExportToCSV("x.csv"));
            }
        }
    }
}
