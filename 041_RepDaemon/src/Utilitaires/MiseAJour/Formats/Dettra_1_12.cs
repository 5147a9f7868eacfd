/*
 * Rebuilds the foreign key from dettra.no_articlec to article after deleting the dettra rows whose
 * article no longer exists.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Dettra_1_12 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            base.SQLExecuteNoError("ALTER TABLE dettra DROP CONSTRAINT dettra_no_articlec_fkey;");
            // With the constraint gone, the LEFT JOIN finds rows that have no matching article.
            // Deleting them first lets the re-added key validate instead of failing on orphans.
            base.SQLExecute("DELETE FROM dettra WHERE no_dettra IN(select d.no_dettra FROM dettra AS d LEFT JOIN article AS a ON(a.no_article = d.no_articlec) WHERE no_article is null)");
            // ON UPDATE CASCADE follows changes to an article's key, and ON DELETE RESTRICT blocks
            // deleting an article that is still used here.
            base.SQLExecute("ALTER TABLE dettra ADD CONSTRAINT dettra_no_articlec_fkey FOREIGN KEY (no_articlec) REFERENCES article (no_article) MATCH SIMPLE ON UPDATE CASCADE ON DELETE RESTRICT;");
            Progress.Done++;
        }

        protected override string Table =>
            "dettra";

        protected override decimal Version =>
            1.12002M;
    }
}
