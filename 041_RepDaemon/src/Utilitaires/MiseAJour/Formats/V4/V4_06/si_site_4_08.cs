/*
 * Conversion step for si_site at version 4.0800 that runs the V4.V4_08.si_site_4_08.sql script and
 * counts a single progress step.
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
    /// Mise à jour de si_site.
    /// </summary>
    public class si_site_4_08 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "si_site";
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
            
            // All changes of this step are in the script; no transaction preference is set here,
            // so the base class default applies.
            ExecuteSQLScript(ConversionTraitment, "V4.V4_08.si_site_4_08.sql");
            
            Progress.Done++;
        }


    }
}
