/*
 * At version 2.0501, empties both priofournisseur and priomagasin, then puts a unique btree index
 * on each table's (no_profil, no_fournisseur) or (no_profil, no_magasin) pair.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_5
{
    public class priofournisseur_2_5 : ConversionTable
    {
        protected override string Table => "priofournisseur";
        protected override decimal Version => 2.0501M;

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Both tables are emptied first because PostgreSQL refuses to build a unique index
            // while duplicate pairs exist. On empty tables the index creation cannot hit that
            // case.
            SQLExecute("DELETE FROM priofournisseur");
            SQLExecute("DELETE FROM priomagasin");
            SQLExecute("create unique index k_profil_magasin on priomagasin using btree (no_profil,no_magasin);");
            SQLExecute("create unique index k_profil_fournisseur on priofournisseur using btree (no_profil,no_fournisseur);");
            Progress.Done += 1;
        }
    }
}
