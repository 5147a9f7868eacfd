/*
 * Loads sale tickets with their sold items, reads client families with their members from the
 * database in pages ordered by change time, and imports client records into local client objects.
 * Batch import runs through ImportationClient, which calls a supplied loader with a (date, member
 * number) cursor, passes each batch to the list Importation and moves the cursor to the last
 * client returned. Importation for one client finds or creates the local record and copies in only
 * the fields that are set. GetClients and the list Importation both hold the shared Semaphore
 * while they run, and country lookups are cached in the shared _Pays dictionary.
 */
using logger;
using norroZo;
using norroZo.MetaCentral;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepGestionSQL.AutoSql;
using RepMetier;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using TemplateObjet;
using TemplateObjet.API;
using WebServiceCore.SQL;
using static norroZo.MetaCentral.MetaCentral;
using Constantes = RepCommon.Constantes;


namespace torbeZo
{
    public partial class MetierClient : CMetier
    {
        public partial class WebConnextTicket : IAutoSql
        {
            public static PagedResult<WebConnextTicket> Load(ContexteMetier ctx, RepCommon.WebConnectConfig cfg, WebConnectFiltreClientVente filtreClient = null, DateTime? derniereModification = null, PagerConfig pager = null)
            {
                // A null prefix becomes an empty string, so the external-reference filter and the
                // prefixKey macro then use an empty prefix.
                string prefix = cfg.Prefix != null ? FormatString.SqlEscape(cfg.Prefix) : "";
                List<string> where = new List<string>();
                where.Add("m.no_membre is not null");
                if (derniereModification.HasValue)
                    where.Add(string.Format("l.t_lastmodif >= '{0}'", derniereModification.Value.ToString("u")));
                if (filtreClient != null)
                {
                    if (filtreClient.DerniereDateModif.HasValue)
                        where.Add(string.Format("m.t_lastmodif  >= '{0}'", filtreClient.DerniereDateModif.Value.ToString("u")));
                    // Keeps members that have a card passage on or after this date; this date goes
                    // through FormatSQLDate instead of the "u" format.
                    if (filtreClient.DerniereDateVente.HasValue)
                        where.Add(string.Format("m.no_membre IN (SELECT no_membre FROM carte WHERE date_passage >= '{0}')", StringSQL.FormatSQLDate(filtreClient.DerniereDateVente.Value)));
                    if (filtreClient.CarteModifier.HasValue)
                        where.Add(string.Format("m.no_membre IN (SELECT no_membre FROM carte WHERE t_lastmodif >= '{0}')", filtreClient.CarteModifier.Value.ToString("u")));
                    if (filtreClient.Nos != null && filtreClient.Nos.Length > 0)
                        where.Add(string.Format("@@No IN ({0})", string.Join(",", filtreClient.Nos)));
                    if (filtreClient.Mails != null && filtreClient.Mails.Length > 0)
                    {
                        where.Add(string.Format("@@Mail LIKE ANY (ARRAY[{0}])", StringSQL.GenerationINCote(filtreClient.Mails)));
                    }
                    if (filtreClient.Tels != null && filtreClient.Tels.Length > 0)
                    {
                        where.Add(string.Format("(m.tel1 LIKE ANY (ARRAY[{0}]) or m.tel2 LIKE ANY (ARRAY[{0}]))", StringSQL.GenerationINCote(filtreClient.Tels)));
                    }
                    if (filtreClient.ExtRefs != null && filtreClient.ExtRefs.Length > 0)
                    {
                        where.Add(string.Format("m.no_membre IN (SELECT no_membre FROM cachemembre WHERE prefix = '{0}' AND cle IN ({1}))", prefix, StringSQL.GenerationINCote(filtreClient.ExtRefs)));
                    }
                    if (filtreClient.DateVente.HasValue)
                    {
                        where.Add(string.Format("e.date_vte  >= '{0}'", filtreClient.DateVente.Value.ToString("u")));
                    }                        

                }
                // The ticket line is the base table and the rest are LEFT JOINs. Because the
                // member number must not be null, lines without a member are still dropped.
                var queryClient = new AutoSqlQuery<WebConnextTicket>("ligvte as l LEFT JOIN carte USING(no_carte) LEFT JOIN membre as m USING(no_membre)  LEFT JOIN entvte as e USING(no_entvte) LEFT JOIN magasin as mag USING(no_magasin)", string.Join(" AND ", where));
                queryClient.SetCustomMacro("prefixKey", prefix);
                PagedResult<WebConnextTicket> ret = PagedQuery<WebConnextTicket>.Run(ctx, queryClient, pager);
                // Maps each ticket id to its page item so detail rows can be attached to it.
                // Dictionary.Add throws if the page holds the same idTicket twice.
                Dictionary<long, WebConnextTicket> listdebit = new Dictionary<long, WebConnextTicket>();
                foreach (var item in ret.Items)
                {
                    listdebit.Add(item.idTicket, item);
                }

                // With no tickets on the page, the detail query would produce an empty "IN ()"
                // list, so it is skipped.
                if (listdebit.Count == 0)
                    return ret;

                // Fetches detail rows only for the ticket ids on this page.
                var queryDetail = new AutoSqlQuery<WebConnextDetailVente>("detvte d LEFT JOIN libelleproduit as lp USING(no_libelleproduit)", string.Format("no_ligvte IN ({0})", string.Join(",", listdebit.Keys)));
                // This extra aliased column carries each detail row's ticket id, which the reader
                // uses to find the parent ticket.
                queryDetail.AddColonne = "d.no_ligvte as idticket";
                ctx.SQLReader(queryDetail.BuildQuery(), (SQLReaderResult data) =>
                    {
                        var noligvte = ExtDataReader.GetInt64(data.DataReader, "idTicket");
                        // Detail rows whose ticket id is not in the map are ignored.
                        if (listdebit.ContainsKey(noligvte))
                        {
                            var detailvente = listdebit[noligvte];
                            // A ticket with no detail rows keeps a null detailVentes, because the
                            // array is created only when its first row arrives.
                            if (detailvente.detailVentes == null)
                                detailvente.detailVentes = new WebConnextDetailVente[0];
                            var detail = new WebConnextDetailVente();
                            detail.code = ExtDataReader.GetString(data.DataReader, "code");
                            detail.designation = ExtDataReader.GetString(data.DataReader, "designation");
                            detail.Qte = ExtDataReader.GetInt32(data.DataReader, "Qte");
                            detail.PVU = ExtDataReader.GetDecimal(data.DataReader, "pvu");
                            detail.PVT = ExtDataReader.GetDecimal(data.DataReader, "pvt");
                            detail.PVTHT = ExtDataReader.GetDecimal(data.DataReader, "pvtht");
                            detail.TVA = ExtDataReader.GetDecimal(data.DataReader, "tva");
                            detail.TauxTVA = ExtDataReader.GetDecimal(data.DataReader, "tauxtva");
                            detail.DerniereModification = ExtDataReader.GetDateTime(data.DataReader, "DerniereModification");
                            // The array is copied into a list, extended and turned back into an
                            // array for each row, so a ticket with n items is rebuilt n times.
                            var newlist = detailvente.detailVentes.ToList();
                            newlist.Add(detail);
                            detailvente.detailVentes = newlist.ToArray();
                        }
                    });


                return ret;

            }
        }

