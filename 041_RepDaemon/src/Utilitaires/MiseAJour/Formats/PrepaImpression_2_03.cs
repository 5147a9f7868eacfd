/*
 * Links prepaimpression to etiquette for version 2.03 by adding a nullable no_etiquette column and
 * its foreign key in one ALTER TABLE statement.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class PrepaImpression_2_03 : ConversionTable
    {
        protected override string Table { get { return "prepaimpression"; } }
        protected override decimal Version { get { return 2.03M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Both actions share one statement, so the column exists when the constraint is added;
            // deleting an etiquette sets the link back to NULL.
            SQLExecuteNoError("ALTER TABLE prepaimpression ADD COLUMN no_etiquette bigint null default null, ADD CONSTRAINT prepaimpression_fk_etiquette FOREIGN KEY (no_etiquette) REFERENCES etiquette(no_etiquette) MATCH SIMPLE ON UPDATE CASCADE ON DELETE SET NULL ");
 
            Progress.Done++;
        }
    }
}
