/*
 * Merges one client record into another and manages the distribution-list links of the member held
 * in the loaded family object. The list methods all walk the "clidiffusionlien" children of the
 * "membre" table under _FamilleClient, so that object tree must be loaded before they are called.
 * Changes there are marks (Delete, Restore, new rows) on the tree, not direct SQL. The merge reads
 * current values from the database and builds one ordered batch of replication instructions: it
 * re-points foreign keys, combines totals, picks non-empty values, deletes or quarantines the
 * absorbed rows and records old-to-new id mappings. That batch is sent to the replicator inside a
 * transaction that is rolled back on any exception.
 */
using System;
using RepMetier;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;

using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.Common; // pour DbCommand
using System.Data.SqlClient;


using TemplateObjet;

namespace torbeZo
{
    public partial class MetierClient : RepMetier.CMetier
    {
        public const int MaxEntrance = 2;

        /// <summary>
        /// Filled on the first call to the instance GetDiffusions and then reused, so lists added
        /// to the database later are not seen by this instance.
        /// </summary>
        private List<Diffusion> _ListDiffusion;

        #region Constantes
        /// <summary>
        /// Lowercase, unaccented names joined by ", "; each continuation piece starts with the
        /// comma so the concatenation keeps the separator between pieces.
        /// </summary>
        public const string paysUE = "allemagne, autriche, belgique, bulgarie, chypre, croatie, danemark, espagne, estonie" +
                                ", finlande, france, grece, hongrie, irlande, italie, lettonie, lituanie, luxembourg" +
                                ", malte, pays-bas, pologne, portugal, republique tcheque, roumanie, slovaquie, slovenie, suede";

        /// <summary>
        /// Courrier, Mail and TicketParMail are single bits (16384, 32768, 65536), while
        /// MailingParSMS is 16384 + 32768 and MailingParTel is 16384 + 65536, so a bit test with
        /// those two also matches the single bits they contain.
        /// </summary>
        public const long MailingParCourrier = 16384;
        public const long MailingParMail = 32768;
        public const long MailingParSMS = 49152;
        public const long MailingParTel = 81920;
        public const long TicketParMail = 65536;

        /// <summary>
        /// Upper bounds for day and month parts; MinYear below is the lower bound for a year.
        /// </summary>
        public const int MaxDay = 31;
        public const int MaxMonth = 12;

        public const int MinYear = 1850;
        #endregion

        /// <summary>
        /// Root of the loaded object tree that every distribution-list method below navigates
        /// through GetTable("membre").
        /// </summary>
        private RepMetier.TClassTable _FamilleClient;
        private RepMetier.TClassTable _Membre;

        private bool IsTypeInsWriteUI = false;
        public bool isWeb = false;

        /// <summary>
        /// Retourne la liste des diffusions possible.
        /// </summary>
        public List<Diffusion> GetDiffusions(RepGestionBase.ContexteMetier ContexteMetier)
        {
            // Only a null field triggers the query, so an empty result is cached too, and the
            // ContexteMetier passed on later calls is ignored.
            if (this._ListDiffusion == null)
                this._ListDiffusion = MetierClient.GetDiffusions(ContexteMetier, this);
            return _ListDiffusion;
        }

        /// <summary>
        /// Runs the query on every call and builds one Diffusion per non-quarantined row, from
        /// column 0 as Int64 and the label in column 1.
        /// </summary>
        public static List<Diffusion> GetDiffusions(RepGestionBase.ContexteMetier ContexteMetier, MetierClient MetierClient)
        {
            List<Diffusion> listdiffusion = new List<Diffusion>();
            ContexteMetier.SQLReader("SELECT no_clidiffusion, libelle FROM clidiffusion WHERE quarantaine = 0",
                (data) =>
                {
                    listdiffusion.Add(new Diffusion(MetierClient, data.DataReader.GetInt64(0),
                        data.DataReader.GetString(1)));
                });
            return listdiffusion;
        }

        /// <summary>
        /// The first link carrying this id decides: true if it is not marked for deletion, false if
        /// it is, and false when no link has this id.
        /// </summary>
        public bool IsListeDiffusion(long No_CliDiffusion)
        {
            foreach (TClassTable Tclasstable in _FamilleClient.GetTable("membre").GetTables("clidiffusionlien"))
            {
                if ((Int64)Tclasstable["no_clidiffusion"] == No_CliDiffusion)
                    return !Tclasstable.A_Supprimer;
            }
            return false;
        }

        /// <summary>
        /// Unlike IsListeDiffusion, it does not check A_Supprimer, so ids of links already marked
        /// for deletion are still returned.
        /// </summary>
        public System.Collections.Generic.List<long> GetListesDiffusion()
        {
            System.Collections.Generic.List<long> list=new List<long>();
            foreach (TClassTable Tclasstable in _FamilleClient.GetTable("membre").GetTables("clidiffusionlien"))
            {
                list.Add((Int64)Tclasstable["no_clidiffusion"]);
            }

            return list;
        }