        /// <summary>
        /// Each field maps through AutoSqlAttribute to a detvte or libelleproduit column; Load
        /// fills its fields by column name from these rows.
        /// </summary>
        [DescriptionAttribute("Article vendue")]
        public class WebConnextDetailVente : IAutoSql
        {
            [AutoSqlAttribute("{detvte}.code", "Code barre de la vente")]
            public string code { get; set; }

            [AutoSqlAttribute("{libelleproduit}.libelle", "Désignation sur le ticket")]
            public string designation { get; set; }

            [AutoSqlAttribute("{detvte}.qt_vte", "Quantité vendue, elle est négative pour les retours")]
            public int Qte { get; set; }

            [AutoSqlAttribute("{detvte}.pv", "Prix de vente unitaire")]
            public decimal PVU { get; set; }

            [AutoSqlAttribute("{detvte}.pvt", "Prix de vente total")]
            public decimal PVT { get; set; }

            [AutoSqlAttribute("{detvte}.pvtht", "Prix de vente total hors taxe")]
            public decimal PVTHT { get; set; }

            [AutoSqlAttribute("{detvte}.tva", "TVA")]
            public decimal TVA { get; set; }

            /// <summary>
            /// It is nullable so that an empty rate can be told apart from a zero rate.
            /// </summary>
            [AutoSqlAttribute("{detvte}.taxe1", "Taux de TVA appliqué ou vide pour TVA automatique")]
            public decimal? TauxTVA;

