/*
 * Maps member records and their client family, shop, address and country data to client objects
 * that the API reads and writes, and resolves an incoming client identifier to an internal member
 * number. The client's Load builds SQL conditions from a filter and runs one paged query. It then
 * fills each client on that page with batched address and mailing-list queries and a per-client
 * loyalty card lookup. PostFill turns raw date-part and phone columns into event dates and
 * telephone objects. The identifier types look a member up by internal number, then external
 * references, then e-mail, and may load, create or update the matching business client.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RepGestionBase;
using RepGestionSQL;
using RepGestionSQL.AutoSql;
using WebServiceCore.SQL;
using RepCommon;
using RepGestionSQL.Rgpd;
using System.Linq;
using System.ComponentModel;
using TemplateObjet.API;
using LoadResources;

namespace torbeZo
{
    public partial class MetierClient
    {
        /// <summary>
        /// Client row read through AutoSql; the NonSerialized underscore fields hold raw columns
        /// that PostFill turns into the public event and phone values.
        /// </summary>
        [Description("Client")]
        public class FreepryClient : FreepryClientBase, IAutoSqlFillExt
        {
            /// <summary>
            /// Shop of the client's family; Load passes it to TriDesCartes so the cards are sorted
            /// against this shop.
            /// </summary>
            [NonSerialized]
            [AutoSql("{familleclient}.no_magasin")]
            public int _NoMagasin;
            /// <summary>
            /// Raw member flag column, carried as-is and not used in this class.
            /// </summary>
            [NonSerialized]
            [AutoSql("{membre}.flag")]
            public int _Flag;

            //Anniversaires
            [NonSerialized]
            [AutoSql("NULLIF({membre}.jj1, 0)")]
            public int _JJ1;
            /// <summary>
            /// Each jj/mm/aa column goes through NULLIF, so a stored 0 reads as NULL; PostFill
            /// makes a date from a day/month/year trio only when at least one part is above zero.
            /// </summary>
            [NonSerialized]
            [AutoSql("NULLIF({membre}.mm1, 0)")]
            public int _MM1;
            [NonSerialized]
            [AutoSql("NULLIF({membre}.aa1, 0)")]
            public int _AA1;

            //Evenement 1
            [NonSerialized]
            [AutoSql("NULLIF({membre}.jj2, 0)")]
            public int _JJ2;
            [NonSerialized]
            [AutoSql("NULLIF({membre}.mm2, 0)")]
            public int _MM2;
            [NonSerialized]
            [AutoSql("NULLIF({membre}.aa2, 0)")]
            public int _AA2;

            //Evenement 2
            [NonSerialized]
            [AutoSql("NULLIF({membre}.jj3, 0)")]
            public int _JJ3;
            [NonSerialized]
            [AutoSql("NULLIF({membre}.mm3, 0)")]
            public int _MM3;
            [NonSerialized]
            [AutoSql("NULLIF({membre}.aa3, 0)")]
            public int _AA3;

            /// <summary>
            /// NULLIF turns an empty string into NULL, so PostFill only builds a Telephone when a
            /// real number is stored.
            /// </summary>
            [NonSerialized]
            [AutoSql("NULLIF({membre}.tel1, '')")]
            public string _Tel1;

            [NonSerialized]
            [AutoSql("NULLIF({membre}.tel2, '')")]
            public string _Tel2;

            /// <summary>
            /// Takes the later of the member and family timestamps, so a change to either row marks
            /// the client as modified; the DerniereDateModif filter compares against this
            /// expression.
            /// </summary>
            [AutoSql("GREATEST({membre}.t_lastmaj, {familleclient}.t_lastmaj)", "Date de la dernière modification de ce client")]
            public DateTime DerniereModification;

            /// <summary>
            /// GREATEST over the two flags: the client is in quarantine as soon as either the
            /// member or its family is.
            /// </summary>
            [AutoSql("GREATEST({membre}.quarantaine, {familleclient}.quarantaine)", "Vrai si le client n'est plus utilisé et sera supprimé à terme")]
            public bool Quarantaine;

            /// <summary>
            /// Filled by Load with one entry per clidiffusionlien row of this member; it stays
            /// empty when the member has no list.
            /// </summary>
            [Description("Liste de numéro des listes de diffusion du client")]
            public List<long> NoListeDiffusions = new List<long>();

            /// <summary>
            /// Load adds at most three cards: the first valid one, the first non-valid one and the
            /// first of the other cards.
            /// </summary>
            [Description("Carte de fidélité attachées à ce client. ")]
            public List<FreepryCarteFidelite> Cartes = new List<FreepryCarteFidelite>();

            /// <summary>
            /// Runs after the AutoSql fill and converts raw columns into the public values; it must
            /// run before Evenements, Mobile or Telephone are read.
            /// </summary>
            public void PostFill()
            {
                // For example _JJ1=12, _MM1=5, _AA1=0 gives DateEvenement(12, 5, 0), a birthday
                // without a year, while all three at zero leaves anniversaire null.
                Evenements.anniversaire = (_JJ1 > 0 || _MM1 > 0 || _AA1 > 0) ? new DateEvenement(_JJ1, _MM1, _AA1) : null;
                Evenements.event1 = (_JJ2 > 0 || _MM2 > 0 || _AA2 > 0) ? new DateEvenement(_JJ2, _MM2, _AA2) : null;
                Evenements.event2 = (_JJ3 > 0 || _MM3 > 0 || _AA3 > 0) ? new DateEvenement(_JJ3, _MM3, _AA3) : null;

                // Mobile is built from tel1 and Telephone from tel2; each stays unchanged when its
                // column is NULL or empty.
                if (_Tel1 != null)
                {
                    Mobile = new Telephone(_Tel1);
                    var x = Mobile.Numero;
                }

                if (_Tel2 != null)
                {
                    Telephone = new Telephone(_Tel2);
                    var x = Telephone.Numero;
                }
            }

            /// <summary>
            /// Charge un client et ses liens
            /// </summary>
            /// <param name="ctx">Contexte</param>
            /// <param name="cfg">Configuration</param>
            /// <param name="no_membre">N° du client</param>
            /// <param name="includeBons">Charger également les bons ? Oui par défaut</param>
            /// <returns>Clients en question</returns>
            public static new FreepryClient Load(ContexteMetier ctx, FreepryConfig cfg, long no_membre, bool includeBons = true)
            {
                // A filter on this one number reuses the paged Load, so single and batch loads
                // share the same enrichment.
                var fc = new FreepryFiltreClient
                {
                    Nos = new long[] { no_membre }
                };

                // One result sorted by No is enough because member numbers identify a single
                // client.
                var r = Load(ctx, cfg, filtreClient: fc, pager: new PagerConfig
                {
                    TI = false,
                    Sort = "No",
                    Nb = 1
                }, includeBons: includeBons);

                // An unknown number gives an empty page, which becomes null here rather than an
                // exception.
                if(r.Items.Count > 0)
                {
                    return r.Items[0];
                }

                return null;
            }

            /// <summary>
            /// Charge des clients à la chaîne
            /// </summary>
            /// <param name="ctx">Contexte</param>
            /// <param name="cfg">Configuration</param>
            /// <param name="filtreClient">filtre</param>
            /// <param name="includeBons">Charger également les bons ? Oui par défaut</param>
            /// <param name="pager">Gestionnaire de pages pour la pagination des données</param>
            public static PagedResult<FreepryClient> Load(ContexteMetier ctx, FreepryConfig cfg,
                FreepryFiltreClient filtreClient = null, PagerConfig pager = null, bool includeBons = true)
            {
                // The configured prefix is escaped once and used both for the external reference
                // condition and for the prefixKey macro that the RefsExt column reads.
                var prefix = cfg.Prefix != null ? TemplateObjet.API.FormatString.SqlEscape(cfg.Prefix) : "";
                // Conditions are joined with AND, so every filter set must match; with no filter,
                // or a filter with nothing set, the join is an empty string and no condition is
                // added.
                var wheres = new List<string>();
                if (filtreClient != null)
                {
                    if (filtreClient.DerniereDateModif.HasValue)
                    {
                        // The "u" format writes the date in universal sortable form ending in Z,
                        // compared against the DerniereModification expression.
                        wheres.Add($"@@DerniereModification >= '{filtreClient.DerniereDateModif.Value.ToString("u")}'");
                    }

                    if (filtreClient.DerniereDateVente.HasValue)
                    {
                        // Keeps clients with at least one card sale on or after the date, via the
                        // carte table's passage date.
                        wheres.Add($"m.no_membre IN (SELECT no_membre FROM carte WHERE date_passage >= '{
                            StringSQL.FormatSQLDate(filtreClient.DerniereDateVente.Value)
                            }')");
                    }

                    if (filtreClient.CarteModifier.HasValue)
                    {
                        wheres.Add($"m.no_membre IN (SELECT no_membre FROM carte WHERE t_lastmodif >= '{filtreClient.CarteModifier.Value.ToString("u")}')");
                    }

                    // Filtre sur les numéros internes
                    if (filtreClient.Nos != null && filtreClient.Nos.Length > 0)
                    {
                        // Numbers are joined as plain integers, e.g. {12, 40} gives "@@No IN
                        // (12,40)".
                        wheres.Add($"@@No IN ({string.Join(",", filtreClient.Nos)})");
                    }

                    // Filtre sur l'e-mail
                    if (filtreClient.Mails != null && filtreClient.Mails.Length > 0)
                    {
                        // Each mail is quoted by GenerationINCote and matched with LIKE ANY, so a
                        // value holding % acts as a pattern.
                        wheres.Add($"@@Mail LIKE ANY (ARRAY[{StringSQL.GenerationINCote(filtreClient.Mails)}])");
                    }

                    // Filtre sur les références externes
                    if (filtreClient.ExtRefs != null && filtreClient.ExtRefs.Length > 0)
                    {
                        // External references are matched only under the configured prefix, so the
                        // same key under another prefix does not select the member.
                        wheres.Add($"m.no_membre IN (SELECT no_membre FROM cachemembre WHERE prefix = '{prefix}' AND cle IN ({StringSQL.GenerationINCote(filtreClient.ExtRefs)}))");
                    }
                }

                // Members are left-joined to family and shop, so a member without a family still
                // comes back, with the family-based columns empty.
                var query = new AutoSqlQuery<FreepryClient>(
@"membre m 
                                            LEFT JOIN familleclient AS f ON (f.no_familleclient = m.no_familleclient)
                                            LEFT JOIN magasin AS mag ON (mag.no_magasin = f.no_magasin)                                           
                                            ", string.Join(" AND ", wheres));
                // Fills @@prefixKey in the RefsExt column so only references under this prefix are
                // listed.
                query.SetCustomMacro("prefixKey", prefix);

                // PagedQuery applies the pager's sort, page size and paging to the query; the
                // extra data below is loaded only for the clients on this page.
                var res = PagedQuery<FreepryClient>.Run(ctx, query, pager);

                // With an empty page the code skips the lookups below, which would otherwise build
                // an empty IN () list.
                if(res.Items.Count > 0)
                {
                    // Rangement des clients par No
                    var clients = new Dictionary<long, FreepryClient>();
                    foreach(var client in res.Items)
                    {
                        // Clients are indexed by No so the mailing-list rows can be attached by
                        // member number; No.Value requires every loaded client to have a number,
                        // and Dictionary.Add throws on a repeated one.
                        clients.Add(client.No.Value, client);
                    }

                    // Chargement des adresses pour les clients en question, et rangement par No client
                    var adresses = new Dictionary<long, List<FreepryAdresse>>();
                    // One query with PagerConfig.All fetches the family address of every client on
                    // the page, which avoids one query per client.
                    var qresAdresses = PagedQuery<FreepryAdresse>.Run(ctx, new AutoSqlQuery<FreepryAdresse>(
                        "membre m LEFT JOIN familleclient f ON (f.no_familleclient = m.no_familleclient) LEFT JOIN adresses a ON (a.no_adresses = f.no_adresses) LEFT JOIN pays p ON (p.no_pays = a.no_pays)",
                        $"m.no_membre IN ({string.Join(", ", clients.Keys)})"), PagerConfig.All);

                    // Addresses are grouped by member number; only the first one of each group is
                    // later set as the client's Adresse.
                    foreach (var adr in qresAdresses.Items)
                    {
                        if (!adresses.ContainsKey(adr.NoMembre))
                        {
                            adresses.Add(adr.NoMembre, new List<FreepryAdresse>());
                        }

                        adresses[adr.NoMembre].Add(adr);
                    }

                    // SQLReader calls the callback once per link row; the member number always
                    // exists in the dictionary because the IN list is made from its keys.
                    ctx.SQLReader($"SELECT no_clidiffusion, no_membre FROM clidiffusionlien WHERE no_membre IN ({string.Join(",", clients.Keys)})", (result) =>
                    {
                        clients[result.DataReader.GetInt64("no_membre")].NoListeDiffusions.Add(result.DataReader.GetInt64("no_clidiffusion"));
                    });
                  
                    // Chargement des cartes du client et affectation des informations
                    foreach (var client in res.Items)
                    {
                        // Cards are loaded one client at a time, so this loop runs one card query
                        // per client on the page.
                        var cartes = MetierCarteClient.LoadFromCarteClient(ctx, null, client.No, null, null, null);
                        List<MetierCarteClient> cartesValides = null;
                        List<MetierCarteClient> cartesNonValides = null;
                        List<MetierCarteClient> cartesAutres = null;
                        // TriDesCartes splits the cards into valid, non-valid and other lists,
                        // judged at the current time and for the client's shop.
                        MetierCarteClient.TriDesCartes(ctx, cartes, out cartesValides, out cartesNonValides, out cartesAutres, client._NoMagasin, DateTime.Now);
                        // The array order sets the order of the Cartes list: valid card first,
                        // then non-valid, then other.
                        foreach (var liste in new List<MetierCarteClient>[] { cartesValides, cartesNonValides, cartesAutres })
                        {
                            if (liste.Count > 0)
                            {
                                // Only the first card of each list is exposed; it is marked valid
                                // only when it comes from the valid list, checked by reference.
                                client.Cartes.Add(FreepryCarteFidelite.CreateFrom(liste[0], liste == cartesValides));
                            }
                        }

                        // The client's Adresse is set only when the batched query returned an
                        // address for it, and then only the first one.
                        if (adresses.ContainsKey(client.No.Value) && adresses[client.No.Value].Count > 0)
                        {
                            client.Adresse = adresses[client.No.Value][0];
                        }
                    }
                }

                // The filled clients are the same objects held in res.Items, so the enrichment
                // above is part of the returned page.
                return res;
            }
        }

        /// <summary>
        /// Filter fields use the same meaning as in Load's conditions: each non-empty field narrows
        /// the result, and the fields combine with AND.
        /// </summary>
        [Description("Structure représentant un filtage des clients")]
        public class WebConnectFiltreClient
        {
            [Description("Filtre par numéro interne de clients")]
            public long[] Nos;

            [Description("Filtre par adresses mails")]
            public string[] Mails;

            /// <summary>
            /// Phone values are patterns, so a leading % makes the match ignore the country or
            /// trunk prefix.
            /// </summary>
            [Description("Filtre par le télephone (Attention au indicatif du pays comme +33, recherche le numéro de téléphone avec un % exemple %601454... pour trouver 061454... ou +3361454...)")]
            public string[] Tels;

            [Description("Filtre par référence externe")]
            public string[] ExtRefs;

            [Description("Ne renvoyer que les clients modifiés depuis la date spécifiée")]
            public DateTime? DerniereDateModif;

            [Description("Ne renvoyer que les clients qui sont passés en vente depuis")]
            public DateTime? DerniereDateVente;

            [Description("Ne renvoyer que les clients dont la carte à changer")]
            public DateTime? CarteModifier;

            [Description("Exclure les clients sans adresse e-mail, sélectionne donc que le client avec une adresse e-mail")]
            public bool? ExEmail;
        }

        /// <summary>
        /// Adds a minimum sale date to the client filter for requests that also select sales.
        /// </summary>
        [Description("Structure représentant un filtage des clients et vente")]
        public class WebConnectFiltreClientVente : WebConnectFiltreClient
        {
            [Description("Date de vente minimum")]
            public DateTime? DateVente;
        }

        /// <summary>
        /// Identifies a client by internal number, e-mail or external references; GetNoMembre tries
        /// them in that order.
        /// </summary>
        [Description("Structure représentant une identification client")]
        public class WebConnectClientId : IAutoSql
        {
            // CODE CLIENT

            [AutoSql("{membre}.no_membre", "Numéro interne du client (code client, en lecture seule uniquement)", PK = true)]
            public long? No;

            [AutoSql("{membre}.mail", "Adresse mail du client")]
            public string Mail;

            /// <summary>
            /// ARRAY_ACCUM collects every key of the member under the prefix set by the prefixKey
            /// macro.
            /// </summary>
            [AutoSql("(SELECT ARRAY_ACCUM(cle) FROM cachemembre WHERE no_membre = {membre}.no_membre AND prefix = '@@prefixKey')", "Vos références")]
            public string[] RefsExt;

            /// <summary>
            /// Vérifie si ce client ne possède aucune information dans les propriétés utilisables pour le lier.
            /// </summary>
            /// <returns>Oui si vide</returns>
            public bool IsEmpty()
            {
                // Whitespace-only mail counts as missing, so e.g. Mail = "  " with no No and no
                // references is empty.
                return No.HasValue == false && (Mail == null || Mail.Trim() == "") && (RefsExt == null || RefsExt.Length == 0);
            }

            /// <summary>
            /// Renvoie le N° client Repartee correspondant, selon les indices d'identification en place
            /// </summary>
            /// <param name="ctx">Contexte métier</param>
            /// <returns>N° client Repartee (null si non trouvé)</returns>
            public long? GetNoMembre(ContexteMetier ctx, WebConnectConfig cfg)
            {
                // A given No is final: if it is not found the method returns null and does not try
                // references or mail.
                if (No.HasValue)
                {
                    // Recherche le code par son numero interne de membre (Priorité n°1, habituellement)
                    foreach (var no_membre in ctx.SqlList<long>($"SELECT no_membre FROM membre WHERE no_membre = {No.Value}"))
                    {
                        return no_membre;
                    }
                    // Returning here keeps a wrong internal number from matching another client by
                    // its mail.
                    return null;
                }
                else if (RefsExt != null && RefsExt.Length > 0)
                {
                    // Recherche le client par sa ou ses refs ext (Priorité n°2)
                    var prefix = cfg.Prefix != null ? FormatString.SqlEscape(cfg.Prefix) : "";
                    // With several matching references the lowest member number wins, because of
                    // ORDER BY and the return on the first row.
                    foreach (var no_membre in ctx.SqlList<long>($"SELECT no_membre FROM cachemembre WHERE prefix = '{prefix}' AND cle IN ({StringSQL.GenerationINCote(RefsExt)}) ORDER BY no_membre ASC"))
                    {
                        return no_membre;
                    }
                }

                // Mail is reached when no No is given and no reference matched, including when
                // references were given but found nothing.
                if (Mail != null && Mail.Trim() != "")
                {
                    // Recherche le client par son mail (Priorité n°3)
                    string magas = "";
                    if (cfg.NoMagasinsClients != null && cfg.NoMagasinsClients.Count > 0)
                    {
                        // With NoMagasinsClients set, a mail only matches members whose family
                        // belongs to one of those shops, e.g. {3, 7} adds "AND fc.no_magasin IN
                        // (3,7)".
                        magas = " AND fc.no_magasin IN (" + string.Join(",", cfg.NoMagasinsClients) + ")";
                    }

                    // The mail is trimmed and lowercased before the compare, and the lowest
                    // matching member number is returned.
                    foreach (var no_membre in ctx.SqlList<long>($"SELECT no_membre FROM membre LEFT JOIN familleclient as fc USING(no_familleclient) WHERE mail = '{
                        FormatString.SqlEscape(Mail.Trim().ToLower())}'{ magas } ORDER BY no_membre ASC"))
                    {
                        return no_membre;
                    }
                }

                // Null means that no identifier given matched a member.
                return null;
            }

            public override string ToString()
            {
                var strs = new List<string>();
                
                if (No.HasValue)
                {
                    strs.Add($"No #{No.Value}");
                }

                if (RefsExt != null && RefsExt.Length > 0)
                {
                    strs.Add($"ExtRefs {string.Join("/", RefsExt)}");
                }

                if (Mail != null && Mail.Trim() != "")
                {
                    strs.Add(Mail);
                }

                return string.Join("; ", strs);
            }
        }

        /// <summary>
        /// Address row keyed by member number so Load can group addresses per client.
        /// </summary>
        public class WebConnectAdresse : Rgpd, IAutoSql
        {
            /// <summary>
            /// Filled from the member table in Load's address query and used only to group
            /// addresses; it is not serialized.
            /// </summary>
            [NonSerialized]
            [AutoSql("{membre}.no_membre")]
            public long NoMembre;

            [NonSerialized]
            [AutoSql("{adresses}.no_adresses", "Numéro interne de l'adresse")]
            public string No;

            [AutoSql("{adresses}.libelle", "Nom de l'adresse")]
            public string Nom;

            [AutoSql("{adresses}.raisonsociale", "Destinataire / Entreprise")]
            public string RaisonSociale;

            [AutoSql("{adresses}.adresse1", "Adresse, ligne 1")]
            public string Adresse1;

            [AutoSql("{adresses}.adresse2", "Adresse, ligne 2")]
            public string Adresse2;

            [AutoSql("{adresses}.adresse3", "Adresse, ligne 3")]
            public string Adresse3;

            [AutoSql("{adresses}.code_postal", "Code postal")]
            public string CodePostal;

            [AutoSql("{adresses}.ville", "Ville")]
            public string Ville;

            [AutoSql("{pays}.iso_3166a3", "Code international du pays")]
            public string CodePays;

            [AutoSql("{adresses}.memo", "Mémo sur l'adresse")]
            public string Memo;
        }

        /// <summary>
        /// Flat view of a loyalty card built from a MetierCarteClient by CreateFrom.
        /// </summary>
        public class WebConnectCarteFidelite
        {
            [Description("Code de la carte")]
            public string CodeCarte;

            [Description("Date de validité de la carte")]
            public DateTime? DateValide;

            [Description("Code de la carte")]
            public bool EstValide;

            [Description("Points sur la carte")]
            public int NbPoints;

            [Description("Nombre d'articles achetés avec cette carte depuis la dernière affectation d'un bonus")]
            public int NbArticles;

            [Description("Montant des ventes réalisées avec cette carte depuis la dernière affectation d'un bonus")]
            public decimal MontantVentes;

            [Description("Montant Cadeaux réalisées avec cette carte depuis la dernière affectation d'un bonus")]
            public decimal MontantCadeaux;

            [Description("Nombre de passages effectués en présentant avec cette carte depuis la dernière affectation d'un bonus")]
            public int NbPassages;

            [Description("Date du dernier passage en caisse")]
            public DateTime? DatePassage;

            [Description("Palier de bonus de la carte")]
            public int PalierBonus;

            [Description("Index de niveau de la carte: exemple 0 : Normal, 1 : VIP ... etc ")]
            public int IndexNiveauCarte;

            /// <summary>
            /// isValid is chosen by the caller; CreateFrom does not check the card's validity
            /// itself.
            /// </summary>
            public static WebConnectCarteFidelite CreateFrom(MetierCarteClient metierCarte, bool isValid = true)
            {
                var data = new WebConnectCarteFidelite();

                var codes = metierCarte.GetCodes();
                // Sorting makes CodeCarte stable when a card has several codes: the lowest by
                // string comparison is used.
                if (codes.Count > 1)
                {
                    codes.Sort((a, b) => a.Code.CompareTo(b.Code));
                }

                // codes[0] requires the card to have at least one code.
                data.CodeCarte = codes[0].Code;
                data.DateValide = metierCarte.GetMetaCarteDateValidite();
                data.EstValide = isValid;
                // Remaining points are computed at the current time, so the value can change
                // between calls even if nothing is written.
                data.NbPoints = metierCarte.GetMetaCartePointFlottantRestant(DateTime.Now);
                data.MontantVentes = metierCarte.GetMetaCarteVente();
                data.MontantCadeaux = metierCarte.GetCarteMetaCarteMontantCadeaux();
                data.NbArticles = metierCarte.GetMetaCarteNArticle();
                data.NbPassages = metierCarte.GetMetaCarteNPassage();
                data.DatePassage = metierCarte.GetCarteClientDatePassage();
                data.PalierBonus = metierCarte.GetCarteClientCptBonus();
                // A card without a level index is reported as level 0.
                data.IndexNiveauCarte = metierCarte.CarteIndex ?? 0;

                return data;
            }
        }

        /// <summary>
        /// Request to add points to a card; a null DatePoints asks for normal points, a date for
        /// floating points.
        /// </summary>
        public class WebConnectCarteFideliteModification
        {
            [Description("Date d'acquisition des points si vous désirez générer des points flottants. Laissez vide pour des points normaux.")]
            public DateTime? DatePoints;

            [Description("Nombre de points à ajouter sur la carte")]
            public int NbPoints;

            /// <summary>
            /// Adds NbPoints through AddPoints and reports success in every case where the call
            /// returns; AddPoints may still throw.
            /// </summary>
            public bool Update(ContexteMetier ctx, MetierCarteClient metierCarte)
            {
                metierCarte.AddPoints(ctx, NbPoints, DatePoints);
                return true;
            }
        }

        // MODIFIER UN CLIENT MINIMAL

        public partial class WebConnectClientMinimal : WebConnectClientId
        {
            [AutoSql("{membre}.ident", "Titre de civilité")]
            public string Ident;

            [AutoSql("{membre}.nom", "Nom de famille")]
            public string Nom;

            [AutoSql("{membre}.prenom", "Prénom")]
            public string Prenom;

            [AutoSql("{membre}.raisonsociale", "Raison sociale")]
            public string RaisonSociale;

            [Description("Numéro de Téléphone fixe du client")]
            public Telephone Telephone;

            [Description("Numéro de téléphone mobile du client")]
            public Telephone Mobile;

            [Description("Critère client 1 : attention, ce champ doit être déclaré conformément au RGPD.")]
            public string Crit1;

            [Description("Critère client 2 : attention, ce champ doit être déclaré conformément au RGPD.")]
            public string Crit2;

            [Description("Critère client 3 : attention, ce champ doit être déclaré conformément au RGPD.")]
            public string Crit3;

            /// <summary>
            /// Appelé avant la mise à jour du client.
            /// </summary>
            /// <param name="ctx">Contexte métier</param>
            /// <param name="client">Client</param>
            /// <param name="noMagasin">No du magasin dans lequel le client est connecté (Valeur non setup dans la source plus haute)</param>
            protected virtual void OnBeforeUpdateMetierClient(ContexteMetier ctx, MetierClient client, ref long noMagasin) { }

            /// <summary>
            /// Appelé directement après la mise à jour du client. 
            /// Important plusieurs action se font en dehors de cette méthodes, voir les appels internes à cette méthodes.
            /// Important : N'oubliez pas de SaveToDB de nouveaux sur ce client.
            /// </summary>
            /// <param name="ctx">Contexte métier</param>
            /// <param name="client">Client</param>
            /// <param name="noMagasin">No du magasin dans lequel le client est connecté (Approx, voir la ligne appellant cette méthode)</param>
            protected virtual void OnUpdateMetierClient(ContexteMetier ctx, MetierClient client, long noMagasin) { }

            /// <summary>
            /// Renvoie le client correspondant au selecteur, ou, le crée à partir des informations fournies si le mode
            /// ImportClients est activé
            /// </summary>
            /// <param name="ctx">Contexte métier</param>
            /// <param name="noMagasin">No du magasin dans lequel le client est connecté (optionnel)</param>
            /// <returns></returns>
            public MetierClient GetOrCreateMetierClient(ContexteMetier ctx, WebConnectConfig cfg, long? noMagasin = null)
            {
                // Stays null when the identifier is empty, so callers get null rather than an
                // exception in that case.
                MetierClient client = null;

                // With no usable identifier, no lookup, creation or update takes place.
                if (IsEmpty() == false)
                {
                    // The same No, references, mail order as GetNoMembre decides which member is
                    // used.
                    long? no_membre = GetNoMembre(ctx, cfg);
                    if (no_membre == null)
                    {
                        // A number given but not found is an error even when ImportClients is on;
                        // only mail or reference lookups can create a client.
                        if (No != null)
                        {
                            throw new LException("Client {0} non trouvé", new object[] { this });
                        }
                        else
                        {
                            // ImportClients allows a new client to be made from this request's
                            // fields when the mail or references matched nothing.
                            if (cfg.ImportClients)
                            {
                                client = MetierClient.CreateClient(ctx);

                                UpdateMetierClient(ctx, client, cfg, noMagasin);
                            }
                            else
                            {
                                throw new LException("Client {0} non trouvé", new object[] { this });
                            }
                        }
                    }
                    else
                    {
                        // The member number was found, but LoadFromClient can still return a
                        // record in creation state, which is treated as not found.
                        client = MetierClient.LoadFromClient(ctx, no_membre.Value, null);
                        if (client.IsCreation())
                        {
                            throw new LException("Client {0} non trouvé", new object[] { this });
                        }
                        else
                        {
                            // Without ModifyClients the existing client is returned as stored and
                            // the request's fields are ignored.
                            if (cfg.ModifyClients)
                            {
                                UpdateMetierClient(ctx, client, cfg, noMagasin);
                            }
                        }
                    }
                }

                // Returns the loaded, created or updated client, or null for an empty identifier.
                return client;
            }

            /// <summary>
            /// Renvoie le client correspondant au selecteur
            /// </summary>
            /// <param name="ctx">Contexte métier</param>
            /// <param name="noMagasin">No du magasin dans lequel le client est connecté (optionnel)</param>
            /// <returns></returns>
            public MetierClient GetClient(ContexteMetier ctx, WebConnectConfig cfg, long? noMagasin = null)
            {
                // Read-only version of GetOrCreateMetierClient: it never creates or updates.
                MetierClient client = null;

                if (IsEmpty() == false)
                {
                    long? no_membre = GetNoMembre(ctx, cfg);
                    if(no_membre == null)
                    {
                        // Unlike GetOrCreateMetierClient, an unknown identifier gives null here
                        // instead of an exception.
                        return null;
                    }
                    else
                    {
                        client = MetierClient.LoadFromClient(ctx, no_membre.Value, null);
                        // A found number whose record loads in creation state still throws, so
                        // null only means that no member matched.
                        if (client.IsCreation())
                        {
                            throw new LException("Client {0} non trouvé", new object[] { this });
                        }
                    }
                }

                // Null for an empty identifier as well as for one that matched no member.
                return client;
            }
        }
    }
}
