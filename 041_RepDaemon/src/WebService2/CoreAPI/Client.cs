/*
 * Exposes client records through a web API: one entry point creates or updates a client, others
 * read one client, list the clients changed since a point in time, search clients by free text,
 * and list a client's sales. PutClient finds the stored client by internal number, then by
 * external key, then by e-mail, and creates one only when all three miss; _AffectionMetierClient
 * then copies every non-null input field onto it and saves it. Every reader goes through
 * GetClient, which turns a loaded client into an InfoClient with one loyalty card and that card's
 * current vouchers. GetClientsModified and GetClients only find member numbers with SQL and hand
 * each one to GetClient.
 */
using RepClient;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using TemplateObjet.API;
using WebServiceCore.API;

namespace RepDaemon.WebService2.CoreAPI
{
    /// <summary>
    /// L'API client permet de gérer la création, modification et la recherche de clients.
    /// </summary>
    [PHCAPIDoc("L'API client permet de gérer la création, modification et la recherche de clients.")]
    public class Client : IPHCAPI
    {
        /// <summary>
        /// Read methods accept either the read right or the write right, so any account that can
        /// write clients can also read them.
        /// </summary>
        private const string LectureRights = "droit:Client_ReadMembres OR droit:Client_WriteMembres";
        /// <summary>
        /// Write methods need the write right alone.
        /// </summary>
        private const string EcritureRights = "droit:Client_WriteMembres";

        /// <summary>
        /// Modifie un client existant ou créeer ce dernier s'il n'existe pas<br/>Note : le type de carte par défaut doit être renseigné dans Polaris
        /// <br/>Le client est retrouvé en essayant de trouver une correspondance, par ordre de priorité : <ol>
        /// <li><strong>IDClient</strong> : notre référence interne</li>
        /// <li>Une des <strong>Cles</strong> : vos références internes de client, si elles sont précisées et si prefixCle est renseigné</li>
        /// <li>et enfin, <strong>EMail</strong> : l'adresse mail du client</li>
        /// </ol>
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="InfoClient">Données clients à modifier</param>
        /// <param name="CodeMagasin">Code magasin de référence de la validité des cartes de fidélités</param>
        /// <param name="prefixCle">Préfixe pour la clé extérieure. Le préfixe à utiliser vous est communiqué par ZALVAREN Informatique sur demande et vous devez le préciser systématiquement si vous utilisez les clés extérieures ! </param>
        /// <returns>IDClient crée ou modifié</returns>
        [PHCAPI(EcritureRights)]
        [PHCAPIMethodDoc("Modifie un client existant ou créer ce dernier s'il n'existe pas<br/>Note : le type de carte par défaut doit être renseigné dans Polaris" +
            "\r\n                <br/>Le client est retrouvé en essayant de trouver une correspondance, par ordre de priorité : <ol>" +
            "\r\n                <li><strong>IDClient</strong> : notre référence interne</li>" +
            "\r\n                <li>Une des <strong>Cles</strong> : vos références internes de client, si elles sont précisées et si prefixCle est renseigné</li>" +
            "\r\n                <li>et enfin, <strong>EMail</strong> : l'adresse mail du client</li>" +
            "\r\n                </ol>", returnDescription: "IDClient créé ou modifié")]
        public static long? PutClient(ContexteReplicateur ContexteMetier, [PHCAPIParamDoc("Données clients à modifier en XML ou en JSON<br/>Les valeurs nulles ne provoquent aucune modification")]InfoClient InfoClient, 
            [PHCAPIParamDoc("Code magasin de référence de la validité des cartes de fidélités")] int CodeMagasin, [PHCAPIParamDoc("Préfixe pour la clé extérieure. Le préfixe à utiliser vous est communiqué par ZALVAREN Informatique sur demande et vous devez le préciser systématiquement si vous utilisez les clés extérieures ! ")]string prefixCle = null)
        {
            // Stays null until one of the lookups below finds an existing client; a null here
            // after all three lookups is what triggers creation.
            torbeZo.MetierClient MetierClient = null;

            // An IDClient of 0 counts as absent, the same as null, so callers can send 0 to ask
            // for a lookup by key or e-mail.
            if (InfoClient.IDClient != null && InfoClient.IDClient != 0)
            {
                MetierClient = torbeZo.MetierClient.LoadFromClient(ContexteMetier, (long)InfoClient.IDClient, null);
                // When an internal number is given but unknown, the call fails with 404 and never
                // falls back to the keys or the e-mail, so a wrong IDClient can't silently create
                // a new client.
                if (MetierClient.IsCreation()) {
                    throw new EmbeddedHttpServer.Exceptions.HttpErrorException(HttpStatusCode.NotFound, string.Format("client n°{0} inconnu", (long)InfoClient.IDClient), false);
                }
            }
            // Keys are only tried when a prefix is given, because external keys are stored under a
            // prefix; keys without a prefix are ignored here and further down.
            if (MetierClient == null && prefixCle != null && InfoClient.Cles != null)
            {
                foreach (string cle in InfoClient.Cles)
                {
                    // Keys are tried in list order and the first one that matches an existing
                    // client wins; for example, with Cles ["A","B"] and only "B" known, "A" misses
                    // and "B" is used.
                    MetierClient = torbeZo.MetierClient.LoadCleExterne(ContexteMetier, prefixCle, cle, null);
                    if (!MetierClient.IsCreation()) {
                        break;
                    }

                    // A load that misses still returns an object in creation state, so it is set
                    // back to null to keep the e-mail lookup and the creation branch working.
                    MetierClient = null;
                }
            }
            // The e-mail is trimmed before the lookup, and an empty or blank address skips this
            // step.
            if (MetierClient == null && InfoClient.Email != null && InfoClient.Email.Trim() != "")
            {
                MetierClient = torbeZo.MetierClient.LoadMail(ContexteMetier, InfoClient.Email.Trim(), null, true);
                if (MetierClient.IsCreation()) {
                    MetierClient = null;
                }
            }

            // Reached only when no lookup matched: a new client is built and gets the store's
            // family, the default card type and a default country before the input fields are
            // applied.
            if (MetierClient == null)
            {
                MetierClient = torbeZo.MetierClient.CreateClient(ContexteMetier);
                MetierClient.ForceInsertionImport = false;

                //(1) Affection du code magasin sur la famille client
                long no_monnaies = 0, no_magasin = 0;
                // When no store has this code the callback never runs, so no_magasin stays 0 and
                // that value is what reaches SetFamilleClientNoMagasin.
                ContexteMetier.SQLReader($"SELECT no_magasin, no_monnaies FROM magasin WHERE code_magasin = '{CodeMagasin}'", data =>
                {
                    no_magasin = data.DataReader.GetInt64(0);
                    no_monnaies = data.DataReader.GetInt64(1);
                });
                // The store found from CodeMagasin becomes the store of the new client's family,
                // and GetClient reads it back as CodeMagasin.
                MetierClient.SetFamilleClientNoMagasin(no_magasin);

                //(2) Affectation du type de carte par défaut
                if (ContexteMetier.UserParams.LocalComportement.OptionClient.CarteDefaut != "")
                {
                    // The default card type comes from local settings; when that setting is empty
                    // no card type is set, and a non-numeric value makes Convert.ToInt64 throw a
                    // FormatException.
                    MetierClient.SetNoTypeCarte(Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.OptionClient.CarteDefaut));
                }

                //(3) Pays par défaut
                if (InfoClient.Pays == null || InfoClient.Pays == "")
                {
                    // Writing the default into InfoClient itself means _AffectionMetierClient
                    // resolves and stores a country for every new client; existing clients keep
                    // their country when Pays is empty.
                    InfoClient.Pays = "france";
                }
            }

