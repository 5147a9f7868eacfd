/*
 * Runs the embedded script V3.Pegase.rep_replicateur_3_50.sql as a single progress step, at the
 * same version number, 3.5001, as GroupeProfils_3_50.
 */
using RepDaemon;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class rep_replicateur_3_50:ConversionTable
    {

        protected override string Table => "rep_replicateur";

        protected override decimal Version => (decimal)3.5001;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V3.Pegase.rep_replicateur_3_50.sql");
            Progress.Done++;
        }
    }
}
