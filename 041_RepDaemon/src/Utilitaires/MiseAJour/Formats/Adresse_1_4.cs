/*
 * Normalises address and member text: each listed column of adresses and membre is lowercased and
 * stripped of leading and trailing spaces, counted as one progress step against the adresses
 * table.
 */
namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    using System;

    internal class Adresse_1_4 : ConversionTable
    {
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Neither UPDATE has a WHERE, so every row changes; NULL values stay NULL, and '
            // Paris ' becomes 'paris'.
            base.SQLExecuteNoError("UPDATE adresses SET ville = trim(both ' ' from lower(ville)), code_postal = trim(both ' ' from lower(code_postal)), adresse1 = trim(both ' ' from lower(adresse1)), adresse2 = trim(both ' ' from lower(adresse2)), adresse3 = trim(both ' ' from lower(adresse3));");
            base.SQLExecuteNoError("UPDATE membre SET prenom = trim(both ' ' from lower(prenom)), ident = trim(both ' ' from lower(ident));");
            Progress.Done++;
        }

        protected override string Table =>
            "adresses";

        protected override decimal Version =>
            1.04004M;
    }
}
