/*
 * Delayed data step at version 6.0306 that rebuilds the per-rate VAT rows of invoices from their
 * movement detail lines. It runs only when the context reports IsTLR. It repeatedly selects
 * invoices whose version differs from a fixed marker and sums each invoice's line amounts by rate
 * through CaclulTvaFacuture. It then queues inserts, updates and deletes on tvafacture, plus an
 * update of the invoice totals and marker. The queued instructions are handed to the replicator
 * after each pass instead of being run on the connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepCommon;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class FactureDiff_6_03 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "diff.facture";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 6.0306M;
            }
        }

        /// <summary>
        /// DoDelayed returns true for this step only; every other step in this set returns false or
        /// does not override it.
        /// </summary>
        public override bool DoDelayed()
        {
            return true;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {

        }

        /// <summary>
        /// Running totals for one VAT rate of one invoice. code_tva comes from the first line seen
        /// at that rate, and each amount field is a sum over the lines.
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
            if (ctx.IsTLR)
            {
                Instructions ins = new Instructions();

                // cont is true whenever the last query returned any invoice, which makes the loop
                // query again after sending the instructions.
                bool cont = false;
                do
                {
                    // Selects each invoice once. It must be linked to a movement whose typeent is
                    // not 64 and whose version is not the marker written back below. An invoice
                    // with no movement gets NULL for typeent, so the comparison is not true and
                    // the invoice is not selected.
                    var no_factures = ctx.SqlList<long>($"SELECT distinct f.no_facture FROM facture as f LEFT JOIN mvtmagasinfacture USING(no_facture) LEFT JOIN mvtmagasin as mm USING(no_mvtmagasin) WHERE mm.typeent <> 64  and version <> {433752939111120896L}");
                    cont = no_factures.Count > 0;
                    foreach (var no_facture in no_factures)
                    {
                        // A new dictionary per invoice, keyed by the rate taxe1, so amounts never
                        // mix between invoices.
                        Dictionary<decimal, _tva> dictvafacuture = new Dictionary<decimal, _tva>();
                        int cpt = 0;
                        decimal pvttc, pvht;
                        pvttc = pvht = 0;

                        // Each movement detail line gives its rate, its code and three amounts
                        // scaled by quantity and by -t_sens. The four discount columns are fixed
                        // at 0. For example, t_sens -1, pvttc 10 and qt_mvt 2 give 20, while
                        // t_sens 1 gives -20.
                        CaclulTvaFacuture(ctx, $"SELECT d.t_taxe1, d.t_code_tva, -d.t_sens * d.pvttc * d.qt_mvt, -d.t_sens * d.pvht * d.qt_mvt, -d.t_sens * d.t_tva * d.qt_mvt, 0, 0, 0, 0 FROM mvtmagasinfacture as lf LEFT JOIN mvtlig USING(no_mvtmagasin) LEFT JOIN mvtdet as d USING(no_mvtlig) WHERE lf.no_facture = {no_facture} ", dictvafacuture, ref cpt);
                        List<_tva> tvalist = new List<_tva>();
                        tvalist.AddRange(dictvafacuture.Values);
                        // Sorting rates in ascending order makes code_ligne number them from the
                        // lowest rate upward. For example, 5.5 gets 1 and 20 gets 2.
                        tvalist.Sort((_tva x, _tva y) => x.taxe1.CompareTo(y.taxe1));
                        StringBuilder montantpartaux = new StringBuilder();

                        int cpt2 = 0;
                        // Only rates found in the lines are visited. A tvafacture row at a rate
                        // that no line carries is neither updated nor deleted.
                        foreach (var tva in tvalist)
                        {
                            List<long> no_tva = new List<long>();
                            // Collects the ids of all existing tvafacture rows of this invoice at
                            // this rate. Their count decides between insert and update below.
                            ctx.SQLReader($"SELECT no_tvafacture FROM tvafacture WHERE taxe1 = {RepCommon.StringSQL.FormatSQLDecimal(tva.taxe1)} and no_facture = {no_facture} ", (data =>
                            {
                                no_tva.Add(data.DataReader.GetInt64(0));
                            }));
                            List<Field> vartva = new List<Field>();
                            vartva.Add(new Field("taxe1", tva.taxe1));
                            vartva.Add(new Field("no_facture", no_facture));
                            vartva.Add(new Field("code_tva", tva.code_tva));
                            vartva.Add(new Field("pvtht", tva.pvtht));
                            vartva.Add(new Field("pvtttc", tva.pvtttc));
                            // The two ecotaxe amounts are written as 0 on both inserted and
                            // updated rows.
                            vartva.Add(new Field("ecotaxeht", 0M));
                            vartva.Add(new Field("ecotaxettc", 0M));
                            vartva.Add(new Field("tva", tva.tva));
                            vartva.Add(new Field("remisettc", tva.remisettc));
                            vartva.Add(new Field("remiseht", tva.remiseht));
                            vartva.Add(new Field("remiseartttc", tva.remiseartttc));
                            vartva.Add(new Field("remiseartht", tva.remiseartht));
                            vartva.Add(new Field("code_ligne", ++cpt2));


                            if (no_tva.Count == 0)
                            {
                                // pas de pourcentage tva déjà dans la facture
                                // on le créé
                                ins.Add(new InsInsertMagic("tvafacture", vartva.ToArray()));
                            }
                            else
                            {
                                // il doit y en avoir 1
                                // on passe la premiere au cas ou il y en ait déjà 1
                                ins.Add(new InsUpdateMagic("tvafacture", vartva.ToArray(), no_tva[0]));
                                // Once the first id is removed, each remaining id for the same
                                // rate is queued for deletion, which leaves at most one row per
                                // rate.
                                no_tva.RemoveAt(0);
                                // le roste doit etre surfulu 
                                // requete de suppression
                                foreach (var tvato in no_tva)
                                    ins.Add(new InstructionDelete("tvafacture", tvato.ToString()));
                            }
                            // Invoice totals are sums over all rates. For example, rates carrying
                            // 12 and 8 in TTC give pvtttc 20.
                            pvttc += tva.pvtttc;
                            pvht += tva.pvtht;
                            // Each rate appends its formatted rate and TTC amount, each followed
                            // by a tab. The last tab is trimmed before the value is stored.
                            montantpartaux.AppendFormat("{0}\t{1}\t", RepGestionBase.Signature.FormatNF525DocumentTaxe(tva.taxe1), RepGestionBase.Signature.FormatNF525DocumentDecimal(tva.pvtttc));
                        }
                        List<Field> varfactures = new List<Field>();
                        // maj tva
                        varfactures.Add(new Field("version", 433752939111120896L));
                        varfactures.Add(new Field("pvtht", pvht));
                        varfactures.Add(new Field("pvtttc", pvttc));
                        varfactures.Add(new Field("montantpartaux", montantpartaux.ToString().TrimEnd('\t')));
                        // This update also writes the marker into version, the value the selection
                        // query excludes, so an invoice whose update has been applied no longer
                        // matches that query.
                        ins.Add(new InsUpdateMagic("facture", varfactures.ToArray(), new MagicField("no_facture", no_facture)));
                    }
                    // The instruction list built so far is sent with medium priority to the
                    // replicator job before the loop tests cont.
                    ctx.SendToReplicateur(200, ins, RepPriorities.Medium, JobTypes.Replicator);

                } while (cont);

            }
        }

        /// <summary>
        /// Runs the query and folds each row into the dictionary by rate. The first row at a rate
        /// creates the entry and sets taxe1 and code_tva, and every row adds its seven amounts.
        /// Columns are read by position, so the query must return them in this order: rate, code,
        /// TTC, HT, tax, then four discounts. cpt grows by the number of rows read.
        /// </summary>
        private void CaclulTvaFacuture(ContexteMetier ctx, string query, Dictionary<decimal, _tva> dictvafacuture, ref int cpt)
        {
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
                if (!dictvafacuture.ContainsKey(taxe1))
                {
                    dictvafacuture.Add(taxe1, new _tva());
                    dictvafacuture[taxe1].taxe1 = taxe1;
                    dictvafacuture[taxe1].code_tva = code_tva;
                }
                // For example, two rows at rate 20 with TTC 12 and 8 leave one entry with pvtttc
                // 20.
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
