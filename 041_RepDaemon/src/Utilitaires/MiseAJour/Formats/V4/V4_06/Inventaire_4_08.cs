/*
 * Converts the invent table at version 4.0800 and asks for a transaction. It runs the
 * V4.V4_08.Inventaire_4_08.sql script, then adds a boolean oldformat column created with a default
 * of false, and then switches that default to true.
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
    /// Mise à jours des inventaires.
    /// </summary>
    public class Inventaire_4_08 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "invent";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 4.0800M;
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
            
            // The script runs before the column is created, so it cannot rely on oldformat.
            ExecuteSQLScript(ConversionTraitment, "V4.V4_08.Inventaire_4_08.sql");
            SQLCreateColumn("invent", "oldformat", "boolean", "false", true, false);
            // Changes only the default for rows inserted from now on; values already stored in
            // oldformat are not rewritten.
            SQLExecute("ALTER TABLE invent ALTER COLUMN oldformat SET DEFAULT true");

            Progress.Done++;
        }

    }
}