            [AutoSqlAttribute("{detvte}.ensemble", "Cette article fait partie d'une vente par ensemble")]
            public bool Ensemble;

            [AutoSqlAttribute("{detvte}.typeensemble", "Libellé de la vente par ensemble utilisé pour ce détail")]
            public string TypeEnsemble;

            [AutoSqlAttribute("{detvte}.t_lastmodif", "Date de dernière modification du détail de promotion")]
            public DateTime DerniereModification;


        }
        [Description("Client")]
        public partial class Client
        {
            [Description("Adresse")]
            public string Adresse1;
            [Description("Adresse")]
            public string Adresse2;
            [Description("Adresse")]
            public string Adresse3;
            [Description("Code postal")]
            public string CodePostal;
            [Description("Ville")]
            public string Ville;
            [Description("Téléphone lié à l'adresse")]
            public string AdresseTel1;
            [Description("Fax lié à l'adresse")]
            public string AdresseFax;
            /// <summary>
            /// In Importation this number is looked up in the pays table, and the result is cached
            /// in _Pays under its string form.
            /// </summary>
            [Description("Numéro interne du pays dans Polaris")]
            public long? NoPays;
            /// <summary>
            /// GetClients fills it with the family's most recent change time, cut to the second.
            /// ImportationClient passes it back as the date cursor for the next page.
            /// </summary>
            [Description("Date en UTC de la dernière modification")]
            public DateTime? DateModif;
            /// <summary>
            /// Importation resolves this code to a store number only when it creates a new client.
            /// </summary>
            [Description("Code de magasin lors de la création")]
            public int? CodeMagasin;

            /// <summary>
            /// Builds the address text that Importation writes into its log lines.
            /// </summary>
            public override string ToString()
            {
                return FormatString.SansChaineVide(this.Adresse1, this.Adresse2, this.Adresse3, this.CodePostal, this.Ville);
            }

