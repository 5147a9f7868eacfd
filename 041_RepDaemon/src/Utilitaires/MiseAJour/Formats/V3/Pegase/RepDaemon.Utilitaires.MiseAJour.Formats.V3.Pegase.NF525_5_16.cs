/*
 * Converts existing sales data to a per-tax-rate layout. For each ticket line (ligvte) and invoice
 * (facture) whose version is still null, it recomputes detail amounts, builds one tax row per rate
 * and fills header totals. All changes are sent as replication Instructions, not written directly.
 * Conversion runs four batched passes in order: tickets, two passes that fill t_code_tva on stock
 * movement details (mvtdet), invoices, then an audit entry. In each pass, query callbacks fill
 * local variables and instruction lists that are sent only once a ticket, invoice or batch is
 * complete. _FormatDescriptif builds product labels and CaclulTvaFacuture accumulates invoice rows
 * into _tva buckets.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepCommon;
using Constantes = RepCommon.Constantes;
using System;
using System.Collections.Generic;
using System.Text;
using RepGestionBase.Utilitaires;
using TemplateObjet;
using TemplateObjet.API;
using LoadResources;
using System.Threading;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>
    /// Conversion step driven through ConversionTable overrides; only Conversion does any work, and
    /// the other overrides return fixed answers.
    /// </summary>
    class NF525_5_16 : ConversionTable
    {
        /// <summary>
        /// Table name and decimal version handed to the ConversionTable base for this step.
        /// </summary>
        protected override string Table
        {
            get
            {
                return "diff.nf525";
            }
        }
        protected override decimal Version
        {
            get
            {
                // The cast turns the double literal into the decimal 5.16029.
                return (decimal)5.16029;
            }
        }

        /// <summary>
        /// Fixed answers to the base class: the step is delayed and runs without a transaction.
        /// </summary>
        public override bool DoDelayed()
        {
            return true;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        /// <summary>
        /// Nothing to clean after this conversion.
        /// </summary>
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            return;
        }

        /// <summary>
        /// Runs the passes in sequence, sharing the onemore flag and the profile value read once at
        /// the start. Every pass sends its work through ctx.SendToReplicateur with Stock priority
        /// and the Logiciel job type.
        /// </summary>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;//Pour pas de progression

            ContexteMetier ctx = this.GetContexteMetier(ConversionTraitment);
            // Only contexts where IsTLR is true are converted; otherwise the method returns before
            // any pass and before the audit entry at the end.
            if (!ctx.IsTLR)
            {
                return;
            }
            // Read once and reused as no_rev_profil on every ticket and invoice header; the cast
            // unboxes the single value returned.
            long no_profile = (long)ctx.SQLReader("SELECT no_rev_user FROM profil WHERE no_profil = 16384");

            // Shared by all four batch loops as their repeat flag.
            bool onemore = false;

            // Ticket pass. It repeats in batches of up to 1000 until the select finds no line with
            // a null version, and each processed line gets a version value in its header update.
            do
            {
                List<long> listvente = new List<long>();
                // Newest sale date first, then ties ordered by the low 14 bits of no_ligvte (mask
                // 16383) and then by the bits above them (shift 14). Example: between ids 2 and
                // 16385, the low parts are 2 and 1, so 16385 comes first.
                ctx.SQLReader("SELECT no_ligvte FROM ligvte as l LEFT JOIN entvte as e USING(no_entvte) WHERE l.version is null ORDER BY  e.date_vte desc, no_ligvte & 16383, no_ligvte >> 14 limit 1000", (data) =>
                {
                    listvente.Add(data.DataReader.GetInt64(0));
                });

                onemore = listvente.Count > 0;

                foreach (long no_ligvte in listvente)
                {
                    // lf collects the ligvte header fields, starting with the seller and store rev
                    // ids read by the next query.
                    List<Field> lf = new List<Field>();
                    long no_magasin = 0;
                    // no_magasin read here is the replication target for every send made for this
                    // ticket.
                    ctx.SQLReader(
                        string.Format(@"SELECT v.no_rev_user,  m.no_rev_entite, e.no_magasin
                            FROM ligvte as l   
                            LEFT JOIN entvte AS e USING(no_entvte)
                            LEFT JOIN magasin as m USING(no_magasin)
                            LEFT JOIN vendeur as v USING(no_vendeur)
                            WHERE no_ligvte = {0} 
                           ", no_ligvte),
                           (data) =>
                           {
                               int cptcol = 0;
                               lf.Add(new Field("no_rev_user", data.DataReader.GetInt64(cptcol++)));
                               lf.Add(new Field("no_rev_entite", data.DataReader.GetInt64(cptcol++)));
                               no_magasin = data.DataReader.GetInt64(cptcol++);
                           }
                    );
                    //gestion du ticket
                    decimal remisetotal = 0;
                    decimal totaldetail = 0;
                    int ndebit = 0;
                    // The callback runs once per 'rb' payment row of the line, and every row
                    // carries the same four subquery results: summed detail remise, summed rg of
                    // payments of type 'rb' or with flag bit 4096 set, detail count and summed
                    // pvt. With no 'rb' payment the callback never runs and remisetotal stays 0.
                    ctx.SQLReader(
                         string.Format(@"SELECT (SELECT SUM(remise) FROM detvte WHERE no_ligvte = {0}), 
                            (SELECT SUM(rg) FROM modreg LEFT JOIN reglement AS r1 USING(no_reglement)  WHERE no_ligvte = {0} and (r1.type_reg = 'rb'  || ((r1.flag & 4096) = 4096) )),  (SELECT count(*) FROM detvte WHERE no_ligvte = {0}),  (SELECT SUM(pvt) FROM detvte WHERE no_ligvte = {0})
                            FROM modreg mr
                            LEFT JOIN reglement AS r USING(no_reglement)                     
                            WHERE r.type_reg = 'rb' and no_ligvte = {0}", no_ligvte),
                           (data) =>
                           {
                               // A gap above 0.02 between detail discounts and those payments
                               // triggers redistribution. Example: details summing 5.00 against
                               // payments of 8.00 spread 8.00 over the details, while 5.00 against
                               // 5.01 leaves them alone.
                               if ((Math.Abs(data.DataReader.GetDecimal(0) - data.DataReader.GetDecimal(1)) > 0.02m))
                               {
                                   remisetotal = data.DataReader.GetDecimal(1);
                                   ndebit = data.DataReader.GetInt32(2);
                                   totaldetail = data.DataReader.GetDecimal(3);
                               }

                           }
                   );
                    if (remisetotal != 0)
                    {
                        // rest tracks what is still to be given out, so the last detail absorbs
                        // the rounding.
                        decimal rest = remisetotal;
                        Instructions insremise = new Instructions();
                        ctx.SQLReader(string.Format(@"SELECT no_detvte, pvt                         
                            FROM detvte                   
                            WHERE no_ligvte = {0}", no_ligvte),
                            (data) =>
                            {
                                decimal remisededetail;
                                // ndebit counts down from the detail count, and the row that
                                // brings it to 0 takes the remainder. Example: total 10 with pvt
                                // 30 and 70 (sum 100) gives round(10*30/100)=3 to the first row,
                                // leaving rest 7; the second row gets 7, so the parts add up to
                                // 10.
                                if (--ndebit == 0)
                                {
                                    remisededetail = rest;
                                }
                                else
                                {
                                    if (totaldetail != 0)
                                    {
                                        // Share proportional to the detail's pvt, rounded to
                                        // TailleDecimal digits.
                                        remisededetail = Math.Round(remisetotal * data.DataReader.GetDecimal(1) / totaldetail, ctx.UserParams.LocalComportement.TailleDecimal);
                                    }
                                    else
                                    {
                                        remisededetail = 0;//pas normal sachant que le pvt doit pas etre a 0
                                    }
                                    rest = rest - remisededetail;
                                }

                                // Each detail's remise is overwritten with its share, not added
                                // to.
                                insremise.Add(new InsUpdateMagic("detvte", new Field[] { new Field("remise", remisededetail) }, data.DataReader.GetInt64(0)));

                            }
                     );
                        // Discount updates go out in their own send, before the ticket's main
                        // instructions.
                        ctx.SendToReplicateur(insremise, Constantes.RepPriorities.Stock, Constantes.JobTypes.Logiciel, new string[] { no_magasin.ToString() });
                        // Pauses 50 ms after a send only when the current UTC hour is 6 through
                        // 20; outside those hours sends follow each other without delay.
                        if (DateTime.UtcNow.Hour >= 6 && DateTime.UtcNow.Hour < 21)
                        {
                            Thread.Sleep(50);
                        }
                    }

                    // Maps each detail id to the libelle Field that the descriptive query fills
                    // later.
                    Dictionary<long, Field> dicdetailproduit = new Dictionary<long, Field>();

                    // One bucket per tax rate, keyed by the taxe1 multiplier after a zero rate has
                    // been replaced by 1.
                    Dictionary<decimal, _tva> dictva = new Dictionary<decimal, _tva>();
                    Instructions ins = new Instructions();
                    int cpt = 0;
                    // Set from the first detail row only, because rows come ordered by heure; that
                    // one time is stamped on every detail and on the header.
                    DateTime? heure = null;
                    decimal totalpvtttc = 0;
                    decimal totalpvtht = 0;
                    // Tax code falls back from the model's group to the sous-famille's group, then
                    // to 0; unit falls back to 0 and tailleenvente to 1.
                    ctx.SQLReader(
                          string.Format(@"SELECT no_detvte, heure, v.no_rev_user, pvt, remise, taxe1, pv, qt_vte, COALESCE(g2.code_tva, COALESCE(g1.code_tva, 0)), COALESCE(m.unite, 0), COALESCE(m.tailleenvente, 1)
                            FROM detvte 
                            LEFT JOIN vendeur AS v USING(no_vendeur)
                            LEFT JOIN sous_famille USING(no_sous_famille)
                            LEFT JOIN groupe_taxe as g1 USING(no_groupe_taxe)
                            LEFT JOIN critmod AS c USING(no_critmod)
                            LEFT JOIN modele AS m USING(no_modele)
                            LEFT JOIN groupe_taxe AS g2 ON(g2.no_groupe_taxe = m.no_groupe_taxe)
                            WHERE no_ligvte = {0} 
                            ORDER BY heure ", no_ligvte),
                           (data) =>
                           {
                               int cptdetvte = 0;
                               long no_detvte = data.DataReader.GetInt64(cptdetvte++);
                               // Later rows skip the heure column by advancing the index, so the
                               // remaining reads stay on the right columns.
                               if (heure == null)
                               {
                                   heure = data.DataReader.GetDateTime(cptdetvte++);
                               }
                               else
                               {
                                   ++cptdetvte;
                               }
                               List<Field> lfd = new List<Field>();
                               lfd.Add(new Field("no_rev_user", data.DataReader.GetInt64(cptdetvte++)));
                               // code_ligne numbers the details 1, 2, ... in heure order; cpt ends
                               // as the detail count that becomes n_ligne.
                               lfd.Add(new Field("code_ligne", ++cpt));
                               lfd.Add(new Field("heure", StringSQL.FormatSQLDateTime(heure.Value)));
                               lfd.Add(new Field("ecotaxeht", 0m));
                               lfd.Add(new Field("ecotaxettc", 0m));
                               decimal pvttc = data.DataReader.GetDecimal(cptdetvte++);
                               decimal remisettc = data.DataReader.GetDecimal(cptdetvte++);
                               decimal taxe1 = data.DataReader.GetDecimal(cptdetvte++);
                               // A zero rate is treated as multiplier 1 (no tax) and written back,
                               // so the stored row matches the amounts computed here.
                               if (taxe1 == 0)
                               {
                                   taxe1 = 1;
                                   lfd.Add(new Field("taxe1", 1m));
                               }
                               decimal pv = data.DataReader.GetDecimal(cptdetvte++);
                               int qtvte = data.DataReader.GetInt32(cptdetvte++);
                               // Quantities beyond ±100000 are clamped to ±1 and written back; any
                               // other quantity is left as read.
                               if (qtvte > 100000)
                               {
                                   qtvte = 1;
                                   lfd.Add(new Field("qt_vte", qtvte));
                               }
                               else if (qtvte < -100000)
                               {
                                   qtvte = -1;
                                   lfd.Add(new Field("qt_vte", qtvte));
                               }
                               int modelcodetva = data.DataReader.GetInt32(cptdetvte++);//le code tva du groupe de taxe du modele si il existe sinon celui du groupe de taxe de la sous famille sinon 0
                               int nb = data.DataReader.GetInt32(cptdetvte++);
                               int taille = data.DataReader.GetInt32(cptdetvte++);
                               // Example: pvttc -30 with qt -3 gives pv 10; Abs keeps the unit
                               // price positive.
                               if (pv == 0 && qtvte != 0)//reconstitution du pv si non present
                               {
                                   pv = Math.Abs(pvttc / qtvte);
                               }


                               // Net line total after the line discount.
                               decimal pvtttc = (pvttc - remisettc);
                               lfd.Add(new Field("pvtttc", pvtttc));

                               // The tax part of a tax-inclusive amount is amount*(taxe1-1)/taxe1.
                               // Example: remisettc 12 at taxe1 1.2 has a tax part of 2, so
                               // remiseht is 10.
                               decimal remiseart = Math.Round(remisettc * (taxe1 - 1) / taxe1, ctx.UserParams.LocalComportement.TailleDecimal);
                               decimal remiseht = remisettc - remiseart;
                               lfd.Add(new Field("remiseht", remiseht));

                               decimal remisearttc = 0;
                               decimal remiseartht = 0;
                               // An article discount exists only when pv*qt exceeds the charged
                               // pvttc in magnitude. Example: pv 10, qt 3, pvttc 27 give
                               // remiseartttc 3; at 1.2 its tax part is 0.5, so remiseartht is
                               // 2.5.
                               if (Math.Abs(qtvte * pv) > Math.Abs(pvttc))
                               {
                                   remisearttc = pv * qtvte - pvttc;
                                   decimal remarthtle = Math.Round(remisearttc * (taxe1 - 1) / taxe1, ctx.UserParams.LocalComportement.TailleDecimal);
                                   remiseartht = remisearttc - remarthtle;
                               }
                               lfd.Add(new Field("remiseartttc", remisearttc));
                               lfd.Add(new Field("remiseartht", remiseartht));

                               // pvuht holds the unit tax part, so the stored field is the unit
                               // price without tax: pv 24 at 1.2 stores 20.
                               decimal pvuht = Math.Round(pv * (taxe1 - 1) / taxe1, ctx.UserParams.LocalComportement.TailleDecimal);
                               lfd.Add(new Field("pvuht", pv - pvuht));

                               // Tax is rounded from the net total and pvtht is its complement, so
                               // pvtht + tva equals pvtttc exactly despite the rounding.
                               decimal tva = Math.Round(pvtttc * (taxe1 - 1) / taxe1, ctx.UserParams.LocalComportement.TailleDecimal);
                               lfd.Add(new Field("tva", tva));

                               decimal pvtht = pvtttc - tva;
                               lfd.Add(new Field("pvtht", pvtht));

                               lfd.Add(new Field("code_tva", modelcodetva));
                               // The same MagicField goes into both the detail update and the
                               // libelleproduit instruction, tying the detail to the label row
                               // inserted with it.
                               MagicField mf = new MagicField("no_libelleproduit");
                               lfd.Add(mf);
                               // Starts empty; the Field object is shared with the instruction,
                               // and its Value is set by the descriptive query below before ins is
                               // sent.
                               Field fld = new Field("libelle", "");
                               dicdetailproduit.Add(no_detvte, fld);
                               ins.Add(new InstInsertToUpdateMagic("libelleproduit", mf, new Field("unite", nb), new Field("tailleenvente", taille), fld));

                               ins.Add(new InsUpdateMagic("detvte", lfd.ToArray(), no_detvte));

                               totalpvtttc += pvtttc;
                               totalpvtht += pvtht;

                               // The first detail at a given rate fixes the bucket's code_tva;
                               // later details at that rate only add their amounts.
                               if (!dictva.ContainsKey(taxe1))//tva de base
                               {
                                   dictva.Add(taxe1, new _tva());
                                   dictva[taxe1].no_ligvte = no_ligvte;
                                   dictva[taxe1].taxe1 = taxe1;
                                   dictva[taxe1].code_tva = modelcodetva;
                               }
                               dictva[taxe1].pvtht += pvtht;
                               dictva[taxe1].pvtttc += pvtttc;
                               dictva[taxe1].tva += tva;
                               dictva[taxe1].remisettc += remisettc;
                               dictva[taxe1].remiseht += remiseht;
                               dictva[taxe1].remiseartttc += remisearttc;
                               dictva[taxe1].remiseartht += remiseartht;
                           });

                    // Fills every label Field with one query using an IN list of the ticket's
                    // detail ids. Column 0 is the id; _FormatDescriptif reads columns 1 to 12.
                    ctx.SQLReader(
                        string.Format(@"SELECT d.no_detvte, d.code, m.code_modele, m.libelle, ma.nom, n1.libelle, n2.libelle, n3.libelle, n4.libelle, c.libelle, rf.libelle, rf.code_rfs, COALESCE(lt.libelle, '')
                            FROM detvte as d                                                         
                            LEFT JOIN sous_famille as rf USING(no_sous_famille)                        
                            LEFT JOIN critmod AS c USING(no_critmod)
                            LEFT JOIN niveau1 as n1 USING(no_niveau1)
                            LEFT JOIN niveau2 as n2 USING(no_niveau2)
                            LEFT JOIN niveau3 as n3 USING(no_niveau3)
                            LEFT JOIN niveau4 as n4 USING(no_niveau4)
                            LEFT JOIN modele AS m USING(no_modele)
                            LEFT JOIN marque AS ma USING(no_marque)
                            LEFT JOIN article AS a USING(no_article)
                            LEFT JOIN libtaille as lt USING(no_libtaille)
                            WHERE no_detvte In ({0}) 
                           ", StringSQL.GenerationIN(dicdetailproduit.Keys)),
                        (data) =>
                        {
                            dicdetailproduit[data.DataReader.GetInt64(0)].Value = _FormatDescriptif(ctx, data);
                        }
                    );

                    List<_tva> listtva = new List<_tva>();
                    listtva.AddRange(dictva.Values);
                    listtva.Sort((x, y) => { return (x.taxe1.CompareTo(y.taxe1)); });
                    int code_ligne = 0;
                    foreach (_tva tva in listtva)
                    {
                        List<Field> lft = new List<Field>();
                        lft.Add(new Field("taxe1", tva.taxe1));
                        lft.Add(new Field("no_ligvte", tva.no_ligvte));
                        lft.Add(new Field("code_tva", tva.code_tva));
                        lft.Add(new Field("pvtht", tva.pvtht));
                        lft.Add(new Field("ecotaxeht", 0m));
                        lft.Add(new Field("ecotaxettc", 0m));
                        lft.Add(new Field("pvtttc", tva.pvtttc));
                        lft.Add(new Field("tva", tva.tva));
                        lft.Add(new Field("remisettc", tva.remisettc));
                        lft.Add(new Field("remiseht", tva.remiseht));
                        lft.Add(new Field("remiseartttc", tva.remiseartttc));
                        lft.Add(new Field("remiseartht", tva.remiseartht));
                        lft.Add(new Field("code_ligne", ++code_ligne));
                        ins.Add(new InsInsertMagic("tvavte", lft.ToArray()));
                    }

                    // Every payment line of the ticket gets its no_rev_reglement; the currency
                    // fields are added only when no_monnaies is not null.
                    ctx.SQLReader(
                        string.Format(@"SELECT mr.no_modreg, r.no_rev_reglement, r.no_monnaies, mr.valeurdevise, mr.rg
                            FROM modreg mr
                            LEFT JOIN reglement AS r USING(no_reglement)                        
                            WHERE no_ligvte = {0}", no_ligvte),
                              (data) =>
                              {
                                  int cptr = 0;
                                  List<Field> lfr = new List<Field>();
                                  long no_modreg = data.DataReader.GetInt64(cptr++);
                                  lfr.Add(new Field("no_rev_reglement", data.DataReader.GetInt64(cptr++)));
                                  // When no_monnaies is null the index does not move, and neither
                                  // the currency nor taux is written.
                                  if (!data.DataReader.IsDBNull(cptr))
                                  {
                                      lfr.Add(new Field("no_monnaies", data.DataReader.GetInt64(cptr++)));
                                      decimal valeurdevise = data.DataReader.GetDecimal(cptr++);
                                      decimal rg = data.DataReader.GetDecimal(cptr++);
                                      // taux is rg / valeurdevise; for example rg 50 against
                                      // valeurdevise 40 gives 1.25. A zero valeurdevise stores 0
                                      // instead of dividing.
                                      if (valeurdevise != 0)
                                      {
                                          lfr.Add(new Field("taux", rg / valeurdevise));
                                      }
                                      else
                                      {
                                          lfr.Add(new Field("taux", 0m));
                                      }
                                  }

                                  ins.Add(new InsUpdateMagic("modreg", lfr.ToArray(), no_modreg));
                              }
                     );

                    // A non-null version takes the line out of the set the batch select filters on
                    // (version is null).
                    lf.Add(new Field("version", 364791569817010176L));
                    // A ticket with no details has no heure yet, so the line's last modification
                    // time is used instead.
                    if (heure == null)
                    {
                        heure = (DateTime)ctx.SQLReader(string.Format("SELECT t_lastmodif FROM ligvte WHERE no_ligvte = {0}", no_ligvte));
                    }
                    lf.Add(new Field("heure", StringSQL.FormatSQLDateTime(heure.Value)));
                    lf.Add(new Field("n_ligne", cpt));
                    lf.Add(new Field("pvtht", totalpvtht));
                    lf.Add(new Field("pvtttc", totalpvtttc));
                    lf.Add(new Field("ecotaxeht", 0m));
                    lf.Add(new Field("ecotaxettc", 0m));
                    lf.Add(new Field("exterieur", true));
                    lf.Add(new Field("no_rev_profil", no_profile));
                    lf.Add(new Field("ticket", 1));
                    lf.Add(new Field("soldepoint", 0));
                    // no_carte_compte is written only when the cast yields a value.
                    long? no_carte = (long?)ctx.SQLReader(string.Format("SELECT no_carte FROM ligvte WHERE no_ligvte = {0}", no_ligvte));
                    if (no_carte.HasValue)
                    {
                        lf.Add(new Field("no_carte_compte", no_carte));
                    }
                    lf.Add(new Field("signature", "#\t#\t#"));

                   

                    

                    // The header update comes last in ins, after label inserts, detail updates,
                    // tax rows and payment updates, and all of them go out in one send.
                    ins.Add(new InsUpdateMagic(Tables.ligvte.ToString(), lf.ToArray(), no_ligvte));

                    ctx.SendToReplicateur(ins, Constantes.RepPriorities.Stock, Constantes.JobTypes.Logiciel, new string[] { no_magasin.ToString() });
                    if (DateTime.UtcNow.Hour >= 6 && DateTime.UtcNow.Hour < 21)
                    {
                        Thread.Sleep(50);
                    }
                }
            }
            while (onemore);

            //mise a zero des tva decaissable
            do
            {
                // The first row of the batch fixes no_magasin and no_magasinlien, which scope the
                // send.
                long? no_magasin = null;
                long? no_magasinlien = null;
                Instructions ins = new Instructions();
                // Picks up to 100 rows from movements of typeent 32, 64 or 192 whose detail still
                // lacks t_code_tva, ordered by store and then by linked store descending.
                ctx.SQLReader(@"SELECT distinct no_mvtlig, code_tva, mm.no_magasin, no_magasinlien
                        FROM mvtlig as l  
                        LEFT JOIN mvtdet as d USING(no_mvtlig)
                        LEFT JOIN critmod as c USING(no_critmod)
                        LEFT JOIN modele as m USING(no_modele)
                        LEFT JOIN groupe_taxe As g USING(no_groupe_taxe)
                        LEFT JOIN mvtmagasin As mm USING(no_mvtmagasin)
                        WHERE d.no_mvtdet is not null and d.t_code_tva is null and (mm.typeent = 32 or mm.typeent = 64 or mm.typeent = 192)
                        ORDER BY mm.no_magasin, no_magasinlien desc limit 100",
                       (data) =>
                       {
                           // Only rows matching the first row's store pair are converted in this
                           // pass; the others keep a null t_code_tva and are picked up by a later
                           // pass.
                           if (!no_magasin.HasValue)
                           {
                               no_magasin = (long)data.DataReader.GetInt64(2);
                               no_magasinlien = (long?)data.DataReader.GetInt64(3);
                           }
                           if (no_magasin == data.DataReader.GetInt64(2) && no_magasinlien == data.DataReader.GetInt64(3))
                           {
                               // Sets t_code_tva from the model's tax group and zeroes pvttc on
                               // every detail of that movement line.
                               ins.Add(new InsUpdateConditionMagic("mvtdet", new Field[] { new Field("t_code_tva", data.DataReader.GetInt32(1)), new Field("pvttc", 0m) }, "mvtdet.no_mvtlig = {0}", new Field[] { new Field("no_mvtlig", data.DataReader.GetInt64(0)) }));
                           }
                       }
                );

                // An empty batch ends the pass and leaves onemore false.
                if (!(onemore = (ins.Count > 0)))
                {
                    break;
                }

                // Both store ids are passed as replication targets.
                ctx.SendToReplicateur(ins, Constantes.RepPriorities.Stock, Constantes.JobTypes.Logiciel, new string[] { no_magasin.ToString(), no_magasinlien.ToString() });
                if (DateTime.UtcNow.Hour >= 6 && DateTime.UtcNow.Hour < 21)
                {
                    Thread.Sleep(50);
                }
            }
            while (onemore);
            // Second movement pass: same batching for typeent 128 or 241, zeroing pvht instead of
            // pvttc.
            do
            {
                long? no_magasin = null;
                long? no_magasinlien = null;
                Instructions ins = new Instructions();
                ctx.SQLReader(@"SELECT distinct no_mvtlig, code_tva, mm.no_magasin, no_magasinlien
                        FROM mvtlig as l  
                        LEFT JOIN mvtdet as d USING(no_mvtlig)
                        LEFT JOIN critmod as c USING(no_critmod)
                        LEFT JOIN modele as m USING(no_modele)
                        LEFT JOIN groupe_taxe As g USING(no_groupe_taxe)
                        LEFT JOIN mvtmagasin As mm USING(no_mvtmagasin)
                        WHERE d.no_mvtdet is not null and d.t_code_tva is null and (mm.typeent = 128 or mm.typeent = 241) 
                        ORDER BY mm.no_magasin, no_magasinlien desc limit 100",
                       (data) =>
                       {
                           if (!no_magasin.HasValue)
                           {
                               no_magasin = (long)data.DataReader.GetInt64(2);
                               no_magasinlien = (long?)data.DataReader.GetInt64(3);
                           }
                           if (no_magasin == data.DataReader.GetInt64(2) && no_magasinlien == data.DataReader.GetInt64(3))
                           {
                               ins.Add(new InsUpdateConditionMagic("mvtdet", new Field[] { new Field("t_code_tva", data.DataReader.GetInt32(1)), new Field("pvht", 0m) }, "mvtdet.no_mvtlig = {0}", new Field[] { new Field("no_mvtlig", data.DataReader.GetInt64(0)) }));
                           }
                       }
                );

                if (!(onemore = (ins.Count > 0)))
                {
                    break;
                }

                ctx.SendToReplicateur(ins, Constantes.RepPriorities.Stock, Constantes.JobTypes.Logiciel, new string[] { no_magasin.ToString(), no_magasinlien.ToString() });
                if (DateTime.UtcNow.Hour >= 6 && DateTime.UtcNow.Hour < 21)
                {
                    Thread.Sleep(50);
                }
            }
            while (onemore);
            

            //Facture
            do
            {
                // Invoice pass: invoices with a null version, up to 1000 per batch, ordered by the
                // same split of the id into low 14 bits and high bits.
                List<long> listfacture = new List<long>();
                ctx.SQLReader("SELECT no_facture FROM facture as f WHERE f.version is null ORDER BY no_facture & 16383, no_facture >> 14 limit 1000", (data) =>
                {
                    listfacture.Add(data.DataReader.GetInt64(0));
                });

                onemore = listfacture.Count > 0;

                foreach (long no_facture in listfacture)
                {
                    Instructions ins = new Instructions();
                    // Buckets are shared by both accumulation calls, so sale details and movement
                    // details at the same rate merge into one tax row.
                    Dictionary<decimal, _tva> dictva = new Dictionary<decimal, _tva>();
                    // cpt is passed by ref to both calls. The movement query signs its amounts by
                    // t_sens, multiplies them by qt_mvt and returns 0 for all four discount
                    // columns.
                    int cpt = 0;

                    decimal totalpvtttc = 0;
                    decimal totalpvtht = 0;
                    //detvte
                    CaclulTvaFacuture(ctx, string.Format(@"SELECT d.taxe1, d.code_tva, d.pvtttc, d.pvtht, d.tva, d.remise, d.remiseht, d.remiseartttc, d.remiseartht FROM ligvtefacture as lf LEFT JOIN detvte as d USING(no_ligvte) WHERE lf.no_facture = {0} ", no_facture), dictva, ref cpt);
                    //mvtdet
                    CaclulTvaFacuture(ctx, string.Format(@"SELECT d.t_taxe1, d.t_code_tva, d.t_sens * d.pvttc * d.qt_mvt, d.t_sens * d.pvht * d.qt_mvt, d.t_sens * d.t_tva * d.qt_mvt, 0, 0, 0, 0 FROM mvtmagasinfacture as lf LEFT JOIN mvtlig USING(no_mvtmagasin) LEFT JOIN mvtdet as d USING(no_mvtlig) WHERE lf.no_facture = {0} ", no_facture), dictva, ref cpt);

                    // By now cpt holds the number of rows read by both queries, and it becomes
                    // n_ligne.
                    List<_tva> listtva = new List<_tva>();
                    listtva.AddRange(dictva.Values);
                    listtva.Sort((x, y) => { return (x.taxe1.CompareTo(y.taxe1)); });


                    // sbtaux builds montantpartaux as formatted rate, tab, formatted TTC amount,
                    // tab, for each rate in ascending order.
                    StringBuilder sbtaux = new StringBuilder();

                    int code_ligne = 0;
                    foreach (_tva tva in listtva)
                    {
                        List<Field> lft = new List<Field>();
                        lft.Add(new Field("taxe1", tva.taxe1));
                        lft.Add(new Field("no_facture", no_facture));
                        lft.Add(new Field("code_tva", tva.code_tva));
                        lft.Add(new Field("pvtht", tva.pvtht));
                        lft.Add(new Field("pvtttc", tva.pvtttc));
                        lft.Add(new Field("ecotaxeht", 0m));
                        lft.Add(new Field("ecotaxettc", 0m));
                        lft.Add(new Field("tva", tva.tva));
                        lft.Add(new Field("remisettc", tva.remisettc));
                        lft.Add(new Field("remiseht", tva.remiseht));
                        lft.Add(new Field("remiseartttc", tva.remiseartttc));
                        lft.Add(new Field("remiseartht", tva.remiseartht));
                        lft.Add(new Field("code_ligne", ++code_ligne));
                        ins.Add(new InsInsertMagic("tvafacture", lft.ToArray()));

                        // Invoice totals are summed from the buckets, not from the individual
                        // rows.
                        totalpvtttc += tva.pvtttc;
                        totalpvtht += tva.pvtht;
                        sbtaux.AppendFormat("{0}\t{1}\t", Signature.FormatNF525DocumentTaxe(tva.taxe1), Signature.FormatNF525DocumentDecimal(tva.pvtttc));
                    }

                    List<Field> lff = new List<Field>();
                    lff.Add(new Field("version", 364791569817010176L));
                    // Invoices always take heure from t_lastmodif.
                    DateTime heure = (DateTime)ctx.SQLReader(string.Format("SELECT t_lastmodif FROM facture WHERE no_facture = {0}", no_facture));
                    lff.Add(new Field("heure", StringSQL.FormatSQLDateTime(heure)));
                    lff.Add(new Field("n_ligne", cpt));
                    lff.Add(new Field("pvtht", totalpvtht));
                    lff.Add(new Field("pvtttc", totalpvtttc));
                    lff.Add(new Field("ecotaxeht", 0m));
                    lff.Add(new Field("ecotaxettc", 0m));
                    lff.Add(new Field("no_rev_profil", no_profile));
                    lff.Add(new Field("ticket", 1));
                    // The trailing tab is trimmed; two rates give "r1\ta1\tr2\ta2".
                    lff.Add(new Field("montantpartaux", sbtaux.ToString().TrimEnd('\t')));
                    lff.Add(new Field("signature", "#\t#\t#"));

                    // The invoice header update is keyed by a MagicField holding no_facture.
                    ins.Add(new InsUpdateMagic(Tables.facture.ToString(), lff.ToArray(), new MagicField("no_facture", no_facture)));

                    // Invoice sends pass an empty list of store targets.
                    ctx.SendToReplicateur(ins, Constantes.RepPriorities.Stock, Constantes.JobTypes.Logiciel, new string[0]);
                    if (DateTime.UtcNow.Hour >= 6 && DateTime.UtcNow.Hour < 21)
                    {
                        Thread.Sleep(50);
                    }
                }
            }
            while (onemore);

            // Runs once, after all passes have finished.
            ctx.Logs.NF525.Audit260_InitialisationDonnees(null);
            
            
        }

        /// <summary>
        /// Reads rows with nine columns in a fixed order (rate, tax code, TTC, HT, tax, then four
        /// discounts) and adds each row to the bucket for its rate. A bucket is created the first
        /// time its rate appears, with that row's code_tva; no_ligvte is never set here. The row
        /// count is added to cpt only after the query returns.
        /// </summary>
        void CaclulTvaFacuture(ContexteMetier ctx, string query, Dictionary<decimal, _tva> dictvafacuture, ref int cpt)
        {
            int _cpt = 0;
            ctx.SQLReader(query, (data) =>
            {
                _cpt++;
                int cptdetvte = 0;
                decimal taxe1 = data.DataReader.GetDecimal(cptdetvte++);
                int code_tva = data.DataReader.GetInt32(cptdetvte++);
                decimal pvtttc = data.DataReader.GetDecimal(cptdetvte++);
                decimal pvtht = data.DataReader.GetDecimal(cptdetvte++);
                decimal tva = data.DataReader.GetDecimal(cptdetvte++);
                decimal remisettc = data.DataReader.GetDecimal(cptdetvte++);
                decimal remiseht = data.DataReader.GetDecimal(cptdetvte++);
                decimal remiseartttc = data.DataReader.GetDecimal(cptdetvte++);
                decimal remiseartht = data.DataReader.GetDecimal(cptdetvte++);

                if (!dictvafacuture.ContainsKey(taxe1))//tva de base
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

            });
            cpt += _cpt;
        }

        /// <summary>
        /// Builds a detail label from columns 1 to 12 of the descriptive query, skipping column 0;
        /// null columns become null strings. With a code and a model, parts are chosen by
        /// TypeAffichageVte flags in a fixed order and joined by SansChaineVide. With a code but no
        /// model it returns the bracketed barcode followed by "Article inexistant"; with no code it
        /// falls back to the sous-famille label.
        /// </summary>
        private string _FormatDescriptif(ContexteMetier ctx, SQLReaderResult data, bool Type = true)
        {
            int cpt = 1;
            Func<int, string> getstring = (index) => data.DataReader.IsDBNull(index) ? null : data.DataReader.GetString(index);

            string code = getstring(cpt++);
            string code_modele = getstring(cpt++);
            string libelle_long = getstring(cpt++);
            string marque = getstring(cpt++);
            string n1 = getstring(cpt++);
            string n2 = getstring(cpt++);
            string n3 = getstring(cpt++);
            string n4 = getstring(cpt++);
            string critmod = getstring(cpt++);
            string libelle_sous_famille = getstring(cpt++);
            string refrigerablesurgele = getstring(cpt++);
            string tailleenvente = getstring(cpt++);

            if (code != null)
            {
                if (code_modele != null)
                {
                    List<string> libelle = new List<string>();

                    // Type defaults to true and the only call here leaves it that way, so the
                    // bracketed barcode leads the label.
                    if (Type)
                    {
                        libelle.Add(string.Format("[{0}]", FormatString.FormatageCodeBarre(code)));
                    }
                    if ((ctx.UserParams.LocalComportement.OptionVente.TypeAffichageVte & TypeAffichageVte.MajusculeDansItemVente) != 0)
                    {
                        libelle.Add(code_modele.ToUpper());
                    }

                    if ((ctx.UserParams.LocalComportement.OptionVente.TypeAffichageVte & TypeAffichageVte.LibelleLongFournisseur) != 0)
                    {
                        libelle.Add(FormatString.Style(libelle_long));
                    }

                    if ((ctx.UserParams.LocalComportement.OptionVente.TypeAffichageVte & TypeAffichageVte.MarqueaucodeMODELE) != 0)
                    {
                        libelle.Add(FormatString.Style(marque));
                    }

                    if ((ctx.UserParams.LocalComportement.OptionVente.TypeAffichageVte & TypeAffichageVte.H3CommaH1CommaH2CommaH4) != 0)
                    {
                        libelle.Add(FormatString.SansChaineVide(FormatString.Style(n1), FormatString.Style(n2), FormatString.Style(n3), FormatString.Style(n4)));
                    }

                    if ((ctx.UserParams.LocalComportement.OptionVente.TypeAffichageVte & TypeAffichageVte.TailleEnVente) != 0)
                    {
                        libelle.Add(FormatString.Style(critmod));
                    }

                    if ((ctx.UserParams.LocalComportement.OptionVente.TypeAffichageVte & TypeAffichageVte.LibelleSousFamille) != 0)
                    {
                        // The LibelleSousFamille flag adds the last column, upper-cased, in
                        // parentheses.
                        libelle.Add(string.Format("({0})", tailleenvente.ToUpper()));
                    }

                    return (FormatString.SansChaineVide(libelle));
                }
                else
                {
                    return (LoadPack.StringFormat("[{0}] Article inexistant", FormatString.FormatageCodeBarre(code)));
                }
            }
            else
            {
                return (ProcedureFormatage.PSousFamille(ctx.UserParams, null, refrigerablesurgele, libelle_sous_famille));
            }
        }

        /// <summary>
        /// Running totals for one tax rate; no_ligvte is only filled on the ticket path.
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
    }
}
