using System.Data.Common;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaire
{
    /// <summary>
    /// Sweeps the base once the general resynchronisation has emptied the replication tables:
    /// every table of the schema is vacuumed and analysed, which gives back the space of the
    /// deleted rows and refreshes the statistics of the planner.
    /// </summary>
    public class Balai
    {
        public void Balayage(ProgressTraitment tt, DbConnection sqlConnection, RepEnvironment environment, InfoTables schema)
        {
            using (var doing = tt.Doing("Nettoyage de la base"))
            {
                foreach (InfoTable table in schema)
                {
                    tt.CancelCheck();
                    if (table.TypeTable != TypeTable.TABLE)
                        continue;
                    doing.SetProgress("{0}", table.Table);
                    new SQLDirectReader(sqlConnection, "VACUUM ANALYZE \"" + table.Table.Replace("\"", "\"\"") + "\"").Execute(tt);
                }
            }
        }
    }
}