        /// <summary>
        /// Every link with this id is marked, not just the first; AddListDiffusion can later bring
        /// such a link back with Restore.
        /// </summary>
        public void RemoveListDiffustion(Int64 No_CliDiffusion)
        {
            foreach (TClassTable Tclasstable in _FamilleClient.GetTable("membre").GetTables("clidiffusionlien"))
            {
                if ((Int64)Tclasstable["no_clidiffusion"] == No_CliDiffusion)
                    Tclasstable.Delete();
            }
        }

        public void RemoveListDiffustionAll()
        {
            foreach (TClassTable tclasstable in _FamilleClient.GetTable("membre").GetTables("clidiffusionlien"))
            {
                tclasstable.Delete();
            }
        }

        /// <summary>
        /// An existing link with this id is restored instead of adding a second one, so calling it
        /// twice for the same id leaves one link.
        /// </summary>
        public void AddListDiffusion(Int64 No_CliDiffusion)
        {
            foreach (TClassTable Tclasstable in _FamilleClient.GetTable("membre").GetTables("clidiffusionlien"))
            {
                if ((Int64)Tclasstable["no_clidiffusion"] == No_CliDiffusion)
                {
                    Tclasstable.Restore();
                    return;
                }
            }

            TClassTable Class = _FamilleClient.GetTable("membre").GetTables("clidiffusionlien").AddNewClassTable();
            Class["no_clidiffusion"] = No_CliDiffusion;
            // Stores today's UTC date with the time part dropped, e.g. 23:30 UTC on the 5th gives
            // the 5th at 00:00.
            Class["dateentrer"] = DateTime.UtcNow.Date;
        }

        /// <summary>
        /// A null list removes every link; otherwise, with links {3, 5} and input [5, 7], link 3 is
        /// marked deleted, 5 is restored and 7 is added. An empty list marks all links and adds
        /// none, and a repeated id finds the link just added and only restores it.
        /// </summary>
        public void SetListDiffustion(List<long> No_CliDiffusions)
        {
            if (No_CliDiffusions == null)
            {
                this.RemoveListDiffustionAll();
                return;
            }
            foreach (TClassTable tclasstable in _FamilleClient.GetTable("membre").GetTables("clidiffusionlien"))
            {
                if (!No_CliDiffusions.Contains((Int64)tclasstable["no_clidiffusion"]))
                    tclasstable.Delete();
            }

            foreach (long id in No_CliDiffusions)
            {
                this.AddListDiffusion(id);
            }
        }

