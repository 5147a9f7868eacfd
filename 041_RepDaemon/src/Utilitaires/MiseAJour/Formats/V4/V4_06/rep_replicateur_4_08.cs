/*
 * Adds the synchro_a_faire timestamp column to rep_replicateur at version 4.0800 in one statement
 * and one progress step.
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
    /// Mise à jour de rep_replicateur.
    /// </summary>
    public class rep_replicateur_4_08 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "rep_replicateur";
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
        /// Conversion des tables.
        /// </summary>
        /// <param name="ConversionTraitment"></param>
        /// <param name="Progress"></param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            
            // The column has no default and no NOT NULL, so existing rows get NULL; it is stored
            // without time zone, so values are kept as given, with no zone conversion.
            SQLExecute("ALTER TABLE rep_replicateur ADD COLUMN synchro_a_faire TIMESTAMP WITHOUT TIME ZONE");

            Progress.Done++;
        }


    }
}
