/*
 * Gives marque a link to fournisseur for version 2.04: a bigint no_fournisseur column with no
 * default, followed by a foreign key. DoTransaction is overridden to return true.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Marque_2_04 : ConversionTable
    {
        protected override string Table { get { return "marque"; } }
        protected override decimal Version { get { return 2.04M; } }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            SQLCreateColumn("marque", "no_fournisseur", "bigint", null, false, true);
            // ON DELETE SET NULL means that deleting a fournisseur clears the link on its marques
            // instead of deleting them; the column must exist first.
            SQLExecuteNoError("alter table marque add constraint marque_no_fournisseur_fkey foreign key (no_fournisseur) references fournisseur (no_fournisseur) on update cascade on delete set null");

            Progress.Done++;
        }
    }
}