            // Set to false on every path, for found clients as well as for new ones, before the
            // fields are applied and saved.
            MetierClient.ForceInsertionImport = false;
            // Applies the non-null input fields and saves the client, so the client has a member
            // number before the external keys are added below.
            _AffectionMetierClient(ContexteMetier, MetierClient, InfoClient);

            // On ajoute les IDENT commencant par le prefixe s'il ne sont pas déjà présents, supprimons les doublons éventuells
            if (prefixCle != null && InfoClient.Cles != null)
            {
                // The keys this client already has under the prefix, loaded into a set so that
                // each input key is added only once.
                HashSet<string> keys = new HashSet<string>(MetierClient.ObtenirClesExterieures(ContexteMetier, prefixCle));
                foreach (string key in InfoClient.Cles)
                {
                    if (!keys.Contains(key))
                    {
                        MetierClient.AjoutCleExterieure(ContexteMetier, prefixCle, key);
                    }
                }

                // Merging needs at least one key and a saved member number to merge into.
                if (InfoClient.Cles.Count > 0 && MetierClient.GetMembreNoMembre() != null)
                {
                    // Lists every member that holds any of the input keys under this prefix. More
                    // than one result means the keys are spread over several clients, for example
                    // when the e-mail matched one client and a key belongs to another.
                    List<long> IntentNoMembre = ContexteMetier.SqlList<long>($"SELECT DISTINCT no_membre FROM cachemembre WHERE prefix = '{FormatString.SqlEscape(prefixCle)}' AND cle IN ({StringSQL.GenerationINCote(InfoClient.Cles).ToString()}) ORDER BY no_membre ASC");
                    if (IntentNoMembre.Count > 1)
                    {
                        foreach (long membre in IntentNoMembre)
                        {
                            // Each other member found is merged into the client returned by this
                            // call, which keeps its own number; for example, members [12, 40, 57]
                            // with the current client 40 merge 12 and 57 into 40.
                            if (membre != MetierClient.GetMembreNoMembre().GetValueOrDefault()) // On ne fusionne pas le membre avec lui-même
                                torbeZo.MetierClient.FusionUnClient(ContexteMetier, MetierClient.GetMembreNoMembre().Value, membre);
                        }
                    }
                }
            }

            // The member number of the client that was found or created, which callers use as
            // IDClient from then on.
            return MetierClient.GetMembreNoMembre();
        }

