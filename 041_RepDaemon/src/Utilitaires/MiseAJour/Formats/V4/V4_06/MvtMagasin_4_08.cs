/*
 * Adds a mandatory t_dateoriginale date column to mvtmagasin, seeded from datevaleur, and then
 * runs the V4.V4_08.MvtMagasin_4_08.sql script, all with a transaction requested.
 */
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
    /// Mise à jour des mouvements en magasin pour inventaires.
    /// </summary>
    public class MvtMagasin_4_08 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "mvtmagasin";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 4.0802M;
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

            // Skipped when the current version is exactly 4.0800; for any other current version
            // the column is added and the script runs.
            if (CurrentVersion != 4.0800M)
            {
                // The column is added nullable, filled, and only then made NOT NULL, because
                // PostgreSQL refuses NOT NULL while existing rows still hold nulls; any row with a
                // null datevaleur would still make the third statement fail.
                SQLExecute("ALTER TABLE mvtmagasin ADD COLUMN t_dateoriginale date;");
                SQLExecute("UPDATE mvtmagasin SET t_dateoriginale = datevaleur");
                SQLExecute("ALTER TABLE mvtmagasin ALTER COLUMN t_dateoriginale SET NOT NULL;");
                ExecuteSQLScript(ConversionTraitment, "V4.V4_08.MvtMagasin_4_08.sql");
            }

            Progress.Done++;
        }

    }
}