        #region Fusion
        /// <summary>
        /// Absorbs no_membreAFusionner into no_membreConserver. Every SQL change is queued in one
        /// Instructions batch that is sent only after all reads succeed, and the transaction is
        /// committed after sending. Equal ids return before any logging or transaction.
        /// </summary>
        public static void FusionUnClient(ContexteMetier ContexteMetier, long no_membreConserver, long no_membreAFusionner)
        {
            Instructions instructions = new Instructions();

            // Ces 2 nos doivent être différent.
            if (no_membreConserver == no_membreAFusionner)
                return;
            using (var l = ContexteMetier.UseLog("Fusion Client"))
            {
                // Both members are loaded here only to write their descriptions to the log.
                MetierClient MetierMembreAFusionner = MetierClient.LoadFromClient(ContexteMetier, no_membreAFusionner);
                MetierClient MetierMembreConserver = MetierClient.LoadFromClient(ContexteMetier, no_membreConserver);
                ContexteMetier.Logs.Info("Fusion de : " + MetierMembreAFusionner.ToString());
                ContexteMetier.Logs.Info("vers : " + MetierMembreConserver.ToString());
                // All reads below and the final send happen inside this transaction, which the
                // catch blocks roll back on failure.
                ContexteMetier.Transaction();
                try
                {
                    // Each _Update re-points rows of one table from the absorbed member to the
                    // kept one; mvtent is updated twice because it references a member in two
                    // columns.
                    instructions.Add(_Update("bon", "no_membre", no_membreConserver, no_membreAFusionner));
                    instructions.Add(_Update("facture", "no_membre", no_membreConserver, no_membreAFusionner));
                    instructions.Add(_Update("si_entcdecli", "no_membre", no_membreConserver, no_membreAFusionner));
                    instructions.Add(_Update("ts_suivis", "no_membre", no_membreConserver, no_membreAFusionner));
                    instructions.Add(_Update("mvtent", "no_membre", no_membreConserver, no_membreAFusionner));
                    instructions.Add(_Update("mvtent", "no_membrevte", no_membreConserver, no_membreAFusionner));
                    instructions.Add(_Update("barreent", "no_membre", no_membreConserver, no_membreAFusionner));
                    instructions.Add(_Update("adresses", "no_membre", no_membreConserver, no_membreAFusionner));
                    instructions.Add(_Update("cp_carte", "no_membre", no_membreConserver, no_membreAFusionner));
                    instructions.Add(_Update("cachemembre", "no_membre", no_membreConserver, no_membreAFusionner));
                    instructions.Add(_Update("freepry", "no_membre", no_membreConserver, no_membreAFusionner));
                    // Rows for a mailing both members share are removed on the absorbed side
                    // before re-pointing, so each mailing keeps a single row.
                    instructions.Add(UpdateDouble(ContexteMetier, "mailingmembre", "no_mailing", "membre", no_membreConserver, no_membreAFusionner));
                    // Rows that reference the absorbed member in either column are deleted rather
                    // than re-pointed.
                    instructions.Add(_Delete("membrenotdouble", "no_membre", no_membreAFusionner));
                    instructions.Add(_Delete("membrenotdouble", "no_membredouble", no_membreAFusionner));
                    instructions.Add(UpdateDouble(ContexteMetier, "cpt_compte", "compte", "membre", no_membreConserver, no_membreAFusionner));
					// Cards are merged per card type before re_client rows of the absorbed member
					// are deleted.
					instructions.Add(UpdateCarte(ContexteMetier, no_membreConserver, no_membreAFusionner));
					instructions.Add(_Delete("re_client", "no_membre", no_membreAFusionner));

					// Remplissage des informations du membre conservé.
					bool retro = false;
                    // Must run before any test of retro below, since this call is what sets it.
                    instructions.Add(ReadSQLMembre(ContexteMetier, no_membreConserver, no_membreAFusionner, ref retro));

                    // Gestion des Famille (lecture)
                    long nbFamille = ReadSQL(ContexteMetier, string.Format("SELECT Count(*) FROM membre WHERE no_familleclient IN(SELECT no_familleclient FROM membre WHERE no_membre = {0})", no_membreAFusionner));
                    // ReadSQL casts its result to long, so each of these lookups must return one
                    // integer value.
                    long no_famConserver = ReadSQL(ContexteMetier, string.Format("SELECT no_familleclient FROM membre WHERE no_membre = {0}", no_membreConserver));
                    long no_famAFusionner = ReadSQL(ContexteMetier, string.Format("SELECT no_familleclient FROM membre WHERE no_membre = {0}", no_membreAFusionner));
                    if (nbFamille == 1)
                        instructions.Add(ReadSQLFamille(ContexteMetier, no_famConserver, no_famAFusionner));

                    if (nbFamille == 1)
                    {
                        // Gestion des adresses (lecture)
                        long no_AdressesConserver = ReadSQL(ContexteMetier, string.Format("SELECT no_adresses FROM familleclient WHERE no_familleclient = {0}", no_famConserver));
                        long no_AdressesAFusionner = ReadSQL(ContexteMetier, string.Format("SELECT no_adresses FROM familleclient WHERE no_familleclient = {0}", no_famAFusionner));

                        // Mise à jour des en-tête
                        instructions.Add(_Update("facture", "no_familleclient", no_famConserver, no_famAFusionner));
                        instructions.Add(UpdateDouble(ContexteMetier, "cpt_compte", "compte", "familleclient", no_famConserver, no_famAFusionner));

                        // Parcel and order rows pointing at the absorbed address are moved to the
                        // kept address.
                        instructions.Add(_Update("si_colis", "no_adresses", no_AdressesConserver, no_AdressesAFusionner));
                        instructions.Add(_Update("si_entcde_adr_liv", "no_adresses", no_AdressesConserver, no_AdressesAFusionner));
                        instructions.Add(_Update("si_entcdecli", "no_adresses", no_AdressesConserver, no_AdressesAFusionner));

                        instructions.Add(ReadSQLAdresses(ContexteMetier, no_AdressesConserver, no_AdressesAFusionner));

                        // Quarantine is an update of the absorbed address row by its id; otherwise
                        // the row is deleted.
                        if (retro)
                            instructions.Add(new RepGestionBase.Replication.InstructionUpdate("adresses", new Field[] { new Field("quarantaine", 1) }, no_AdressesAFusionner.ToString()));
                        else
                            instructions.Add(_Delete("adresses", no_AdressesAFusionner));

                        // The old-to-new address mapping is queued whether the row was quarantined
                        // or deleted.
                        instructions.Add(_InsertMappage("adresses", no_AdressesConserver, no_AdressesAFusionner));

                    }

                    if (retro)
                        instructions.Add(new RepGestionBase.Replication.InstructionUpdate("membre",
                            new Field[] { new Field("quarantaine", 1), new Field("mail", $"{no_membreAFusionner}@xxx.x") }, no_membreAFusionner.ToString()));
                    else
                        instructions.Add(_Delete("membre", no_membreAFusionner));
                    instructions.Add(_InsertMappage("membre", no_membreConserver, no_membreAFusionner));

                    // The family row is deleted and mapped only when the absorbed member was alone
                    // in it and not kept for retro.
                    if (nbFamille == 1 && !retro)
                    {
                        instructions.Add(_Delete("familleclient", no_famAFusionner));
                        instructions.Add(_InsertMappage("familleclient", no_famConserver, no_famAFusionner));
                    }
                    // Gestion Etat Carte
                    var MetierCartesClientConserver = MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, no_membreConserver);
                    HashSet<long> ids = new HashSet<long>();
                    foreach (MetierCarteClient Metier in MetierCartesClientConserver)
                    {
                        ids.Add(Metier.GetCarteClientNoTypeCarte());
                        Metier.SendToReplicateurHisCarte(ContexteMetier, MetierCarteClient.TypeModification.FixeFusionConserver);
                    }
                    var MetierCartesClientAFusionner = MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, no_membreAFusionner);
                    foreach (MetierCarteClient Metier in MetierCartesClientAFusionner)
                    {
                        Metier.SendToReplicateurHisCarte(ContexteMetier, ids.Contains(Metier.GetCarteClientNoTypeCarte()) ?
                            MetierCarteClient.TypeModification.FixeFusionDoublon : MetierCarteClient.TypeModification.FixeFusionAFusionner);
                    }
                    // Stamps the kept member's t_lastmaj with local time, after all other
                    // instructions in the batch.
                    instructions.Add(new RepGestionBase.Replication.InsUpdateMagic("membre",
                            new Field[] { new Field("t_lastmaj", DateTime.Now) }, no_membreConserver));

                    // Envoi les instructions SQL
                    ContexteMetier.SendToReplicateur(instructions, RepCommon.Constantes.RepPriorities.Immediately, RepCommon.Constantes.JobTypes.Db);

                    // Active le traitement
                    ContexteMetier.Commit();
                }
                catch (CancelException)
                {
                    // A cancellation undoes the transaction and returns normally, so the caller is
                    // not told. Other exceptions roll back and are rethrown.
                    ContexteMetier.RollBack();
                }
                catch
                {
                    ContexteMetier.RollBack();
                    throw;
                }
            }
        }

        /// <summary>
        /// Generic de-duplication before re-pointing. The placeholders are replaced as text; with
        /// ("mailingmembre", "no_mailing", "membre") the query becomes "SELECT no_mailing, Count(*)
        /// FROM mailingmembre WHERE no_membre = {0} or no_membre = {1} GROUP BY no_mailing HAVING
        /// Count(*) &gt; 1". This lists the keys held by both owners.
        /// </summary>
        private static RepGestionBase.Replication.Instructions UpdateDouble(ContexteMetier ContexteMetier, string tableDouble, string RefKey, string tableFusion, long no_Conserver, long no_AFusionner)
        {
            RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();

            string query = ("SELECT RefKey, Count(*) FROM tableDouble WHERE no_tableFusion = {0} or "
                + " no_tableFusion = {1} GROUP BY RefKey HAVING Count(*) > 1").Replace("tableFusion", tableFusion)
                                                                             .Replace("tableDouble", tableDouble).Replace("RefKey", RefKey);
            var datas = ReadSQLliste(ContexteMetier, string.Format(query, no_Conserver, no_AFusionner));
            foreach (var l in datas)
            {
                // For each shared key only the absorbed owner's row is deleted, and this comes
                // before the update below so that re-pointing cannot leave two rows for one key.
                instructions.Add(_Delete(tableDouble, "no_" + tableFusion, RefKey, no_AFusionner, l));
            }
            instructions.Add(_Update(tableDouble, "no_" + tableFusion, no_Conserver, no_AFusionner));

            return instructions;
        }

        /// <summary>
        /// For each card type both members hold, it merges the absorbed card into the kept one: it
        /// re-points child rows, combines counters and dates, deletes the absorbed card and records
        /// the mapping. Cards of types only the absorbed member holds are then moved as they are.
        /// </summary>
        private static RepGestionBase.Replication.Instructions UpdateCarte(ContexteMetier ContexteMetier, long no_membreConserver, long no_membreAFusionner)
        {
            RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();

            // charge les cartes qui sont en double
            string query = "SELECT no_typecarte, Count(*) FROM carte WHERE no_membre = {0} or "
                + " no_membre = {1} GROUP BY no_typecarte HAVING Count(*) > 1";
            foreach (long no_typecarte in ReadSQLliste(ContexteMetier, string.Format(query, no_membreConserver, no_membreAFusionner)))
            {
                // récupère les 2 no_carte qui sont en double
                long no_carteConserver = ReadSQL(ContexteMetier, string.Format("SELECT no_carte FROM carte WHERE no_membre = {0} and no_typecarte = {1}", no_membreConserver, no_typecarte));
                long no_carteAFusionner = ReadSQL(ContexteMetier, string.Format("SELECT no_carte FROM carte WHERE no_membre = {0} and no_typecarte = {1}", no_membreAFusionner, no_typecarte));

                // Gestion des en-têtes (update)
                instructions.Add(_Update("codecarte", "no_carte", no_carteConserver, no_carteAFusionner));
                instructions.Add(_Update("ligvte", "no_carte", no_carteConserver, no_carteAFusionner));
                instructions.Add(_Update("cartepointflottant", "no_carte", no_carteConserver, no_carteAFusionner));
                instructions.Add(_Update("his_carte", "no_carte", no_carteConserver, no_carteAFusionner));
                instructions.Add(ReadSQLCarte(ContexteMetier, no_carteConserver, no_carteAFusionner));
                // The absorbed card is deleted by member and type rather than by its card id,
                // after its children were moved.
                instructions.Add(_Delete("carte", "no_membre", "no_typecarte", no_membreAFusionner, no_typecarte));
                instructions.Add(_InsertMappage("carte", no_carteConserver, no_carteAFusionner));
            }
            // update les no_membre pour ceux qui possèdent un numéro de cate unique.
            instructions.Add(_Update("carte", "no_membre", no_membreConserver, no_membreAFusionner));

            return instructions;
        }

        /// <summary>
        /// Returns the query's single result cast to long; a missing or non-integer result throws,
        /// and FusionUnClient then rolls back.
        /// </summary>
        private static long ReadSQL(ContexteMetier ContexteMetier, string Query)
        {
            return (long)ContexteMetier.SQLReader(Query);
        }

        private static List<long> ReadSQLliste(ContexteMetier ContexteMetier, string Query)
        {
            return ContexteMetier.SqlList<long>(Query);
        }

        /// <summary>
        /// Reads the absorbed card's counters and builds one update of the kept card with "+"
        /// fields so the counters combine. date_passage takes the later date, date_emit the earlier
        /// and date_validite the later. It returns null when the absorbed card has no row.
        /// </summary>
        private static RepGestionBase.Replication.Instruction ReadSQLCarte(ContexteMetier ContexteMetier, long no_carteConserver, long no_carteAFusionner)
        {
            Instruction instruction = null;
            string CodatemptyDate = "%nil%";

            ContexteMetier.SQLReader(
                $"SELECT n_article, vente, n_passage, montant_cadeaux, total_vente, total_article, total_passage, n_point, " +
                $" GREATEST (date_passage, (SELECT date_passage FROM carte WHERE no_carte = {no_carteConserver})), " +
                $"LEAST (date_emit, (SELECT date_emit FROM carte WHERE no_carte = {no_carteConserver})), " +
                $"GREATEST (date_validite, (SELECT date_validite FROM carte WHERE no_carte = {no_carteConserver})), " +
                $"'{CodatemptyDate}' " +
                $"FROM carte WHERE no_carte = {no_carteAFusionner}", (data) =>
                {
                    // si null, le champ n'est pas mis à jour
                    Field fieldCodateValidity = new Field("date_validite", CodatemptyDate);

                    // Column 10 is the GREATEST over date_validite; only a non-null value replaces
                    // the marker field.
                    if (!data.DataReader.IsDBNull(10))
                    {
                        fieldCodateValidity = new Field("date_validite", data.DataReader.GetDateTime(10));
                    }

                    instruction = new RepGestionBase.Replication.InstructionUpdate("carte", new Field[] {
                        new UField("n_article", data.DataReader.GetInt32(0), "+"),
                        new UField("vente", data.DataReader.GetDecimal(1), "+"),
                        new UField("n_passage", data.DataReader.GetInt32(2), "+"),
                        new UField("montant_cadeaux", data.DataReader.GetDecimal(3), "+"),
                        new UField("total_vente", data.DataReader.GetDecimal(4), "+"),
                        new UField("total_article", data.DataReader.GetInt32(5), "+"),
                        new UField("total_passage", data.DataReader.GetInt32(6), "+"),
                        new UField("n_point", data.DataReader.GetInt32(7), "+"),
                        new Field("date_passage", data.DataReader.GetDateTime(8)),
                        new Field("date_emit", data.DataReader.GetDateTime(9)),
                        fieldCodateValidity }
                        , no_carteConserver.ToString());
                });
            return instruction;
        }

        /// <summary>
        /// Text fields keep the kept member's value unless it is empty. For example, kept tel1 ''
        /// and absorbed '0601' gives '0601', while kept '0102' stays '0102'. Day, month, year and
        /// criteria fields treat 0 as empty the same way, and totals and comptedepart are sent as
        /// "+" fields. It returns null and sets ips to false when the absorbed member has no row.
        /// </summary>
        private static RepGestionBase.Replication.Instruction ReadSQLMembre(ContexteMetier ContexteMetier, long no_membreConserver, long no_membreAFusionner, ref bool ips)
        {
            RepGestionBase.Replication.Instruction instruction = null;
            bool ips2 = false;
            ContexteMetier.SQLReader(
                $"SELECT COALESCE (NULLIF((SELECT tel1 FROM membre WHERE no_membre = {no_membreConserver}), ''), tel1), " + // 0
                $"t_totalavoir, t_totalcredit, t_totalarrhes, t_totalacompte, t_totalboncad, t_totalchcad, " + // 1 2 3 4 5 6
                $"COALESCE (NULLIF((SELECT tel2 FROM membre WHERE no_membre = {no_membreConserver}), ''), tel2), " + // 7
                $"COALESCE (NULLIF((SELECT mail FROM membre WHERE no_membre = {no_membreConserver}), ''), mail), " + // 8
                $"COALESCE (NULLIF((SELECT memo FROM membre WHERE no_membre = {no_membreConserver}), ''), memo), " + // 9
                $"COALESCE (NULLIF((SELECT motdepasse FROM membre WHERE no_membre = {no_membreConserver}), ''), motdepasse), " + // 10
                $"'' , " + // 11
                $"COALESCE (NULLIF((SELECT jj1 FROM membre WHERE no_membre = {no_membreConserver}), 0), jj1), " + // 12
                $"COALESCE (NULLIF((SELECT jj2 FROM membre WHERE no_membre = {no_membreConserver}), 0), jj2), " + // 13
                $"COALESCE (NULLIF((SELECT jj3 FROM membre WHERE no_membre = {no_membreConserver}), 0), jj3), " + // 14
                $"COALESCE (NULLIF((SELECT mm1 FROM membre WHERE no_membre = {no_membreConserver}), 0), mm1), " + // 15
                $"COALESCE (NULLIF((SELECT mm2 FROM membre WHERE no_membre = {no_membreConserver}), 0), mm2), " + // 16
                $"COALESCE (NULLIF((SELECT mm3 FROM membre WHERE no_membre = {no_membreConserver}), 0), mm3), " + // 17
                $"COALESCE (NULLIF((SELECT aa1 FROM membre WHERE no_membre = {no_membreConserver}), 0), aa1), " + // 18
                $"COALESCE (NULLIF((SELECT aa2 FROM membre WHERE no_membre = {no_membreConserver}), 0), aa2), " + // 19
                $"COALESCE (NULLIF((SELECT aa3 FROM membre WHERE no_membre = {no_membreConserver}), 0), aa3), " + // 20
                $"COALESCE (NULLIF((SELECT crit1 FROM membre WHERE no_membre = {no_membreConserver}), 0), crit1), " + // 21
                $"COALESCE (NULLIF((SELECT crit2 FROM membre WHERE no_membre = {no_membreConserver}), 0), crit2), " + // 22
                $"COALESCE (NULLIF((SELECT crit3 FROM membre WHERE no_membre = {no_membreConserver}), 0), crit3), " + // 23
                $"COALESCE (NULLIF((SELECT motdepasse FROM membre WHERE no_membre = {no_membreConserver}), ''), motdepasse), " + // 24
                $"motdepasse, " + // 25
                $"COALESCE((SELECT comptedepart FROM membre WHERE no_membre = {no_membreAFusionner}), 0), " + // 26
                $"COALESCE (NULLIF((SELECT tva_intra FROM membre WHERE no_membre = {no_membreConserver}), ''),tva_intra), " + // 27
                $"COALESCE (NULLIF((SELECT code_naf FROM membre WHERE no_membre = {no_membreConserver}), ''),code_naf), " + // 28
                $"COALESCE (NULLIF((SELECT raisonsociale FROM membre WHERE no_membre = {no_membreConserver}), ''),raisonsociale), " + // 29
                $"COALESCE (NULLIF((SELECT siret FROM membre WHERE no_membre = {no_membreConserver}), ''),siret)" + // 30
                $" FROM membre WHERE no_membre = {no_membreAFusionner} ", (data) =>
                {
                    instruction = new RepGestionBase.Replication.InstructionUpdate("membre", new Field[] {
                        new Field("tel1", data.DataReader.GetString(0)), // 0
                        new UField("t_totalavoir", data.DataReader.GetDecimal(1), "+"), // 1
                        new UField("t_totalcredit", data.DataReader.GetDecimal(2), "+"), // 2
                        new UField("t_totalarrhes", data.DataReader.GetDecimal(3), "+"), // 3
                        new UField("t_totalacompte", data.DataReader.GetDecimal(4), "+"), // 4
                        new UField("t_totalboncad", data.DataReader.GetDecimal(5), "+"), // 5
                        new UField("t_totalchcad", data.DataReader.GetDecimal(6), "+"), // 6
                        new Field("tel2", data.DataReader.GetString(7)), // 7
                        new Field("mail", data.DataReader.GetString(8)), // 8
                        new Field("memo", data.DataReader.GetString(9)), // 9
                        new Field("motdepasse", data.DataReader.GetString(10)), // 10
                        new Field("jj1", data.DataReader.GetString(12)), // 12
                        new Field("jj2", data.DataReader.GetString(13)), // 13
                        new Field("jj3", data.DataReader.GetString(14)), // 14
                        new Field("mm1", data.DataReader.GetString(15)), // 15
                        new Field("mm2", data.DataReader.GetString(16)), // 16
                        new Field("mm3", data.DataReader.GetString(17)), // 17
                        new Field("aa1", data.DataReader.GetString(18)), // 18
                        new Field("aa2", data.DataReader.GetString(19)), // 19
                        new Field("aa3", data.DataReader.GetString(20)), // 20
                        new Field("crit1", data.DataReader.GetString(21)), // 21
                        new Field("crit2", data.DataReader.GetString(22)), // 22
                        new Field("crit3", data.DataReader.GetString(23)), // 23
                        new UField("comptedepart", data.DataReader.GetDecimal(26), "+"), // 26
                        new Field("tva_intra", data.DataReader.GetString(27)), // 27
                        new Field("code_naf", data.DataReader.GetString(28)), // 28
                        new Field("raisonsociale", data.DataReader.GetString(29)), // 29
                        new Field("siret", data.DataReader.GetString(30)) } // 30
                        , no_membreConserver.ToString());
                    // Pour la rétro
                    ips2 = data.DataReader.GetString(25) != ""; // 25
                });
            // The flag goes through a local because C# lambdas cannot capture a ref parameter, so
            // it is copied out after the reader finishes.
            ips = ips2;
            return instruction;
        }

        /// <summary>
        /// Keeps the earlier creation date of the two families and sends the absorbed family's six
        /// totals as "+" fields on the kept family; it returns null if the absorbed family has no
        /// row.
        /// </summary>
        private static RepGestionBase.Replication.Instruction ReadSQLFamille(ContexteMetier ContexteMetier, long no_familleClientConserver, long no_familleClientAFusionner)
        {
            Instruction instruction = null;
            ContexteMetier.SQLReader(
                $"SELECT LEAST (date_create, (SELECT date_create FROM familleclient WHERE no_familleclient = {no_familleClientConserver})), " + // 0
                $"t_totalavoir, t_totalcredit, t_totalarrhes, t_totalacompte, t_totalboncad, t_totalchcad " + // 1 2 3 4 5 6
                $"FROM familleclient WHERE no_familleclient = {no_familleClientAFusionner}", (data) =>
                {
                    instruction = new RepGestionBase.Replication.InstructionUpdate("familleclient", new Field[] {
                        new Field("date_create", data.DataReader.GetDateTime(0)),
                        new UField("t_totalavoir", data.DataReader.GetDecimal(1), "+"),
                        new UField("t_totalcredit", data.DataReader.GetDecimal(2), "+"),
                        new UField("t_totalarrhes", data.DataReader.GetDecimal(3), "+"),
                        new UField("t_totalacompte", data.DataReader.GetDecimal(4), "+"),
                        new UField("t_totalboncad", data.DataReader.GetDecimal(5), "+"),
                        new UField("t_totalchcad", data.DataReader.GetDecimal(6), "+") }
                        , no_familleClientConserver.ToString());
                });
            return instruction;
        }

        /// <summary>
        /// tel1 and fax are chosen one by one, keeping the kept value unless it is empty. The five
        /// postal fields are chosen as a block: if the kept address has a non-empty code_postal,
        /// all five come from it, and otherwise all five come from the absorbed address, so lines
        /// from two addresses are never mixed.
        /// </summary>
        private static RepGestionBase.Replication.Instruction ReadSQLAdresses(ContexteMetier ContexteMetier, long no_AdressesConserver, long no_AdressestAFusionner)
        {
            Instruction instruction = null;
            ContexteMetier.SQLReader(
                $"SELECT COALESCE (NULLIF((SELECT tel1 FROM adresses WHERE no_adresses = {no_AdressesConserver}), ''), tel1),\r\n" + // 0
                $"COALESCE (NULLIF((SELECT fax FROM adresses WHERE no_adresses = {no_AdressesConserver}), ''), fax), \r\n" + // 1
                $"CASE WHEN (SELECT code_postal FROM adresses WHERE no_adresses = {no_AdressesConserver}) <> '' THEN (SELECT adresse1 FROM adresses WHERE no_adresses = {no_AdressesConserver}) ELSE adresse1 END, \r\n" + // 2
                $"CASE WHEN (SELECT code_postal FROM adresses WHERE no_adresses = {no_AdressesConserver}) <> '' THEN (SELECT adresse2 FROM adresses WHERE no_adresses = {no_AdressesConserver}) ELSE adresse2 END, \r\n" + // 3
                $"CASE WHEN (SELECT code_postal FROM adresses WHERE no_adresses = {no_AdressesConserver}) <> '' THEN (SELECT adresse3 FROM adresses WHERE no_adresses = {no_AdressesConserver}) ELSE adresse3 END, \r\n" + // 4
                $"CASE WHEN (SELECT code_postal FROM adresses WHERE no_adresses = {no_AdressesConserver}) <> '' THEN (SELECT code_postal FROM adresses WHERE no_adresses = {no_AdressesConserver}) ELSE code_postal END, \r\n" + // 5
                $"CASE WHEN (SELECT code_postal FROM adresses WHERE no_adresses = {no_AdressesConserver}) <> '' THEN (SELECT ville FROM adresses WHERE no_adresses = {no_AdressesConserver}) ELSE ville END  \r\n" + // 6
                $"FROM adresses WHERE no_adresses = {no_AdressestAFusionner} "
                , (data) =>
                {
                    instruction = new RepGestionBase.Replication.InstructionUpdate("adresses", new Field[] {
                        new Field("tel1", data.DataReader.GetString(0)),
                        new Field("fax", data.DataReader.GetString(1)),
                        new Field("adresse1", data.DataReader.GetString(2)),
                        new Field("adresse2", data.DataReader.GetString(3)),
                        new Field("adresse3", data.DataReader.GetString(4)),
                        new Field("code_postal", data.DataReader.GetString(5)),
                        new Field("ville", data.DataReader.GetString(6)) }
                        , no_AdressesConserver.ToString());
                });
            return instruction;
        }

        /// <summary>
        /// Builds "No_Nom = {0}" with the old id bound as the condition and the new id as the
        /// value; the doubled braces keep "{0}" as a literal placeholder.
        /// </summary>
        private static RepGestionBase.Replication.Instruction _Update(string Table, string No_Nom, long NewNo, long OldNo)
        {
            var update = new RepGestionBase.Replication.InstructionUpdateWithCondition(Table,
                new Field[] { new Field(No_Nom, NewNo) }, $"{No_Nom} = {{0}}", new Field(No_Nom, OldNo));
            update.Erreur = false;
            return update;
        }

        /// <summary>
        /// Records that OldNo of Table now maps to NewNo.
        /// </summary>
        private static RepGestionBase.Replication.Instruction _InsertMappage(string Table, long NewNo, long OldNo)
        {
            return new RepGestionBase.Replication.InstMappage(
                new Field("vno_interne", OldNo),
                new Field("rno_interne", NewNo),
                new Field("nomtable", Table));
        }

        /// <summary>
        /// Deletes a single row by its id given as text.
        /// </summary>
        private static RepGestionBase.Replication.Instruction _Delete(string Table, long OldNo)
        {
            var delete = new RepGestionBase.Replication.InstructionDelete(Table, OldNo.ToString());
            delete.Erreur = false;
            return delete;
        }

        /// <summary>
        /// Deletes every row whose No_Nom column equals OldNo.
        /// </summary>
        private static RepGestionBase.Replication.Instruction _Delete(string Table, string No_Nom, long OldNo)
        {
            var delete = new RepGestionBase.Replication.InstructionDeleteWithCondition(Table,$"{No_Nom} = {{0}}", new Field(No_Nom, OldNo));
            delete.Erreur = false;
            return delete;
        }

        /// <summary>
        /// Deletes rows matching both columns, such as the absorbed owner's row for one shared key.
        /// </summary>
        private static RepGestionBase.Replication.Instruction _Delete(string Table, string No_Nom1, string No_Nom2, long OldNo, long Ref)
        {
            var delete = new RepGestionBase.Replication.InstructionDeleteWithCondition(Table,$"{No_Nom1} = {{0}} AND {No_Nom2} = {{1}}", new Field(No_Nom1, OldNo), new Field(No_Nom2, Ref));
            delete.Erreur = false;
            return delete;
        }
        #endregion

    }
}
