/*
 * Delayed conversion (DoDelayed returns true) of "diff.detmvt" at version 8.00200 that sets t_maj
 * = 2 on every detmvt row, then every detcde row, whose header has maj = 2 but whose own t_maj
 * differs. Each table is worked in batches of up to 100 ids, each batch in its own ctx transaction
 * with user triggers disabled around the update and a one-second pause before commit.
 */
using System;
using System.Collections.Generic;
using TemplateObjet;
using RepGestionBase;
using RepCommon;


namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Detmvt_8_00 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "diff.detmvt";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 8.00200M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }


        public override bool DoDelayed()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The business context supplies both the id queries and the per-batch Transaction,
            // Commit and RollBack calls.
            ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);
            List<long> liste = new List<long>();
            // Each pass picks at most 100 rows and the loop stops only when a query returns none;
            // a pass that fails on selected rows rolls back and raises the error.
            do
            {
                // Updated rows no longer satisfy t_maj <> maj, so each pass selects fresh rows and
                // the loop ends once none remain; e.g. 250 matching rows give passes of 100, 100,
                // 50 and a final empty pass.
                liste = ctx.SqlList<long>("SELECT no_detmvt FROM detmvt LEFT JOIN ligmvt " +
                    "USING(no_ligmvt) LEFT JOIN entmvt USING(no_entmvt) WHERE " +
                    "detmvt.t_maj <> entmvt.maj and entmvt.maj = 2 limit 100"
                    );
                ctx.Transaction();
                try
                {
                    SQLExecute("ALTER TABLE detmvt DISABLE TRIGGER USER");
                    SQLExecute(string.Format("UPDATE detmvt SET t_maj = 2 WHERE no_detmvt IN({0}) ", liste.GenerationIN()));
                    SQLExecute("ALTER TABLE detmvt ENABLE TRIGGER USER");
                    // The one-second pause runs on every batch that reaches it, so the 250-row
                    // example waits at least three seconds for this table.
                    System.Threading.Thread.Sleep(1000);
                    ctx.Commit();
                }
                catch
                {
                    // On an empty pass a failure is rolled back and swallowed, which lets the loop
                    // end normally.
                    ctx.RollBack();
                    if (liste.Count > 0)
                        throw;
                }
            } while (liste.Count > 0);

            // The detcde batches repeat the same steps over detcde, ligcde and entcde, and start
            // only after detmvt has no mismatched rows left.
            liste = new List<long>();
            do
            {
                liste = ctx.SqlList<long>("SELECT no_detcde FROM detcde LEFT JOIN ligcde " +
                    "USING(no_ligcde) LEFT JOIN entcde USING(no_entcde) WHERE " +
                    "detcde.t_maj <> entcde.maj and entcde.maj = 2 limit 100"
                    );
                ctx.Transaction();
                try
                {
                    SQLExecute("ALTER TABLE detcde DISABLE TRIGGER USER");
                    SQLExecute(string.Format("UPDATE detcde SET t_maj = 2 WHERE no_detcde IN({0}) ", liste.GenerationIN()));
                    SQLExecute("ALTER TABLE detcde ENABLE TRIGGER USER");
                    System.Threading.Thread.Sleep(1000);
                    ctx.Commit();
                }
                catch
                {
                    ctx.RollBack();
                    if (liste.Count > 0)
                        throw;
                }
            } while (liste.Count > 0);
        }
    }
}
