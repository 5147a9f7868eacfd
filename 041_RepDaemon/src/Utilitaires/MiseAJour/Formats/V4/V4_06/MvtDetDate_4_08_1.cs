using System;
using TemplateObjet;
using RepGestionBase;
using RepCommon;
using RepCommon.Constantes;
using RepGestionSQL;
using RepGestionBase.Replication;
using IOLicence;


namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_06
{
    /// <summary>
    /// Mise à jour des détails datés pour inventaires.
    /// </summary>
    public class MvtDetDate_4_08_1 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "mvtdetdate";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 4.0810M;
            }
        }

        /// <summary>
        /// Utilisation d'une transaction.
        /// </summary>
        /// <returns>true si utilisation d'une transaction.</returns>
        protected override bool DoTransaction()
        {
            return true;
        }

        /// <summary>
        /// Conversion des tables.
        /// </summary>
        /// <param name="ConversionTraitment"></param>
        /// <param name="Progress"></param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The two integer columns are added with default 0 before the script, which may rely
            // on them.
            SQLCreateColumn("mvtdetdate", "qt_mvtcde", "integer", "0", true, false);
            SQLCreateColumn("mvtdetdate", "qt_a", "integer", "0", true, false);

            ExecuteSQLScript(ConversionTraitment, "V4.V4_08.MvtDetDate_4_08_1.sql");

            // Mise à jour des dernières quantités anciennes avec les premières quantités anciennes.
            SQLExecute("UPDATE mvtdetdate  \r\n" +
                              "SET qt_a = (SELECT qt_a FROM mvtdet AS d WHERE d.no_mvtdet = mvtdetdate.no_mvtdet) \r\n" +
                              "WHERE no_mvtdetdate = \r\n" +
                              "(SELECT dd.no_mvtdetdate FROM mvtdetdate AS dd WHERE dd.no_mvtdet = mvtdetdate.no_mvtdet ORDER BY dd.datevaleur desc LIMIT 1);");

            // Copies qt_mvt into qt_mvtcde on every row, overwriting the default 0 set above.
            SQLExecute("UPDATE mvtdetdate  \r\n" +
                              "SET qt_mvtcde = qt_mvt;");
            
            Progress.Done++;
        }


    }
}
