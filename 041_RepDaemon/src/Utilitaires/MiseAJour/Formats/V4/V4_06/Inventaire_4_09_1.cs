/*
 * Conversion step declared for mvtdetdate at version 4.0812 that runs the
 * V4.V4_09.Inventaire_4_09_1.sql script in one progress step and asks for a transaction. Its
 * clean-up works on a different table: it drops the pnewinvarticle trigger on invnewarticle.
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
    /// Mise à jour de invmagasin.
    /// </summary>
    public class Inventaire_4_09_1 : ConversionTable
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
                return 4.0812M;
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
        /// Goes through SQLExecuteCleanUp with the clean-up progress object, not through the plain
        /// SQLExecute used by conversions.
        /// </summary>
        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER pnewinvarticle ON invnewarticle;");
        }

        /// <summary>
        /// Conversion des tables.
        /// </summary>
        /// <param name="ConversionTraitment"></param>
        /// <param name="Progress"></param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            
            // The script holds all of this step's changes.
            ExecuteSQLScript(ConversionTraitment, "V4.V4_09.Inventaire_4_09_1.sql");
            
            Progress.Done++;
        }


    }
}
