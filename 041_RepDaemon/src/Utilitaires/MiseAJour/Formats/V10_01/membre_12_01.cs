/*
 * Widens postal-code columns to VARCHAR(12) across twelve tables at version 12.010. None of the
 * statements touch the membre table named by Table. Conversion opens a ContexteReplicateur, runs
 * one ALTER per table and column pair in a fixed order, and disposes the context through using. It
 * is the only step here whose DoTransaction returns true.
 */
using RepGestionBase;
using RepGestionSQL;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class membre_12_01 : ConversionTable
    {
        protected override string Table => "membre";

        protected override decimal Version => 12.010M;


        protected override bool DoTransaction() { return true; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }



        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // If SqlExecute throws, the later ALTERs are not run, and using still disposes the
            // context.
            using (ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment))
            {
                // Only constant names are formatted in: {0}=adresses and {1}=code_postal give
                // ALTER TABLE adresses ALTER COLUMN code_postal TYPE VARCHAR(12).
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "adresses", "code_postal"));
                // Column names vary: the code_postal table uses code_poste, and facture uses
                // ac_code_poste.
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "code_postal", "code_poste"));
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "contactfournisseur", "code_postal"));
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "contactmarque", "code_postal"));
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "facture", "ac_code_poste"));
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "fournisseur", "code_postal"));
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "ligvte", "code_postal"));
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "magasin", "code_postal"));
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "marque", "code_postal"));
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "rev_entite", "code_postal"));
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "societe", "code_postal"));
                ctx.SqlExecute(string.Format("ALTER TABLE {0} ALTER COLUMN {1} TYPE VARCHAR(12)", "vendeur", "code_postal"));
            }
        }
    }
}