        /// <summary>
        /// Copies an InfoClient onto a loaded client, where null means leave unchanged, then saves.
        /// Country must be set before the phone, because phone numbers are checked against the
        /// client's country.
        /// </summary>
        private static void _AffectionMetierClient(ContexteMetier ContexteMetier, torbeZo.MetierClient MetierClient, InfoClient InfoClient)
        {
            // Les champs directement liés à l'objet membre
            if (InfoClient.Email != null) 
                MetierClient.SetMembreMail(InfoClient.Email);
            // Idem carries the civility and is written through SetMembreIdent.
            if (InfoClient.Idem != null)
                MetierClient.SetMembreIdent(InfoClient.Idem);
            if (InfoClient.Prenom != null)
                MetierClient.SetMembrePrenom(InfoClient.Prenom);
            if (InfoClient.Nom != null)
                MetierClient.SetMembreNom(InfoClient.Nom);
            if (InfoClient.Adresse1 != null)
                MetierClient.SetAdressesAdresse1(InfoClient.Adresse1);
            if (InfoClient.Adresse2 != null)
                MetierClient.SetAdressesAdresse2(InfoClient.Adresse2);
            if (InfoClient.Adresse3 != null)
                MetierClient.SetAdressesAdresse3(InfoClient.Adresse3);
            if (InfoClient.CodePostal != null)
                MetierClient.SetAdressesCodePostal(InfoClient.CodePostal);
            if (InfoClient.Ville != null)
                MetierClient.SetAdressesVille(InfoClient.Ville);
            if (InfoClient.Memo != null)
                MetierClient.SetMembreMemo(InfoClient.Memo);
            // Optin maps onto membership of the fixed diffusion list 32768: true adds the client,
            // false removes it, null leaves it as it is.
            if (InfoClient.Optin != null)
            {
                if (InfoClient.Optin.Value)
                    MetierClient.AddListDiffusion(32768L);
                else
                    MetierClient.RemoveListDiffustion(32768L);
            }

            // Liste de diffusion
            if (InfoClient.AddToListesDiffusion != null)
            {
                // Lists are added before any removal, so a list that appears in both inputs ends
                // up removed.
                foreach (long no_liste in InfoClient.AddToListesDiffusion)
                {
                    MetierClient.AddListDiffusion(no_liste);
                }
            }
            if (InfoClient.RemoveFromListesDiffusion != null)
            {
                foreach (long no_liste in InfoClient.RemoveFromListesDiffusion)
                {
                    // A 0 in the removal list first takes the client off every list;
                    // RemoveListDiffustion is then still called with 0, as with any other entry.
                    if (no_liste == 0)
                    {
                        MetierClient.RemoveListDiffustionAll();
                    }
                    MetierClient.RemoveListDiffustion(no_liste);
                }
            }

            //(3) Affectation date de naissance
            if (InfoClient.DateDeNaissance != null)
            {
                // Only a given date is applied; a null date leaves the stored birth date in place
                // and can't clear it.
                MetierClient.SetMembreDateDeNaissance(InfoClient.DateDeNaissance);
            }
            
            //(4) Affectation pays (à la main dans la couche API car la méthode de plus haut niveau SetAdressesNoPays ne sait pas chercher par libelle)
            if (InfoClient.Pays != null)
            {
                // Petit hack qui permet d'esquiver un léger bug si le pays est uniquement le pays en minuscule sans rien d'autre
                if (InfoClient.Pays.IndexOf(",") < 0)
                {
                    // A bare country name gets ", " appended, so that after the Trim below
                    // "belgique" becomes "belgique," and can only match rows whose country part is
                    // exactly that name. Input with a comma, such as "canada, québec", is left as
                    // it is.
                    InfoClient.Pays = InfoClient.Pays.Trim() + ", ";
                }

                // The country and province are joined with ", " and matched as a lowercase prefix;
                // for example "belgique," matches "belgique, " followed by any province. The first
                // matching row gives no_pays.
                long? NoPays = (long?)ContexteMetier.SQLReader($"SELECT no_pays FROM pays WHERE pays || ', ' || province like '{InfoClient.Pays.Trim().ToLower().Replace("'", "''")}%'");
                if (NoPays == null)
                {
                    // When no country matches, the local default country is used, so the address
                    // always gets a country number.
                    NoPays = Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.PaysDefaut);
                }

                // The country is stored before the phone step, which reads GetAdressesNoPays to
                // pick the phone format.
                MetierClient.SetAdressesNoPays(NoPays);
            }

            //(5) Affectation téléphone
            if (InfoClient.Tel != null)
            {
                // On établit le format du pays d'abord
                norroZo.MetierPays MPays = norroZo.MetierPays.LoadFromPays(ContexteMetier, MetierClient.GetAdressesNoPays().ToString());
                // An existing Tel2 that doesn't pass the check with the flag false for the
                // client's country is marked with a "?!" prefix; the StartsWith test stops the
                // prefix from being added twice over repeated calls.
                if (FormatString.IsPhone(MetierClient.GetMembreTel2(), ContexteMetier.UserParams, MPays.GetNoPays(), false) == false && !(MetierClient.GetMembreTel2() ?? "").StartsWith("?!"))
                {
                    MetierClient.SetMembreTel2("?!" + MetierClient.GetMembreTel2());
                }

                // Tel1 gets the same "?!" marking, but is checked with the flag true.
                if (FormatString.IsPhone(MetierClient.GetMembreTel1(), ContexteMetier.UserParams, MPays.GetNoPays(), true) == false && !(MetierClient.GetMembreTel1() ?? "").StartsWith("?!"))
                {
                    MetierClient.SetMembreTel1("?!" + MetierClient.GetMembreTel1());
                }

                // The new number goes into Tel1 when it passes the check with the flag true, and
                // into Tel2 when it passes with the flag false, so it can land in both slots, in
                // one, or in neither.
                if (FormatString.IsPhone(InfoClient.Tel, ContexteMetier.UserParams, MPays.GetNoPays(), true))
                {
                    MetierClient.SetMembreTel1(InfoClient.Tel);
                }
                
                if (FormatString.IsPhone(InfoClient.Tel, ContexteMetier.UserParams, MPays.GetNoPays(), false))
                {
                    MetierClient.SetMembreTel2(InfoClient.Tel);
                }
            }

            // Saving here is the only write in the update path, so PutClient's key handling
            // afterwards works on a client already stored.
            MetierClient.Sauvegarde(ContexteMetier, true);
        }

