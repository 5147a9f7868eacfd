/*
 * Schema step for invmagasin at version 4.0900 that runs the SQL script
 * V4.V4_09.InvMagasin_4_09.sql and records one progress step; DoTransaction is not overridden, so
 * the base class decides whether the script runs in a transaction.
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
    /// Mise à jour de InvMagasin.
    /// </summary>
    public class InvMagasin_4_09 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "invmagasin";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 4.0900M;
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
            
            // All schema changes for this step live in the script, none in this class.
            ExecuteSQLScript(ConversionTraitment, "V4.V4_09.InvMagasin_4_09.sql");
            
            Progress.Done++;
        }


    }
}
