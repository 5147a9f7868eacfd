/*
 * Upgrades tmpmodele to version 13.0301. It runs script V13.V13_03.tmpmodele_13_03.sql, adds
 * boolean column iscde with default false, then sets iscde to false wherever it is still NULL.
 * CleanUp drops table tmpmodelecde if it exists.
 */
using System;
using System.Data.SqlClient;
using RepGestionSQL;
using RepCommon.Constantes;
namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class tmpmodele_13_03 : ConversionTable
    {
        protected override string Table
        {
            get { return "tmpmodele"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(13.0301);
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS tmpmodelecde;");
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;

            ExecuteSQLScript(ConversionTraitment, "V13.V13_03.tmpmodele_13_03.sql");

            SQLCreateColumn("tmpmodele", "iscde", "boolean", "false", false, false);

            // Covers rows left NULL however the column came to exist. Once no NULL remains,
            // running this again changes nothing.
            SQLExecute("UPDATE tmpmodele SET iscde = false WHERE iscde IS NULL;");
        }
    }

}
