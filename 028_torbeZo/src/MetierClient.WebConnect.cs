/*
 * Maps web client payloads onto a MetierClient and reads client records back into the same payload
 * shapes. On the write side, UpdateMetierClient copies only the non-null fields, calls two hooks
 * (one before creation that may change the store number, one just before saving), saves, then
 * syncs external references and merges other clients that share them. WebConnectClientUpdateable
 * overrides those hooks to resolve a store code, set memo, mailing lists and event dates, and
 * rewrite the whole address. On the read side, WebConnectClient.Load turns a filter into SQL
 * conditions and runs a paged AutoSql query. It then batch-loads addresses, mailing-list links and
 * cards for the returned page, while PostFill turns raw columns into event dates and phones.
 * WebConnextTicket declares the column mapping of a sale ticket.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using RepGestionSQL.AutoSql;
using RepGestionSQL.Rgpd;

using TemplateObjet.API;

using BCtx = RepGestionBase.ContexteMetier;
using F = TemplateObjet.API.FormatString;
using WebServiceCore.SQL;
using RepCommon;

namespace torbeZo
{
	public partial class MetierClient : RepMetier.CMetier
	{
		[Description("Client web connect minimal")]
		public partial class WebConnectClientMinimal : WebConnectClientId
		{
			/// <summary>
			/// Always initialised, so UpdateMetierClient runs its address block unless a caller
			/// sets this to null explicitly.
			/// </summary>
			[Description("Adresse principale du client")]
			public WebConnectAdresse Adresse = new WebConnectAdresse();
			
			/// <summary>
			/// The store number comes from noMagasinCreation if given, else cfg.NoMagasin. Passing
			/// null for client creates a new one. Most scalar fields only overwrite the client when
			/// the payload value is non-null, so a partial payload leaves other values as they
			/// were.
			/// </summary>
			public void UpdateMetierClient (BCtx ctx, MetierClient client, WebConnectConfig cfg, long? noMagasinCreation = null)
			{
				long noMagasin = noMagasinCreation ?? cfg.NoMagasin;

				// Runs before the creation check so the hook can replace noMagasin by reference
				// before it is written to a new client's family; the Updateable subclass resolves
				// CodeMagasin here.
				OnBeforeUpdateMetierClient(ctx, client, ref noMagasin);
				
				if (client == null)
				{
					client = CreateClient(ctx);
				}

				// Only new clients get the store, the configured default card type and the default
				// country. A missing default country throws even when the payload carries its own
				// CodePays, so creation fails on that configuration alone.
				if (client.IsCreation())
				{
					client.SetFamilleClientNoMagasin(noMagasin);
					if (ctx.UserParams.LocalComportement.OptionClient.CarteDefaut != "")
						client.SetNoTypeCarte(Convert.ToInt64(ctx.UserParams.LocalComportement.OptionClient.CarteDefaut));
					if (ctx.UserParams.LocalComportement.PaysDefaut == null || ctx.UserParams.LocalComportement.PaysDefaut == "")
						throw new Exception("aucun pays par défaut n'a été défini");
					
					client.SetAdressesNoPays(Convert.ToInt64(ctx.UserParams.LocalComportement.PaysDefaut));
				}

				// Set on every call, for new and existing clients alike.
				client.isWeb = true;
				client.ForceInsertionImport = false;
				
				if (Mail != null)
				{
					client.SetMembreMail(Mail);
				}
				
				if (Ident != null)
				{
					client.SetMembreIdent(Ident);
				}

				if (Prenom != null)
				{
					client.SetMembrePrenom(Prenom);
				}

				if (Nom != null)
				{
					client.SetMembreNom(Nom);
				}

				if (RaisonSociale != null)
				{
					client.SetMembreRaisonSocial(RaisonSociale);
				}

				// Telephone is stored as Tel2 and Mobile as Tel1; PostFill reads them back with
				// the same pairing.
				if (Telephone != null && Telephone.Numero != null)
				{
					client.SetMembreTel2(Telephone.Numero);
				}

				if (Mobile != null && Mobile.Numero != null)
				{
					client.SetMembreTel1(Mobile.Numero);
				}

				if (Adresse != null)
				{
					if (Adresse.Adresse1 != null || Adresse.Adresse2 != null || Adresse.Adresse3 != null)
					{
						if (Adresse.Adresse1 == null)
							Adresse.Adresse1 = "";

						if (Adresse.Adresse2 == null)
							Adresse.Adresse2 = "";

						if (Adresse.Adresse3 == null)
							Adresse.Adresse3 = "";
						
						client.SetAdressesAdresse1(Adresse.Adresse1);
						client.SetAdressesAdresse2(Adresse.Adresse2);
						client.SetAdressesAdresse3(Adresse.Adresse3);
					}
					
					if (Adresse.CodePostal != null)
					{
						client.SetAdressesCodePostal(Adresse.CodePostal);
					}

					if (Adresse.Ville != null)
					{
						client.SetAdressesVille(Adresse.Ville);
					}

					// The code is tried as an ISO 3166 two-letter code, then a three-letter code,
					// then as a numeric code. Convert.ToInt16 throws for non-numeric text, and the
					// empty catch turns that into "not found". An unresolved code leaves the
					// country unchanged without error.
					if (Adresse.CodePays != null)
					{
						var p = ctx.UserParams.SystemCache.Pays.GetByISO3166a2(Adresse.CodePays);
						if (p == null)
							p = ctx.UserParams.SystemCache.Pays.GetByISO3166a3(Adresse.CodePays);
						try
						{
							if (p == null)
								p = ctx.UserParams.SystemCache.Pays.GetByISO3166n1(Convert.ToInt16(Adresse.CodePays));
						}
						catch
						{
						}
						if (p != null)
							client.SetAdressesNoPays(p.No);
					}

					if (Adresse.Memo != null)
					{
						client.SetMembreMemo(Adresse.Memo);
					}

					if (Adresse.RaisonSociale != null)
					{
						client.SetAdressesRaisonSociale(Adresse.RaisonSociale);
					}
				}

				// The name check applies only to creation. An existing client may keep a blank
				// name, and a null first name is replaced by "" so new records never store null
				// there.
				if (client.IsCreation())
				{
					if (client.GetMembreNom() == null || client.GetMembreNom().Trim() == "")
						throw new Exception("Impossible de créer le client : vous n'avez pas précisé le nom du client !");

					if (client.GetMembrePrenom() == null)
						client.SetMembrePrenom("");
				}

				// Runs after the base field copy and before the save, so values set by the hook
				// are the ones persisted and override those written above.
				OnUpdateMetierClient(ctx, client, noMagasin);

				// Saving always clears the quarantine flag on both the member and its family, so
				// updating a quarantined client brings it back into use.
				client.SetMembreQuarantaine(false);
				client.SetFamilleClientQuarantaine(false);
				client.Sauvegarde(ctx, true);

				// Runs after the save so the client has a member number for the external keys. If
				// any stored key under cfg.Prefix is absent from RefsExt, all keys for that prefix
				// are removed and rebuilt; otherwise only the missing ones are added. Example:
				// stored {A,B} and RefsExt {A,C} gives a rebuild to {A,C}; stored {A} gives C
				// added only.
				if (RefsExt != null && RefsExt.Length > 0)
				{
					var refsLocales = new HashSet<String>(client.ObtenirClesExterieures(ctx, cfg.Prefix));
					if (refsLocales.Except(RefsExt).Count() > 0)
					{
						client.NettoyageCleExterieure(ctx, cfg.Prefix);
						refsLocales = new HashSet<string>();
					}

					foreach (var r in RefsExt)
					{
						if (!refsLocales.Contains(r))
						{
							client.AjoutCleExterieure(ctx, cfg.Prefix, r);
							refsLocales.Add(r);
						}
					}

					// Finds every member holding any of these keys under the prefix. When more
					// than one exists, each other member number is passed to FusionUnClient
					// together with this client's number, so clients sharing a reference are
					// merged around the one just saved.
					if (refsLocales.Count > 0)
					{
						var lstClients = ctx.SqlList<long>(String.Format(@"SELECT DISTINCT no_membre FROM cachemembre WHERE prefix = '{0}' AND cle IN ({1}) ORDER BY no_membre ASC",
								F.SqlEscape(cfg.Prefix),
								StringSQL.GenerationINCote(refsLocales)));
						if (lstClients.Count > 1)
						{
							foreach (var c in lstClients)
							{
								if (c != client.GetMembreNoMembre())
								{
									MetierClient.FusionUnClient(ctx, client.GetMembreNoMembre().Value, c);
								}
							}
						}
					}

				}

			}
		}

		/// <summary>
		/// Each of the three dates is stored in its own set of day, month and year member columns
		/// (suffixes 1, 2 and 3).
		/// </summary>
		[Description("Evènements concernant un client")]
		public class WebConnectClientEvents
		{
			[Description("Anniversaire du client")]
			public DateEvenement anniversaire;
			[Description("Evènement Polaris 1 du client, la signification est laissée à l'appréciation de l'exploitant")]
			public DateEvenement event1;
			[Description("Evènement Polaris 2 du client, la signification est laissée à l'appréciation de l'exploitant")]
			public DateEvenement event2;
		}

		public class WebConnectClientBase : WebConnectClientMinimal
		{
			[Description("Evenements")]
			public WebConnectClientEvents Evenements = new WebConnectClientEvents();

			[AutoSql("{membre}.memo", "Mémo")]
			public String Memo;

			/// <summary>
			/// Written through OnBeforeUpdateMetierClient in the Updateable subclass, which turns
			/// this code into a store number.
			/// </summary>
			[AutoSql("{magasin}.code_magasin", "Code du magasin auquel ce client est attaché")]
			public int? CodeMagasin;

		}

		/// <summary>
		/// Payload used for updates; its hooks extend the base copy with store, memo, lists, dates
		/// and a full address rewrite.
		/// </summary>
		public class WebConnectClientUpdateable : WebConnectClientBase
		{
			[Description("Listes de diffusions auxsquelles il faut ajouter le client.\n"
						+ "Utilisez les valeurs suivantes : \n"
						+ "MailingParCourrier = 16384\n"
						+ "MailingParMail = 32768\n"
						+ "MailingParSMS = 49152\n"
						+ "MailingParTel = 81920\n"
						+ "TicketParMail = 65536\n")]
			public List<long> AjouterAListeDiffusions = new List<long>();

			[Description("Listes de diffusions desquelles retirer le client")]
			public List<long> RetirerDeListeDiffusions = new List<long>();


			/// <summary>
			/// The code is an int, so it is interpolated as a number. A scalar result of 0 is
			/// treated as an unknown store and throws before any client is created or changed.
			/// </summary>
			protected override void OnBeforeUpdateMetierClient(BCtx ctx, MetierClient client, ref long noMagasin)
			{
				if (CodeMagasin != null)
				{
					noMagasin = ctx.SqlQueryScalar<long>($"SELECT no_magasin FROM magasin WHERE code_magasin = {CodeMagasin.Value}");
					if (noMagasin == 0)
					{
						throw new LException("Code magasin {0} inconnu", CodeMagasin);
					}
				}
			}
			
			/// <summary>
			/// Store assignment here also applies to existing clients, unlike the creation-only
			/// assignment in the base method. List additions are applied before removals.
			/// </summary>
			protected override void OnUpdateMetierClient(BCtx ctx, MetierClient client, long noMagasin)
			{
				if (CodeMagasin != null)
				{
					client.SetFamilleClientNoMagasin(noMagasin);
				}

				if (Memo != null)
				{
					client.SetMembreMemo(Memo);
				}

				if (Mobile != null && Mobile.Numero != null)
				{
					client.SetMembreTel1(Mobile.Numero);
				}

				if (AjouterAListeDiffusions != null)
				{
					foreach (var i in AjouterAListeDiffusions)
					{
						client.AddListDiffusion(i);
					}
				}

				if (RetirerDeListeDiffusions != null)
				{
					foreach (var i in RetirerDeListeDiffusions)
					{
						client.RemoveListDiffustion(i);
					}
				}

				if (Telephone != null && Telephone.Numero != null)
				{
					client.SetMembreTel2(Telephone.Numero);
				}

				// Each date part is written only when present and is narrowed to short, so one
				// event can be updated part by part.
				if (Evenements != null)
				{
					if (Evenements.anniversaire != null)
					{
						var dt = Evenements.anniversaire;
						if (dt.Annee != null) client.SetMembreAA1((short)dt.Annee);
						if (dt.Mois != null) client.SetMembreMM1((short)dt.Mois);
						if (dt.Jour != null) client.SetMembreJJ1((short)dt.Jour);
					}

					if (Evenements.event1 != null)
					{
						var dt = Evenements.event1;
						if (dt.Annee != null) client.SetMembreAA2((short)dt.Annee);
						if (dt.Mois != null) client.SetMembreMM2((short)dt.Mois);
						if (dt.Jour != null) client.SetMembreJJ2((short)dt.Jour);
					}

					if (Evenements.event2 != null)
					{
						var dt = Evenements.event2;
						if (dt.Annee != null) client.SetMembreAA3((short)dt.Annee);
						if (dt.Mois != null) client.SetMembreMM3((short)dt.Mois);
						if (dt.Jour != null) client.SetMembreJJ3((short)dt.Jour);
					}
				}

				// Unlike the base copy, every address field is overwritten here, with "" for
				// nulls, so a partial address clears the rest. A missing CodePays falls back to
				// "fra". The query accepts a country name or either ISO code and orders
				// three-letter matches first, then two-letter ones. A result of 0 throws.
				if (Adresse != null)
				{
					var adr = Adresse;
					client.SetAdressesRaisonSociale(adr.RaisonSociale ?? "");
					client.SetAdressesAdresse1(adr.Adresse1 ?? "");
					client.SetAdressesAdresse2(adr.Adresse2 ?? "");
					client.SetAdressesAdresse3(adr.Adresse3 ?? "");
					client.SetAdressesCodePostal(adr.CodePostal ?? "");
					client.SetAdressesVille(adr.Ville ?? "");

					if (adr.CodePays == null)
						adr.CodePays = "fra";
					var noPays = ctx.SqlQueryScalar<long>(String.Format("SELECT no_pays FROM pays WHERE pays = '{0}' OR iso_3166a2 = '{0}' OR iso_3166a3 = '{0}' ORDER BY iso_3166a3 = '{0}' DESC, iso_3166a2 = '{0}' DESC", F.SqlEscape(adr.CodePays)));
					if (noPays == 0)
						throw new LException("Pays {0} inconnu", adr.CodePays);

					client.SetAdressesNoPays(noPays);
				}
			}
		}

		/// <summary>
		/// Read model filled by AutoSql. The NonSerialized underscore fields hold raw columns that
		/// PostFill converts into the public members.
		/// </summary>
		[Description("Client")]
		public class WebConnectClient : WebConnectClientBase, IAutoSqlFillExt
		{
			[Description("Liste de numéro des listes de diffusion du client")]
			public List<long> NoListeDiffusions = new List<long>();

			[Description("Carte de fidélité attachées à ce client. ")]
			public List<WebConnectCarteFidelite> Cartes = new List<WebConnectCarteFidelite>();

			

			[NonSerialized, AutoSql("{familleclient}.no_magasin", null)]
			public int _NoMagasin;

			[NonSerialized, AutoSql("{membre}.flag", null)]
			public int _Flag;

			/// <summary>
			/// NULLIF maps a stored zero to NULL. PostFill treats a part as present only when it is
			/// positive.
			/// </summary>
			[NonSerialized, AutoSql("NULLIF({membre}.jj1, 0)", null)]
			public int _JJ1;
			[NonSerialized, AutoSql("NULLIF({membre}.mm1, 0)", null)]
			public int _MM1;
			[NonSerialized, AutoSql("NULLIF({membre}.aa1, 0)", null)]
			public int _AA1;
			[NonSerialized, AutoSql("NULLIF({membre}.jj2, 0)", null)]
			public int _JJ2;
			[NonSerialized, AutoSql("NULLIF({membre}.mm2, 0)", null)]
			public int _MM2;
			[NonSerialized, AutoSql("NULLIF({membre}.aa2, 0)", null)]
			public int _AA2;
			[NonSerialized, AutoSql("NULLIF({membre}.jj3, 0)", null)]
			public int _JJ3;
			[NonSerialized, AutoSql("NULLIF({membre}.mm3, 0)", null)]
			public int _MM3;
			[NonSerialized, AutoSql("NULLIF({membre}.aa3, 0)", null)]
			public int _AA3;
			[NonSerialized, AutoSql("NULLIF({membre}.tel1, '')", null)]
			public string _Tel1;
			[NonSerialized, AutoSql("NULLIF({membre}.tel2, '')", null)]
			public string _Tel2;
			[NonSerialized, AutoSql("{membre}.crit1", null)]
			public int _Crit1;
			[NonSerialized, AutoSql("{membre}.crit2", null)]
			public int _Crit2;
			[NonSerialized, AutoSql("{membre}.crit3", null)]
			public int _Crit3;

			/// <summary>
			/// Takes the later of the member and family modification times, so a change to either
			/// counts; the DerniereDateModif filter compares against this value.
			/// </summary>
			[AutoSql("GREATEST({membre}.t_lastmaj, {familleclient}.t_lastmaj)", "Date de la dernière modification de ce client")]
			public DateTime DerniereModification;

			[AutoSql("GREATEST({membre}.quarantaine, {familleclient}.quarantaine)", "Vrai si le client n'est plus utilisé et sera supprimé à terme")]
			public bool Quarantaine;
			
			/// <summary>
			/// An event is built when any of its day, month or year is positive. For example,
			/// JJ1=14, MM1=7, AA1=0 gives DateEvenement(14, 7, 0), while all zeros give null.
			/// Criteria are exposed as strings only when positive.
			/// </summary>
			public void PostFill()
			{

				Evenements.anniversaire = ((_JJ1 > 0 || _MM1 > 0 || _AA1 > 0) ? new DateEvenement(_JJ1, _MM1, _AA1) : null);
				Evenements.event1 = ((_JJ2 > 0 || _MM2 > 0 || _AA2 > 0) ? new DateEvenement(_JJ2, _MM2, _AA2) : null);
				Evenements.event2 = ((_JJ3 > 0 || _MM3 > 0 || _AA3 > 0) ? new DateEvenement(_JJ3, _MM3, _AA3) : null);
				if (_Tel1 != null)
				{
					Mobile = new Telephone(_Tel1);
					var n = Mobile.Numero;
				}
				if (_Tel2 != null)
				{
					Telephone = new Telephone(_Tel2);
					var n = Telephone.Numero;
				}
				if (_Crit1 > 0)
					Crit1 = _Crit1.ToString();
				if (_Crit2 > 0)
					Crit2 = _Crit2.ToString();
				if (_Crit3 > 0)
					Crit3 = _Crit3.ToString();
			}

			/// <summary>
			/// Filters on the single member number with page size 1 and returns null when no row
			/// matches.
			/// </summary>
			public static WebConnectClient Load(BCtx ctx, WebConnectConfig cfg, long no_membre, bool includeBons = true)
			{
				
				var res = Load(ctx, cfg, new WebConnectFiltreClient()
				{
					Nos = new long[] { no_membre }
				}, new PagerConfig { TI = false, Sort = "No", Nb = 1 }, includeBons);

				if (res.Items.Count > 0)
					return res.Items[0];
				else
					return null;
			}

			/// <summary>
			/// Each filter adds one condition and all are joined with AND. The @@ names refer to
			/// AutoSql fields of WebConnectClient and the m/f/mag aliases to the FROM clause below.
			/// The store restriction from cfg and the filtreMail condition apply on top of any
			/// caller filter.
			/// </summary>
			public static PagedResult<WebConnectClient> Load(BCtx ctx, WebConnectConfig cfg, WebConnectFiltreClient filtreClient = null, PagerConfig pager = null, bool includeBons = true, bool filtreMail = false)
			{
				var prefix = cfg.Prefix != null ? F.SqlEscape(cfg.Prefix) : "";
				
				var lstFiltre = new List<string>();
				
				if (filtreClient != null)
				{
					if (filtreClient.DerniereDateModif != null)
						lstFiltre.Add(String.Format("@@DerniereModification >= '{0}'", filtreClient.DerniereDateModif.Value.ToString("u")));
					
					if (filtreClient.DerniereDateVente != null)
						lstFiltre.Add(String.Format("m.no_membre IN (SELECT no_membre FROM carte WHERE date_passage >= '{0}')", StringSQL.FormatSQLDate(filtreClient.DerniereDateVente.Value)));

					if (filtreClient.CarteModifier != null)
						lstFiltre.Add(String.Format("m.no_membre IN (SELECT no_membre FROM carte WHERE t_lastmodif >= '{0}')", filtreClient.CarteModifier.Value.ToString("u")));

					if (filtreClient.Nos != null && filtreClient.Nos.Length > 0)
						lstFiltre.Add(String.Format("@@No IN ({0})", String.Join(",", filtreClient.Nos)));

					if (filtreClient.Mails != null && filtreClient.Mails.Length > 0)
						lstFiltre.Add(String.Format("@@Mail LIKE ANY (ARRAY[{0}])", StringSQL.GenerationINCote(filtreClient.Mails)));

					if (filtreClient.Tels != null && filtreClient.Tels.Length > 0)
						lstFiltre.Add(String.Format("(m.tel1 LIKE ANY (ARRAY[{0}]) or m.tel2 LIKE ANY (ARRAY[{0}]))", StringSQL.GenerationINCote(filtreClient.Tels)));

					if (filtreClient.ExtRefs != null && filtreClient.ExtRefs.Length > 0)
						lstFiltre.Add(String.Format("m.no_membre IN (SELECT no_membre FROM cachemembre WHERE prefix = '{0}' AND cle IN ({1}))", prefix, StringSQL.GenerationINCote(filtreClient.ExtRefs)));

				}

				
				if (cfg.NoMagasinsClients != null && cfg.NoMagasinsClients.Count > 0)
				{
					lstFiltre.Add(String.Format("f.no_magasin IN ({0})", String.Join(", ", cfg.NoMagasinsClients)));
					
				}

				if (filtreMail)
				{
					lstFiltre.Add("m.mail IS NOT NULL AND m.mail != ''");
				}

				var query = new AutoSqlQuery<WebConnectClient>(
@"membre m 
                                            LEFT JOIN familleclient AS f ON (f.no_familleclient = m.no_familleclient)
                                            LEFT JOIN magasin AS mag ON (mag.no_magasin = f.no_magasin)
                                                ",
					String.Join(" AND ", lstFiltre));
				// Provides the value substituted for @@prefixKey in column expressions, such as
				// the external reference subquery, using the escaped prefix.
				query.SetCustomMacro("prefixKey", prefix);

				var res = PagedQuery<WebConnectClient>.Run(ctx, query, pager);

				// The follow-up queries only cover the members of the current page, keyed by
				// member number.
				if (res.Items.Count > 0)
				{
					var clients = new Dictionary<long, WebConnectClient>();
					foreach (var c in res.Items)
					{
						clients.Add(c.No.Value, c);
					}

					var adresses = new Dictionary<long, List<WebConnectAdresse>>();
					// Every address row for the page is loaded at once with PagerConfig.All. Only
					// the first row per member is kept further down.
					var dtsAdrs = PagedQuery<WebConnectAdresse>.Run(ctx,
						new AutoSqlQuery<WebConnectAdresse>(
									@"membre m LEFT JOIN familleclient f ON (f.no_familleclient = m.no_familleclient)
                                        LEFT JOIN adresses a ON (a.no_adresses = f.no_adresses)
                                        LEFT JOIN pays p ON (p.no_pays = a.no_pays)",
									String.Format(@"m.no_membre IN ({0})", String.Join(", ", clients.Keys))),
						PagerConfig.All
						);
					foreach(var adr in dtsAdrs.Items)
					{
						if (!adresses.ContainsKey(adr.NoMembre))
							adresses.Add(adr.NoMembre, new List<WebConnectAdresse>());
						adresses[adr.NoMembre].Add(adr);
					}

					// Each link row appends its mailing-list number to the matching client's
					// NoListeDiffusions.
					ctx.SQLReader($"SELECT no_clidiffusion, no_membre FROM clidiffusionlien WHERE no_membre IN ({String.Join(",", clients.Keys)})"
						, sqlResult =>
						{
							clients[sqlResult.DataReader.GetInt64("no_membre")].NoListeDiffusions.Add(sqlResult.DataReader.GetInt64("no_clidiffusion"));
						});

					foreach (var client in res.Items)
					{
						var carte = (MetierCarteClient)null;
						{
							List<MetierCarteClient> _lstCartes;
							List<MetierCarteClient> _tousLesCarteFidelite;
							List<MetierCarteClient> _tousLesAbonnements;
							// Cards are sorted against the client's store and the current time
							// into subscriptions, loyalty cards and other cards.
							MetierCarteClient.TriDesCartes(ctx, MetierCarteClient.LoadFromCarteClient(ctx, no_membre: client.No), out _tousLesAbonnements, out _tousLesCarteFidelite, out _lstCartes, client._NoMagasin, DateTime.Now);
							// Only the first card of each non-empty group is exported, so a client
							// gets at most three cards. The boolean marks the one taken from the
							// subscription group.
							foreach (var lstCartes in new List<List<MetierCarteClient>>() { _tousLesAbonnements, _tousLesCarteFidelite, _lstCartes })
							{
								if (lstCartes.Count > 0)
								{
									if (carte == null)
										carte = lstCartes[0];

									client.Cartes.Add(WebConnectCarteFidelite.CreateFrom(lstCartes[0], lstCartes == _tousLesAbonnements));
								}
							}
						} 
						
						// Replaces the default empty address with the first loaded row; clients
						// with no row keep the empty WebConnectAdresse.
						if (adresses.ContainsKey(client.No.Value) && adresses[client.No.Value].Count > 0)
						{
							client.Adresse = adresses[client.No.Value][0];
							
						}
					}
				}

				return res;
			}
		}


		

		[Description("ticket d'un client")]
		public partial class WebConnextTicket : IAutoSql
		{
			[AutoSql("{ligvte}.no_ligvte", "Numéro du ticket (en lecture seule uniquement)", PK = true)]
			public long idTicket { get; set; }
			[AutoSql("{entvte}.date_vte", "Date de vente")]
			public DateTime? date { get; set; }
			[AutoSql("{ligvte}.tag", "Référence extérieure de la vente. Cette référence doit-être unique.")]
			public string RefExt;
			[AutoSql("{ligvte}.annulation", "La vente est annulée")]
			public string Annuler;
			[AutoSql("{magasin}.code_magasin", "Code du magasin")]
			public int CodeMagasin { get; set; }
			[AutoSql("{membre}.no_membre", "Numéro interne du client (code client, en lecture seule uniquement)")]
			public long? IdClient;
			[AutoSql("{membre}.mail", "Adresse mail du client")]
			public string Mail;
			[AutoSql("(SELECT ARRAY_ACCUM(cle) FROM cachemembre WHERE no_membre = {membre}.no_membre AND prefix = '@@prefixKey')", "Vos références")]
			public string[] RefsExt;
			[AutoSql("{ligvte}.t_lastmodif", "Date de dernière modification du détail de promotion")]
			public DateTime DerniereModification;

			[Description("Détails de la vente")]
			public WebConnextDetailVente[] detailVentes { get; set; }
		}

	}
}
