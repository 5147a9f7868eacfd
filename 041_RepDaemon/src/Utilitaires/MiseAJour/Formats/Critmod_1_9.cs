/*
 * Adds four bigint counters to critmod: articles in stock, on order, in alert, and with a minimum
 * stock. Each is NOT NULL with default 0, so existing rows start at zero. Article_1_9 then fills
 * them from article.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Critmod_1_9 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 4;
            base.SQLExecuteNoError("ALTER TABLE critmod ADD COLUMN n_artenstock bigint not null default 0;;");
            base.SQLExecuteNoError("ALTER TABLE critmod ADD COLUMN n_artencde bigint not null default 0;;");
            base.SQLExecuteNoError("ALTER TABLE critmod ADD COLUMN n_artenalerte bigint not null default 0;;");
            base.SQLExecuteNoError("ALTER TABLE critmod ADD COLUMN n_artavecstockmin bigint not null default 0;;");
            Progress.Done++;
        }

        protected override string Table =>
            "critmod";

        protected override decimal Version =>
            1.09002M;
    }
}
