/*
 * Converts ref_rfs_modele for version 5.09 by running the script V5.V5_09.Ref_RFS_Modele_5_9.sql
 * in a transaction, counting one progress unit, with an empty cleanup.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Ref_RFS_Modele_5_09 : ConversionTable
    {
        override protected string Table => "ref_rfs_modele";
        protected override decimal Version => 5.09000M;
        protected override bool DoTransaction() => true;

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }
        override protected void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V5.V5_09.Ref_RFS_Modele_5_9.sql");
        }
    }
}
