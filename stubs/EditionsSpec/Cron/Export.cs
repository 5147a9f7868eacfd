// Stand-in for EditionsSpec's data-export task (EditionsSpec.Cron.Export), whose engine is not
// part of the shipped source. It does the plain work: for each export of its arguments, the rows
// the filter lets pass go into a CSV file, delivered to a folder or an FTP server.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Filters;
using ICSharpCode.SharpZipLib.GZip;
using LoadResources;
using NetworkLayer.Utilitaires;
using norroZo.Utilitaire;
using RepGestionBase;
using RepGestionBase.Replication;

namespace EditionsSpec.Cron
{
    /// <summary>
    /// Tâche d'exportation de données (operation «DataExport|EditionsSpec.Cron.Export»). The CSV
    /// files have a header of the column names, «;» between values, each value in double quotes
    /// (a quote doubled) in the form the database reads back (Field.ToSqlText; dates to the
    /// fraction of a second); NULL is an empty field without quotes.
    /// </summary>
    public class Export : CronTacheWithArgs<ExportCronArgs>
    {
        public delegate void FilterEventHandler(Export Source, FilterComponent GeneratedFilter);

        /// <summary>
        /// Raised once the filter of the task's profile is made, before any row is read: the
        /// handler may add categories and selections to it.
        /// </summary>
        public event FilterEventHandler AfterFilterCreated;

        public override string LogName => "export";

        /// <summary>
        /// The report lists each file with its number of rows.
        /// </summary>
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            OutArgs.IsError = false;
            UserFilterComponent filter = ctx.CreateFilter();
            AfterFilterCreated?.Invoke(this, filter);

            string tag = DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
            var report = new StringBuilder();
            foreach (ExportItem item in _Configuration.Exports)
            {
                filter.FilterQuery(item.From);
                string where = filter.SQLFilter;
                string sql = "SELECT " + item.Fields + " " + item.From
                    + (where != "" ? " WHERE " + where : "")
                    + (string.IsNullOrEmpty(item.OrderBy) ? "" : " ORDER BY " + item.OrderBy);
                string fileName = item.FileName + "-" + tag + (_Configuration.Compression ? ".csv.gz" : ".csv");

                using (ctx.Doing("Exportation «{0}»", fileName))
                {
                    string tmp = ctx.GetTempFilename();
                    try
                    {
                        int rows = 0;
                        using (Stream file = File.Create(tmp))
                        using (Stream output = _Configuration.Compression ? new GZipOutputStream(file) : file)
                        using (var writer = new StreamWriter(output, new UTF8Encoding(false)))
                        {
                            ctx.SQLReader(sql, (reader, result) => rows = WriteCsv(reader, result, writer));
                        }
                        Deliver(ctx, tmp, fileName);
                        report.AppendLine(LoadPack.StringFormat("«{0}» : {1} ligne(s)", fileName, rows));
                    }
                    finally
                    {
                        if (File.Exists(tmp))
                            File.Delete(tmp);
                    }
                }
            }
            OutArgs.Message = report.ToString();
        }

        private static int WriteCsv(RepGestionSQL.SQLDirectReader reader, RepGestionSQL.SQLReaderResult result, StreamWriter writer)
        {
            var data = result.DataReader;
            var values = new string[data.FieldCount];
            for (int i = 0; i < values.Length; i++)
                values[i] = Quote(data.GetName(i));
            writer.WriteLine(string.Join(";", values));

            int rows = 0;
            while (data.Read())
            {
                reader.CancelCheck();
                for (int i = 0; i < values.Length; i++)
                {
                    object value = data.GetValue(i);
                    values[i] = value is DBNull ? "" : Quote(value is DateTime date
                        ? date.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture)
                        : Field.ToSqlText(value));
                }
                writer.WriteLine(string.Join(";", values));
                rows++;
            }
            return rows;
        }

        private static string Quote(string value)
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Moves the file into the folder of a «file» URL (replacing one of the same name), or
        /// sends it to the FTP server.
        /// </summary>
        private void Deliver(ContexteReplicateur ctx, string tmp, string fileName)
        {
            if (_Configuration.FTP_URL.Protocol == "file")
            {
                string target = Path.Combine(_Configuration.FTP_URL.Path, fileName);
                File.Delete(target);
                File.Move(tmp, target);
                return;
            }
            var ftp = new FtpClient(ctx.Daemon.Config.Proxy);
            ftp.URL = _Configuration.FTP_URL;
            ftp.Login(ctx.ProgressTraitment);
            try
            {
                ftp.Upload(ctx.ProgressTraitment, tmp, fileName);
            }
            finally
            {
                ftp.Close();
            }
        }
    }
}
