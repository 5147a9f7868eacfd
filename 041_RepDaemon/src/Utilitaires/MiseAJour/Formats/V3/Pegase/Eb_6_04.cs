/*
 * On TLR databases only, finds bons tied to modreg rows whose reglement has a given flag, resets
 * each bon's type_bon to 0 and, for sale lines above a version threshold, points the modreg at the
 * 'eh' reglement. After writing audit logs, it opens a transaction and sends that batch. It then
 * rebuilds each affected sale line: it spreads the discount over its detvte rows, recomputes tax
 * and net amounts, replaces its tvavte rows, moves matching modreg rows to 'rh' and updates the
 * ligvte totals. Each line's batch goes to the replicator for its shop, and one Commit ends the
 * work.
 */
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;
using RepPriorities = RepCommon.Constantes.RepPriorities;
using JobTypes = RepCommon.Constantes.JobTypes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.04.013 pour la table diff.EB</summary>
    internal class Eb_6_04 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "diff.eb"; }

        protected override decimal Version { get => 6.04013m; }

        public override bool DoDelayed()
        {
            return true;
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
            ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);
            if (!ctx.IsTLR)
            {
                return;
            }

            // All three are filled by the reader callback below and used afterwards: listbon feeds
            // every IN list, and listvteeb feeds the EH audit and the rebuild loop.
            List<long> listbon = new List<long>();
            List<long> listvteeb = new List<long>();
            Instructions ins = new Instructions();
            
            // Columns are read by position: bon, modreg, the 'eh' reglement id, a
            // version-threshold boolean, then the sale line.
            string sqlSelect = $"select bon.no_bon, no_modreg, (select no_reglement FROM reglement WHERE type_reg = 'eh'), ligvte.version > (5 << 56) + (16 << 48), modreg.no_ligvte\r\nFROM modreg\r\nLEFT JOIN ligvte USING(no_ligvte)\r\nLEFT JOIN reglement as r USING(no_reglement)\r\nLEFT JOIN bon using(no_modreg)\r\nWHERE r.flag = 5768326 and (n_retour = 0 or ligvte.version > (5 << 56) + (16 << 48))";
            ctx.SQLReader(sqlSelect, (data) =>
            {
                int index = 0;
                long no_bon = data.DataReader.GetInt64(index++);
                long no_modreg = data.DataReader.GetInt64(index++);
                long no_reglement = data.DataReader.GetInt64(index++);

                // The fifth column is read only when the boolean is true, so index passes it only
                // on this path, which also queues the modreg switch to 'eh'.
                if (data.DataReader.GetBoolean(index++))
                {
                    listvteeb.Add(data.DataReader.GetInt64(index++));
                    ins.Add(new InsUpdateMagic("modreg", new[] { new Field("no_reglement", no_reglement) }, no_modreg));
                }

                // Every selected bon gets type_bon 0, whatever the boolean.
                ins.Add(new InsUpdateMagic("bon", new[] { new Field("type_bon", 0 ) }, no_bon));
                listbon.Add(no_bon);
            });

            // Keeps sale lines paid through one of those bons that are above the version
            // threshold, not cancelled, with no cancelling line, and whose modreg is not the bon's
            // own.
            List<long> listrbtorh = ctx.SqlList<long>($"select modreg.no_ligvte\r\nFROM modreg\r\nLEFT JOIN ligvte USING(no_ligvte)\r\nLEFT JOIN reglement as r USING(no_reglement)\r\nLEFT JOIN bon on(modreg.no_bon = bon.no_bon)\r\nWHERE modreg.no_bon IN({StringSQL.GenerationIN(listbon)}) and ligvte.version > (5 << 56) + (16 << 48) and ligvte.annulation = false and ligvte.no_ligvteann is null and bon.no_modreg <> modreg.no_modreg");
            
            // The EH lines join this list, so both sets go through the rebuild loop.
            listrbtorh.AddRange(listvteeb);
            if (ins.Count > 0)
            {
                ctx.Logs.NF525.Audit100_FonctionSpeciale("Changement de EB en EH pour les débits suivants (no_ligvte) : " + StringSQL.GenerationIN(listvteeb));
                ctx.Logs.NF525.Audit100_FonctionSpeciale("Changement de RB en RH avec recalcul de la TVA pour les débits suivants (no_ligvte) : " + StringSQL.GenerationIN(listrbtorh));
                
                // The transaction is opened only when the first batch is non-empty; the early
                // return skips the loop and the Commit.
                ctx.Transaction(false);
                ctx.SendToReplicateur(100, ins, RepPriorities.Priority3, JobTypes.JobJournal);
            }
            else
            {
                return;
            }

            // Each pass builds and sends its own batch, so one sale line's updates travel
            // together.
            foreach (long no_ligvte in listrbtorh)
            {
                List<Field> champsLigvte = new List<Field>();
                
                // récupération du magasin
                long no_magasin = 0;
                // If the query returns no row, no_magasin stays 0 and the batch is addressed to
                // "0".
                ctx.SQLReader($"SELECT e.no_magasin\r\n                            FROM ligvte as l   \r\n                            LEFT JOIN entvte AS e USING(no_entvte)\r\n                            WHERE no_ligvte = {no_ligvte} \r\n                           ", (data) =>
                {
                    int index = 0;
                    no_magasin = data.DataReader.GetInt64(index++);
                });
 
                // recupuration des remises
                decimal remisetotal = 0;
                decimal totaldetail = 0;
                int ndebit = 0;
               
                // The subqueries ignore the outer modreg row, so every returned row carries the
                // same values and the last one read wins; with no modreg row, all three stay 0.
                ctx.SQLReader($"SELECT (SELECT SUM(remise) FROM detvte WHERE no_ligvte = {no_ligvte}), \r\n                            (SELECT SUM(rg) FROM modreg LEFT JOIN reglement AS r1 USING(no_reglement)  WHERE no_ligvte = {no_ligvte} and (r1.type_reg = 'rb' or ((r1.flag & 4096) = 4096)) and (no_bon not in({StringSQL.GenerationIN(listbon)}) or no_bon is null)),  (SELECT count(*) FROM detvte WHERE no_ligvte = {no_ligvte}),  (SELECT SUM(pvt) FROM detvte WHERE no_ligvte = {no_ligvte} )\r\n                            FROM modreg mr\r\n                            LEFT JOIN reglement AS r USING(no_reglement)                     \r\n                            WHERE /*r.type_reg = 'rb' and*/ no_ligvte = {no_ligvte}", (data) =>
                {
                    // A missing discount sum leaves the total at zero.
                    if (!data.DataReader.IsDBNull(1))
                    {
                        remisetotal = data.DataReader.GetDecimal(1);
                    }
                    ndebit = data.DataReader.GetInt32(2);
                    // A null pvt sum leaves totaldetail at 0, which pushes the whole discount onto
                    // the last row.
                    if (!data.DataReader.IsDBNull(3))
                    {
                        totaldetail = data.DataReader.GetDecimal(3);
                    }
                });

                Dictionary<long, decimal> remises = new Dictionary<long, decimal>();
                
                // répartition des remises par ligne de detvte
                if (remisetotal != 0)
                {
                    // Example with two decimals: a discount of 10 over rows with pvt 20, 30 and 50
                    // (total 100) gives 2, then 3, and the last row takes the remaining 5.
                    decimal rest = remisetotal;
                    
                    ctx.SQLReader($"SELECT no_detvte, pvt                         \r\n                            FROM detvte                   \r\n                            WHERE no_ligvte = {no_ligvte}", (data) =>
                    {                       
                       decimal rem;
                       ndebit--;
                       rem = 0;
                       // ndebit counts down from the detail-row count, so the last row read takes
                       // whatever is left and the shares add back to remisetotal.
                       if (ndebit == 0)
                       {
                           rem = rest;
                       }
                       else
                       {                            
                           // A zero detail total gives every row but the last a zero share,
                           // leaving the whole discount to the last row.
                           if (totaldetail != 0)
                           {
                               rem = System.Math.Round((remisetotal * data.DataReader.GetDecimal(1)) / totaldetail, ctx.UserParams.LocalComportement.TailleDecimal);
                           }
                           else
                           {
                               rem = 0;
                           }
                           rest -= rem;
                       }   
                       long no_detvte = data.DataReader.GetInt64(0);
                       remises.Add(no_detvte, rem);
                    });
                }

                // Groups the recomputed amounts by taxe1, one entry per distinct rate factor.
                Dictionary<decimal, _tva> dictva = new Dictionary<decimal, _tva>();

                #region calcul detvte
                // A fresh batch per line; the first batch was already sent, so reusing it would
                // resend those updates.
                ins = new Instructions();
                decimal totalpvtttc = 0;
                decimal totalpvtht = 0;
                ctx.SQLReader($"SELECT no_detvte, pvt, taxe1, pv, qt_vte, COALESCE(g2.code_tva, COALESCE(g1.code_tva, 0)), COALESCE(m.unite, 0), COALESCE(m.tailleenvente, 1)\r\n                            FROM detvte \r\n                            LEFT JOIN vendeur AS v USING(no_vendeur)\r\n                            LEFT JOIN sous_famille USING(no_sous_famille)\r\n                            LEFT JOIN groupe_taxe as g1 USING(no_groupe_taxe)\r\n                            LEFT JOIN critmod AS c USING(no_critmod)\r\n                            LEFT JOIN modele AS m USING(no_modele)\r\n                            LEFT JOIN groupe_taxe AS g2 ON(g2.no_groupe_taxe = m.no_groupe_taxe)\r\n                            WHERE no_ligvte = {no_ligvte} \r\n                            ORDER BY heure ", (data) =>
                {
                    int index = 0;
                    long no_detvte = data.DataReader.GetInt64(index++);
                    List<Field> ligne = new List<Field>();
                    decimal pvt = data.DataReader.GetDecimal(index++);
                    decimal remise = 0;
                    if (remises.ContainsKey(no_detvte))
                    {
                        remise = remises[no_detvte];
                    }
                        
                    decimal taxe1 = data.DataReader.GetDecimal(index++);
                    // A zero taxe1 is stored and used as 1, which makes every tax part below 0 and
                    // avoids dividing by zero.
                    if (taxe1 == 0)
                    {
                        taxe1 = 1;
                        ligne.Add(new Field("taxe1", 1m));
                    }
                    decimal pu = data.DataReader.GetDecimal(index++);
                    int qte = data.DataReader.GetInt32(index++);
                    int code_tva = data.DataReader.GetInt32(index++);
                    int unite = data.DataReader.GetInt32(index++);
                    int tailleenvente = data.DataReader.GetInt32(index++);
                    // With no unit price, pu is rebuilt from the line total: pvt -30 over qte 3
                    // gives 10.
                    if (pu == 0 && qte != 0)
                    {
                        pu = System.Math.Abs(pvt/qte); 
                    }

                    decimal pvtttc = pvt - remise;
                    ligne.Add(new Field("pvtttc", pvtttc));

                    // taxe1 acts as 1 + rate: a discount of 12 at 1.2 has a tax part of 2, so
                    // remiseht stores 10, the discount without tax.
                    decimal remiseht = System.Math.Round(remise * (taxe1 - 1) / taxe1, ctx.UserParams.LocalComportement.TailleDecimal);
                    decimal remiseHTHorsEcoTaxe = remise - remiseht;
                    ligne.Add(new Field("remiseht", remiseHTHorsEcoTaxe));
                    ligne.Add(new Field("remise", remise)); 
                    decimal remiseTTC = 0;
                    decimal remiseHT = 0;
                    // When unit price times quantity exceeds the line total, the gap is the
                    // article discount: pu 10, qte 3 and pvt 25 give 5 with tax included.
                    if (System.Math.Abs(qte*pu) > System.Math.Abs(pvt))
                    {
                        remiseTTC = (pu*qte) - pvt;
                        decimal remiseTaxe1 = System.Math.Round(remiseTTC*(taxe1 - 1)/taxe1,
                            ctx.UserParams.LocalComportement.TailleDecimal);
                        remiseHT = (remiseTTC - remiseTaxe1);
                    }
                  
                    ligne.Add(new Field("remiseartttc", remiseTTC));
                    ligne.Add(new Field("remiseartht", remiseHT));
                    // puht holds the unit price's tax part, and pvuht stores the price without it.
                    decimal puht = System.Math.Round(pu*(taxe1 - 1)/taxe1, ctx.UserParams.LocalComportement.TailleDecimal);
                    ligne.Add(new Field("pvuht", pu - puht));
                    
                    // Tax is taken from the discounted total: 120 at 1.2 gives a tva of 20 and a
                    // pvtht of 100.
                    decimal tva = System.Math.Round((pvtttc*(taxe1 - 1)/taxe1), ctx.UserParams.LocalComportement.TailleDecimal);
                    ligne.Add(new Field("tva", tva));
                    decimal pvtht = pvtttc - tva;
                    ligne.Add(new Field("pvtht", pvtht));

                    ins.Add(new InsUpdateMagic("detvte", ligne.ToArray(), no_detvte));
                    totalpvtttc += pvtttc;
                    totalpvtht += pvtht;              
                    
                    // The first row seen at a rate sets no_ligvte and code_tva; later rows at that
                    // rate only add to the sums.
                    if (!dictva.ContainsKey(taxe1))
                    {
                        dictva.Add(taxe1, new _tva());
                        dictva[taxe1].no_ligvte = no_ligvte;
                        dictva[taxe1].taxe1 = taxe1;
                        dictva[taxe1].code_tva = code_tva;
                    }

                    dictva[taxe1].pvtht += pvtht;
                    dictva[taxe1].pvtttc += pvtttc;
                    dictva[taxe1].tva += tva;
                    dictva[taxe1].remisettc += remise;
                    dictva[taxe1].remiseht += remiseHTHorsEcoTaxe;                    
                    dictva[taxe1].remiseartttc += remiseTTC;
                    dictva[taxe1].remiseartht += remiseHT;                                     
                });

                List<_tva> listva = new List<_tva>();
                listva.AddRange(dictva.Values);
                // Sorting by rate makes code_ligne run 1, 2 and so on in increasing taxe1 order.
                listva.Sort((x, y) => x.taxe1.CompareTo(y.taxe1));

                int count = 0;
                // The delete is queued before the inserts, so the line's old tvavte rows go before
                // the new ones are written.
                ins.Add(new InstructionDeleteWithCondition("tvavte", $"tvavte.no_ligvte = {no_ligvte}"));
                foreach (_tva t in listva)
                {
                    List<Field> fl = new List<Field>();
                    fl.Add(new Field("taxe1", t.taxe1));
                    fl.Add(new Field("no_ligvte", t.no_ligvte));
                    fl.Add(new Field("code_tva", t.code_tva));
                    fl.Add(new Field("pvtht", t.pvtht));
                    fl.Add(new Field("ecotaxeht", 0m));
                    fl.Add(new Field("ecotaxettc", 0m));
                    fl.Add(new Field("pvtttc", t.pvtttc));
                    fl.Add(new Field("tva", t.tva));
                    fl.Add(new Field("remisettc", t.remisettc));
                    fl.Add(new Field("remiseht", t.remiseht));
                    fl.Add(new Field("remiseartttc", t.remiseartttc));
                    fl.Add(new Field("remiseartht", t.remiseartht));
                    fl.Add(new Field("code_ligne", ++count));
                    ins.Add(new InsInsertMagic("tvavte", fl.ToArray()));
                }
                #endregion;

                #region calcul modreg

                // Moves this line's modreg rows with the given flag that belong to a selected bon
                // onto the 'rh' reglement.
                ctx.SQLReader($"SELECT mr.no_modreg, (select no_reglement FROM reglement WHERE type_reg = 'rh'), lf.no_facture, lf.no_ligvte\r\n                            FROM modreg mr\r\n                            LEFT JOIN reglement AS r USING(no_reglement)  \r\n                            LEFT JOIN ligvtefacture AS lf USING(no_ligvte)                          \r\n                            WHERE no_ligvte = {no_ligvte} and r.flag = 5768321 and mr.no_bon IN({StringSQL.GenerationIN(listbon)})", (data) =>
                {
                    int index = 0;
                    List<Field> fl = new List<Field>();
                    long no_modreg = data.DataReader.GetInt64(index++);
                    fl.Add(new Field("no_reglement", data.DataReader.GetInt64(index++)));                                    
                    // A linked invoice is only logged in the audit; the modreg update is queued
                    // anyway.
                    if (!data.DataReader.IsDBNull(index++))
                    {
                        ctx.Logs.NF525.Audit100_FonctionSpeciale("Erreur sur la facture (no_facture, no_ligvte) : " + data.DataReader.GetInt64(index-1) + " ," + data.DataReader.GetInt64(index++));
                    }
                    ins.Add(new InsUpdateMagic("modreg", fl.ToArray(), no_modreg));
                });

                #endregion

                #region calcul ligvte

                // The ligvte totals are the sums of the detvte amounts recomputed above.
                champsLigvte.Add(new Field("pvtht", totalpvtht));
                champsLigvte.Add(new Field("pvtttc", totalpvtttc));
                ins.Add(new InsUpdateMagic("ligvte", champsLigvte.ToArray(), no_ligvte));

                // The batch is addressed to the line's shop, and the updates inside keep the order
                // they were queued in.
                ctx.SendToReplicateur(ins, RepPriorities.Priority3, JobTypes.JobJournal, new[] { no_magasin.ToString() }, false, false);
                #endregion
            }
            // One Commit closes the transaction opened before the first send, after every line has
            // been sent.
            ctx.Commit();
        }
        
        #endregion

        /// <summary>
        /// Per-rate accumulator for one sale line; each instance becomes one tvavte row.
        /// </summary>
        private class _tva
        {
            public long no_ligvte;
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
        #endregion
    }
}