            /// <summary>
            /// Reads client families changed since DateModif, each as a Client holding one Membre,
            /// using keyset paging on (change time, family number). Members without a recognized
            /// external key get a generated key, and an insert for it is sent for replication after
            /// the read. The method returns null, never an empty list, when nothing matches.
            /// Callers rely on that null to stop.
            /// </summary>
            public static List<Client> GetClients(ContexteMetier ContexteMetier, MetaComportement MetaComportement, DateTime? DateModif, long? No_Membre, int Limit = 100)
            {

                // For each family, takes the latest update time across the family, its address,
                // its members and their diffusion links, cut to whole seconds. The window function
                // puts that value on every row of the family.
                string query = "date_trunc('seconds', MAX(greatest(fc.t_lastmaj, ad.t_lastmaj, greatest(m.t_lastmaj, cd.t_lastmaj))) OVER(PARTITION BY fc.no_familleclient))";
                string where = null;
                // When only a member number is given, the query is limited to that member's family
                // and the date test is not used.
                if (No_Membre != null && DateModif == null)
                {
                    where = string.Format(" fc.no_familleclient = (SELECT no_familleclient FROM membre WHERE no_membre = {0}) ", No_Membre);
                }
                // With no date given, an early fixed date is used so that every family passes the
                // time test.
                if (DateModif == null) DateModif = new DateTime(1900, 01, 01);
                // Rows pass if their change time is later than the cursor, or equal to it and,
                // when a member is given, their family number is above that member's family. For a
                // cursor (T, family 40), a family at T with number 41 passes, family 40 at T does
                // not, and every family after T passes.
                if (where == null)
                    where = string.Format("(({0}date_trunc('seconds', dd.datemodif) = '{1}') or date_trunc('seconds', dd.datemodif) > '{1}')",
                        No_Membre == null ? "" : string.Format(" fc.no_familleclient > (SELECT no_familleclient FROM membre WHERE no_membre = {0}) and ", No_Membre), StringSQL.FormatSQLDateTime(DateModif.Value));
                try
                {
                    // The semaphore is held through the read and the replication send, and it is
                    // released in finally.
                    Semaphore.Wait();
                    // Collects (member number, generated key) pairs. These are written only after
                    // the reader has finished.
                    List<(long, string)> autocle = new List<(long, string)>();

                    List<Client> clients = new List<Client>();
                    // client, no_familleclient and cmptmax carry state from one reader callback to
                    // the next, because the rows of one family arrive one after another.
                    Client client = null;
                    long no_familleclient = 0;
                    int cmptmax = 0;
                    // The ORDER BY keeps each family's rows together in cursor order. LIMIT counts
                    // joined member rows, not families. The external keys are read with the client
                    // prefix in lower case.
                    ContexteMetier.SQLReader(string.Format(@"SELECT no_familleclient, ad.adresse1, ad.adresse2, ad.adresse3, ad.code_postal, ad.ville, ad.tel1, ad.fax, ad.no_pays, dd.datemodif, ma.code_magasin, m.ident, m.raisonsociale, m.nom, m.prenom, m.Tva_Intra, m.mail, m.tel1, m.tel2, m.aa1, m.mm1, m.jj1, m.aa2, m.mm2, m.jj2, m.aa3, m.mm3, m.jj3, m.Sexe, (SELECT array_accum(no_clidiffusion) FROM clidiffusionlien as cd LEFT JOIN clidiffusion USING(no_clidiffusion) WHERE (tagmeta is null or tagmeta = '') and cd.no_membre = m.no_membre), (SELECT array_accum(tagmeta) FROM clidiffusionlien as cd LEFT JOIN clidiffusion USING(no_clidiffusion) WHERE tagmeta is not null and tagmeta != '' and cd.no_membre = m.no_membre), m.no_membre, (SELECT ARRAY_ACCUM(cle) FROM cachemembre as cm WHERE cm.no_membre = m.no_membre and cm.prefix = '{2}')
FROM familleclient as fc LEFT JOIN magasin as ma USING(no_magasin) LEFT JOIN adresses as ad USING(no_adresses) LEFT JOIN membre as m USING(no_familleclient)
LEFT JOIN (SELECT no_familleclient, {0} as datemodif FROM familleclient as fc 
	LEFT JOIN membre as m USING(no_familleclient)
	LEFT JOIN clidiffusionlien as cd USING(no_membre)
	LEFT JOIN adresses as ad USING(no_adresses)) as dd USING(no_familleclient)
WHERE {3} and m.no_membre is not null
ORDER BY date_trunc('seconds', dd.datemodif), fc.no_familleclient, m.chef asc, m.no_membre LIMIT {1}", query, Limit, FormatString.SqlEscape(MetaComportement.PrefixClient.ToLower()), where), MaxMonth, 50, 50,
                        (SQLReaderResult data) =>
                        {
                            // Columns are read by position, so cmpt must advance in the same order
                            // as the SELECT list.
                            int cmpt = 0;
                            // A new family begins when the family number differs from the previous
                            // row's. The first row counts as new because the tracker starts at 0.
                            if (no_familleclient != data.DataReader.GetInt64(cmpt++))
                            {
                                // cmpt - 1 reads the family number column again, since cmpt has
                                // already moved past it.
                                no_familleclient = data.DataReader.GetInt64(cmpt - 1);
                                client = new Client();
                                client.Adresse1 = data.DataReader.GetString(cmpt++);
                                client.Adresse2 = data.DataReader.GetString(cmpt++);
                                client.Adresse3 = data.DataReader.GetString(cmpt++);
                                client.CodePostal = data.DataReader.GetString(cmpt++);
                                client.Ville = data.DataReader.GetString(cmpt++);
                                client.AdresseTel1 = data.DataReader.GetString(cmpt++);
                                client.AdresseFax = data.DataReader.GetString(cmpt++);
                                client.NoPays = data.DataReader.GetInt64(cmpt++);
                                client.DateModif = data.DataReader.GetDateTime(cmpt++);
                                client.CodeMagasin = data.DataReader.GetInt32(cmpt++);
                                // Records how many columns the family part uses (11).
                                cmptmax = cmpt;
                                clients.Add(client);
                            }
                            else
                            {
                                // Later rows of the same family end here, so each client gets only
                                // the member from its family's first row in the ordering.
                                cmpt += cmptmax;
                                return;
                            }
                            Membre membre = new Membre();
                            client.Membres.Add(membre);
                            membre.Ident = data.DataReader.GetString(cmpt++);
                            membre.RaisonSociale = data.DataReader.GetString(cmpt++);
                            membre.Nom = data.DataReader.GetString(cmpt++);
                            membre.Prenom = data.DataReader.GetString(cmpt++);
                            membre.TvaIntra = data.DataReader.GetString(cmpt++);
                            membre.Mail = data.DataReader.GetString(cmpt++);
                            membre.Tel1 = data.DataReader.GetString(cmpt++);
                            membre.Tel2 = data.DataReader.GetString(cmpt++);
                            membre.aa1 = data.DataReader.GetInt32(cmpt++);
                            membre.mm1 = data.DataReader.GetInt32(cmpt++);
                            membre.jj1 = data.DataReader.GetInt32(cmpt++);
                            membre.aa2 = data.DataReader.GetInt32(cmpt++);
                            membre.mm2 = data.DataReader.GetInt32(cmpt++);
                            membre.jj2 = data.DataReader.GetInt32(cmpt++);
                            membre.aa3 = data.DataReader.GetInt32(cmpt++);
                            membre.mm3 = data.DataReader.GetInt32(cmpt++);
                            membre.jj3 = data.DataReader.GetInt32(cmpt++);
                            membre.Sexe = (Sexe)data.DataReader.GetInt32(cmpt++);
                            // The first array holds the member's diffusion list numbers whose
                            // tagmeta is empty.
                            object ld = data.DataReader.GetValue(cmpt++);
                            if (ld is long[] ldefault && ldefault != null && ldefault.Length > 0)
                            {
                                foreach (long l in ldefault)
                                {
                                    // A number with none of the mask bits set is kept as a plain
                                    // number. Any other number is turned into a tag with the
                                    // licence ID. For example, 16384 goes to LDDefaut and 16385
                                    // goes to LDMeta.
                                    if ((l & 0X3FFF) == 0)
                                        membre.LDDefaut.Add(l);
                                    else
                                    {
                                        membre.LDMeta.Add(MetaCentral.GetTag(l, MetaCentral.GetLicenceID(ContexteMetier)));
                                    }
                                }
                            }
                            // The second array holds non-empty tagmeta strings, which are added to
                            // LDMeta as they are.
                            ld = data.DataReader.GetValue(cmpt++);
                            if (ld is string[] ldmeta && ldmeta != null && ldmeta.Length > 0)
                            {
                                membre.LDMeta.AddRange(ldmeta);
                            }
                            membre.NoMembre = data.DataReader.GetInt64(cmpt++);
                            // The third array holds the member's external keys stored under the
                            // client prefix.
                            ld = data.DataReader.GetValue(cmpt++);
                            // The stored keys are used only when the first one is a known tag.
                            // Otherwise a key is made from the member number and queued so that it
                            // is stored.
                            if (ld is string[] ldcle && ldcle != null && ldcle.Length > 0 && MetaCentral.TagExiste(ldcle[0]))
                                membre.Cles.AddRange(ldcle);
                            else
                            {
                                string newKey = MetaCentral.GetTag(membre.NoMembre, MetaCentral.GetLicenceID(ContexteMetier));
                                membre.Cles.Add(newKey);
                                autocle.Add((membre.NoMembre.Value, newKey));
                            }

                        });
                    // One cachemembre insert is made for each generated key and sent to the
                    // replicator at background priority.
                    if (autocle.Count > 0)
                    {
                        Instructions ins = new Instructions();
                        foreach ((long, string) kv in autocle)
                        {
                            ins.Add(new InsInsertMagic("cachemembre", new Field("no_membre", kv.Item1), new Field("cle", kv.Item2), new Field("prefix", MetaComportement.PrefixClient)));
                        }
                        ContexteMetier.SendToReplicateur(1000, ins, Constantes.RepPriorities.Background);
                    }
                    // An empty read returns null so that ImportationClient's loop and GetClient
                    // can see the end.
                    return clients.Count > 0 ? clients : null;
                }
                finally
                {
                    Semaphore.Release();
                }
            }
            /// <summary>
            /// Runs GetClients with a limit of one row, so the result is at most one client. When
            /// only No_Membre is given, it is that member's family.
            /// </summary>
            public static Client GetClient(ContexteMetier ContexteMetier, MetaComportement MetaComportement, DateTime? DateModif = null, long? No_Membre = null)
            {
                var ret = GetClients(ContexteMetier, MetaComportement, DateModif, No_Membre, 1);
                if (ret != null && ret.Count > 0) return ret[0];
                return null;
            }
            /// <summary>
            /// Imports one client into the local base and returns true when something went wrong.
            /// Local members are found through each member's external keys. With Meta false,
            /// several matches are merged into one; with Meta true, the client is skipped. When
            /// there is no match, a new client is created. Only non-null values are copied, and
            /// only the first member's data is applied.
            /// </summary>
            public static bool Importation(ContexteMetier ContexteMetier, MetaComportement MetaComportement, Client client, List<long> NoMembres = null, bool Meta = true)
            {
                bool Erreur = false;
                MetierClient mclient = null;
                foreach (Membre m in client.Membres)
                {
                    // Lists the distinct local member numbers that already carry any of this
                    // member's keys under the client prefix.
                    List<long> ld = ContexteMetier.SqlList<long>(string.Format("SELECT distinct no_membre FROM (SELECT no_membre, t_lastmodif FROM cachemembre WHERE prefix = '{1}' and cle IN({0}) ORDER BY t_lastmodif) as f", StringSQL.GenerationINCote(m.Cles), FormatString.SqlEscape(MetaComportement.PrefixClient ?? "")));
                    // on regarde l'unicité
                    if (ld.Count > 1)
                    {
                        if (!Meta)
                            do
                            {
                                // Each pass merges the first remaining number into the last and
                                // then drops the first. For [5, 8, 9], the calls are (9, 5) and
                                // then (9, 8), which leaves [9].
                                FusionUnClient(ContexteMetier, ld[ld.Count - 1], ld[0]);
                                ld.RemoveAt(0);
                            } while (ld.Count > 1);
                        else
                        {
                            // With several matches and Meta set, the client is logged and skipped,
                            // and the return of true marks it as a problem.
                            ContexteMetier.Logs.Info(string.Format("le client n'est pas unique : {0} {1} ({2}), il n'est donc pas importé", client.Membres[0].ToString(), client.ToString(), StringSQL.GenerationINCote(m.Cles)));
                            return true;
                        }
                    }
                    // on le charge s'il existe
                    if (ld.Count > 0)
                        mclient = LoadFromClient(ContexteMetier, ld[0], null);
                }
                // il n'existe pas, c'est la creation

                if (mclient == null)
                {
                    // The store comes from the client's own store code, then from the configured
                    // default code, then from MailingParCourrier.
                    mclient = CreateClient(ContexteMetier);
                    long? nomag = null;
                    if (client.CodeMagasin != null)
                        nomag = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_magasin FROM magasin WHERE code_magasin = '{0}'", client.CodeMagasin));
                    // A null configured code is not equal to "", so it passes this test and is
                    // then escaped as an empty string.
                    if (nomag == null && MetaComportement.CodeMagasinCLient != "")
                        nomag = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_magasin FROM magasin WHERE code_magasin = '{0}'", FormatString.SqlEscape(MetaComportement.CodeMagasinCLient ?? "")));
                    if (nomag == null)
                        nomag = MetierClient.MailingParCourrier;
                    mclient.SetFamilleClientNoMagasin(nomag.Value);
                }
                // mise à jour des données
                if (client.Adresse1 != null)
                    mclient.SetAdressesAdresse1(client.Adresse1);
                if (client.Adresse2 != null)
                    mclient.SetAdressesAdresse2(client.Adresse2);
                if (client.Adresse3 != null)
                    mclient.SetAdressesAdresse3(client.Adresse3);
                if (client.CodePostal != null)
                    mclient.SetAdressesCodePostal(client.CodePostal);
                if (client.Ville != null)
                    mclient.SetAdressesVille(client.Ville);
                if (client.AdresseTel1 != null)
                    mclient.SetAdressesTel1(client.AdresseTel1);
                if (client.AdresseFax != null)
                    mclient.SetAdressesFax(client.AdresseFax);

                if (_Pays.ContainsKey(client.NoPays?.ToString()))
                    mclient.SetAdressesNoPays(_Pays[client.NoPays?.ToString()]);
                else
                {
                    // When the number is not in the cache, it is checked in the pays table. When
                    // it is missing there, a warning is logged, the error flag is set and a fixed
                    // fallback number is used.
                    long? ret = (long?)ContexteMetier.SQLReader(string.Format(@"SELECT no_pays FROM pays WHERE no_pays = '{0}'", client.NoPays?.ToString()));
                    if (ret == null)
                    {
                        ContexteMetier.Logs.Warning(string.Format("Le programme n'a pas trouvé le pays : {0}", client.NoPays));
                        Erreur = true;
                        ret = 1949696;
                    }
                    mclient.SetAdressesNoPays(ret);
                    // The cache also stores the fallback, so later clients with the same missing
                    // country reuse it without another warning or error flag.
                    _Pays.Add(client.NoPays?.ToString(), ret.Value);
                }

                foreach (var kc in client.Membres)
                {
                    if (kc.Ident != null)
                        mclient.SetMembreIdent(kc.Ident);
                    if (kc.RaisonSociale != null)
                        mclient.SetMembreRaisonSocial(kc.RaisonSociale);
                    if (kc.Nom != null)
                        mclient.SetMembreNom(kc.Nom);
                    if (kc.Prenom != null)
                        mclient.SetMembrePrenom(kc.Prenom);
                    if (kc.Tel1 != null)
                        mclient.SetMembreTel1(kc.Tel1);
                    if (kc.Tel2 != null)
                        mclient.SetMembreTel2(kc.Tel2);
                    if (kc.Mail != null)
                        mclient.SetMembreMail(kc.Mail);
                    // The nullable date parts are narrowed to short before they are set.
                    if (kc.aa1 != null)
                        mclient.SetMembreAA1((short)kc.aa1);
                    if (kc.aa2 != null)
                        mclient.SetMembreAA2((short)kc.aa2);
                    if (kc.aa3 != null)
                        mclient.SetMembreAA3((short)kc.aa3);
                    if (kc.mm1 != null)
                        mclient.SetMembreMM1((short)kc.mm1);
                    if (kc.mm2 != null)
                        mclient.SetMembreMM2((short)kc.mm2);
                    if (kc.mm3 != null)
                        mclient.SetMembreMM3((short)kc.mm3);
                    if (kc.jj1 != null)
                        mclient.SetMembreJJ1((short)kc.jj1);
                    if (kc.jj2 != null)
                        mclient.SetMembreJJ2((short)kc.jj2);
                    if (kc.jj3 != null)
                        mclient.SetMembreJJ3((short)kc.jj3);
                    if (kc.Sexe != null)
                        mclient.SetMembreSexe(kc.Sexe.Value);
                    // The card type comes from the ParamsCarteDefaut user parameter.
                    // Convert.ToInt64 turns a null string into 0.
                    mclient.SetNoTypeCarte(Convert.ToInt64(ContexteMetier.UserParams.GetString("ParamsCarteDefaut")));
                    foreach (var c in kc.Cles)
                        mclient.AddCleExterieur(MetaComportement.PrefixClient, c);
                    // The diffusion lists combine plain numbers with tags that resolve to local
                    // clidiffusion numbers. Tags that are unknown or unresolved are dropped.
                    List<long> ldiff = new List<long>();
                    if (kc.LDDefaut != null)
                        ldiff.AddRange(kc.LDDefaut);
                    if (kc.LDMeta != null)
                        foreach (var v in kc.LDMeta)
                        {
                            // si le tag existe
                            if (MetaCentral.TagExiste(v))
                            {
                                long? noint = GetNoInterne(ContexteMetier, v, "clidiffusion", "");
                                if (noint != null)
                                    ldiff.Add((long)noint);
                            }
                        }
                    mclient.SetListDiffustion(ldiff);
                    // The loop stops after the first member, so any other members of the client
                    // are not applied.
                    break;
                }
                try
                {
                    ContexteMetier.Logs.Info("Importation du client : " + client.Membres[0].ToString() + " " + client.ToString());

                    // The save comes after every setter. On success, the member number is added to
                    // NoMembres when that list is given.
                    mclient.Sauvegarde(ContexteMetier, true);
                    if (NoMembres != null)
                        NoMembres.Add((long)mclient.GetMembreNoMembre());
                }
                catch (Exception e)
                {
                    // The exception is logged and not rethrown, so a batch continues with its next
                    // client.
                    ContexteMetier.Logs.Error(e);
                    Erreur = true;
                }
                return Erreur;
            }
            /// <summary>
            /// Imports every client in the list while holding the semaphore. The error flags are
            /// ORed together, so the result is true if any client failed, and one failure does not
            /// stop the rest.
            /// </summary>
            public static bool Importation(ContexteMetier ContexteMetier, MetaComportement MetaComportement, List<Client> Clients, List<long> NoMembres = null, bool Meta = true)
            {
                try
                {
                    Semaphore.Wait();
                    bool Erreur = false;
                    foreach (Client client in Clients)
                    {
                        Erreur |= Importation(ContexteMetier, MetaComportement, client, NoMembres, Meta);
                    }
                    return Erreur;
                }
                finally
                {
                    Semaphore.Release();
                }
            }
            /// <summary>
            /// Pages through clients by calling action with the current cursor and importing each
            /// batch with Meta false, so duplicate matches are merged. The first call passes
            /// DateRef and a null member number, and the loop ends when action returns null. The
            /// result is true if any batch reported an error.
            /// </summary>
            public static bool ImportationClient(ContexteMetier ContexteMetier, EtatServeur EtatServeur, DateTime? DateRef, Func<DateTime?, long?, List<Client>> action, List<long> NoMembres = null)
            {

                ContexteMetier.Logs.Info("Importation des clients");
                bool Erreur = false;
                List<Client> rep = null;
                long? NoMembreRef = null;
                do
                {
                    rep = action(DateRef, NoMembreRef);
                    if (rep != null)
                    {
                        Erreur |= Importation(ContexteMetier, EtatServeur.MetaComportement, rep, NoMembres, false);
                        // The cursor moves to the last client's change time and its first member's
                        // number. With GetClients as the action, the next page starts after that
                        // family at the same second.
                        DateRef = rep[rep.Count - 1].DateModif;
                        NoMembreRef = rep[rep.Count - 1].Membres[0].NoMembre;
                    }
                } while (rep != null);
                return Erreur;
            }
        }
    }
}
