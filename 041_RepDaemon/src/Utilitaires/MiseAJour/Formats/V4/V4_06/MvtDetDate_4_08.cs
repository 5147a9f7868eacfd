/*
 * Conversion step for mvtdetdate at version 4.0800 that runs the V4.V4_08.MvtDetDate_4_08.sql
 * script and records one progress step; DoTransaction is not overridden, so the base class's
 * transaction behaviour applies.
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
    /// Mise à jour des détails datés pour inventaires.
    /// </summary>
    public class MvtDetDate_4_08 : ConversionTable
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
            
            // Every change of this step is in the script; the class only runs it and reports
            // progress.
            ExecuteSQLScript(ConversionTraitment, "V4.V4_08.MvtDetDate_4_08.sql");
            
            Progress.Done++;
        }


    }
}
