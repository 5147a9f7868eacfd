/*
 * Data step at version 6.0304 that adds a sens column to facture. When the context reports IsTLR,
 * it also normalises negative VAT rates and sets the sign of each invoice. A negative-rate
 * tvafacture row is either turned positive or merged into the positive-rate row of the same
 * invoice. Invoices are then split by the sign of their summed movement amounts. All resulting
 * instructions go to the replicator in one call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepCommon;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class Facture_6_03 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "facture";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 6.0304M;
            }
        }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {

        }

        /// <summary>
        /// Per-rate totals used by CaclulTvaFacuture. code_tva comes from the first line at a rate,
        /// and the amounts are summed.
        /// </summary>
        class _tva
        {
            public decimal taxe1;
            public int code_tva;
            public decimal pvtht;
            public decimal pvtttc;
            public decimal tva;
            public decimal remisettc;
            public decimal remiseht;
            public decimal remiseartttc;
            public decimal remiseartht;
        }

        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progresion</param>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            var ctx = GetContexteMetier(ConversionTraitment);
            // sens is added before the IsTLR test, so it is created whatever IsTLR says, with 1 as
            // its default.
            SQLCreateColumn("facture", "sens", "integer", "1", true, true);
            if (ctx.IsTLR)
            {
                Instructions ins = new Instructions();

                // Reads every tvafacture row with a negative taxe1. Column 12 holds the id of the
                // same invoice's row at the opposite, positive rate, or NULL when there is none.
                // Fields are read by position, from 0 to 12.
                ctx.SQLReader("SELECT no_tvafacture, taxe1, no_facture, pvtht, pvtttc, ecotaxeht, ecotaxettc, tva, remisettc, remiseht, remiseartttc, remiseartht, (SELECT no_tvafacture FROM tvafacture as t where t.taxe1 = -tt.taxe1 and t.no_facture = tt.no_facture) FROM tvafacture as tt where tt.taxe1 < 0", (data =>
                {
                    decimal taxe1 = data.DataReader.GetDecimal(1);
                    var no_facture = data.DataReader.GetInt64(2);
                    long? no_tvafacturea = null;
                    // IsDBNull is checked first because GetInt64 cannot read a NULL value.
                    if (!data.DataReader.IsDBNull(12))
                        no_tvafacturea = data.DataReader.GetInt64(12);
                    // Without a positive twin, the row is kept and only the sign of its rate
                    // changes. For example, -20 becomes 20.
                    if (!no_tvafacturea.HasValue)
                    {
                        // on met juste à jours la taxe en positive
                        ins.Add(new InsUpdateMagic("tvafacture", new[]{
                            new Field("taxe1", -taxe1)
                        }, data.DataReader.GetInt64(0)));
                    }
                    else
                    {
                        // With a twin, the negative row is queued for deletion. Its nine amounts
                        // are then passed as "+" fields on the positive row, so the invoice keeps
                        // a single row for that rate.
                        ins.Add(new InstructionDelete("tvafacture", data.DataReader.GetInt64(0).ToString()));
                        ins.Add(new InsUpdateMagic("tvafacture", new[]{
                            new UField("pvtht", data.DataReader.GetDecimal(3), "+"),
                            new UField("pvtttc", data.DataReader.GetDecimal(4), "+"),
                            new UField("ecotaxeht", data.DataReader.GetDecimal(5), "+"),
                            new UField("ecotaxettc", data.DataReader.GetDecimal(6), "+"),
                            new UField("tva", data.DataReader.GetDecimal(7), "+"),
                            new UField("remisettc", data.DataReader.GetDecimal(8), "+"),
                            new UField("remiseht", data.DataReader.GetDecimal(9), "+"),
                            new UField("remiseartttc", data.DataReader.GetDecimal(10), "+"),
                            new UField("remiseartht", data.DataReader.GetDecimal(11), "+")
                        }, no_tvafacturea.Value));
                    }
                }));

                // Invoices whose summed sens * t_pvht_mvt is negative get sens 1. For example, one
                // movement with sens -1 and t_pvht_mvt 50 sums to -50, which gives 1.
                var no_factures = ctx.SqlList<string>("SELECT f.no_facture FROM facture as f LEFT JOIN mvtmagasinfacture USING(no_facture) LEFT JOIN mvtmagasin as mm USING(no_mvtmagasin) GROUP BY f.no_facture HAVING sum(mm.sens * t_pvht_mvt) < 0");
                ins.Add(new InstructionUpdateMasse("facture", new[] { new Field("sens", 1) }, no_factures));
                // A positive sum gives sens -1. A sum of exactly 0, or NULL for an invoice with no
                // movement, matches neither query, so that invoice's sens is not changed here.
                no_factures = ctx.SqlList<string>("SELECT f.no_facture FROM facture as f LEFT JOIN mvtmagasinfacture USING(no_facture) LEFT JOIN mvtmagasin as mm USING(no_mvtmagasin) GROUP BY f.no_facture HAVING sum(mm.sens * t_pvht_mvt) > 0");
                ins.Add(new InstructionUpdateMasse("facture", new[] { new Field("sens", -1) }, no_factures));
                // The tvafacture instructions and both mass updates of facture go out together in
                // this single call, with medium priority.
                ctx.SendToReplicateur(200, ins, RepPriorities.Medium, JobTypes.Replicator);
            }
        }
        // ne prends pas la facture
        private void CaclulTvaFacuture(ContexteMetier ctx, string query, Dictionary<decimal, _tva> dictvafacuture, ref int cpt)
        {
            // Folds each query row into the dictionary by rate, reading columns by position: rate,
            // code, TTC, HT, tax, then four discounts. The first row at a rate sets taxe1 and
            // code_tva, and every row adds its amounts. cpt grows by the number of rows read.
            int _cpt = 0;
            ctx.SQLReader(query, (data =>
            {
                _cpt++;
                int i = 0;
                decimal taxe1 = data.DataReader.GetDecimal(i++);
                int code_tva = data.DataReader.GetInt32(i++);
                decimal pvtttc = data.DataReader.GetDecimal(i++);
                decimal pvtht = data.DataReader.GetDecimal(i++);
                decimal tva = data.DataReader.GetDecimal(i++);
                decimal remisettc = data.DataReader.GetDecimal(i++);
                decimal remiseht = data.DataReader.GetDecimal(i++);
                decimal remiseartttc = data.DataReader.GetDecimal(i++);
                decimal remiseartht = data.DataReader.GetDecimal(i++);
                // For example, two rows at rate 5.5 with HT 10 and 4 leave one entry with pvtht
                // 14.
                if (!dictvafacuture.ContainsKey(taxe1))
                {
                    dictvafacuture.Add(taxe1, new _tva());
                    dictvafacuture[taxe1].taxe1 = taxe1;
                    dictvafacuture[taxe1].code_tva = code_tva;
                }
                dictvafacuture[taxe1].pvtht += pvtht;
                dictvafacuture[taxe1].pvtttc += pvtttc;
                dictvafacuture[taxe1].tva += tva;
                dictvafacuture[taxe1].remisettc += remisettc;
                dictvafacuture[taxe1].remiseht += remiseht;
                dictvafacuture[taxe1].remiseartttc += remiseartttc;
                dictvafacuture[taxe1].remiseartht += remiseartht;
            }));
            cpt += _cpt;
        }
    }
}
