/*
 * Adds the boolean column pampok to article as a single conversion step.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Article_1_1 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.SQLExecuteNoError("ALTER TABLE article ADD COLUMN pampok boolean DEFAULT true not null;");
            // The column default is true, so this sets every existing row to false, while rows
            // inserted afterwards still get true.
            base.SQLExecuteNoError("UPDATE article set pampok = 'false'");
            Progress.Done++;
        }

        protected override string Table =>
            "article";

        protected override decimal Version =>
            1.10002M;
    }
}
