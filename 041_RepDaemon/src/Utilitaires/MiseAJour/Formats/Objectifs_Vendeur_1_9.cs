/*
 * Runs the script V1.V1_9.objectifs_vendeur.sql for table objectifs_vendeur. Progress is raised
 * once, after the script returns.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Objectifs_Vendeur_1_9 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 6;
            base.ExecuteSQLScript(ConversionTraitment, "V1.V1_9.objectifs_vendeur.sql", false);
            Progress.Done++;
        }

        protected override string Table =>
            "objectifs_vendeur";

        protected override decimal Version =>
            1.09000M;
    }
}
