/*
 * Rebuilds how lot prices and lot components link to lots. Every base gets new bigint key columns,
 * a SQL script, a ranked numbering of lotplanmagasin and a primary key on it. When the context
 * reports IsTLR, three instruction batches then go to the replicator in order. The first recreates
 * every lotplanmagasin row. The second rewrites lotprix, lotcomposant, lottaille and
 * lotcomposanttaille from one ordered query. The third drops the old columns and adds NOT NULL
 * rules and foreign keys. The second batch depends on the query's sort order and on state carried
 * from row to row.
 */
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class lot_7_04 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "lot"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.04M; }
        }

        /// *********************************************
        protected override bool DoTransaction()
        {
            return false;
        }

        /// *********************************************
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        /// *********************************************
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // These five columns must exist before the script, the numbering below and the query
            // that reads lm.no_lotplanmagasin; the last batch later makes three of them NOT NULL.
            this.SQLCreateColumn("lotprix", "no_lotplanmagasin", "bigint", null, false, true);
            this.SQLCreateColumn("lotprix", "no_magasin", "bigint", null, false, true);
            this.SQLCreateColumn("lotprix", "no_lottaille", "bigint", null, false, true);
            this.SQLCreateColumn("lotplanmagasin", "no_lotplanmagasin", "bigint", null, false, true);
            this.SQLCreateColumn("lotcomposant", "no_lot", "bigint", null, false, true);

            // Runs after the columns are created and before lotplanmagasin is numbered.
            this.ExecuteSQLScript(ConversionTraitment, "V7.V7_04.Lot_7_04.sql");

            // rank() over (no_lotplan, no_magasin) numbers every row in that order, and the
            // correlated subquery copies each row's rank into its own no_lotplanmagasin. For
            // example, the pairs (1,3), (1,7) and (2,3) get 1, 2 and 3. Equal pairs would share a
            // rank.
            this.SQLExecuteNoError("UPDATE lotplanmagasin SET no_lotplanmagasin = (SELECT r FROM (SELECT rank()  OVER (order by no_lotplan, no_magasin) as r , no_lotplan, no_magasin FROM lotplanmagasin) as lp WHERE lp.no_lotplan = lotplanmagasin.no_lotplan and lp.no_magasin = lotplanmagasin.no_magasin)");
            // The primary key needs every row to hold a distinct number from the UPDATE just
            // above.
            this.SQLExecuteNoError("ALTER TABLE lotplanmagasin ADD PRIMARY KEY(no_lotplanmagasin)");


            var ctx = GetContexteMetier(ConversionTraitment);

            // Everything below runs only when the context reports IsTLR; otherwise the conversion
            // ends after the local schema changes above.
            if (ctx.IsTLR)
            {
                // Reloads the pool's schema after the column and key changes above, before any
                // replicated instruction touches these tables.
                this._RepDaemon.SqlPool.ReloadSchema(_SqlConnection);
                Instructions ins;

                ins = new Instructions();
                // Each lotplanmagasin pair is queued as a delete followed by an InsInsertMagic
                // insert of the same pair, so the row is recreated through the replicator. This
                // batch is sent before the lot query runs.
                ctx.SQLReader("SELECT no_lotplan, no_magasin FROM lotplanmagasin", data =>
                    {
                        ins.Add(new InstructionDeleteWithCondition("lotplanmagasin", "no_lotplan = {0} and no_magasin = {1}", new Field("no_lotplan", data.DataReader.GetInt64(0)), new Field("no_magasin", data.DataReader.GetInt64(1))));
                        ins.Add(new InsInsertMagic("lotplanmagasin", new Field("no_lotplan", data.DataReader.GetInt64(0)), new Field("no_magasin", data.DataReader.GetInt64(1))));
                    });
                ctx.SendToReplicateur(100, ins, RepPriorities.None, JobTypes.IU, null);

                // State carried between rows of the ordered query: the last lot, critmod and
                // article size seen, the lotcomposant kept for the current (lot, critmod) group,
                // and the lottaille created for the current size.
                Int64 no_lot = 0;
                Int64 no_critmod = 0;
                Int64 no_lotcomposant = 0;
                Int64 no_libtaille = 0;
                MagicField no_lottaille = null;

                // Holds the keys "no_lotcomposant-lctaille" already queued as lotcomposanttaille
                // inserts, so each pair is inserted only once.
                HashSet<String> hTaille = new HashSet<String>();

                ins = new Instructions();
                // The ORDER BY groups rows by lot, then critmod, then article size, and the change
                // tests below rely on that order. The join to lotplanmagasin matches the lot's
                // plan with the article's store.
                ctx.SQLReader(@"SELECT no_lotprix,  lm.no_lotplanmagasin,  l.no_lot, lc.no_lotcomposant, lc.no_critmod, lc.no_libtaille as lctaille, a.no_libtaille as ataille, a.no_magasin
                                    FROM lot as l
                                    LEFT JOIN lotprix USING(no_lot)
									LEFT JOIN lotcomposant as lc USING(no_lotprix) 
                                    LEFT JOIN article as a USING(no_article)
                                    LEFT JOIN lotplanmagasin as lm ON(l.no_lotplan = lm.no_lotplan and lm.no_magasin = a.no_magasin)
                                    order by l.no_lot, lc.no_critmod, a.no_libtaille, lc.no_libtaille", data =>
                                    {
                                        // A lotprix row whose plan has no lotplanmagasin for the
                                        // article's store is deleted, and nothing else is done for
                                        // that row.
                                        if (data.DataReader.IsDBNull(data.DataReader.GetOrdinal("no_lotplanmagasin")))
                                            ins.Add(new InstructionDelete("lotprix", data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_lotprix")).ToString()));
                                        else
                                        {
                                            // The first row of each (no_lot, no_critmod) group
                                            // keeps its lotcomposant and sets its no_lot. Later
                                            // rows of the same group delete their own
                                            // lotcomposant, so one remains per group. For example,
                                            // rows (5, 2, c10) and (5, 2, c11) keep c10 and delete
                                            // c11.
                                            if (no_lot != data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_lot")) || no_critmod != data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_critmod")))
                                            {
                                                // On a new lot the size memory resets to 0, so the
                                                // lot's first size gets its own lottaille even when
                                                // it equals the previous lot's last size.
                                                if (no_lot != data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_lot")))
                                                    no_libtaille = 0;
                                                no_lot = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_lot"));
                                                no_critmod = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_critmod"));
                                                no_lotcomposant = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_lotcomposant"));
                                                ins.Add(new InsUpdateMagic("lotcomposant", new Field[] { new Field("no_lot", no_lot) }, no_lotcomposant));
                                            }
                                            else
                                                ins.Add(new InstructionDelete("lotcomposant", data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_lotcomposant")).ToString()));
                                            
                                            // A new lottaille is queued each time the article size
                                            // changes within the ordered rows, and its id is a
                                            // MagicField that later instructions in the batch
                                            // reuse. For example, sizes 10, 10, 12 for lot 5 give
                                            // two lottaille rows.
                                            if (no_libtaille != data.DataReader.GetInt64(data.DataReader.GetOrdinal("ataille")))
                                            {
                                                no_libtaille = data.DataReader.GetInt64(data.DataReader.GetOrdinal("ataille"));
                                                no_lottaille = new MagicField("no_lottaille");
                                                ins.Add(new InsInsertMagic("lottaille", 
                                                    new Field("no_lot", no_lot), new Field("no_libtaille", data.DataReader.GetInt64(data.DataReader.GetOrdinal("ataille"))), no_lottaille));
                                            }

                                            // The key uses the kept no_lotcomposant, not the row's
                                            // own one, so the sizes of deleted duplicates are
                                            // attached to the surviving lotcomposant.
                                            String key = String.Format("{0}-{1}", no_lotcomposant, data.DataReader.GetInt64(data.DataReader.GetOrdinal("lctaille")));
                                            if (!hTaille.Contains(key))
                                            {
                                                hTaille.Add(key);
                                                // The insert also carries the current no_lottaille
                                                // magic field, which ties it to the lottaille of the
                                                // current article size.
                                                ins.Add(new InsInsertMagic("lotcomposanttaille", 
                                                    new Field("no_lotcomposant", no_lotcomposant), new Field("no_libtaille", data.DataReader.GetInt64(data.DataReader.GetOrdinal("lctaille"))), no_lottaille));
                                            }

                                            // Column 0 is no_lotprix. The update points that
                                            // lotprix row at its lotplanmagasin, the current
                                            // lottaille and the article's store.
                                            ins.Add(new InsUpdateMagic("lotprix", 
                                                new Field[] { new Field("no_lotplanmagasin", data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_lotplanmagasin"))), no_lottaille, new Field("no_magasin", data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_magasin"))) },
                                                data.DataReader.GetInt64(0)));
                                        }
                                    });
                // The data batch is sent before the schema batch, so rows are rewritten while the
                // old columns it reads still exist.
                ctx.SendToReplicateur(100, ins, RepPriorities.None, JobTypes.IU, null);

                // Final batch: it drops the old link columns read by the query above, makes the
                // new ones NOT NULL and adds cascading foreign keys. SET NOT NULL fails if any
                // remaining row still holds NULL in those columns.
                ins = new Instructions();
                ins.Add(new InstSQL("ALTER TABLE lotprix DROP COLUMN no_lot CASCADE;"));
                ins.Add(new InstSQL("ALTER TABLE lotcomposant DROP COLUMN no_lotprix CASCADE;"));
                ins.Add(new InstSQL("ALTER TABLE lotcomposant DROP COLUMN no_libtaille CASCADE;"));
                ins.Add(new InstSQL("ALTER TABLE lotprix ALTER COLUMN no_lotplanmagasin SET NOT NULL;"));
                ins.Add(new InstSQL("ALTER TABLE lotprix ALTER COLUMN no_lottaille SET NOT NULL;"));
                ins.Add(new InstSQL("ALTER TABLE lotcomposant ALTER COLUMN no_lot SET NOT NULL;"));
                ins.Add(new InstSQL(@"ALTER TABLE lotprix ADD CONSTRAINT lotprix_no_lotplanmagasin_fkey FOREIGN KEY(no_lotplanmagasin)
                        REFERENCES lotplanmagasin(no_lotplanmagasin) MATCH SIMPLE
                        ON UPDATE CASCADE ON DELETE CASCADE;"));
                ins.Add(new InstSQL(@"ALTER TABLE lotprix ADD CONSTRAINT lotprix_no_magasin_fkey FOREIGN KEY(no_magasin)
                        REFERENCES magasin(no_magasin) MATCH SIMPLE
                        ON UPDATE CASCADE ON DELETE CASCADE;"));
                ins.Add(new InstSQL(@"ALTER TABLE lotprix ADD CONSTRAINT lotprix_no_lottaille_fkey FOREIGN KEY(no_lottaille)
                        REFERENCES lottaille(no_lottaille) MATCH SIMPLE
                        ON UPDATE CASCADE ON DELETE CASCADE;"));
                ins.Add(new InstSQL(@"ALTER TABLE lotcomposant ADD CONSTRAINT lotcomposant_no_lot_fkey FOREIGN KEY(no_lot)
                        REFERENCES lot(no_lot) MATCH SIMPLE
                        ON UPDATE CASCADE ON DELETE CASCADE;"));
                ctx.SendToReplicateur(100, ins, RepPriorities.None, JobTypes.IU, null);
            }
        }
    }
}