        /// <summary>
        /// Retourne les informations d'un client
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="IDClient">Numéro du client</param>
        /// <param name="CodeMagasin">Code magasin de référence de la validité des cartes de fidélités</param>
        /// <param name="Cle">Si vous ne connaissez pas le IDClient, Clé extérieure : votre référence client si vous nous les communiquez à travers d'un préfixe de recherche</param>
        /// <param name="prefixCle">Préfixe pour la clé extérieure. Le préfixe à utiliser vous est communiqué par ZALVAREN Informatique sur demande et vous devez le préciser systématiquement si vous utilisez les clés extérieures ! </param>
        /// <returns>InfoClient</returns>
        [PHCAPI(LectureRights)]
        [PHCAPIMethodDoc("Retourne les informations d'un client", returnDescription: "InfoClient")]
        public static InfoClient GetClient(ContexteMetier ContexteMetier, [PHCAPIParamDoc("Code magasin de référence de la validité des cartes de fidélités")] int CodeMagasin, [PHCAPIParamDoc("Numéro du client")] long? IDClient = null, [PHCAPIParamDoc("Si vous ne connaissez pas le IDClient, Clé extérieure : votre référence client si vous nous les communiquez à travers d'un préfixe de recherche")] string Cle = null, [PHCAPIParamDoc("Préfixe pour la clé extérieure. Le préfixe à utiliser vous est communiqué par ZALVAREN Informatique sur demande et vous devez le préciser systématiquement si vous utilisez les clés extérieures ! ")] string prefixCle = null)
        {
            // IDClient takes priority: when both a number and a key are given, the key is ignored.
            torbeZo.MetierClient MClient;
            if (IDClient != null)
                MClient = torbeZo.MetierClient.LoadFromClient(ContexteMetier, (long)IDClient, null);
            else if (Cle != null && prefixCle != null)
                MClient = torbeZo.MetierClient.LoadCleExterne(ContexteMetier, prefixCle, Cle, null);
            else
                throw new Exception("vous devez fournir soit le numéro interne du client, soit effectuer une recherche par clé extérieure");

            // An unknown client is still returned as an object in creation state, so this test is
            // what turns a miss into a null result.
            if (!MClient.IsCreation())
            {
                //On recopie les attributs dans l'objet retourné
                InfoClient Client = new InfoClient();
                Client.IDClient = MClient.GetMembreNoMembre();
                Client.Email = MClient.GetMembreMail();
                Client.Idem = MClient.GetMembreIdent();
                Client.Prenom = MClient.GetMembrePrenom();
                Client.Nom = MClient.GetMembreNom();
                Client.Adresse1 = MClient.GetAdressesAdresse1();
                Client.Adresse2 = MClient.GetAdressesAdresse2();
                Client.Adresse3 = MClient.GetAdressesAdresse3();
                Client.CodePostal = MClient.GetAdressesCodePostal();
                Client.Ville = MClient.GetAdressesVille();
                // The stored country and province are joined, trimmed, and stripped of a trailing
                // comma. For example "france, " with an empty province gives "france,", which
                // becomes "france", the same form PutClient accepts.
                Client.Pays = ((string)ContexteMetier.SQLReader($"SELECT pays || ', ' || province FROM pays WHERE no_pays = {MClient.GetAdressesNoPays()}")).Trim().TrimEnd(',');
                Client.Memo = MClient.GetMembreMemo();
                // A blank memo is sent back as null rather than as whitespace.
                if (Client.Memo != null && Client.Memo.Trim() == "")
                    Client.Memo = null;
                Client.Tel = MClient.GetMembreTel1();
                // Tel2 is used only when Tel1 is exactly empty; a null Tel1 is returned as null.
                if (Client.Tel == "")
                    Client.Tel = MClient.GetMembreTel2();
                Client.DateDeNaissance = MClient.GetMembreDateDeNaissance();
                Client.Segment = "";
                Client.DateDerniereModification = MClient.GetMembreLastMajDate();
                Client.Quarantaine = MClient.GetMembreQuarantaine();
                // Reports whether the client is on list 32768, the same list PutClient changes
                // through Optin.
                Client.Optin = MClient.IsListeDiffusion(32768L);
                // The client's own store, read from its family, as opposed to the CodeMagasin
                // argument that only decides card validity.
                Client.CodeMagasin = ContexteMetier.SqlQueryScalar<int>($"SELECT code_magasin FROM magasin WHERE no_magasin = '{MClient.GetFamilleClientNoMagasin()}'");
                // On read, this field holds every list the client is currently on.
                Client.AddToListesDiffusion = MClient.GetListesDiffusion();

                //On charge les cartes du client
                List<torbeZo.MetierCarteClient> ListCarteClient = torbeZo.MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, MClient.GetMembreNoMembre(), null);

                //On trie les cartes pour déterminer lesquelles sont valides (ce tri prend en paramètre le code magasin ET la date du jour)
                List<torbeZo.MetierCarteClient> ListCarteThatHaveValidity,
                    ListCarteAlwaysValidPoint,
                    ListCarteThatAreNOTValid;
                long no_monnaies = 0, no_magasin = 0;
                // Same store lookup as in PutClient: no_magasin decides card validity and
                // no_monnaies is passed to the voucher lookup; both stay 0 when the code is
                // unknown.
                ContexteMetier.SQLReader($"SELECT no_magasin, no_monnaies FROM magasin WHERE code_magasin = '{CodeMagasin}'", data =>
                {
                    no_magasin = data.DataReader.GetInt64(0);
                    no_monnaies = data.DataReader.GetInt64(1);
                });
                // Sorts the client's cards into three groups for this store and the current time:
                // cards with a validity in force, cards that always hold points, and cards that
                // aren't valid.
                torbeZo.MetierCarteClient.TriDesCartes(ContexteMetier, ListCarteClient, out ListCarteAlwaysValidPoint, out ListCarteThatHaveValidity, out ListCarteThatAreNOTValid, no_magasin, DateTime.Now);

                //On dérive des objets Carte (API) pour chacune des cartes, en priorisant la toute première valide
                torbeZo.MetierCarteClient MetierCarteClientFirst = null; //UNION de toutes les cartes mais on cherche la première
                List<Carte> ListBounCarte = new List<Carte>();

                // Only one card is reported, chosen in this order: the first card with a validity
                // in force (IsValide true), then the first always-valid points card, then the
                // first invalid card. A client without cards gets an empty array.
                if (ListCarteThatHaveValidity.Count >= 1)
                {
                    if (MetierCarteClientFirst == null)
                        MetierCarteClientFirst = ListCarteThatHaveValidity[0];

                    AddCarte(ListBounCarte, ListCarteThatHaveValidity[0], true);
                }
                else if (ListCarteAlwaysValidPoint.Count >= 1)
                {
                    if (MetierCarteClientFirst == null)
                        MetierCarteClientFirst = ListCarteAlwaysValidPoint[0];

                    AddCarte(ListBounCarte, ListCarteAlwaysValidPoint[0], false);
                }
                else if (ListCarteThatAreNOTValid.Count >= 1)
                {
                    if (MetierCarteClientFirst == null)
                        MetierCarteClientFirst = ListCarteThatAreNOTValid[0];

                    AddCarte(ListBounCarte, ListCarteThatAreNOTValid[0], false);
                }

                Client.Carte = ListBounCarte.ToArray();

                // On retourne les bons en cours de validité
                List<Bon> ListBounBons = new List<Bon>();
                // Vouchers are looked up only when a card was chosen, so a client without cards
                // always has an empty Avantages array.
                if (MetierCarteClientFirst != null)
                {
                    // Vouchers are loaded for the member number of the chosen card, valid at the
                    // current time, for the store's no_monnaies.
                    var ListBons = piu_Ventes.MetierDebit.ListeBons.LoadFromMembre(ContexteMetier, MetierCarteClientFirst.GetMetaCartNoMembres(), DateTime.Now, no_monnaies);
                    foreach (piu_Ventes.MetierDebit.OBon bons in ListBons)
                    {
                        Bon DetailBon = new Bon();
                        DetailBon.Code_BON = bons.Code;
                        DetailBon.Montant = bons.Montant;
                        DetailBon.Pourcentage = bons.P100;
                        DetailBon.DateValidite = bons.Date_Validite;
                        DetailBon.DateEmission = bons.Date_Emis;
                        DetailBon.Type = bons.TypeBon.ToString();
                        DetailBon.NbRetours = bons.NbRetour;
                        ListBounBons.Add(DetailBon);
                    }
                }
                Client.Avantages = ListBounBons.ToArray();

                // External keys are only filled in when a prefix is given; otherwise Cles stays
                // null.
                if (prefixCle != null)
                    Client.Cles = MClient.ObtenirClesExterieures(ContexteMetier, prefixCle);

                return Client;
            }

