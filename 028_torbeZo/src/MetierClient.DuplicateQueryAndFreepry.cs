/*
 * Builds SQL text that scores how close other members are to one member, field by field, using
 * Levenshtein edit distance, and defines the Freepry data classes that carry client identity,
 * address, loyalty card and profile data between a payload and MetierClient. CreateQuery loads the
 * reference member and reads flags from RechercheCorrespondance. For each flag it calls
 * CorrespondanceQueryDisantance to build a summed distance column and CorrespondanceQuery to build
 * a matching WHERE filter. The client classes form an inheritance chain: FreepryClientId resolves
 * a member number from a number, external references or a mail; FreepryClientMinimal loads,
 * creates and updates a MetierClient through UpdateMetierClient; FreepryClientUpdateable hooks
 * into that update through two virtual methods, called before and after the shared field copy. The
 * static fields at the end are shared by every caller of the class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using TemplateObjet;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using AutoSql = RepGestionSQL.AutoSql;
using Rgpd = RepGestionSQL.Rgpd;
using SystemCaches = TemplateObjet.SystemCaches;
using Constantes = RepCommon.Constantes;

namespace torbeZo
{
	public partial class MetierClient : CMetier
	{
        #region query strings

		/// <summary>
		/// Returns a SELECT with three columns: the member number, the sum of per-field distances,
		/// and Compteur, which is the sum of the tolerances of every field checked. Each flag
		/// tested adds the same fields to both the score and the WHERE clause, so a field added to
		/// one half must be added to the other. Example with only NomPrenom: the columns are
		/// no_membre, dist(nom)+dist(prenom)+0, and 4. When all five flag groups are set, Compteur
		/// reaches 35.
		/// </summary>
		public static string CreateQuery(ContexteMetier ContexrMetier, long No_Membre, RechercheCorrespondance RechercheCorrespondance = RechercheCorrespondance.All)
        {
            // Compteur accumulates tolerances through the ref calls. The WHERE keeps only rows
            // where each distance is at most its tolerance, so a returned row's score never
            // exceeds Compteur.
            int Compteur = 0;
            // on ajoute chaque champ au filtre

            StringBuilder queryFilter = new StringBuilder();

            // The reference member supplies the strings compared against every other row. Each
            // value is embedded as a lowercased SQL literal with its quotes doubled.
            MetierClient Membre = MetierClient.LoadFromClient(ContexrMetier, No_Membre);

            // On an empty builder, inserting at position 0 has the same effect as Append.
            queryFilter.Insert(0, string.Format("SELECT m.no_membre,  "));

            if ((RechercheCorrespondance & RechercheCorrespondance.NomPrenom) ==
                RechercheCorrespondance.NomPrenom)
            {
                CorrespondanceQueryDisantance(queryFilter, "m.nom",
                    Membre.GetMembreNom(), 2, ref Compteur);
                // Every term is followed by " + ". The chain is closed by the literal 0 appended
                // after the last group, which also keeps the SQL valid when no flag is set.
                queryFilter.Append(" + ");
                CorrespondanceQueryDisantance(queryFilter, "m.prenom",
                    Membre.GetMembrePrenom(), 2, ref Compteur);
                queryFilter.Append(" + ");
            }

            if ((RechercheCorrespondance & RechercheCorrespondance.Adresse) ==
                RechercheCorrespondance.Adresse)
            {
                CorrespondanceQueryDisantance(queryFilter, "ad.adresse1",
                    Membre.GetAdressesAdresse1(), 5, ref Compteur);
                queryFilter.Append(" + ");
                CorrespondanceQueryDisantance(queryFilter, "ad.adresse2",
                    Membre.GetAdressesAdresse2(), 5, ref Compteur);
                queryFilter.Append(" + ");
                CorrespondanceQueryDisantance(queryFilter, "ad.adresse3",
                    Membre.GetAdressesAdresse3(), 5, ref Compteur);
                queryFilter.Append(" + ");
            }

            if ((RechercheCorrespondance & RechercheCorrespondance.CodePostalVille) ==
                RechercheCorrespondance.CodePostalVille)
            {
                CorrespondanceQueryDisantance(queryFilter, "ad.code_postal",
                    Membre.GetAdressesCodePostal(), 2, ref Compteur);
                queryFilter.Append(" + ");
                CorrespondanceQueryDisantance(queryFilter, "ad.ville",
                    Membre.GetAdressesVille(), 4, ref Compteur);
                queryFilter.Append(" + ");
            }

            if ((RechercheCorrespondance & RechercheCorrespondance.Mail) ==
                RechercheCorrespondance.Mail)
            {
                CorrespondanceQueryDisantance(queryFilter, "m.mail",
                    Membre.GetMembreMail(), 2, ref Compteur);
                queryFilter.Append(" + ");
            }

            if ((RechercheCorrespondance & RechercheCorrespondance.Tel) ==
                RechercheCorrespondance.Tel)
            {
                CorrespondanceQueryDisantance(queryFilter, "m.tel1",
                    Membre.GetMembreTel1(), 2, ref Compteur);
                queryFilter.Append(" + ");
                CorrespondanceQueryDisantance(queryFilter, "m.tel2",
                    Membre.GetMembreTel2(), 2, ref Compteur);
                queryFilter.Append(" + ");
                CorrespondanceQueryDisantance(queryFilter, "ad.tel1",
                    Membre.GetAdressesTel1(), 2, ref Compteur);
                queryFilter.Append(" + ");
                CorrespondanceQueryDisantance(queryFilter, "ad.fax",
                    Membre.GetAdressesFax(), 2, ref Compteur);
                queryFilter.Append(" + ");
            }

            // The closing 0 ends the trailing +, and Compteur becomes a constant third column.
            queryFilter.AppendFormat(" 0, {0}", Compteur);

            //on construit la fin de la requète
            queryFilter.Append(" FROM membre AS m ");
            // LEFT JOIN keeps members without a matching family or address row in the joined set.
            queryFilter.Append("LEFT JOIN familleclient AS fc USING(no_familleclient) ");
            queryFilter.Append("LEFT JOIN adresses AS ad USING(no_adresses) ");

            // Each condition below ends with " AND ". The final self-exclusion condition closes
            // the chain, so the WHERE clause is well formed for any flag combination.
            queryFilter.Append("WHERE ");

            if ((RechercheCorrespondance & RechercheCorrespondance.NomPrenom) ==
                RechercheCorrespondance.NomPrenom)
            {
                CorrespondanceQuery(queryFilter, "m.nom", Membre.GetMembreNom(), 2);
                queryFilter.Append(" AND ");
                CorrespondanceQuery(queryFilter, "m.prenom",
                    Membre.GetMembrePrenom(), 2);
                queryFilter.Append(" AND ");
            }

            if ((RechercheCorrespondance & RechercheCorrespondance.Adresse) ==
                RechercheCorrespondance.Adresse)
            {
                CorrespondanceQuery(queryFilter, "ad.adresse1",
                    Membre.GetAdressesAdresse1(), 5);
                queryFilter.Append(" AND ");
                CorrespondanceQuery(queryFilter, "ad.adresse2",
                    Membre.GetAdressesAdresse2(), 5);
                queryFilter.Append(" AND ");
                CorrespondanceQuery(queryFilter, "ad.adresse3",
                    Membre.GetAdressesAdresse3(), 5);
                queryFilter.Append(" AND ");
            }

            if ((RechercheCorrespondance & RechercheCorrespondance.CodePostalVille) ==
                RechercheCorrespondance.CodePostalVille)
            {
                CorrespondanceQuery(queryFilter, "ad.code_postal",
                    Membre.GetAdressesCodePostal(), 2);
                queryFilter.Append(" AND ");
                CorrespondanceQuery(queryFilter, "ad.ville",
                    Membre.GetAdressesVille(), 4);
                queryFilter.Append(" AND ");
            }

            if ((RechercheCorrespondance & RechercheCorrespondance.Mail) ==
                RechercheCorrespondance.Mail)
            {
                CorrespondanceQuery(queryFilter, "m.mail",
                    Membre.GetMembreMail(), 2);
                queryFilter.Append(" AND ");
            }

            if ((RechercheCorrespondance & RechercheCorrespondance.Tel) ==
                RechercheCorrespondance.Tel)
            {
                CorrespondanceQuery(queryFilter, "m.tel1",
                    Membre.GetMembreTel1(), 2);
                queryFilter.Append(" AND ");
                CorrespondanceQuery(queryFilter, "m.tel2",
                    Membre.GetMembreTel2(), 2);
                queryFilter.Append(" AND ");
                CorrespondanceQuery(queryFilter, "ad.tel1",
                    Membre.GetAdressesTel1(), 2);
                queryFilter.Append(" AND ");
                CorrespondanceQuery(queryFilter, "ad.fax",
                    Membre.GetAdressesFax(), 2);
                queryFilter.Append(" AND ");
            }

            // Excludes the reference member, so it is never reported as a match for itself.
            queryFilter.AppendFormat(" m.no_membre <> {0} ", No_Membre);

            string query = queryFilter.ToString();
            return query;
        }

        /// <summary>
        /// Appends a boolean SQL condition. A row passes when its column is empty, or when the
        /// Levenshtein distance between the reference text and the lowercased column, both passed
        /// through polaris_unaccent, is within Tolerance. An empty reference string yields true, so
        /// that field does not filter. Example: reference "12 rue haute", column "12 Rue Hautes",
        /// tolerance 5 gives distance 1, so the condition is true. Only the exact empty string
        /// takes the else branch, so Chaine must not be null because Replace is called on it. Champ
        /// is inserted as given and must be a column expression.
        /// </summary>
        public static void CorrespondanceQuery(StringBuilder query,
            string Champ, string Chaine, int Tolerance)
        {
            if (Chaine != "")
            {
                // Single quotes are doubled so the value stays inside its SQL literal. Lowercasing
                // both sides makes the comparison case-insensitive.
                query.AppendFormat("(CASE WHEN {0} = '' THEN true ELSE levenshtein(polaris_unaccent('{1}'), polaris_unaccent(lower({0}))) <= {2} END)",
                        Champ,                        
                    Chaine.Replace("'", "''").ToLower(), Tolerance);
            }
            else
            {
                query.Append("true");
            }
        }

        /// <summary>
        /// Calcul la pertinance d'une recherche que l'on ajoute en force
        /// </summary>
        public static void CorrespondanceQueryDisantance(StringBuilder query, string Champ, string Chaine, int Tolerance, ref int Cpt)
        {
            // Appends a numeric distance term and adds Tolerance to Cpt in every case. An empty
            // stored column scores exactly Tolerance, and so does an empty reference value, so
            // missing data counts as the worst match the filter still allows rather than as a
            // perfect one. Example: reference "paris", column "pari", tolerance 4 gives a term of
            // 1 and Cpt grows by 4. The raw distance is not capped here; rows above tolerance are
            // removed by the matching CorrespondanceQuery condition.
            if (Chaine != "")
            {
                query.AppendFormat("(CASE WHEN {0} = '' THEN {2} ELSE levenshtein(polaris_unaccent('{1}'), polaris_unaccent(lower({0}))) END)",
                        Champ,
                    Chaine.Replace("'", "''").ToLower(), Tolerance);
            }
            else
            {
                query.Append(Tolerance.ToString());
            }

            // Tolerance is added even when the reference is empty, so Compteur always equals the
            // sum of tolerances of the fields included.
            Cpt += Tolerance;
        }
        #endregion

        #region Class Freepry
        
        /// <summary>
        /// A plain holder of filter criteria with no logic of its own. Each criterion is an array
        /// or a nullable date, so it can be left unset.
        /// </summary>
        [Description("Structure représentant un filtage des clients")]
        public class FreepryFiltreClient
        {
            [Description("Filtre par numéro interne de clients")]
            public long[] Nos;

            [Description("Filtre par adresses mails")]
            public string[] Mails;

            [Description("Filtre par référence externe")]
            public string[] ExtRefs;

            [Description("Ne renvoyer que les clients modifiés depuis la date spécifiée")]
            public DateTime? DerniereDateModif;

            [Description("Ne renvoyer que les clients qui sont passés en vente depuis")]
            public DateTime? DerniereDateVente;

            [Description("Ne renvoyer que les clients dont la carte à changer")]
            public DateTime? CarteModifier;
        }

        [Description("Structure représentant une identification client")]
		public class FreepryClientId : AutoSql.IAutoSql
		{
            [AutoSql.AutoSql("{membre}.no_membre", "Numéro interne du client (code client, en lecture seule uniquement)", PK=true)]
			public Nullable<Int64> No;
            
            [AutoSql.AutoSql("{membre}.mail", "Adresse mail du client")]
			public String Mail;

            [AutoSql.AutoSql("(SELECT ARRAY_ACCUM(cle) FROM cachemembre WHERE no_membre = {membre}.no_membre AND prefix = '@@prefixKey')", "Vos références")]
            public String[] RefsExt;

            public bool IsEmpty()
			{
				// A blank or whitespace-only mail and an empty reference array count as absent,
				// matching the tests in GetNoMembre.
				return (No == null && (Mail == null || Mail.Trim() == "") && (RefsExt == null || RefsExt.Length == 0) );
			}

            /// <summary>
            /// Resolves the member number in a fixed order: explicit No, then external references
            /// under prefixKey, then mail. If No is set, only that number is checked; null is
            /// returned when it does not exist, without trying the other identifiers. References
            /// that match nothing fall through to the mail lookup. When several members match by
            /// references or by mail, the lowest no_membre wins because of the ascending ORDER BY
            /// and the early return.
            /// </summary>
            public Nullable<Int64> GetNoMembre(ContexteMetier ctx, string prefixKey)
            {
                if (No != null)
                {
                    // The loop returns on its first row, so it acts as "first element or nothing".
                    foreach (Int64 noMembre in ctx.SqlList<Int64>(string.Format(@"SELECT no_membre FROM membre WHERE no_membre = {0}", No.Value)))
                    {
                        return noMembre;
                    }
                    return null;
                }
                else if (RefsExt != null && RefsExt.Length > 0)
                {
                    // A null prefixKey is searched as the empty prefix. The references are
                    // expanded into a quoted IN list.
                    foreach (long noMembre in ctx.SqlList<long>(string.Format(@"SELECT no_membre FROM cachemembre WHERE prefix = '{0}' AND cle IN ({1}) ORDER BY no_membre ASC",
                        TemplateObjet.API.FormatString.SqlEscape(prefixKey ?? ""),
                        RepCommon.StringSQL.GenerationINCote(RefsExt)
                    )))
                    {
                        return noMembre;
                    }
                }
                if (Mail != null && Mail.Trim() != "")
                {
                    // The mail is trimmed and lowercased before the comparison, so a stored mail
                    // matches only if it is stored in that form.
                    foreach (long noMembre in ctx.SqlList<long>(String.Format(@"SELECT no_membre FROM membre WHERE mail = '{0}' ORDER BY no_membre ASC", TemplateObjet.API.FormatString.SqlEscape(Mail.Trim().ToLower()))))
                    {
                        return noMembre;
                    }
                }
                return null;
            }

            /// <summary>
            /// Lists the identifiers present, for messages such as "Client {0} non trouvé".
            /// Example: No 12 with RefsExt {"A","B"} gives "No #12; ExtRefs A/B". An empty identity
            /// gives "".
            /// </summary>
            public override string ToString()
			{
				List<string> data = new List<string>();
				if (No != null)
					data.Add(string.Format("No #{0}", No.Value));
				if (RefsExt != null && RefsExt.Length > 0)
					data.Add(string.Format("ExtRefs {0}", string.Join("/", RefsExt)));
				if (Mail != null && Mail.Trim() != "")
					data.Add(Mail);
				return string.Join("; ", data);
			}
		}
		/// <summary>
		/// Address fields mapped by AutoSql to the adresses, pays and membre placeholders. NoMembre
		/// and No are marked NonSerialized, and No holds the address number as a string. During an
		/// update, a null field leaves the value unchanged in FreepryClientMinimal but is written
		/// as "" by FreepryClientUpdateable.
		/// </summary>
		public class FreepryAdresse : RepGestionSQL.Rgpd.Rgpd, AutoSql.IAutoSql
		{
            [NonSerialized, AutoSql.AutoSql("{membre}.no_membre")]
            public long NoMembre;

            [NonSerialized, AutoSql.AutoSql("{adresses}.no_adresses", "Numéro interne de l'adresse")]
			public string No;

            [AutoSql.AutoSql("{adresses}.libelle", "Nom de l'adresse")]
            public string Nom;

            [AutoSql.AutoSql("{adresses}.raisonsociale", "Destinataire / Entreprise")]
			public string RaisonSociale;

            [AutoSql.AutoSql("{adresses}.adresse1", "Adresse, ligne 1")]
            public string Adresse1;

            [AutoSql.AutoSql("{adresses}.adresse2", "Adresse, ligne 2")]
            public string Adresse2;

            [AutoSql.AutoSql("{adresses}.adresse3", "Adresse, ligne 3")]
            public string Adresse3;

            [AutoSql.AutoSql("{adresses}.code_postal", "Code postal")]
            public string CodePostal;

            [AutoSql.AutoSql("{adresses}.ville", "Ville")]
            public string Ville;

            /// <summary>
            /// CodePays is read as ISO 3166 alpha-3. On input, UpdateMetierClient also accepts
            /// alpha-2 and numeric codes.
            /// </summary>
            [AutoSql.AutoSql("{pays}.iso_3166a3", "Code international du pays")]
            public string CodePays;

            [AutoSql.AutoSql("{adresses}.memo", "Mémo sur l'adresse")]
            public string Memo;
        }
        /// <summary>
        /// A snapshot of a loyalty card's state, built from a MetierCarteClient by CreateFrom.
        /// </summary>
        public class FreepryCarteFidelite
        {
            [Description("Code de la carte")]
            public string CodeCarte;

            [Description("Date de validité de la carte")]
            public DateTime? DateValide;

            [Description("la carte de fidélité est en cours de validité")]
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


            /// <summary>
            /// When a card has several codes, they are sorted ascending with string CompareTo and
            /// the first one is used, so the reported code is the smallest. The card must have at
            /// least one code, otherwise indexing [0] throws. NbPoints holds the points remaining
            /// at DateTime.Now. isValid is copied as given and is not checked against DateValide.
            /// </summary>
            public static FreepryCarteFidelite CreateFrom(MetierCarteClient metierCarte, Boolean isValid = true)
            {
                FreepryCarteFidelite carte = new FreepryCarteFidelite();
                List<MetierCarteClient.CodeCarte> codeCartes = metierCarte.GetCodes();
                if (codeCartes.Count > 1)
                {
                    codeCartes.Sort(delegate (MetierCarteClient.CodeCarte a, MetierCarteClient.CodeCarte b)
                    {
                        return a.Code.CompareTo(b.Code);
                    });
                }
                carte.CodeCarte = codeCartes[0].Code;
                carte.DateValide = metierCarte.GetMetaCarteDateValidite();
                carte.EstValide = isValid;
                carte.NbPoints = metierCarte.GetMetaCartePointFlottantRestant(DateTime.Now);
                carte.MontantVentes = metierCarte.GetMetaCarteVente();
                carte.MontantCadeaux = metierCarte.GetCarteMetaCarteMontantCadeaux();
                carte.NbArticles = metierCarte.GetMetaCarteNArticle();
                carte.NbPassages = metierCarte.GetMetaCarteNPassage();
                carte.DatePassage = metierCarte.GetCarteClientDatePassage();

                return carte;
            }
        }
        /// <summary>
        /// A request to add points to a card.
        /// </summary>
        public class FreepryCarteFideliteModification
        {
            [Description("Date d'acquisition des points si vous désirez générer des points flottants. Laissez vide pour des points normaux.")]
            public DateTime? DatePoints;

            [Description("Nombre de points à ajouter sur la carte")]
            public int NbPoints;

            /// <summary>
            /// Passes NbPoints and DatePoints straight to AddPoints. A null DatePoints stands for
            /// normal points, as the field description says. Returns true whenever AddPoints
            /// returns, and exceptions reach the caller.
            /// </summary>
            public bool Update(ContexteMetier ctx, MetierCarteClient metierCarte)
            {
                metierCarte.AddPoints(ctx, NbPoints, DatePoints);
                return true;
            }
        }
        /// <summary>
        /// Adds civility, names, a main address and phones to the identity. It owns the load,
        /// create and update flow that its subclasses extend through the two hooks.
        /// </summary>
        public class FreepryClientMinimal : FreepryClientId
        {
            [AutoSql.AutoSql("{membre}.ident", "Titre de civilité")]
            public string Ident;

            [AutoSql.AutoSql("{membre}.nom", "Nom de famille")]
            public string Nom;

            [AutoSql.AutoSql("{membre}.prenom", "Prénom")]
            public string Prenom;

            [Description("Adresse principale du client")]
            public FreepryAdresse Adresse = new FreepryAdresse();

            [Description("Numéro de Téléphone fixe du client")]
            public Rgpd.Telephone Telephone;

            [Description("Numéro de téléphone mobile du client")]
            public Rgpd.Telephone Mobile;

            /// <summary>
            /// Called before any field is copied. noMagasin is passed by ref so a subclass can
            /// replace the store used for a new client, which is then handed to
            /// OnUpdateMetierClient.
            /// </summary>
            protected virtual void OnBeforeUpdateMetierClient(ContexteMetier ctx, MetierClient client, ref long noMagasin)
			{
				/* nop */
			}
			/// <summary>
			/// Called after the shared copy and just before the save, so values set here win over
			/// those copied by UpdateMetierClient.
			/// </summary>
			protected virtual void OnUpdateMetierClient(ContexteMetier ctx, MetierClient client, long noMagasin)
			{
				/* nop */
			}
			/// <summary>
			/// Decision order: an empty identity returns null; a resolved number loads the client
			/// and updates it only if cfg.ModifyClients is set; an explicit No that was not found
			/// is always an error; otherwise a new client is created only if cfg.ImportClients is
			/// set, and any other case is an error. A loaded client still in creation state is
			/// treated as not found. Every returned client gets the TRESFORTE priority.
			/// </summary>
			public MetierClient GetOrCreateMetierClient(ContexteMetier ctx, FreepryConfig cfg, long? noMagasin = null)
			{
				MetierClient client = null;
				if (!IsEmpty())
				{
                    long? noMembre = GetNoMembre(ctx, cfg.Prefix);
					if (noMembre != null)
					{
						client = MetierClient.LoadFromClient(ctx, noMembre.Value);
						if (client.IsCreation())
							throw new LoadResources.LException("Client {0} non trouvé", this);
						if (cfg.ModifyClients)
							UpdateMetierClient(ctx, client, cfg, noMagasin);
                    }
					else if (No != null)
					{
						throw new LoadResources.LException("Client {0} non trouvé", this);
					}
					else if (cfg.ImportClients)
					{
						client = MetierClient.CreateClient(ctx);
						UpdateMetierClient(ctx, client, cfg, noMagasin);
					}
                    else
                    {
                        throw new LoadResources.LException("Client {0} non trouvé", this);
					}
				}
                if (client != null)
                    client.RepPriorities = Constantes.RepPriorities.TRESFORTE;
                return client;
			}
			/// <summary>
			/// A read-only variant that never updates or creates. It returns null for an empty or
			/// unresolved identity. A number that resolves but loads as a creation still throws.
			/// </summary>
			public MetierClient GetClient(ContexteMetier ctx, FreepryConfig cfg, long? noMagasin = null)
			{
				MetierClient client = null;
				if (!IsEmpty())
				{
                    long? noMembre = GetNoMembre(ctx, cfg.Prefix);
					if (noMembre != null)
					{
						client = MetierClient.LoadFromClient(ctx, noMembre.Value);
						if (client.IsCreation())
							throw new LoadResources.LException("Client {0} non trouvé", this);
					}
					else
					{
						return null;
					}
				}
				return client;
			}
			/// <summary>
			/// Copies the payload into the client, saves it, then syncs external references. The
			/// order matters: the before-hook may change noMagasin, creation defaults are set
			/// before payload fields so the payload can override them, and the after-hook runs
			/// before the save. Null fields leave the client unchanged, while empty strings
			/// overwrite.
			/// </summary>
			public void UpdateMetierClient(ContexteMetier ctx, MetierClient client, FreepryConfig cfg, long? noMagasinCreation = null)
			{
				// An explicit store number wins over cfg.NoMagasin, and the hook may still
				// override it.
				long noMagasin = noMagasinCreation ?? cfg.NoMagasin;

				OnBeforeUpdateMetierClient(ctx, client, ref noMagasin);

				if (client == null) client = MetierClient.CreateClient(ctx);

				// Defaults apply only to a new client: its store, the default card type when one
				// is configured, and the default country, which is required.
				if (client.IsCreation())
				{
					client.SetFamilleClientNoMagasin(noMagasin);
					if (ctx.UserParams.LocalComportement.OptionClient.CarteDefaut != "")
						client.SetNoTypeCarte(Convert.ToInt64(ctx.UserParams.LocalComportement.OptionClient.CarteDefaut));

					if (ctx.UserParams.LocalComportement.PaysDefaut == null || ctx.UserParams.LocalComportement.PaysDefaut == "")
						throw new Exception("aucun pays par défaut n'a été défini");
					client.SetAdressesNoPays(Convert.ToInt64(ctx.UserParams.LocalComportement.PaysDefaut));
				}

				client.ForceInsertionImport = false;

				if (Mail != null)
					client.SetMembreMail(Mail);

				if (Ident != null)
					client.SetMembreIdent(Ident);

				if (Prenom != null)
					client.SetMembrePrenom(Prenom);

				if (Nom != null)
					client.SetMembreNom(Nom);

				// Telephone goes to tel2 and Mobile goes to tel1.
				if (Telephone != null && Telephone.Numero != null)
					client.SetMembreTel2(Telephone.Numero);
				if (Mobile != null && Mobile.Numero != null)
					client.SetMembreTel1(Mobile.Numero);
				if (Adresse != null)
				{
					// If any address line is given, all three lines are written and missing ones
					// become empty, so a partial address replaces the old lines rather than
					// merging with them. Null lines are also replaced with "" in the Adresse
					// object itself.
					if (Adresse.Adresse1 != null || Adresse.Adresse2 != null || Adresse.Adresse3 != null)
					{
						if (Adresse.Adresse1 == null) Adresse.Adresse1 = "";
						if (Adresse.Adresse2 == null) Adresse.Adresse2 = "";
						if (Adresse.Adresse3 == null) Adresse.Adresse3 = "";
						client.SetAdressesAdresse1(Adresse.Adresse1);
						client.SetAdressesAdresse2(Adresse.Adresse2);
						client.SetAdressesAdresse3(Adresse.Adresse3);
					}

					if (Adresse.CodePostal != null)
						client.SetAdressesCodePostal(Adresse.CodePostal);

					if (Adresse.Ville != null)
						client.SetAdressesVille(Adresse.Ville);

					if (Adresse.CodePays != null)
					{
						// The code is tried as ISO alpha-2 first, then as alpha-3, then as a
						// numeric code.
						SystemCaches.Pays paysFound = ctx.UserParams.SystemCache.Pays.GetByISO3166a2(Adresse.CodePays, false);
						if (paysFound == null)
							paysFound = ctx.UserParams.SystemCache.Pays.GetByISO3166a3(Adresse.CodePays, false);
						// Convert.ToInt16 throws on a non-numeric or out-of-range code, and the
						// catch treats that as not found. An unresolved code leaves the client's
						// country unchanged.
						try
						{
							if (paysFound == null)
								paysFound = ctx.UserParams.SystemCache.Pays.GetByISO3166n1(Convert.ToInt16(Adresse.CodePays), false);
						}
						catch
						{
							/* nop */
						}
						if (paysFound != null)
							client.SetAdressesNoPays(paysFound.No);
					}

					// The address memo is written to the member memo, not to an address field.
					if (Adresse.Memo != null)
						client.SetMembreMemo(Adresse.Memo);

					if (Adresse.RaisonSociale != null)
						client.SetAdressesRaisonSociale(Adresse.RaisonSociale);
				}

				// A new client must have a non-blank last name. A missing first name is stored as
				// "".
				if (client.IsCreation())
				{
					if (client.GetMembreNom() == null || client.GetMembreNom().Trim() == "")
						throw new Exception("Impossible de créer le client : vous n'avez pas précisé le nom du client !");
					if (client.GetMembrePrenom() == null)
						client.SetMembrePrenom("");
				}

				// TRESFORTE is reasserted after the hook, right before Sauvegarde.
				OnUpdateMetierClient(ctx, client, noMagasin);
				client.RepPriorities = Constantes.RepPriorities.TRESFORTE;
				client.Sauvegarde(ctx, true);
				// After the save, every reference from RefsExt not already attached under
				// cfg.Prefix is added. The HashSet also skips duplicates within RefsExt.
				if (RefsExt != null && RefsExt.Length > 0)
				{
					HashSet<string> allExtRefs = new HashSet<string>(client.ObtenirClesExterieures(ctx, cfg.Prefix));
					foreach (string extRef in RefsExt)
					{
						if (!allExtRefs.Contains(extRef))
						{
							client.AjoutCleExterieure(ctx, cfg.Prefix, extRef);
							allExtRefs.Add(extRef);
						}
					}
					if (allExtRefs.Count > 0)
					{
						// Looks up every member holding any of the client's references, whether
						// old or just added.
						var foundAll = ctx.SqlList<long>(string.Format(@"SELECT DISTINCT no_membre FROM cachemembre WHERE prefix = '{0}' AND cle IN ({1}) ORDER BY no_membre ASC",
							TemplateObjet.API.FormatString.SqlEscape(cfg.Prefix),
							RepCommon.StringSQL.GenerationINCote(allExtRefs)
						));
						// More than one member means the references are split across members. Each
						// other member is merged through FusionUnClient, with this client's number
						// as the first argument. Example: client 10 receives ref "B", already held
						// by member 7, so foundAll is {7, 10} and FusionUnClient(ctx, 10, 7) is
						// called.
						if (foundAll.Count > 1)
						{
							foreach (long aOldNo in foundAll)
							{
								if (aOldNo != client.GetMembreNoMembre())
									MetierClient.FusionUnClient(ctx, client.GetMembreNoMembre().Value, aOldNo);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Three partial dates. Year, month and day are each optional and are written separately by
		/// FreepryClientUpdateable.
		/// </summary>
		[Description("Evènements concernant un client")]
		public class FreepryClientEvents
		{
			[Description("Anniversaire du client")]
			public Rgpd.DateEvenement anniversaire;

			[Description("Evènement Polaris 1 du client, la signification est laissée à l'appréciation de l'exploitant")]
			public Rgpd.DateEvenement event1;

			[Description("Evènement Polaris 2 du client, la signification est laissée à l'appréciation de l'exploitant")]
			public Rgpd.DateEvenement event2;
		}
		/// <summary>
		/// Adds memo, store code and events. These are applied only in FreepryClientUpdateable's
		/// hooks, because the shared UpdateMetierClient copy does not read them.
		/// </summary>
		public class FreepryClientBase : FreepryClientMinimal
		{
			[AutoSql.AutoSql("{membre}.memo", "Mémo")]
			public string Memo;

			[AutoSql.AutoSql("{magasin}.code_magasin", "Code du magasin auquel ce client est attaché")]
			public Int32? CodeMagasin;

			[Description("Evenements")]
			public FreepryClientEvents Evenements = new FreepryClientEvents();
		}
		/// <summary>
		/// The full update payload. Through the two hooks it also applies the store, memo, mailing
		/// lists, events and a complete address overwrite.
		/// </summary>
		public class FreepryClientUpdateable : FreepryClientBase
		{

			/// <summary>
			/// Mailing list numbers. In OnUpdateMetierClient, removals run after additions.
			/// </summary>
			[Description("Listes de diffusions auxsquelles il faut ajouter le client")]
			public List<long> AjouterAListeDiffusions = new List<long>();

			[Description("Listes de diffusions desquelles retirer le client")]
			public List<long> RetirerDeListeDiffusions = new List<long>();

			/// <summary>
			/// Converts CodeMagasin to a store number before the copy, so a new client is created
			/// in that store. A result of 0 is taken as an unknown code and stops the update with
			/// an exception before anything is saved.
			/// </summary>
			protected override void OnBeforeUpdateMetierClient(ContexteMetier ctx, MetierClient client, ref long noMagasin)
			{
				if (CodeMagasin != null)
				{
					noMagasin = ctx.SqlQueryScalar<long>(string.Format("SELECT no_magasin FROM magasin WHERE code_magasin = {0}", CodeMagasin.Value));
					if (noMagasin == 0)
						throw new LoadResources.LException("Code magasin {0} inconnu", CodeMagasin);
				}
			}
			/// <summary>
			/// Runs after the base copy, so its values override it. Memo replaces any Adresse.Memo
			/// already written to the member memo, and the address is rewritten in full.
			/// </summary>
			protected override void OnUpdateMetierClient(ContexteMetier ctx, MetierClient client, long noMagasin)
			{
                client.RepPriorities = Constantes.RepPriorities.TRESFORTE;
                // The base sets the store only on creation; this line also moves an existing
                // client to the store given by CodeMagasin.
                if (CodeMagasin != null)
					client.SetFamilleClientNoMagasin(noMagasin);

				if (Memo != null)
					client.SetMembreMemo(Memo);

				// Phones are written again with the same mapping as the base: Mobile to tel1,
				// Telephone to tel2.
				if (Mobile != null && Mobile.Numero != null)
					client.SetMembreTel1(Mobile.Numero);

				if (AjouterAListeDiffusions != null)
					foreach (long aDiffusionId in AjouterAListeDiffusions)
						client.AddListDiffusion(aDiffusionId);

				if (RetirerDeListeDiffusions != null)
					foreach (long aDiffusionId in RetirerDeListeDiffusions)
						client.RemoveListDiffustion(aDiffusionId);

				if (Telephone != null && Telephone.Numero != null)
					client.SetMembreTel2(Telephone.Numero);

				if (Evenements != null)
				{
					if (Evenements.anniversaire != null)
					{
						// The anniversary maps to date slot 1, event1 to slot 2 and event2 to slot
						// 3. Each part is cast to short and set only when present.
						var am = Evenements.anniversaire;
						if (am.Annee != null)
							client.SetMembreAA1((short)am.Annee.Value);
						if (am.Mois != null)
							client.SetMembreMM1((short)am.Mois.Value);
						if (am.Jour != null)
							client.SetMembreJJ1((short)am.Jour.Value);
					}
					if (Evenements.event1 != null)
					{
						var am = Evenements.event1;
						if (am.Annee != null)
							client.SetMembreAA2((short)am.Annee.Value);
						if (am.Mois != null)
							client.SetMembreMM2((short)am.Mois.Value);
						if (am.Jour != null)
							client.SetMembreJJ2((short)am.Jour.Value);
					}
					if (Evenements.event2 != null)
					{
						var am = Evenements.event2;
						if (am.Annee != null)
							client.SetMembreAA3((short)am.Annee.Value);
						if (am.Mois != null)
							client.SetMembreMM3((short)am.Mois.Value);
						if (am.Jour != null)
							client.SetMembreJJ3((short)am.Jour.Value);
					}
				}

				if (Adresse != null)
				{
					// Unlike the base copy, every null address field is written as "", so an
					// absent field clears the stored value.
					FreepryAdresse adresse = Adresse;
					client.SetAdressesRaisonSociale(adresse.RaisonSociale ?? "");
					client.SetAdressesAdresse1(adresse.Adresse1 ?? "");
					client.SetAdressesAdresse2(adresse.Adresse2 ?? "");
					client.SetAdressesAdresse3(adresse.Adresse3 ?? "");
					client.SetAdressesCodePostal(adresse.CodePostal ?? "");
					client.SetAdressesVille(adresse.Ville ?? "");
					// A missing country defaults to "fra", which is also stored back into the
					// Adresse object.
					if (adresse.CodePays == null)
						adresse.CodePays = "fra";
					// Matches the country name, alpha-2 or alpha-3 code. The ORDER BY on the
					// boolean comparisons sorts true first, so an alpha-3 match is preferred, then
					// alpha-2, then name. A result of 0 is treated as unknown and raises an
					// exception.
					long aCountryNo = ctx.SqlQueryScalar<long>(string.Format(@"SELECT no_pays FROM pays WHERE pays = '{0}' OR iso_3166a2 = '{0}' OR iso_3166a3 = '{0}' ORDER BY iso_3166a3 = '{0}' DESC, iso_3166a2 = '{0}' DESC", TemplateObjet.API.FormatString.SqlEscape(adresse.CodePays)));
					if (aCountryNo == 0)
						throw new LoadResources.LException("Pays {0} inconnu", adresse.CodePays);
					client.SetAdressesNoPays(aCountryNo);
				}
			}
		}

        #endregion
        #region creation class client

        /// <summary>
        /// A static semaphore with two slots, shared by every thread using the class.
        /// </summary>
        private static SemaphoreSlim Semaphore = new SemaphoreSlim(2);//Permet de gérer les Thread

        /// <summary>
        /// Static dictionaries shared by all callers: this one maps a string key to a country
        /// number, and the next two map a country number to a string.
        /// </summary>
        private static Dictionary<string, long> _Pays = new Dictionary<string, long>();
        private static Dictionary<long, string> _paysCodeIso = new Dictionary<long, string>();
        private static Dictionary<long, string> _paysNom = new Dictionary<long, string>();

        #endregion
    }
}
