/*
 * Extends tmpmodele with the keys no_collection, no_modele and no_marque and the text column
 * erreur. It gives each key a cascading foreign key and an index, and also indexes
 * no_classification and no_fournisseur. It then recreates the tablepreparecritmod to tableprepare
 * foreign key with ON DELETE CASCADE. Each column is added before the constraint and index that
 * name it.
 */
using System;
using System.Data.Common;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class tmpmodele_13_02 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "tmpmodele";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.02104m;
            }
        }


        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }


        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // ADD COLUMN has no IF NOT EXISTS, so a second run errors here. Like its neighbours it
            // is sent through SQLExecuteNoError.
            SQLExecuteNoError("ALTER TABLE tmpmodele ADD COLUMN no_collection bigint;");

            // With ON DELETE CASCADE, deleting a collection also deletes the tmpmodele rows that
            // point to it.
            SQLExecuteNoError(@"ALTER TABLE IF EXISTS tmpmodele
                                    ADD CONSTRAINT tmpmodele_no_collection_fkey FOREIGN KEY (no_collection)
                                    REFERENCES collection (no_collection) MATCH SIMPLE
                                    ON UPDATE CASCADE
                                    ON DELETE CASCADE;");

            SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_collection_tmpmodele_tmpmodele
                                    ON tmpmodele USING btree
                                    (no_collection ASC NULLS LAST)");


            // This index assumes a no_classification column already exists on tmpmodele. No step
            // here adds it.
            SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_classification_tmpmodele_tmpmodele
                                    ON tmpmodele USING btree
                                    (no_classification ASC NULLS LAST)");


            SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_fournisseur_tmpmodele_tmpmodele
                                    ON tmpmodele USING btree
                                    (no_fournisseur ASC NULLS LAST)");


          // erreur is text, which is one of the columns later passed to retournEtat.
          SQLExecuteNoError("ALTER TABLE tmpmodele ADD COLUMN erreur text;");

          SQLExecuteNoError("ALTER TABLE tmpmodele ADD COLUMN no_modele bigint;");

          SQLExecuteNoError(@"ALTER TABLE IF EXISTS tmpmodele
                                    ADD CONSTRAINT tmpmodele_no_modele_fkey FOREIGN KEY (no_modele)
                                    REFERENCES modele (no_modele) MATCH SIMPLE
                                    ON UPDATE CASCADE
                                    ON DELETE CASCADE;");

          SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_modele_tmpmodele_tmpmodele
                                    ON tmpmodele USING btree
                                    (no_modele ASC NULLS LAST)");

          // The constraint is dropped first so the ADD below can redefine it with CASCADE rules,
          // whatever rules it had before.
          SQLExecute(@"ALTER TABLE IF EXISTS public.tablepreparecritmod DROP CONSTRAINT IF EXISTS tablepreparecritmod_no_tableprepare_fkey");

          // After this, deleting a tableprepare row also deletes its tablepreparecritmod rows.
          SQLExecute(@"ALTER TABLE IF EXISTS public.tablepreparecritmod 
                                    ADD CONSTRAINT tablepreparecritmod_no_tableprepare_fkey FOREIGN KEY(no_tableprepare)
                                    REFERENCES public.tableprepare(no_tableprepare) MATCH SIMPLE
                                    ON UPDATE CASCADE
                                    ON DELETE CASCADE");
          #region marque
          // no_marque gets the same pattern as the other keys: nullable column, cascading foreign
          // key to marque, then a btree index.
          SQLExecuteNoError("ALTER TABLE tmpmodele ADD COLUMN no_marque bigint;");


          SQLExecuteNoError(@"ALTER TABLE IF EXISTS tmpmodele
                                    ADD CONSTRAINT tmpmodele_no_marque_fkey FOREIGN KEY (no_marque)
                                    REFERENCES marque (no_marque) MATCH SIMPLE
                                    ON UPDATE CASCADE
                                    ON DELETE CASCADE;");

          SQLExecuteNoError(@"CREATE INDEX IF NOT EXISTS ix_marque_tmpmodele_tmpmodele
                                    ON tmpmodele USING btree
                                    (no_marque ASC NULLS LAST)");
            #endregion
        }
    }
}