            // Reached only when the client wasn't found by number or by key.
            return null;
        }

        /// <summary>
        /// Turns one loyalty card into the API Carte shape and appends it to the list; IsValide is
        /// not computed here but passed in by GetClient.
        /// </summary>
        private static void AddCarte(List<Carte> ListBounCarte, torbeZo.MetierCarteClient metierCarteClient, bool IsValide)
        {
            Carte CarteClient = new Carte();
            CarteClient.IDCarte = (long)metierCarteClient.GetCarteClientNoCarte();
            // Only the first code of the card is reported, and a card with no code would make this
            // index throw.
            CarteClient.Code_carte = metierCarteClient.GetCodes()[0].Code;
            CarteClient.DateValidite = metierCarteClient.GetMetaCarteDateValidite();
            CarteClient.IsValide = IsValide;
            // Points are computed as of the current time, so two calls can report different
            // values.
            CarteClient.Point = metierCarteClient.GetMetaCartePointFlottantRestant(DateTime.Now);
            CarteClient.MontantVente = metierCarteClient.GetMetaCarteVente();
            CarteClient.NArticle = metierCarteClient.GetMetaCarteNArticle();
            CarteClient.NPassage = metierCarteClient.GetMetaCarteNPassage();
            ListBounCarte.Add(CarteClient);
        }

        /// <summary>
        /// One page of the changed-clients list, together with what the caller needs to ask for the
        /// next page.
        /// </summary>
        public class FragmentedInfoClient
        {
            /// <summary>
            /// Set when the page came back full, so it can be true even when exactly that many
            /// clients remained.
            /// </summary>
            [Description("Tous les clients n'ont pas été communiqués lors de l'appel, il est nécessaire de rappeler l'API pour obtenir les résultats suivants")]
            public bool hasMoreResults;
            /// <summary>
            /// Has the form "yyyy-MM-dd HH:mm:ss.fff|member number", the position of the last
            /// client returned.
            /// </summary>
            [Description("Point de reprise à communiquer pour obtenir la suite des données si hasMoreResult == vrai")]
            public string checkpoint;
            [Description("Clients souhaités")]
            public List<InfoClient> contents = new List<InfoClient>();
        }

        /// <summary>
        /// Retourne les informations des clients ayant été modifiés ou présentant un changement depuis une date précise, trié par ordre de changement, des plus vieux au plus récent.
        /// Cette méthode vous permet de boucler sur une demande des clients par tranche de 100 pour éviter de trop consommer de ressources mémoire :
        /// <ol><li>demande des 100 premiers clients depuis le X</li>
        /// <li>tant que hasMoreResults == vrai, alors rappeler avec mêmes arguments en précisant le point de reprise (checkpoint) communiqué dans la dernière réponse</li></ol>
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="lastChanged">Date de dernière modification</param>
        /// <param name="codeMagasin">Code magasin de référence de la validité des cartes de fidélité</param>
        /// <param name="checkPoint">checkPoint si existant et connu</param>
        /// <param name="prefixCle">Préfixe pour la clé extérieure. Le préfixe à utiliser vous est communiqué par ZALVAREN Informatique sur demande et vous devez le préciser systématiquement si vous utilisez les clés extérieures ! </param>
        /// <param name="limit">Renvoyer que les X premiers éléments</param>
        /// <returns>Informations clients sous forme de fragments, consultez le help de la classe FragmentedInfoClient ci-dessus</returns>
        [PHCAPI(LectureRights, requireAuthentication: false)]
        [PHCAPIMethodDoc("Retourne les informations des clients ayant été modifiés ou présentant un changement depuis une date précise, trié par ordre de changement, des plus vieux au plus récent.\r\n" +
            "            Cette méthode vous permet de boucler sur une demande des clients par tranche de 100 pour éviter de trop consommer de ressources mémoire :" +
            "\r\n            <ol><li>demande des 100 premiers clients depuis le X</li>" +
            "\r\n            <li>tant que hasMoreResults == vrai, alors rappeler avec mêmes arguments en précisant le point de reprise (checkpoint) communiqué dans la dernière réponse</li></ol>", returnDescription: "Information client")]
        public static FragmentedInfoClient GetClientsModified(ContexteMetier ctx, [PHCAPIParamDoc("Date de dernière modification")]DateTime lastChanged, [PHCAPIParamDoc("Code magasin de référence de la validité des cartes de fidélité")]int codeMagasin, [PHCAPIParamDoc("checkPoint si existant et connu")]string checkPoint = null, [PHCAPIParamDoc("Préfixe pour la clé extérieure. Le préfixe à utiliser vous est communiqué par ZALVAREN Informatique sur demande et vous devez le préciser systématiquement si vous utilisez les clés extérieures ! ")]string prefixCle = null, [PHCAPIParamDoc("Renvoyer que les X premiers éléments")]int limit = 100)
        {
            //===========
            // Tentation de ne pas remplir la RAM
            //===========
            if (limit < 1) limit = 1;

            // Clamping limit to at least 1 means every call asks for at least one row.
            FragmentedInfoClient res = new FragmentedInfoClient();
            StringBuilder sb = new StringBuilder();
            // Timestamps are formatted to the millisecond, the same format used to write and to
            // parse checkpoints.
            string lastChangedS = lastChanged.ToString("yyyy-MM-dd HH:mm:ss.fff");
            long? lastNoMembre = null;
            // A checkpoint replaces lastChanged as the starting point and also adds the member
            // number, so paging goes on from the exact row where the previous page stopped.
            if (checkPoint != "" && checkPoint != null)
            {
                var tmp = checkPoint.Split('|');
                if (tmp.Length != 2)
                    throw new ArgumentException("checkpoint incorrect", "checkpoint");
                DateTime checkPointDate;
                // The date must be exactly in the checkpoint format; anything else, or a value
                // without exactly one "|", throws ArgumentException.
                if (!DateTime.TryParseExact(tmp[0], "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.CurrentCulture, DateTimeStyles.None, out checkPointDate))
                    throw new ArgumentException("checkpoint incorrect", "checkpoint");
                lastChangedS = checkPointDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                lastNoMembre = Convert.ToInt64(tmp[1]);
            }
            sb.Append("SELECT no_membre, MAX(g_lastmodif) FROM (");
            // Client side: a change date is the later of the member's and the family's t_lastmaj.
            // The filter keeps rows after the start date, or at the start date with a member
            // number above the checkpoint's. For example, with "2024-01-01 10:00:00.000|42",
            // member 40 at exactly that instant is skipped and member 43 is kept.
            sb.AppendFormat("SELECT m.no_membre, {0} AS g_lastmodif FROM membre AS m LEFT JOIN familleclient AS f ON (f.no_familleclient = m.no_familleclient) WHERE m.quarantaine = 0 AND (({0} = '{2}' AND {1} > {3}) OR ({0} > '{2}'))", "GREATEST(m.t_lastmaj, f.t_lastmaj)", "m.no_membre", lastChangedS, lastNoMembre != null ? lastNoMembre.Value : 0);
            sb.Append(" UNION ");
            // Voucher side: a voucher modified after the start point counts as a change to its
            // member; vouchers without a member are left out by the IS NOT NULL test.
            sb.AppendFormat("SELECT m.no_membre, {0} AS g_lastmodif FROM bon AS b LEFT JOIN membre AS m ON (b.no_membre = m.no_membre) WHERE m.quarantaine = 0 AND m.no_membre IS NOT NULL AND (({0} = '{2}' AND {1} > {3}) OR ({0} > '{2}'))", "b.t_lastmodif", "m.no_membre", lastChangedS, lastNoMembre != null ? lastNoMembre.Value : 0);
            sb.Append(" UNION ");
            // Card side: same rule as for vouchers, using the card's t_lastmodif.
            sb.AppendFormat("SELECT m.no_membre, {0} AS g_lastmodif FROM carte AS c LEFT JOIN membre AS m ON (c.no_membre = m.no_membre) WHERE m.quarantaine = 0 AND m.no_membre IS NOT NULL AND (({0} = '{2}' AND {1} > {3}) OR ({0} > '{2}'))", "c.t_lastmodif", "m.no_membre", lastChangedS, lastNoMembre != null ? lastNoMembre.Value : 0);
            // Each member appears once, dated by its latest change across the three sources, and
            // the order by date then member number is what makes the date-and-member checkpoint a
            // valid paging key.
            sb.Append(") AS tmp GROUP BY no_membre ORDER BY MAX(g_lastmodif), no_membre LIMIT ");
            sb.Append(limit);
            int nb = 0;
            // Rows arrive in ascending order, so after the loop lastChanged and lastNoMembre hold
            // the last row, which becomes the checkpoint.
            foreach (var kvp in ctx.SqlMap<long, DateTime>(sb.ToString()))
            {
                lastNoMembre = kvp.Key;
                lastChanged = kvp.Value;
                nb++;

                InfoClient client = GetClient(ctx, codeMagasin, kvp.Key, null, prefixCle);
                // The reported modification date is the one that put the client in this list,
                // which can be a voucher or card change rather than the member's own last update.
                client.DateDerniereModification = kvp.Value;
                res.contents.Add(client);
            }
            // A full page means there may be more. For example, limit 100 with 100 rows sets the
            // flag; if exactly 100 rows were left, the next call returns an empty page with the
            // flag false.
            res.hasMoreResults = nb == limit;
            // When no row came back, lastChanged is still the start date given by the caller and
            // the member part is empty.
            res.checkpoint = lastChanged.ToString("yyyy-MM-dd HH:mm:ss.fff") + "|" + lastNoMembre.ToString();
            return res;
        }

        /// <summary>
        /// Used both ways: PutClient treats null fields as "leave unchanged", while GetClient fills
        /// every field it can read.
        /// </summary>
        [Description("Code client<br/>")]
        public class InfoClient
        {
            [Description("Code client")]
            public long? IDClient;

            [Description("Email (255 caractères maximum)")]
            public string Email;

            [Description("Vos références pour ce client (optionnel, 128 caractères max) utilisées pour les recherches quand le mail est inconnu ou à changé entre deux appels. Il peut éventuellement y avoir plusieurs références si nous avons procédé à la fusion de deux clients en un.")]
            public List<string> Cles;

            [Description("Civilité (4 caractères maximum)")]
            public string Idem;

            [Description("Prénom (64 caractères maximum)")]
            public string Prenom;

            [Description("Nom (64 caractères maximum)")]
            public string Nom;

            [Description("Adresse 1 (38 caractères maximum)")]
            public string Adresse1;

            [Description("Adresse 2 (38 caractères maximum)")]
            public string Adresse2;

            [Description("Adresse 3 (38 caractères maximum)")]
            public string Adresse3;

            [Description("Code postal (8 caractères maximum)")]
            public string CodePostal;

            [Description("Ville (26 caractères maximum)")]
            public string Ville;

            [Description("Pays (si ce champs est vide l'adresse sera française par défaut)<br/>\r\n" +
                "Exemple : \"france\", \"belgique\", \"canada, québec\" .. etc")]
            public string Pays;

            [Description("Obtient le mémo lié au client, ou définit dans le cas de Put si le mémo n'est pas nul")]
            public string Memo;

            [Description("Téléphone (20 caractères maximum)")]
            public string Tel;

            [Description("Date de naissance")]
            public DateTime? DateDeNaissance;

            [Description("Segment (Ne peut être défini par un PUT, toujours vide))")]
            public string Segment = "";

            [Description("Carte de fidélité")]
            public Client.Carte[] Carte;

            [Description("Avantages : bons en cours de validité pour ce client. Si un bon disparait de cette liste, c'est qu'il a été utilisé ou invalidé (ne peut pas être défini par une méthode d'écriture)")]
            public Client.Bon[] Avantages;

            [Description("Optin (La liste de diffusion d'envoye par e-mail est utilisé pour cette options)")]
            public bool? Optin;

            [Description("Date de dernière modification du client")]
            public DateTime DateDerniereModification;

            [Description("Code du magasin de rattachement du client (en lecture seule)")]
            public int CodeMagasin = 0;

            [Description("Listes de diffusion dans lequel ce client doit apparaître")]
            public List<long> AddToListesDiffusion = new List<long>();

            [Description("Listes de diffusion desquelles ce client doit disparaître, spécifiez un élément avec le numéro 0 pour retirer le client de toutes les listes de diffusions")]
            public List<long> RemoveFromListesDiffusion = new List<long>();

            [Description("Client en cours de suppression (lecture uniquement)")]
            public bool Quarantaine = false;
        }


        [Description("Bon lié au client")]
        public class Bon
        {

            [Description("Type de bon :<br/>\r\n" +
                "    ChequeCadeaux<br/>\r\n" +
                "    BonCadeaux<br/>\r\n" +
                "    Avoir<br/>\r\n" +
                "    Arrhes<br/>\r\n" +
                "    Acompte<br/>\r\n" +
                "NOTE : les bons de remise sont générés par la fidélité ")]
            public string Type;

            [Description("code barre du bon")]
            public string Code_BON;

            [Description("Montant du bon si le Pourcentage est null")]
            public decimal? Montant;

            [Description("Pourcentage du bon si le Montant est null")]
            public decimal? Pourcentage;

            [Description("Date d'émission du bon")]
            public DateTime DateEmission;

            [Description("Date de validité sur les bons qui ont une durée de vie")]
            public DateTime? DateValidite;

            [Description("Nombre de retours du bon (0 = aucun, > 0 : le bon a déjà été présenté quelque part)")]
            public int NbRetours;
        }


        [Description("carte liée au client")]
        public class Carte
        {
            [Description("Numéro de la carte")]
            public long IDCarte;

            [Description("code barre de la carte")]
            public string Code_carte;

            [Description("Date de validité de la carte")]
            public DateTime? DateValidite = null;

            [Description("vrai si la carte est en cours de validité sur magasin et la journée de vente")]
            public bool IsValide = false;

            [Description("Nombre de points sur la carte (si la carte est de type carte à points)")]
            public int Point = 0;

            [Description("Montant des ventes sur la carte depuis la dernière affection d'un bonus")]
            public decimal MontantVente = 0;

            [Description("Nombre de article sur la carte depuis la dernière affection d'un bonus")]
            public int NArticle = 0;

            [Description("Nombre de passages avec la carte depuis la dernière affection d'un bonus")]
            public int NPassage = 0;
        }

        /// <summary>
        /// Rechercher client
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="ChampsDeRecherche">
        /// Le champ de recherche est limité à 256 charactères et supporte :<br/>
        ///     la recherche par Nom, Prenon et/ou Code Postal dans n'importe quel ordre (exp : Jean pierre 33)<br/>
        ///     la recherche par E-mail<br/>
        ///     la recherche par code barres (exp : 2900040000016)
        ///                         </param>
        /// <param name="CodeMagasin">Code magasin de référence de la validité des cartes de fidélités</param>
        /// <param name="prefixCle">Préfixe pour la clé extérieure. Le préfixe à utiliser vous est communiqué par ZALVAREN Informatique sur demande et vous devez le préciser systématiquement si vous utilisez les clés extérieures ! </param>
        /// <returns>Listes des clients correspondant à la recherche</returns>
        [PHCAPI(LectureRights)]
        [PHCAPIMethodDoc("Rechercher client", returnDescription: "InfoClient[]")]
        public static InfoClient[] GetClients(ContexteMetier ContexteMetier, [PHCAPIParamDoc("\r\nLe champ de recherche est limité à 256 charactères et supporte :<br/>\r\n    la recherche par Nom, Prenon et/ou Code Postal dans n'importe quel ordre (exp : Jean pierre 33)<br/>\r\n    la recherche par E-mail (exp : contact@exemple.example)<br/>\r\n    la recherche par code barres (exp : 2900040000016)\r\n                        ")] string ChampsDeRecherche, [PHCAPIParamDoc("Code magasin de référence de la validité des cartes de fidélités")] int CodeMagasin, [PHCAPIParamDoc("Préfixe pour la clé extérieure. Le préfixe à utiliser vous est communiqué par ZALVAREN Informatique sur demande et vous devez le préciser systématiquement si vous utilisez les clés extérieures ! ")] string prefixCle = null)
        {
            // Each member number the search finds is turned into a full InfoClient by GetClient.
            List<InfoClient> Retour = new List<InfoClient>();

            //On Découpe les Champs de Recherche par espaces
            string[] TabSplit = StringSQL.EncodeSlash(ChampsDeRecherche.Trim().Substring(0, Math.Min(256, ChampsDeRecherche.Trim().Length))).Split(new char[] { ' ' });
            StringBuilder SBRech = new StringBuilder();
            // Each word becomes one SELECT of member numbers, and words are joined with INTERSECT
            // so a client must match all of them. For example "Jean pierre 33" keeps members whose
            // search field starts with "jean" and with "pierre" and whose postal code starts with
            // "33".
            foreach (string split in TabSplit)
            {
                //Est-ce un numérique (expédition numérique)
                if (FormatString.IsNumeric(split))
                {
                    //Est-ce un code barre (Le code postale ne commence jamais par 0 en france, après recherche c'est un code barre)
                    if (TabSplit.Length == 1 && TemplateObjet.API.Ean13.VerificationKey(split))
                    {
                        // Leading zeros are removed from the barcode before it is compared with
                        // the stored card codes.
                        SBRech.AppendFormat("SELECT carte.no_membre FROM carte LEFT JOIN codecarte USING(no_carte) LEFT JOIN code USING(no_code) WHERE no_membre is not null AND code = '{0}'", split.TrimStart(new char[] { '0' }));
                        break;
                    }
                    else
                    {
                        if (SBRech.Length > 0)
                            SBRech.Append(" INTERSECT ");
                        // Any other number is matched as a postal code prefix.
                        SBRech.AppendFormat("SELECT membre.no_membre FROM membre LEFT JOIN familleclient USING(no_familleclient) LEFT JOIN adresses USING(no_adresses) WHERE code_postal like '{0}%'", split.ToLower());
                    }
                }
                else
                {
                    //Est-ce un mail ?
                    if (TabSplit.Length == 1 && FormatString.IsMail(split))
                    {
                        SBRech.AppendFormat("SELECT membre.no_membre FROM membre WHERE mail = '{0}'", split.TrimStart(new char[] { '0' }).Replace("'", "''"));
                        break;
                    }
                    else
                    {
                        if (SBRech.Length > 0)
                            SBRech.Append(" INTERSECT ");
                        // Non-numeric words are matched, lowercased, as prefixes of
                        // re_client.champ.
                        SBRech.AppendFormat("SELECT membre.no_membre FROM membre LEFT JOIN re_client USING(no_membre) WHERE champ like '{0}%'", split.ToLower().Replace("'","''"));
                    }
                }
            }

            // Every member number returned becomes one entry, in the order the query gives them.
            List<long> ResultQuery = ContexteMetier.SqlList<long>(SBRech.ToString());
            foreach (long no_membre in ResultQuery)
            {
                // The number comes from the member table, so GetClient normally finds it; the
                // prefix only decides whether Cles is filled in.
                Retour.Add(GetClient(ContexteMetier, CodeMagasin, no_membre, null, prefixCle));
            }

            return Retour.ToArray();
        }

        /// <summary>
        /// Retourne les ID des ventes client du plus récent au moins récent
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="IDClient">Numéro du client</param>
        /// <returns>IDVente du client</returns>
        [PHCAPI(LectureRights)]
        [PHCAPIMethodDoc("Retourne les ID des ventes client du plus récent au moins récent", returnDescription: "long[]")]
        public static long[] GetVteClient(ContexteMetier ContexteMetier, [PHCAPIParamDoc("Numéro du client")] long IDClient)
        {
            // A client's sales are found through its cards: card, then sale lines, then sale
            // header. Grouping returns each sale once even when it has several lines, newest
            // first.
            return ContexteMetier.SqlList<long>($@"SELECT no_entvte 
                                                                        FROM carte 
                                                                        LEFT JOIN ligvte USING(no_carte)
                                                                        LEFT JOIN entvte USING(no_entvte)
                                                                        WHERE no_membre = {IDClient} GROUP BY no_entvte, date_vte ORDER BY date_vte desc").ToArray();
        }
    }
}
