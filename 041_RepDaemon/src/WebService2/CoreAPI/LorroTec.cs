using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using WebServiceCore.API;
using System.Text;
using System.Net;
using System.IO;
using RepCommon;
using TemplateObjet;
using TemplateObjet.API;
using RepGestionBase;
using LoadResources;
using torbeZo;
using norteRo.Metier.Mouvement;
using norteRo.Metier.Vente;
using norroZo;
using piu_Ventes;


namespace RepDaemon.WebService2.CoreAPI
{
    /// <summary>
    /// L'API LorroTec permet de gérer la consultation et les mouvements de stocks par les site LorroTec.
    /// </summary>
    /// <remarks>Sert de webservice pour la plateforme LorroTec</remarks>
    /// <panel>Intégrateur</panel>
    [PHCAPIDoc("L'API LorroTec permet de gérer la consultation et les mouvements de stocks par les site LorroTec.", null)]
    public class LorroTec : IPHCAPI
    {
        #region Information des services

        /// <summary>
        /// Only the customer endpoints need a specific right. Sales, transfers, catalogue and stock
        /// only require a connected user.
        /// </summary>
        private const string CustomerRights = "droit:Client_WriteMembres";
        /// <summary>
        /// External keys for customers are stored and searched under this prefix in every customer
        /// lookup here.
        /// </summary>
        private const string CustomerCodePrefix = "sisld";
        private const string SalesRights = "droit:Connected";
        private const string TransfertRights = "droit:Connected";
        private const string CatalogRights = "droit:Connected";
        private const string StocksRights = "droit:Connected";

        #endregion

        #region Classes adaptées

        /// <summary>
        /// Bloc d'identification d'un client Polaris
        /// </summary>
        [Description("Bloc d'identification d'un client")]
        public class CustomerMultiId
        {
            public CustomerMultiId()
            {
            }

            public CustomerMultiId(long id, string mail, string[] codes)
            {
                this.id = id;
                this.mail = mail;
                this.codes = codes;
            }

            /// <summary>
            /// The external keys are reloaded from the database for this prefix, so responses show
            /// every key the customer has, not just the one used to find them.
            /// </summary>
            public CustomerMultiId(ContexteMetier ctx, MetierClient client, string prefixCle)
            {
                this.id = client.GetMembreNoMembre();
                this.mail = client.GetMembreMail();
                this.codes = client.ObtenirClesExterieures(ctx, prefixCle).ToArray();
            }

            /// <summary>
            /// Soit l'identifiant Polaris du client si connu
            /// </summary>
            [Description("Soit l'identifiant Polaris du client si connu")]
            public long? id;
            /// <summary>
            /// Soit son adresse mail
            /// </summary>
            [Description("Soit son adresse mail")]
            public string mail;
            /// <summary>
            /// Soit une ou toutes vos références pour ce client (clé/code extérieures)
            /// </summary>
            [Description("Soit une ou toutes vos références pour ce client (clé/code extérieures)")]
            public string[] codes;

            /// <summary>
            /// Récupère un objet MetierClient Polaris en fonction de son id ou de ses références externes ou adresse mail
            /// </summary>
            /// <remarks>Utile pour charger rapidement le client car ne fait pas de JOIN dispendieuses</remarks>
            /// <param name="ctx">Contexte métier. propriet4aire de l'objet</param>
            /// <param name="codePrefix">Préfixe des références de l'appli cliente</param>
            /// <returns>Client Polaris ou null si non trouvé</returns>
            public MetierClient GetClient(ContexteMetier ctx, string codePrefix)
            {
                // Lookup order is: internal id (0 counts as absent), then each non-blank external
                // key in the order given, then the mail. The first match wins, so a stale id takes
                // priority over correct keys.
                if(this.id != null && this.id.Value != 0)
                {
                    MetierClient client = MetierClient.LoadFromClient(ctx, this.id.Value);
                    // The Load methods return an object in creation state instead of null when
                    // nothing matches. IsCreation is therefore the "not found" test.
                    if(!client.IsCreation())
                    {
                        return client;
                    }
                }
                if(this.codes != null && this.codes.Length != 0)
                {
                    foreach(string code in this.codes)
                    {
                        if(code != null && code.Trim() != "")
                        {
                            MetierClient client = MetierClient.LoadCleExterne(ctx, codePrefix, code);
                            if(!client.IsCreation())
                            {
                                return client;
                            }
                        }
                    }
                }
                if(this.mail != null && this.mail.Trim() != "")
                {
                    MetierClient client = MetierClient.LoadMail(ctx, this.mail);
                    if(!client.IsCreation())
                    {
                        return client;
                    }
                }
                // null is returned only when every given identifier fails, or when none is given.
                return null;
            }
        }

        /// <summary>
        /// Information de fidélité pour un client, passage de points
        /// </summary>
        [Description("Information de fidélité pour un client")]
        public class InfoLoyaltyCard
        {
            /// <summary>
            /// Client
            /// </summary>
            [Description("Client")]
            public CustomerMultiId customer;
            /// <summary>
            /// Nombre de points
            /// </summary>
            [Description("Nombre de points")]
            public int points;
        }

        #endregion

        #region Service de base de gestion des clients Polaris

        /// <summary>
        /// Retourne les informations des clients ayant été modifiés ou présentant un changement depuis une date précise, trié par ordre de changement, des plus vieux au plus récent.
        /// Cette méthode vous permet de boucler sur une demande des clients par tranche de 100 pour éviter de trop consommer de ressources mémoire :
        /// <ol><li>demande des 100 premiers clients depuis le X</li>
        /// <li>tant que hasMoreResults == vrai, alors rappeler avec mêmes arguments en précisant le point de reprise (checkpoint) communiqué dans la dernière réponse</li></ol>
        /// </summary>
        /// <panel>Intégrateur</panel>
        /// <param name="lastChanged">Date de dernière modification</param>
        /// <param name="codeMagasin">Code magasin de référence de la validité des cartes de fidélité</param>
        /// <param name="checkPoint">checkPoint si existant et connu</param>
        /// <param name="limit">Ne renvoi que les X premiers éléments</param>
        /// <returns>Information client</returns>
        [PHCAPI(CustomerRights)]
        [PHCAPIMethodDoc(@"Retourne les informations des clients ayant été modifiés ou présentant un changement depuis une date précise, trié par ordre de changement, des plus vieux au plus récent.
            Cette méthode vous permet de boucler sur une demande des clients par tranche de 100 pour éviter de trop consommer de ressources mémoire :
            <ol><li>demande des 100 premiers clients depuis le X</li>
            <li>tant que hasMoreResults == vrai, alors rappeler avec mêmes arguments en précisant le point de reprise (checkpoint) communiqué dans la dernière réponse</li></ol>", label = "Information client")]
        public static Client.FragmentedInfoClient GetModifiedCustomers(ContexteMetier ctx, [PHCAPIParamDoc("Date de dernière modification")] DateTime lastChanged, [PHCAPIParamDoc("Code magasin de référence de la validité des cartes de fidélité")] int codeMagasin, [PHCAPIParamDoc("checkPoint si existant et connu")] string checkPoint = null, [PHCAPIParamDoc("Ne renvoi que les X premiers éléments")] int limit = 100)
        {
            // Paging is delegated to Client.GetClientsModified. The caller repeats the call with
            // the returned checkpoint while hasMoreResults is true.
            return Client.GetClientsModified(ctx, lastChanged, codeMagasin, checkPoint, CustomerCodePrefix, limit);
        }

        /// <summary>
        /// Retourne les informations d'un client
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="CodeMagasin">Code magasin de référence de la validité des cartes de fidélités</param>
        /// <param name="IDClient">Numéro du client</param>
        /// <param name="Cle">Si vous ne connaissez pas le IDClient, Clé extérieure : votre référence client si vous nous les communiquez à travers d'un préfixe de recherche</param>
        /// <returns>InfoClient</returns>
        /// <remarks>Référence client : si non renseigné, elle n'est pas ajouté à la création ou modification client</remarks>
        /// <panel>Intégrateur</panel>
        [PHCAPI(CustomerRights)]
        [PHCAPIMethodDoc("Retourne les informations d'un client", label = "InfoClient")]
        public static Client.InfoClient GetCustomer(ContexteMetier ContexteMetier, [PHCAPIParamDoc("Code magasin de référence de la validité des cartes de fidélités")] int CodeMagasin, [PHCAPIParamDoc("Numéro du client")] long? IDClient = null, [PHCAPIParamDoc("Si vous ne connaissez pas le IDClient, Clé extérieure : votre référence client si vous nous les communiquez à travers d'un préfixe de recherche")] string Cle = null)
        {
            return Client.GetClient(ContexteMetier, CodeMagasin, IDClient, Cle, CustomerCodePrefix);
        }

        /// <summary>
        /// Retourne les informations d'une liste de client
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="CodeMagasin">Code magasin de référence de la validité des cartes de fidélités</param>
        /// <param name="IDClients">Liste de numéro de client</param>
        /// <returns>InfoClient</returns>
        /// <panel>Intégrateur</panel>
        [PHCAPI(CustomerRights)]
        [PHCAPIMethodDoc("Retourne les informations d'une liste de client en fonctions d'une liste de numéro interne", label = "InfoClient")]
        public static IEnumerable<Client.InfoClient> GetCustomersParID(ContexteMetier ContexteMetier, [PHCAPIParamDoc("Code magasin de référence de la validité des cartes de fidélités")] int CodeMagasin, [PHCAPIParamDoc("Liste de numéro de client, séparé par des virgules")] string IDClients)
        {
            Dictionary<long, Client.InfoClient> clients = new Dictionary<long, Client.InfoClient>();

            // Every comma-separated entry must parse as a 64-bit integer, or Convert.ToInt64
            // throws and the whole call fails. Duplicate ids return one result.
            foreach (string IDClient in IDClients.Split(','))
            {
                Client.InfoClient infoClient = GetCustomer(ContexteMetier, CodeMagasin, Convert.ToInt64(IDClient.Trim()));
                if (infoClient != null && !clients.ContainsKey(infoClient.IDClient.Value))
                {
                    clients.Add(infoClient.IDClient.Value, infoClient);
                }
            }

            return clients.Values;
        }

        /// <summary>
        /// Retourne les informations d'une liste de client
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="CodeMagasin">Code magasin de référence de la validité des cartes de fidélités</param>
        /// <param name="Cles">Liste de clés externes</param>
        /// <returns>InfoClient</returns>
        /// <panel>Intégrateur</panel>
        [PHCAPI(CustomerRights)]
        [PHCAPIMethodDoc("Retourne les informations d'une liste de client en fonctions d'une liste de clés externes", label = "InfoClient")]
        public static IEnumerable<Client.InfoClient> GetCustomersParCleExterne(ContexteMetier ContexteMetier, [PHCAPIParamDoc("Code magasin de référence de la validité des cartes de fidélités")] int CodeMagasin, [PHCAPIParamDoc("Liste de clés externes, séparé par des virgules")] string Cles)
        {
            Dictionary<long, Client.InfoClient> clients = new Dictionary<long, Client.InfoClient>();
            foreach (string Cle in Cles.Split(','))
            {
                Client.InfoClient infoClient = GetCustomer(ContexteMetier, CodeMagasin, null, Cle.Trim());
                // Results are keyed by internal id, so two external keys that point to the same
                // customer return one entry.
                if (infoClient != null && !clients.ContainsKey(infoClient.IDClient.Value))
                {
                    clients.Add(infoClient.IDClient.Value, infoClient);
                }
            }

            return clients.Values;
        }

        /// <summary>
        /// Retourne l'id d'un client
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="codeMagasin">Code magasin de référence de la validité des cartes de fidélités</param>
        /// <param name="request">Données clients à modifier</param>
        /// <returns>L'id du client</returns>
        /// <panel>Intégrateur</panel>
        [PHCAPI(CustomerRights)]
        [PHCAPIMethodDoc(@"Modifie un client existant ou créer ce dernier s'il n'existe pas<br/>Note : le type de carte par défaut doit être renseigné dans Polaris
                <br/>Le client est retrouvé en essayant de trouver une correspondance, par ordre de priorité : <ol>
                <li><strong>IDClient</strong> : notre référence interne</li>
                <li>Une des <strong>Cles</strong> : vos références internes de client, si elles sont précisées</li>
                <li>et enfin, <strong>EMail</strong> : l'adresse mail du client</li>
                </ol>", label = "IDClient créé ou modifié")]
        public static long? ModifyCustomer(ContexteReplicateur ContexteMetier, [PHCAPIParamDoc("Données clients à modifier en XML ou en JSON<br/>Les valeurs nulles ne provoquent aucune modification")] Client.InfoClient request, [PHCAPIParamDoc("Code magasin de référence de la validité des cartes de fidélités")] int codeMagasin)
        {
            // Matching follows the method's documented priority: IDClient, then external keys,
            // then EMail. Null fields are not changed.
            return Client.PutClient(ContexteMetier, request, codeMagasin, CustomerCodePrefix);
        }

        /// <summary>
        /// Ajoute les points de fidélité à une liste de client
        /// </summary>
        /// <param name="ctx">Contexte du service</param>
        /// <param name="request">Données clients à modifier</param>
        /// <param name="codeMagasin">Code magasin de validité des cartes de fidélités</param>
        /// <returns>L'id du client</returns>
        [PHCAPI(CustomerRights)]
        [PHCAPIMethodDoc(@"Ajoute les points de fidélité à ceux déjà accumulés pour une liste de clients", label = "Points actuels par client modifié")]
        public static InfoLoyaltyCard[] AddLoyaltyCards(ContexteReplicateur ctx, [PHCAPIParamDoc("Données clients à modifier")] InfoLoyaltyCard[] request, [PHCAPIParamDoc("Code magasin de référence de la validité des cartes de fidélités")] int codeMagasin = 0)
        {
            foreach(InfoLoyaltyCard item in request)
            {
                // A zero point delta is skipped. The item then returns its original customer block
                // and 0 points.
                if(item.points != 0)
                {
                    int points = item.points;
                    // points is reset before lookup, so an unknown customer or a customer without
                    // a card comes back with 0.
                    item.points = 0;
                    MetierClient client = item.customer.GetClient(ctx, CustomerCodePrefix);
                    if(client != null)
                    {
                        item.customer = new CustomerMultiId(ctx, client, CustomerCodePrefix);
                        // Only the first card is credited. The loop exists only to take the first
                        // element and stops on the first pass.
                        foreach(MetierCarteClient card in client.GetCartes())
                        {
                            card.AddCartePointFlottant(points);
                            card.Sauvegarde(ctx, true);
                            // The returned value is the card's total after the addition, not the
                            // delta that was sent.
                            item.points = card.GetMetaCarteNPoint();
                            break;
                        }
                    }
                }
            }
            return request;
        }

        /// <summary>
        /// Enregistre des points de fidélité pour une liste de clients
        /// </summary>
        /// <param name="ctx">Contexte du service</param>
        /// <param name="request">Données clients à modifier</param>
        /// <param name="codeMagasin">Code magasin de validité des cartes de fidélités</param>
        /// <returns>L'id du client</returns>
        [PHCAPI(CustomerRights)]
        [PHCAPIMethodDoc(@"Définit les points de fidélité pour une liste de clients", label = "Points actuels par client modifié")]
        public static InfoLoyaltyCard[] ModifyLoyaltyCards(ContexteReplicateur ctx, [PHCAPIParamDoc("Données clients à modifier")] InfoLoyaltyCard[] request, [PHCAPIParamDoc("Code magasin de référence de la validité des cartes de fidélités")] int codeMagasin = 0)
        {
            foreach(InfoLoyaltyCard item in request)
            {
                // Unlike AddLoyaltyCards, zero is applied here, so 0 resets the card to zero
                // points.
                int points = item.points;
                item.points = 0;
                MetierClient client = item.customer.GetClient(ctx, CustomerCodePrefix);
                if(client != null)
                {
                    item.customer = new CustomerMultiId(ctx, client, CustomerCodePrefix);
                    foreach(MetierCarteClient card in client.GetCartes())
                    {
                        item.points = card.GetMetaCarteNPoint();
                        // When the stored total already equals the requested value, nothing is
                        // saved. The response still carries the current total.
                        if(item.points == points)
                        {
                            break;
                        }
                        card.SetCarteClientNPoint(points);
                        card.Sauvegarde(ctx);
                        break;
                    }
                }
            }
            return request;
        }

        #region Suppression clients

        public class DeleteCustomerResponseItem
        {
            /// <summary>
            /// Code erreur, 0 = pas d'erreur, 1 = client inexistant, 2 = autre erreur
            /// </summary>
            [Description("Code erreur, 0 = pas d'erreur, 1 = client inexistant, 2 = autre erreur")]
            public int err;
            /// <summary>
            /// MultiID du client
            /// </summary>
            [Description("MultiID du client")]
            public CustomerMultiId id;
            /// <summary>
            /// En cas d'erreur, libellé de l'erreur
            /// </summary>
            [Description("En cas d'erreur, libellé de l'erreur")]
            public string errMsg;
        }
        public class DeleteCustomerResponse
        {
            /// <summary>
            /// Éléments supprimés
            /// </summary>
            [Description("Élément supprimés")]
            public List<DeleteCustomerResponseItem> items = new List<DeleteCustomerResponseItem>();
        }

        /// <summary>
        /// Supprimer un client par son ID ou indication
        /// </summary>
        /// <param name="ctx">Contexte du service</param>
        /// <param name="customers">Données client à supprimer</param>
        /// <returns>Réponse</returns>
        [PHCAPI(CustomerRights)]
        [PHCAPIMethodDoc(@"Supprime un ou plusieurs clients", label = "Résultat de la demande de suppression")]
        public static DeleteCustomerResponse DeleteCustomers(ContexteReplicateur ctx, [PHCAPIParamDoc("Clients à supprimer")] CustomerMultiId[] customers)
        {
            DeleteCustomerResponse response = new DeleteCustomerResponse();
            foreach(CustomerMultiId id in customers)
            {
                DeleteCustomerResponseItem item = new DeleteCustomerResponseItem();
                item.id = id;
                // Each item starts as err 1 ("not found"). It changes to 0 only once the customer
                // is found, and to 2 if anything throws.
                item.err = 1;
                item.errMsg = "non trouvé";
                try
                {
                    MetierClient client = id.GetClient(ctx, CustomerCodePrefix);
                    if(client != null)
                    {
                        item.id = new CustomerMultiId(ctx, client, CustomerCodePrefix);
                        // err is set to 0 before anonymisation. If AnonymisationRGPD throws, the
                        // catch sets err to 2, but item.id already holds the reloaded identifiers.
                        item.err = 0;
                        item.errMsg = "";
                        client.AnonymisationRGPD(ctx, true);           //anonymiser le client
                    }
                }
                catch(Exception ex)
                {
                    item.err = 2;
                    item.errMsg = ex.Message;
                }
                response.items.Add(item);
            }

            return response;
        }

        #endregion

        #endregion

        #region Service sur la gestion des bons

        /// <summary>
        /// A single process-wide lock shared by every CreateVouchers call.
        /// </summary>
        private static object SyncMutexCreateVoucher = new object();

        #region EndPoint LorroTec.CreateVouchers

        [Description("Requête de création de bon")]
        public class CreateVoucherRequest
        {
            /// <summary>
            /// Client propriétaire du bon à créer ou null si le bon n'est pas rattaché à un client
            /// </summary>
            [Description("Client propriétaire du bon à créer ou null si le bon n'est pas rattaché à un client")]
            public CustomerMultiId customer;
            /// <summary>
            /// Nom à attribuer au bon (opération commericale, ...)
            /// </summary>
            [Description("Nom à attribuer au bon (opération commerciale, ...)")]
            public string name;
            /// <summary>
            /// Type de bon à créer
            /// </summary>
            [Description("Type de bon à créer")]
            public TType_Bon type;
            /// <summary>
            /// Montant numéraire du bon à créer
            /// </summary>
            [Description("Montant numéraire du bon à créer")]
            public decimal amount;
            /// <summary>
            /// Ou pourcentage de remise accordée avec ce bon
            /// </summary>
            [Description("Ou pourcentage de remise accordée avec ce bon")]
            public decimal percentage;
            /// <summary>
            /// Bon valide jusqu'au
            /// </summary>
            [Description("Bon valide jusqu'au")]
            public DateTime? valid_until;
        }
        public class CreateVoucherResponse
        {
            /// <summary>
            /// Code erreur, 0 = pas d'erreur, 1 = demande déjà effectué, 2 = client non reconnu, 3 = autre erreur
            /// </summary>
            [Description("Code erreur, 0 = pas d'erreur, 1 = demande déjà effectuée, 2 = client non reconnu, 3 = autre erreur")]
            public int err;
            /// <summary>
            /// Code-barres du bon créé, null si erreur
            /// </summary>
            [Description("Code-barres du bon créé, null si erreur")]
            public string code;
            /// <summary>
            /// En cas d'erreur, libellé de l'erreur
            /// </summary>
            [Description("En cas d'erreur, libellé de l'erreur")]
            public string errMsg;
        }
        /// <summary>
        /// Créer un bon
        /// </summary>
        /// <remarks>Un bon sera limité à la boutique appelante</remarks>
        /// <panel>Intégrateur</panel>
        /// <param name="request">Requête de création des bons</param>
        /// <param name="transac_id">Code de transaction. <br/>
        /// Le code de transaction doit être unique à chaque nouvelle transaction, mais identique quand vous renvoyez la même demande après une erreur de communication (où vous ne pouvez pas savoir si l'opération s'est bien réalisée ou non). <br/>
        /// Il empêche de créer accidentellement deux fois les mêmes bons en cas de rappel de l'API suite à une perte de communication.</param>
        /// <returns>Code-barres du bon créé</returns>
        [PHCAPI(SalesRights)]
        [PHCAPIMethodDoc(@"Créer un ou plusieurs bons. Les identifiants des bons créés sont renvoyés dans la réponse dans l'ordre de demande de création.
                En cas d'erreur sur la création d'un bon, celui-ci n'est pas créé et l'opération continue, en cas d'erreur générale, aucun bon n'est créé.", label = "Code-barres des bons créés")]
        public static List<CreateVoucherResponse> CreateVouchers(ContexteReplicateur ctx, [PHCAPIParamDoc("Définition des bons à créer")] CreateVoucherRequest[] request, [PHCAPIParamDoc("Code de transaction. <br/>\r\n                                Le code de transaction doit être unique à chaque nouvelle transaction, mais identique quand vous renvoyez la même demande après une erreur de communication (où vous ne pouvez pas savoir si l'opération s'est bien réalisée ou non). <br/>\r\n                                Il empêche de créer accidentellement deux fois les mêmes bons en cas de rappel de l'API suite à une perte de communication.")] string transac_id = null)
        {
            // All voucher creations are serialised by this static lock. Without it, two calls with
            // the same transac_id could both miss each other's vouchers in the duplicate check,
            // because a voucher only becomes visible after the commit.
            lock(SyncMutexCreateVoucher)
            {
                List<MetierBon> metierBons = new List<MetierBon>();
                List<CreateVoucherResponse> response = new List<CreateVoucherResponse>();
                // The default currency setting must be present and numeric. It is read once,
                // before the transaction, so a missing setting fails the whole call without
                // writing anything.
                if (ctx.UserParams.LocalComportement.MonnaieDefaut == null || ctx.UserParams.LocalComportement.MonnaieDefaut == "")
                {
                    throw new Exception("aucune monnaie par défaut n'a été définie");
                }
                long lParIdMonnaie = Convert.ToInt64(ctx.UserParams.LocalComportement.MonnaieDefaut);

                // All vouchers in the request share one transaction and are committed together. An
                // error on a single voucher is caught per item and does not stop the others.
                ctx.Transaction(true);
                foreach (CreateVoucherRequest voucherRequest in request)
                {
                    CreateVoucherResponse voucherResponse = new CreateVoucherResponse();
                    MetierBon metierBon = new MetierBon();
                    // metierBons and response are filled in step, one entry per request item, even
                    // for items that fail. This keeps the index i valid in the code-reading loop
                    // after the commit.
                    metierBons.Add(metierBon);
                    response.Add(voucherResponse);
                    try
                    {
                        MetierClient client = voucherRequest.customer == null ? null : voucherRequest.customer.GetClient(ctx, CustomerCodePrefix);
                        if (client == null && voucherRequest.customer != null)
                        {
                            voucherResponse.err = 2;
                            voucherResponse.errMsg = "client non trouvé";
                        }
                        else
                        {
                            // Replay protection: an earlier voucher of the same transaction with
                            // the same amount counts as already created. When a customer is given,
                            // the member number must also match. The percentage, type and name are
                            // not compared.
                            if (transac_id != null && transac_id != "")
                            {
                                List<MetierBon> previousBons = MetierBon.ObtenirBonsDeLaTransaction(ctx, transac_id);
                                foreach (MetierBon metierBon2 in previousBons)
                                {
                                    if(metierBon2.GetBonMontant() != voucherRequest.amount)
                                    {
                                        continue;
                                    }
                                    // When the new voucher has no customer, any earlier voucher of
                                    // the transaction with the same amount counts as a duplicate,
                                    // whoever owns it.
                                    if (client != null && metierBon2.GetBonNoMembre() != client.GetMembreNoMembre())
                                    {
                                        continue;
                                    }
                                    voucherResponse.err = 1;
                                    voucherResponse.errMsg = "un bon similaire dans une transaction au même id a été trouvé";
                                    break;
                                }
                            }
                            if (voucherResponse.err == 0)
                            {
                                metierBon.SetBonDateEmis(ctx, DateTime.Now);
                                metierBon.SetBonLibelle(voucherRequest.name != null ? voucherRequest.name : "");
                                metierBon.SetBonNoMonnaies(lParIdMonnaie);
                                metierBon.SetBonMontant(voucherRequest.amount);
                                // A zero percentage is never written, so the voucher keeps
                                // whatever percentage a new MetierBon starts with.
                                if (voucherRequest.percentage != 0)
                                {
                                    metierBon.SetBonPourcentage(voucherRequest.percentage);
                                }
                                metierBon.SetBonTypeBon(ctx, voucherRequest.type);
                                if (client != null)
                                {
                                    metierBon.SetBonNoMembre(client.GetMembreNoMembre());
                                }
                                // An empty transac_id is still stored here, although the duplicate
                                // check above ignores it.
                                if (transac_id != null)
                                {
                                    metierBon.SetBonTransacGUID(transac_id);
                                }
                                metierBon.SetBonDateValidite(voucherRequest.valid_until);
                                metierBon.Sauvegarde(ctx, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        voucherResponse.err = 3;
                        voucherResponse.errMsg = ex.Message;
                    }
                }
                ctx.Commit();

                // Barcodes are read only after the commit and only for items with err 0. Failed
                // and duplicate items keep code = null.
                for (int i = 0; i < metierBons.Count; i++)
                {
                    if (response[i].err == 0)
                    {
                        response[i].code = metierBons[i].GetBonCode();
                    }
                }
                return response;
            }
        }
        #endregion

        #region EndPoint LorroTec.GetVouchers

        /// <summary>
        /// Information sur un bon
        /// </summary>
        [Description("Information sur un bon")]
        public class VoucherInfo
        {
            /// <summary>
            /// Code du bon
            /// </summary>
            [Description("Code du bon")]
            public string code;
            /// <summary>
            /// Client propriétaire du bon ou null si le bon n'est pas rattaché à un client
            /// </summary>
            [Description("Client propriétaire du bon ou null si le bon n'est pas rattaché à un client")]
            public CustomerMultiId customer;
            /// <summary>
            /// Nom attribué au bon (opération commerciale, ...)
            /// </summary>
            [Description("Nom attribué au bon (opération commerciale, ...)")]
            public string name;
            /// <summary>
            /// Type de bon à créer
            /// </summary>
            [Description("Type de bon à créer")]
            public TType_Bon type;
            /// <summary>
            /// Montant numéraire du bon à créer
            /// </summary>
            [Description("Montant numéraire du bon à créer")]
            public decimal amount;
            /// <summary>
            /// Ou pourcentage de remise accordée avec ce bon
            /// </summary>
            [Description("Ou pourcentage de remise accordée avec ce bon")]
            public decimal percentage;
            /// <summary>
            /// Date d'émission du bon
            /// </summary>
            [Description("Date d'émission du bon")]
            public DateTime emit_date;
            /// <summary>
            /// Bon valide jusqu'au
            /// </summary>
            [Description("Bon valide jusqu'au")]
            public DateTime? valid_until;
            /// <summary>
            /// Date du dernier mouvement sur ce bon
            /// </summary>
            [Description("Date du dernier mouvement sur ce bon")]
            public DateTime last_modif_date;
            /// <summary>
            /// Nombre de retours du bon (0 = aucun, > 0 : le bon a déjà été présenté quelque part)
            /// </summary>
            [Description("Nombre de retours du bon (0 = aucun, > 0 : le bon a déjà été présenté quelque part)")]
            public int nb_returns;
        }

        /// <summary>
        /// Obtenir un bon par son code
        /// </summary>
        /// <remarks>Un bon sera limité à la boutique appelante</remarks>
        /// <panel>Intégrateur</panel>
        /// <param name="ctx">Contexte du service</param>
        /// <param name="CodeMagasin">Code magasin de référence de la validité des bons</param>
        /// <param name="lastDate">Si renseignée, renvoi les bons qui ont été mouvementés après cette date et heure (UTC)</param>
        /// <param name="customers">Si renseigné, renvoi les bons qui ne concerne que ces clients. 
        ///                         Précisez <code>customers=[null]</code> pour ne tirer que les bons non rattachés à un client en particulier, 
        ///                         <code>customers=[{codes:[1]}, null]</code> pour tirer les bons non rattachés à un client et ceux du client 1</param>
        /// <param name="limit">Nombre maximum de résultats (50000 maximum)</param>
        /// <returns>Liste des bons</returns>
        [PHCAPI(SalesRights)]
        [PHCAPIMethodDoc(@"Obtient la liste des bons du système, par ordre de modification", label = "Liste des bons")]
        public static List<VoucherInfo> GetVouchers(ContexteReplicateur ctx, [PHCAPIParamDoc("Code magasin de référence de la validité des bons")] int CodeMagasin, [PHCAPIParamDoc("Si renseignée, renvoi les bons qui ont été mouvementés après cette date et heure (UTC)")] DateTime? lastDate = null, [PHCAPIParamDoc("Si renseigné, renvoi les bons qui ne concerne que ces clients. \r\n                                Précisez <code>customers=[null]</code> pour ne tirer que les bons non rattachés à un client en particulier, \r\n                                <code>customers=[{codes:[1]}, null]</code> pour tirer les bons non rattachés à un client et ceux du client 1")] CustomerMultiId[] customers = null, [PHCAPIParamDoc("Nombre maximum de résultats (50000 maximum)")] int limit = 50000)
        {
            // The limit is clamped to the range 1 to 50000. A zero or negative value returns one
            // voucher rather than none.
            if(limit < 1)
            {
                limit = 1;
            }
            if(limit > 50000)
            {
                limit = 50000;
            }

            List<VoucherInfo> results = new List<VoucherInfo>();

            // Only vouchers in the currency of the given store are listed. An unknown store code
            // makes this scalar query return no row.
            long noMonnaies = ctx.SqlQueryScalar<long>(String.Format(@"SELECT no_monnaies FROM magasin WHERE code_magasin = '{0}'", CodeMagasin));

            StringBuilder query = new StringBuilder();
            // The list is restricted to vouchers that are: not quarantined, never returned
            // (n_retour = 0), not issued in the future, and either without an end date or with an
            // end date no more than one month in the past. Vouchers that expired within the last
            // month are still listed.
            query.Append(String.Format(@"SELECT c.code, b.montant, b.type_bon, b.date_validite, b.date_emis, b.pourcentage, b.n_retour, b.libelle, b.no_membre, m.mail, 
                                        b.t_lastmodif, 
                                        (SELECT ARRAY_ACCUM(DISTINCT cle) FROM cachemembre WHERE prefix = '{0}' AND no_membre = m.no_membre) AS cles
                                        FROM bon AS b LEFT JOIN code AS c ON(c.no_code = b.no_code) LEFT JOIN membre AS m ON (m.no_membre = b.no_membre) 
                                        WHERE b.quarantaine <> '{1}' AND (b.date_validite IS NULL OR b.date_validite >= '{4}') AND b.date_emis <= '{2}' AND b.n_retour = 0 AND b.no_monnaies = {3}", CustomerCodePrefix, (int)RepCommon.TypeQuarantaine.AQuarantaine, StringSQL.FormatSQLDate(DateTime.Now), noMonnaies, StringSQL.FormatSQLDate(DateTime.Now.AddMonths(-1))));

            if (lastDate != null)
            {
                query.AppendFormat(" AND b.t_lastmodif > '{0}'", StringSQL.FormatSQLDateTime(lastDate.Value));
            }
            if (customers != null)
            {
                List<string> queryWEs = new List<string>();
                // "FALSE" seeds the OR list, so the clause stays valid SQL. With customers = [] or
                // only unknown customers, nothing matches.
                queryWEs.Add("FALSE");
                foreach (CustomerMultiId id in customers)
                {
                    // A null entry in customers selects vouchers with no owner. Unknown customers
                    // are dropped without notice.
                    if (id == null)
                    {
                        queryWEs.Add("b.no_membre IS NULL");
                        continue;
                    }
                    MetierClient customer = id.GetClient(ctx, CustomerCodePrefix);
                    if (customer != null)
                    {
                        queryWEs.Add(String.Format("b.no_membre = {0}", customer.GetMembreNoMembre()));
                    }
                }
                query.Append(" AND (");
                query.Append(String.Join(" OR ", queryWEs));
                query.Append(")");
            }

            // Ordering by t_lastmodif lets a caller page by passing the last date seen as
            // lastDate. Vouchers sharing that exact timestamp are excluded by the strict ">"
            // comparison.
            query.Append(" ORDER BY b.t_lastmodif ASC LIMIT ");
            query.Append(limit);

            ctx.SQLReader(query.ToString(),
                (data) =>
                {
                    VoucherInfo item = new VoucherInfo();
                    item.code = data.DataReader.GetString("code").Trim();
                    item.name = data.DataReader.GetString("libelle");
                    // A null no_membre means the voucher is not attached to a customer, and
                    // customer stays null.
                    if(data.DataReader.GetString("no_membre") != null)
                    {
                        item.customer = new CustomerMultiId(data.DataReader.GetInt64("no_membre"), data.DataReader.GetString("mail"), data.DataReader.GetValue("cles") as string[]);
                    }
                    item.amount = data.DataReader.GetDecimal("montant");
                    item.type = (TType_Bon)data.DataReader.GetInt32("type_bon");
                    // Index 3 is date_validite in the SELECT list. Reordering the columns silently
                    // breaks this null test.
                    if (!data.DataReader.IsDBNull(3))
                    {
                        item.valid_until = data.DataReader.GetDateTime("date_validite");
                    }
                    item.emit_date = data.DataReader.GetDateTime("date_emis");
                    // Index 5 is pourcentage. A null percentage is left at 0.
                    if (!data.DataReader.IsDBNull(5))
                    {
                        item.percentage = data.DataReader.GetDecimal("pourcentage");
                    }
                    item.nb_returns = data.DataReader.GetInt32("n_retour");
                    item.last_modif_date = data.DataReader.GetDateTime("t_lastmodif");
                    results.Add(item);
                }
            );

            return results;
        }
        #endregion

        #region EndPoint LorroTec.DeleteVoucher

        public class DeleteVoucherResponseItem
        {
            /// <summary>
            /// Code erreur, 0 = pas d'erreur, 1 = bon inexistant, 2 = bon déjà utilisé, 3 = autre erreur
            /// </summary>
            [Description("Code erreur, 0 = pas d'erreur, 1 = bon inexistant, 2 = bon déjà utilisé, 3 = autre erreur")]
            public int err;
            /// <summary>
            /// Code-barres du bon
            /// </summary>
            [Description("Code-barres du bon")]
            public string code;
            /// <summary>
            /// En cas d'erreur, libellé de l'erreur
            /// </summary>
            [Description("En cas d'erreur, libellé de l'erreur")]
            public string errMsg;
            /// <summary>
            /// Vrai si le bon est maintenant effacé, faux autrement
            /// </summary>
            [Description("Vrai si le bon est maintenant effacé, faux autrement")]
            public bool enQuarantaine;
        }
        public class DeleteVoucherResponse
        {
            /// <summary>
            /// Éléments supprimés
            /// </summary>
            [Description("Éléments supprimés")]
            public List<DeleteVoucherResponseItem> items;
        }

        /// <summary>
        /// Supprimer un bon non utilisé
        /// </summary>
        /// <remarks>Un bon sera limité à la boutique appelante</remarks>
        /// <panel>Intégrateur</panel>
        /// <param name="ctx">Contexte du service</param>
        /// <param name="codes_bons">Code des bons à effacer/restaurer</param>
        /// <param name="delete">Vrai pour effacer les bons, faux pour les restaurer</param>
        /// <returns>États des suppressions</returns>
        [PHCAPI(SalesRights)]
        [PHCAPIMethodDoc(@"Efface ou restaure un ou plusieurs bons en quarantaine.", label = "États des suppressions")]
        public static DeleteVoucherResponse DeleteVouchers(ContexteReplicateur ctx, [PHCAPIParamDoc("Code des bons à effacer/restaurer")] string[] codes_bons, [PHCAPIParamDoc("Vrai pour effacer les bons, faux pour les restaurer")] bool delete = true)
        {
            // Codes are trimmed and de-duplicated. Every code starts as err 1 ("not found") and
            // keeps that status unless the lookup below returns it.
            Dictionary<string, DeleteVoucherResponseItem> items = new Dictionary<string, DeleteVoucherResponseItem>();
            foreach(string p in codes_bons)
            {
                string code = p.Trim();
                if(!items.ContainsKey(code))
                {
                    DeleteVoucherResponseItem item = new DeleteVoucherResponseItem
                    {
                        code = code,
                        err = 1,
                        errMsg = "bon non trouvé"
                    };
                    items.Add(item.code, item);
                }
            }
            Dictionary<string, string> map = ctx.SqlMap<string, string>(String.Format("SELECT c.code, b.no_bon FROM bon b LEFT JOIN code c ON (c.no_code = b.no_code) WHERE c.code IN ({0})", StringSQL.GenerationINCote(items.Keys)));
            foreach (KeyValuePair<string, string> pair in map)
            {
                // The map key is trimmed again because the code column may be space-padded.
                DeleteVoucherResponseItem item = items[pair.Key.Trim()];
                try
                {
                    MetierBon metierBon = MetierBon.LoadFromBon(ctx, pair.Value);
                    // enQuarantaine is set before the "already used" test, so a used voucher still
                    // reports its current quarantine state.
                    item.enQuarantaine = metierBon.GetBonQuarantaine() == TypeQuarantaine.AQuarantaine;
                    // A voucher that has been presented at least once can be neither deleted nor
                    // restored.
                    if (metierBon.GetBonNRetour() > 0)
                    {
                        item.err = 2;
                        item.errMsg = "bon déjà utilisé";
                        continue;
                    }
                    item.err = 0;
                    item.errMsg = "";
                    // delete = false restores the voucher to normal. Calling twice with the same
                    // flag succeeds both times with err 0.
                    metierBon.SetBonQuarantaine(delete ? TypeQuarantaine.AQuarantaine : TypeQuarantaine.Normal);
                    metierBon.Sauvegarde(ctx);
                    item.enQuarantaine = metierBon.GetBonQuarantaine() == TypeQuarantaine.AQuarantaine;
                }
                catch (Exception ex)
                {
                    item.err = 3;
                    item.errMsg = ex.Message;
                }
            }

            return new DeleteVoucherResponse
            {
                items = new List<DeleteVoucherResponseItem>(items.Values)
            };
        }
        #endregion

        #region EndPoint LorroTec.BookingVoucher

        public class BookingVoucherResponseItem
        {
            /// <summary>
            /// Code erreur, 0 = pas d'erreur, 1 = bon inexistant, 2 = bon déjà utilisé, 3 = bon déjà réservé, 4 = bon non réservé, 5 = autre erreur
            /// </summary>
            [Description("Code erreur, 0 = pas d'erreur, 1 = bon inexistant, 2 = bon déjà utilisé, 3 = bon déjà réservé, 4 = bon non réservé, 5 = autre erreur")]
            public int err;
            /// <summary>
            /// Code-barres du bon
            /// </summary>
            [Description("Code-barres du bon")]
            public string code;
            /// <summary>
            /// En cas d'erreur, libellé de l'erreur
            /// </summary>
            [Description("En cas d'erreur, libellé de l'erreur")]
            public string errMsg;
            /// <summary>
            /// Vrai si le bon est maintenant réservé, faux autrement
            /// </summary>
            [Description("Vrai si le bon est maintenant réservé, faux autrement")]
            public bool booked;
        }
        public class BookingVoucherResponse
        {
            /// <summary>
            /// Éléments utilisés
            /// </summary>
            [Description("Éléments utilisés")]
            public List<BookingVoucherResponseItem> items;
        }

        /// <summary>
        /// Annuler/Ajouter la réservation d'un bon non utilisé
        /// </summary>
        /// <remarks>Un bon sera limité à la boutique appelante</remarks>
        /// <panel>Intégrateur</panel>
        /// <param name="ctx">Contexte du service</param>
        /// <param name="codes_bons">Code des bons à déclarer comme réservé / libre</param>
        /// <param name="booking">Vrai pour déclarer la réservation, faux pour annuler la réservation</param>
        /// <returns>États des utilisations</returns>
        [PHCAPI(SalesRights)]
        [PHCAPIMethodDoc(@"Déclare l'utilisation d'un bon en attendant le passage en vente de ce dernier", label = "États des utilisations")]
        public static BookingVoucherResponse BookingVouchers(ContexteReplicateur ctx, [PHCAPIParamDoc("Code des bons à déclarer comme réservé / libre")] string[] codes_bons, [PHCAPIParamDoc("Vrai pour déclarer la réservation, faux pour annuler la réservation")] bool booking = true)
        {
            Dictionary<string, BookingVoucherResponseItem> items = new Dictionary<string, BookingVoucherResponseItem>();
            foreach (string p in codes_bons)
            {
                string code = p.Trim();
                if (!items.ContainsKey(code))
                {
                    BookingVoucherResponseItem item = new BookingVoucherResponseItem
                    {
                        code = code,
                        err = 1,
                        errMsg = "bon non trouvé"
                    };
                    items.Add(item.code, item);
                }
            }
            Dictionary<string, string> map = ctx.SqlMap<string, string>(String.Format("SELECT c.code, b.no_bon FROM bon b LEFT JOIN code c ON (c.no_code = b.no_code) WHERE c.code IN ({0})", StringSQL.GenerationINCote(items.Keys)));
            foreach (KeyValuePair<string, string> pair in map)
            {
                BookingVoucherResponseItem item = items[pair.Key.Trim()];
                try
                {
                    MetierBon metierBon = MetierBon.LoadFromBon(ctx, pair.Value);
                    item.booked = metierBon.GetBonReserve() > 0;
                    // A voucher counts as used when n_retour is above 0, except for the exact
                    // value 99, which still allows booking and unbooking.
                    if (metierBon.GetBonNRetour() > 0 && metierBon.GetBonNRetour() != 99)
                    {
                        item.err = 2;
                        item.errMsg = "bon déjà utilisé";
                        continue;
                    }
                    if(booking)
                    {
                        // Booking an already-booked voucher is reported as err 3 and changes
                        // nothing. Unbooking a free voucher is err 4. Neither case is idempotent.
                        if (metierBon.GetBonReserve() > 0)
                        {
                            item.err = 3;
                            item.errMsg = "bon déjà reservé";
                            continue;
                        }
                        metierBon.SetBonReserve(1);
                        metierBon.Sauvegarde(ctx);
                        item.err = 0;
                        item.errMsg = "";
                    }
                    else
                    {
                        if (metierBon.GetBonReserve() == 0)
                        {
                            item.err = 4;
                            item.errMsg = "le bon n'est pas reservé";
                            continue;
                        }
                        metierBon.SetBonReserve(0);
                        metierBon.Sauvegarde(ctx);
                        item.err = 0;
                        item.errMsg = "";
                    }
                    // booked is read again after saving so the response shows the stored state.
                    // Items skipped by continue keep the value read before any change.
                    item.booked = metierBon.GetBonReserve() > 0;
                }
                catch (Exception ex)
                {
                    item.err = 5;
                    item.errMsg = ex.Message;
                }
            }

            return new BookingVoucherResponse
            {
                items = new List<BookingVoucherResponseItem>(items.Values)
            };
        }
        #endregion
        
        #endregion

        #region Service sur la gestion des ventes

        #region EndPoint LorroTec.CreateSale

        /// <summary>
        /// Crée une vente
        /// </summary>
        /// <param name="ctx">Contexte métier</param>
        /// <param name="request">Requête de création de la vente</param>
        /// <returns>Code du ticket de vente créé</returns>
        [PHCAPI(SalesRights)]
        [PHCAPIMethodDoc("Retourne les quantités vendues pour un produit particulier.", label = "Information de ventes")]
        public static CreateSaleResponse CreateSale(ContexteMetier ctx, [PHCAPIParamDoc("Requête de création")] CreateSaleRequest request)
        {
            if(request == null)
            {
                throw new Exception("la requête n'est pas valide");
            }
            if(request.payments == null)
            {
                throw new Exception("aucun paiement n'a été spécifié");
            }
            if (request.products == null || request.products.Count == 0)
            {
                throw new Exception("la requête de création ne contient pas de détail produit");
            }

            long noMagasin = Stock.CheckMagasin(ctx, request.warehouse_code);

            //récupérer le client spécifié
            if(request.customer == null)
            {
                if (request.customer_code == null)
                {
                    request.customer_code = "";
                }
                if (request.customer_mail == null)
                {
                    request.customer_mail = "";
                }
                request.customer = new CustomerMultiId();
                request.customer.mail = request.customer_mail;
                if (request.customer_code.Trim() != "")
                {
                    request.customer.codes = request.customer_code.Split(',');
                }
            }
            MetierClient client = request.customer.GetClient(ctx, CustomerCodePrefix);

            //créer le client s'il n'existe pas
            if (client == null)
            {
                // A customer is created only when there is a mail or at least one external key to
                // find it again later. Otherwise the sale is recorded with no loyalty card.
                if ((request.customer.mail != null && request.customer.mail != "") || (request.customer.codes != null && request.customer.codes.Length != 0))
                {
                    // The mail length is checked against the column size before creating anything,
                    // so an over-long address fails early and leaves no partly created customer.
                    if (request.customer.mail != null && request.customer.mail.Length > ctx.Pool.BaseSchema.TailleTextField("membre", "mail"))
                    {
                        throw new Exception("adresse mail trop longue");
                    }
                    client = MetierClient.CreateClient(ctx);
                    client.SetNoTypeCarte(Convert.ToInt64(ctx.UserParams.LocalComportement.OptionClient.CarteDefaut));
                    client.SetFamilleClientNoMagasin(noMagasin);
                    client.SetMembreChef(true);
                    // Mails are stored trimmed and lower-cased. GetClient looks a customer up with
                    // the mail as given, so callers should send it in the same form.
                    client.SetMembreMail(request.customer.mail == null ? "" : request.customer.mail.Trim().ToLower());
                    client.SetMembreNom("Inconnu");
                    client.SetMembrePrenom("?");
                    client.SetAdressesNoPays(MetierPays.LoadFromName(ctx, "france").GetNoPays());
                    // The customer is saved before its external keys are added, so that the keys
                    // attach to a saved member.
                    client.Sauvegarde(ctx, true);
                    if(request.customer.codes != null)
                    {
                        foreach (string code in request.customer.codes)
                        {
                            client.AjoutCleExterieure(ctx, CustomerCodePrefix, code);
                        }
                    }
                }
            }

            // An unset sales_date deserialises as DateTime's default (year 1). Any year before
            // 2000 is treated as missing and replaced with the current local time.
            if(request.sales_date.Year < 2000)
            {
                request.sales_date = DateTime.Now;
            }

            Vente.Ticket ticket = new Vente.Ticket();
            if(client != null)
            {
                // If the customer has several cards, the last one returned is put on the ticket.
                foreach(MetierCarteClient carte in MetierCarteClient.LoadFromCarteClient(ctx, null, client.GetMembreNoMembre()))
                {
                    ticket.IDCarte = carte.GetCarteClientNoCarte();
                }
            }
            ticket.Notes = request.notes;
            ticket.CodeMagasin = request.warehouse_code;
            ticket.CodeVendeur = request.vendor_code;
            ticket.DateVente = request.sales_date;
            ticket.Caisse = request.pos_code;
            ticket.ArticleTickets = new Vente.ArticleTicket[request.products.Count];
            int iIdx = 0;
            foreach (CreateSaleProductRequest product in request.products)
            {
                // Lines with zero quantity are not added. The array was sized from products.Count,
                // so slots after the last added line remain null.
                if(product.quantity != 0)
                {
                    Vente.ArticleTicket ticketProduit = new Vente.ArticleTicket();
                    ticketProduit.CodeArticle = product.sku;
                    ticketProduit.PVT = product.amount;
                    // The unit price is rebuilt from the discounted line total plus the discount,
                    // divided by the quantity. Example: amount 90, discount 10, quantity 2 gives
                    // (90 + 10) / 2 = 50. Zero quantities are skipped just above, so this never
                    // divides by zero.
                    ticketProduit.PVU = (product.amount + product.discount) / product.quantity;
                    ticketProduit.Qte = product.quantity;
                    ticketProduit.TypeRemise = product.discountType;
                    ticket.ArticleTickets[iIdx++] = ticketProduit;
                }
            }
            ticket.ReglementTickets = new Vente.ReglementTicket[request.payments.Count];
            iIdx = 0;
            foreach(CreateSalePaymentsRequest payment in request.payments)
            {
                Vente.ReglementTicket paymentTicket = new Vente.ReglementTicket();
                // A missing payment code throws out of the whole call. No sales day and no ticket
                // have been created at this point.
                if(payment.code == null || payment.code == "")
                {
                    throw new Exception("le code du mode de règlement n'a pas été spécifié correctement");
                }
                paymentTicket.TypeReglement = payment.code;
                paymentTicket.Montant = payment.amount;
                paymentTicket.TransacId = payment.trans_id;
                paymentTicket.CodeBon = payment.voucher_code;
                ticket.ReglementTickets[iIdx++] = paymentTicket;
            }

            // The sales day is found or created from the sale date, the store and the till. It is
            // saved only when new, so that the debit can refer to it.
            MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(ctx, request.sales_date, noMagasin, request.pos_code);
            if(journee.IsCreation())
            {
                journee.Sauvegarde(ctx, true);
            }

            Vente.Ticket ticketCreated = Vente.CreateDebit(ctx, journee, ticket, true);
            // A null ticket is turned into an exception so the caller never gets a response
            // without a code.
            if(ticketCreated == null)
            {
                throw new Exception("erreur inconnue à la création de la vente (caissier inconnu ?)");
            }
            return new CreateSaleResponse
            {
                code = String.Format("{0}", ticketCreated.IDTicket.Value)
            };
        }

        /// <summary>
        /// Requête de création d'une vente
        /// </summary>
        [Description("Requête de création de vente pour EndPoint LorroTec.CreateSale")]
        public class CreateSaleRequest
        {
            /// <summary>
            /// Code magasin d'où a été vendu le produit
            /// </summary>
            [Description("Code magasin d'où a été vendu le produit")]
            public int warehouse_code;
            /// <summary>
            /// Code caisse (optionnel)
            /// </summary>
            [Description("Code caisse (optionnel)")]
            public Int16 pos_code;
            /// <summary>
            /// Adresse mail du client (optionnel) - Ne plus utiliser au profit du champ customer
            /// </summary>
            [Description("Adresse mail du client (optionnel) - Ne plus utiliser au profit du champ customer")]
            public string customer_mail;
            /// <summary>
            /// Code du client (votre référence / optionnel) - Ne plus utiliser au profit du champ customer
            /// </summary>
            [Description("Code du client (votre référence / optionnel) - Ne plus utiliser au profit du champ customer")]
            public string customer_code;
            /// <summary>
            /// Client concerné par cette vente, vous pouvez laisser vide si vous utilisez customer_mail, ou customer_code
            /// </summary>
            [Description("Client concerné par cette vente, vous pouvez laisser vide si vous utilisez customer_mail, ou customer_code")]
            public CustomerMultiId customer;
            /// <summary>
            /// Libellé de la vente (notes rapides, 50 caractères max)
            /// </summary>
            [Description("Libellé de la vente (notes rapides, 50 caractères max)")]
            public string notes;
            /// <summary>
            /// Date de la vente
            /// </summary>
            /// <example>2021-08-16T17:07:01+02:00</example> 
            [Description("Date de la vente")]
            public DateTime sales_date;
            /// <summary>
            /// Produit vendus
            /// </summary>
            [Description("Articles vendus")]
            public List<CreateSaleProductRequest> products;
            /// <summary>
            /// Paiements
            /// </summary>
            [Description("Règlements")]
            public List<CreateSalePaymentsRequest> payments;
            /// <summary>
            /// Vendeur
            /// </summary>
            [Description("Code caissier (optionnel)")]
            public int vendor_code = 1;
        }

        /// <summary>
        /// Règlement d'une vente à créer
        /// </summary>
        [Description("Requête de création des paiements pour EndPoint LorroTec.CreateSale")]
        public class CreateSalePaymentsRequest
        {
            /// <summary>
            /// Mode de règlement
            /// </summary>
            [Description("Mode de règlement (CC : carte bancaire)")]
            public String code;
            /// <summary>
            /// Montant du mode de règlement
            /// </summary>
            [Description("Montant du mode de règlement")]
            public decimal amount;
            /// <summary>
            /// Identifiant de la transaction
            /// </summary>
            [Description("En cas de transaction de carte bleue, identifiant de la transaction (optionnel)")]
            public String trans_id;
            /// <summary>
            /// Identifiant d'un bon
            /// </summary>
            [Description("En cas d'utilisation d'un bon de remise/cadeau connu, indiquez son code ici (optionnel)")]
            public String voucher_code;
        }

        /// <summary>
        /// Article d'une vente à créer
        /// </summary>
        [Description("Requête de création de vente pour EndPoint LorroTec.CreateSale")]
        public class CreateSaleProductRequest
        {
            /// <summary>
            /// Code de la variante vendue
            /// </summary>
            [Description("Code de la variante vendue")]
            public string sku;
            /// <summary>
            /// Montant remisé par le produit soit (PrixVT-Remise)
            /// </summary>
            [Description("Prix de vente TTC total, remises inclues")]
            public decimal amount;
            /// <summary>
            /// Montant TTC des remises accordées
            /// </summary>
            [Description("Montant TTC des remises accordées")]
            public decimal discount;
            /// <summary>
            /// Type de remise
            /// </summary>
            [Description("Type de remise")]
            public StatutVte discountType;
            /// <summary>
            /// Taux de TVA appliquée sur le produit
            /// </summary>
            [Description("Taux de taxe appliquée à ce produit (optionnel)")]
            public decimal tax_rate;
            /// <summary>
            /// Quantité
            /// </summary>
            [Description("Quantité vendue (optionnel)")]
            public int quantity = 1;
        }

        /// <summary>
        /// Réponse à la création d'une vente
        /// </summary>
        [Description("Réponse EndPoint LorroTec.CreateSale")]
        public class CreateSaleResponse
        {
            /// <summary>
            /// Code unique du ticket de vente créé
            /// </summary>
            [Description("Code unique du ticket de vente créé")]
            public string code;
        }
        
        #endregion
        #region EndPoint LorroTec.GetSales
        /// <summary>
        /// Retourne les ventes triées par ordre de modification
        /// </summary>
        /// <param name="ctx">Contexte métier</param>
        /// <returns>Liste des produits</returns>
        [PHCAPI(SalesRights)]
        [PHCAPIMethodDoc(@"Retourne les ventes et leur détail, triées dans l'ordre de saisies.", label = "Information de ventes")]
        public static SalesInfoResponse GetSales(ContexteMetier ctx, [PHCAPIParamDoc("Liste de clés externes des clients dont il faut obtenir les ventes, séparées par des virgules")] string cles = null, [PHCAPIParamDoc("Si renseigné, obtient les ventes des clients précisés")] CustomerMultiId[] customers = null, [PHCAPIParamDoc("Si renseignée, renvoi les ventes qui ont été saisies après cette date et heure (UTC)")] DateTime? lastDate = null, [PHCAPIParamDoc("Nombre maximum de résultats (50000 maximum)")] int limit = 50000)
        {
            if (limit < 1)
            {
                limit = 1;
            }
            if (limit > 50000)
            {
                limit = 50000;
            }

            // This maps internal store numbers to the public store codes, so each sale row can
            // report a store code without a join.
            Dictionary<long, int> magasinsInfo = ctx.SqlMap<long, int>("SELECT no_magasin, code_magasin FROM magasin");

            StringBuilder query = new StringBuilder();
            List<string> queryWEs = new List<string>();
            query.Append(String.Format(@"SELECT l.no_ligvte, 
                                                c.no_membre,
                                                l.heure, l.n_debit, e.no_magasin, e.caisse,
                                                l.libelle, l.message,
                                                l.pvtttc, l.pvtht, 
                                                m.mail,
                                                (SELECT ARRAY_ACCUM(DISTINCT cle) FROM cachemembre WHERE prefix = '{0}' AND no_membre = c.no_membre) AS cles
                                        FROM ligvte AS l
                                        LEFT JOIN entvte AS e ON (e.no_entvte = l.no_entvte)
                                        LEFT JOIN carte AS c ON (c.no_carte = l.no_carte)
                                        LEFT JOIN membre AS m ON (m.no_membre = c.no_membre)
                                    ", CustomerCodePrefix));

            if (cles != null && cles.Length > 0)
            {
                // Joining on every external key of the member can repeat a sale row. Only keys
                // with this prefix that are in the list survive the WHERE clause.
                query.Append(" LEFT JOIN cachemembre AS cm ON (cm.no_membre = c.no_membre)");
                queryWEs.Add(String.Format("cm.prefix = '{0}'", CustomerCodePrefix));
                queryWEs.Add(String.Format("cm.cle IN ({0})", StringSQL.GenerationINCote(cles.Split(','))));
            }

            if (customers != null && customers.Length != 0)
            {
                // 0 seeds the set so the IN list is never empty. Unknown customers leave just 0,
                // which the code treats as matching no member.
                HashSet<long> customersId = new HashSet<long>() { 0 };
                foreach (CustomerMultiId id in customers)
                {
                    MetierClient customer = id.GetClient(ctx, CustomerCodePrefix);
                    if (customer != null)
                    {
                        customersId.Add(customer.GetMembreNoMembre().Value);
                    }
                }
                queryWEs.Add(String.Format("m.no_membre IN ({0})", String.Join(",", customersId)));
            }
            if(lastDate != null)
            {
                // lastDate is formatted with FormatSQLDateTime, so the time part the caller sends
                // is applied.
                queryWEs.Add(String.Format("l.t_lastmodif > '{0}'", StringSQL.FormatSQLDateTime(lastDate.Value)));
            }

            if(queryWEs.Count > 0)
            {
                query.Append(" WHERE ");
                query.Append(String.Join(" AND ", queryWEs));
            }

            // The limit applies to sale rows. Details and return links are then loaded only for
            // the sales in this page.
            query.Append(String.Format(" ORDER BY l.t_lastmodif LIMIT {0}", limit));

            //obtenir toutes les ventes par ligne entête
            SalesInfoResponse response = new SalesInfoResponse();
            Dictionary<long, SalesInfo> sales = new Dictionary<long, SalesInfo>();
            ctx.SQLReader(query.ToString(),
                (r) =>
                {
                    SalesInfo sale = new SalesInfo();

                    sale.id = r.DataReader.GetInt64("no_ligvte");
                    sale.code = ProcedureFormatage.PCode(ctx.UserParams, null, r.DataReader.GetInt64("n_debit"));
                    sale.date = r.DataReader.GetDateTime("heure");
                    sale.name = r.DataReader.GetString("libelle");
                    sale.notes = r.DataReader.GetString("message");
                    sale.pos = r.DataReader.GetInt32("caisse");
                    sale.store_code = magasinsInfo[r.DataReader.GetInt64("no_magasin")];
                    sale.total_amount = r.DataReader.GetDecimal("pvtttc");
                    // VAT is the gross total minus the net total. Example: 120.00 minus 100.00
                    // gives 20.00.
                    sale.total_vat = r.DataReader.GetDecimal("pvtttc") - r.DataReader.GetDecimal("pvtht");
                    if (r.DataReader.GetString("no_membre") != null)
                    {
                        sale.customer = new CustomerMultiId(r.DataReader.GetInt64("no_membre"), r.DataReader.GetString("mail"), r.DataReader.GetValue("cles") as string[]);
                    }
                    response.sales.Add(sale);
                    // sales is keyed by no_ligvte. A sale returned twice by the key join would
                    // make Add throw a duplicate-key error.
                    sales.Add(sale.id, sale);
                }
            );

            //obtenir les détails du ticket
            if (sales.Count > 0)
            {
                ctx.SQLReader(String.Format(@"SELECT 
                                                    d.no_ligvte, d.no_detvte,
                                                    l.libelle,
                                                    d.statutvte,
                                                    d.pvt, d.pv, d.qt_vte, d.tva, d.taxe1,
                                                    TRIM(COALESCE(
                                                        (SELECT MIN(c.code) FROM code AS c LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) WHERE c.type = 1 AND cc.no_critmod = d.no_critmod AND cc.no_libtaille = a.no_libtaille), 
                                                        (SELECT MIN(c.code) FROM code AS c LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) WHERE c.type = 0 AND cc.no_critmod = d.no_critmod AND cc.no_libtaille = a.no_libtaille), 
                                                        d.code
                                                    )) AS ean
                                                FROM detvte AS d 
                                                LEFT JOIN article AS a ON (a.no_article = d.no_article)
                                                LEFT JOIN libelleproduit AS l ON (l.no_libelleproduit = d.no_libelleproduit)
                                                WHERE d.no_ligvte IN ({0})
                                                ORDER BY d.no_ligvte ASC, code_ligne ASC", String.Join(",", sales.Keys)),
                (r) =>
                {
                    SalesDetailInfo producInfo = new SalesDetailInfo();
                    // The SKU is the lowest type-1 barcode of the size, then the lowest type-0
                    // barcode, then the code stored on the line.
                    producInfo.sku = r.DataReader.GetString("ean");
                    producInfo.product_name = r.DataReader.GetString("libelle");
                    producInfo.unit_price = r.DataReader.GetDecimal("pv");
                    producInfo.qty = r.DataReader.GetInt32("qt_vte");
                    producInfo.amount = r.DataReader.GetDecimal("pvt");
                    producInfo.discount_type = (StatutVte)r.DataReader.GetInt32("statutvte");
                    producInfo.vat_amount = r.DataReader.GetDecimal("tva");
                    // taxe1 holds a multiplier. Example: 1.20 gives a rate of 0.20.
                    producInfo.vat_rate = r.DataReader.GetDecimal("taxe1") - 1;

                    // Details are attached through no_ligvte. The IN filter guarantees the key is
                    // among the loaded sales.
                    sales[r.DataReader.GetInt64("no_ligvte")].details.Add(producInfo);
                }
                );
            }

            //si retour, obtenir la ligne d'origine
            if(sales.Count > 0)
            {
                ctx.SQLReader(String.Format(@"SELECT d.no_ligvte f_no, f.no_ligvte t_no
                                                FROM ligvtelien AS f
                                                LEFT JOIN detvte AS d ON (d.no_detvte = f.no_detvte)
                                                WHERE d.no_ligvte IN ({0})", String.Join(",", sales.Keys)),
                (r)=>
                {
                    // The detail's sale (f_no) is indexed in sales. The IN filter guarantees it is
                    // in the loaded page.
                    sales[r.DataReader.GetInt64("f_no")].retour_de.Add(r.DataReader.GetInt64("t_no"));
                }
                );
            }

            return response;
        }

        /// <summary>
        /// Informations détaillé sur une vente
        /// </summary>
        [Description("Réponse EndPoint LorroTec.GetSales")]
        public class SalesInfoResponse
        {
            /// <summary>
            /// Liste des ventes
            /// </summary>
            [Description("Ventes")]
            public List<SalesInfo> sales = new List<SalesInfo>();
        }
        /// <summary>
        /// Informations sur une vente
        /// </summary>
        [Description("Information sur une vente (débit)")]
        public class SalesInfo
        {
            /// <summary>
            /// ID interne vente
            /// </summary>
            [Description("Numéro interne de la vente (unique)")]
            public long id;
            /// <summary>
            /// Code du débit
            /// </summary>
            [Description("Code du débit (tel qu'affiché dans Polaris, réinitialisé chaque jour, unique au jour, au magasin et à la caisse)")]
            public string code;
            /// <summary>
            /// Date du débit
            /// </summary>
            [Description("Date du débit")]
            public DateTime date;
            /// <summary>
            /// Code magasin où la vente a été réalisée
            /// </summary>
            [Description("Code du magasin où la vente a été réalisée")]
            public int store_code;
            /// <summary>
            /// Code caisse où la vente a été réalisée
            /// </summary>
            [Description("Code de la caisse sur laquelle la vente a été réalisée (unique par magasin)")]
            public int pos;
            /// <summary>
            /// Montant TTC de la vente
            /// </summary>
            [Description("Total TTC de la vente")]
            public decimal total_amount;
            /// <summary>
            /// Montant TVA de la vente
            /// </summary>
            [Description("Total TVA")]
            public decimal total_vat;
            /// <summary>
            /// Libellé de la vente
            /// </summary>
            [Description("Libellé/Nom de la vente (si existant)")]
            public string name;
            /// <summary>
            /// Notes
            /// </summary>
            [Description("Notes")]
            public string notes;
            /// <summary>
            /// Client
            /// </summary>
            [Description("Client associé à la vente (si existant)")]
            public CustomerMultiId customer;
            /// <summary>
            /// Détails vente
            /// </summary>
            [Description("Détail de la vente")]
            public List<SalesDetailInfo> details = new List<SalesDetailInfo>();
            /// <summary>
            /// Ventes de retours
            /// </summary>
            [Description("Quand la vente est un retour, numéros internes des d'origines")]
            public List<long> retour_de = new List<long>();
        }
        /// <summary>
        /// Informations sur un détail d'une vente
        /// </summary>
        [Description("Information sur un détail de vente (débit)")]
        public class SalesDetailInfo
        {
            /// <summary>
            /// SKU
            /// </summary>
            [Description("SKU de l'article (code barres article)")]
            public string sku;
            /// <summary>
            /// Désignation produit
            /// </summary>
            [Description("Désignation du produit")]
            public string product_name;
            /// <summary>
            /// Taux de TVA
            /// </summary>
            [Description("Taux de taxe")]
            public decimal vat_rate;
            /// <summary>
            /// Montant TVA
            /// </summary>
            [Description("Montant des taxes")]
            public decimal vat_amount;
            /// <summary>
            /// Montant TTC
            /// </summary>
            [Description("Prix unitaire TTC normal")]
            public decimal unit_price;
            /// <summary>
            /// Quantité vendue
            /// </summary>
            [Description("Quantité vendue")]
            public int qty;
            /// <summary>
            /// Type de remise
            /// </summary>
            [Description("Type de remise : remise/promo/solde")]
            public StatutVte discount_type;
            /// <summary>
            /// Montant TTC total de la ligne, remises déduites
            /// </summary>
            [Description("Montant TTC total de la ligne, remises déduite")]
            public decimal amount;
        }

        #endregion
        #endregion

        #region Service sur la gestion des transferts

        /// <summary>
        /// Convertit un numéro interne de transfert en code visuel
        /// </summary>
        /// <param name="ctx">Contexte du service</param>
        /// <param name="code">Numéro interne du transfert</param>
        /// <returns>Code de transfert</returns>
        private static string ToPublicCode(ContexteMetier ctx, long code)
        {
            // The ctx argument is not used; the visual code depends only on the internal number.
            // GetTransfer and ConfirmTransfer turn it back into a number with FromPublicCode.
            return ProcedureFormatage.RetourCode(code);
        }
        /// <summary>
        /// Reconvertit un code visuel en Id interne Polaris
        /// </summary>
        /// <param name="code">Code visuel du transfert</param>
        /// <returns>Numéro interne du transfert</returns>
        private static long FromPublicCode(String code)
        {
            // The code must have at least 10 characters. Its last character is dropped without
            // being checked. Of what remains, the last 8 characters are the base number and
            // everything before them is the letter index. If the prefix is empty, Convert.ToInt32
            // throws a FormatException. If the code is shorter than 9 characters, Substring
            // throws.
            code = code.Substring(0, (code.Length - 1));
            long noMvtBase = Convert.ToInt64(code.Substring(code.Length - 8));
            int iLettre = Convert.ToInt32(code.Substring(0, (code.Length - 8)));

            // This reverses the packing of the internal number: the base is shifted left by 14
            // bits and the letter index is added in the low bits. Worked example: "12000000057"
            // loses its last digit to give "1200000005", so the base is 5 and the index is 12. The
            // result is (5 << 14) + 12 = 81932.
            return (noMvtBase << 14) + iLettre;
        }
        /// <summary>
        /// Obtient un libellé de transfert
        /// </summary>
        /// <param name="ctx">Contexte du service</param>
        /// <param name="no_transfer">Numéro interne ou chaine de recherche du transfert</param>
        /// <returns>Libellé</returns>
        private static string GetTransferLabel(ContexteMetier ctx, long no_transfer)
        {
            string label = "";
            ctx.SQLReader(String.Format(@"SELECT m.code_ent, col.libelle AS collection FROM mvtmagasin AS m LEFT JOIN collection AS col ON (col.no_collection = m.no_collection) WHERE m.no_mvtmagasin = {0}", no_transfer), (row) =>
            {
                // If several rows came back, the last one would win. The label is "visual code /
                // collection name", and it stays empty when the transfer number matches no row.
                label = String.Format("{0} / {1}", ProcedureFormatage.PCode(ctx.UserParams, null, row.DataReader.GetUInt64("code_ent")), row.DataReader.GetString("collection"));
            });

            return label;
        }


        #region EndPoint LorroTec.CreateTransfer

        /// <summary>
        /// Créer un transfert interne
        /// </summary>
        /// <param name="ctx">Contexte</param>
        /// <param name="sku">ID des articles séparés par des virgules, à raison d'un id = une pièce à transférer</param>
        /// <param name="departure_warehouse">Code du magasin de départ</param>
        /// <param name="arrival_warehouse">Code du magasin d'arrivée</param>
        /// <param name="type_transfer">Type de transfert</param>
        /// <param name="politiqueDeSaisie">Politique de transfert, laisser système par défaut</param>
        /// <returns>Label du transfert créé</returns>
        [PHCAPI(TransfertRights)]
        [PHCAPIMethodDoc(@"<p>Créer une commande internet de magasin à magasin. Si des articles ne sont pas trouvés, ils sont ignorés.</p>
                            <p>Si des articles ne sont pas en stock, ils sont ignorés. Le stock est calculé de la manière suivante : Qté en stock + Qté en transit (devant être livrée rapidement) - réservations boutique - commandes internes déjà reçues</p>", label = "Information de transfert")]
        public static TransferResponse CreateTransfer(ContexteMetier ctx, [PHCAPIParamDoc("Liste de SKU de variantes (tailles) séparés par une virgule dont il faut transferer le stock. Précisez le SKU deux fois pour opérer un transfert de deux pièces")] string sku, [PHCAPIParamDoc("Code magasin de départ")] int departure_warehouse, [PHCAPIParamDoc("Code magasin d'arrivée")] int arrival_warehouse, [PHCAPIParamDoc("Type de transfert : 'ci' pour une demande, 'tr' pour un transfert direct")] string type_transfer = "ci", [PHCAPIParamDoc("Politique de contrôle du transfert")] MetierMvt.PolitiqueDeSaisie politiqueDeSaisie = MetierMvt.PolitiqueDeSaisie.UneseulTypeMvtAutorise | MetierMvt.PolitiqueDeSaisie.TypeMvtAutoriseSortir)
        {
            // The type is checked before the try block, so an unknown type escapes as an exception
            // instead of a KO response.
            if(type_transfer != "ci" && type_transfer != "tr")
            {
                throw new LException("Type de transfert {0} non reconnu", type_transfer);
            }
            TransferResponse response = new TransferResponse();

            try
            {
                // Every error below is caught at the end and returned as status KO with the
                // message.
                if(departure_warehouse == arrival_warehouse)
                {
                    throw new Exception("les magasins de départ et d'arrivée doivent être différents");
                }
                List<string> items = _GetSKUList(sku);
                if (items.Count == 0)
                {
                    throw new Exception("vous n'avez précisé aucun article à transférer");
                }
                Dictionary<string, Stock.TransfertArticle> articles = new Dictionary<string, Stock.TransfertArticle>();
                Dictionary<string, int> stocks = new Dictionary<string, int>();

                // Stock is summed per barcode for the departure store only, as stock minus
                // reserved quantity. Other stores add 0, so a known barcode with no row in that
                // store still comes back with 0.
                ctx.SQLReader(String.Format(@"SELECT code.code, SUM(CASE WHEN (art.no_magasin = {1}) THEN art.stock - art.qrev ELSE 0 END)
                                                                            FROM critcode as cc 
                                                                                LEFT JOIN code USING(no_code)
                                                                                LEFT JOIN article AS art ON (art.no_critmod = cc.no_critmod AND art.no_libtaille = cc.no_libtaille)
                                                                            WHERE code IN ({0}) AND cc.no_critmod IS NOT NULL
                                                                            GROUP BY code.code", StringSQL.GenerationINCote(items), Stock.CheckMagasin(ctx, departure_warehouse)), (row) =>
                {
                    Stock.TransfertArticle article = new Stock.TransfertArticle();
                    article.Ean = row.DataReader.GetString(0).Trim();
                    article.Qte = 0;
                    articles.Add(article.Ean, article);
                    stocks.Add(article.Ean, row.DataReader.GetInt32(1));
                });

                //valider les articles disponibles pour la demande de transfert
                Dictionary<string, TransferItem> results = new Dictionary<string, TransferItem>();
                // First pass: counts how many times each SKU was requested. Repeating a SKU asks
                // for one more piece.
                foreach (string code in items)
                {
                    TransferItem item;
                    if (results.ContainsKey(code))
                    {
                        item = results[code];
                    }
                    else
                    {
                        item = new TransferItem();
                        item.sku = code;
                        results.Add(code, item);
                        response.items.Add(item);
                    }

                    if (articles.ContainsKey(code))
                    {
                        item.status = "OK";
                        item.message = null;
                        item.wanted_quantity++;
                        articles[code].Qte++;
                    }
                    else
                    {
                        item.status = "KO";
                        item.message = "article introuvable";
                    }
                }
                //valider les articles en fonction du stock
                foreach (string code in items)
                {
                    if (results.ContainsKey(code))
                    {
                        var item = results[code];
                        // A SKU that was not found has no entry in stocks either. Its "KO" status
                        // is therefore overwritten with "KO_stock" here.
                        if (!stocks.ContainsKey(code) || (articles.ContainsKey(code) && stocks[code] < articles[code].Qte))
                        {
                            item.status = "KO_stock";
                            item.message = "stock insuffisant";
                            //retirer l'article qui n'a pas de stock de la demande
                            articles.Remove(code);
                        }
                    }
                }

                // The transfer is refused when no SKU is left after both passes. The per-item
                // statuses are still returned.
                if(articles.Count == 0)
                {
                    throw new Exception("aucun article valide à transférer");
                }
                Stock.TransfertArticle[] argArticles = new Stock.TransfertArticle[articles.Count];
                int iTmpIdx = 0;
                foreach (Stock.TransfertArticle t in articles.Values)
                {
                    argArticles[iTmpIdx++] = t;
                }
                List<MetierMvt> mvts = Stock._PutTransfert(ctx, departure_warehouse, arrival_warehouse, argArticles, type_transfer, politiqueDeSaisie);
                if (mvts.Count > 0)
                {
                    long tmpIdTransfer = 0;
                    // If several movement numbers come back, the last one gives the returned code
                    // and label.
                    foreach (long m in mvts[0].GetMvtMagasinsNoMvtMagasins(type_transfer == "ci" ? MetierMvt.TypeRealMvt.LCVDemande : MetierMvt.TypeRealMvt.LCVTransfert))
                    {
                        tmpIdTransfer = m;
                        response.code = ToPublicCode(ctx, tmpIdTransfer);
                    }
                    response.libelle = GetTransferLabel(ctx, tmpIdTransfer);
                    response.status = "OK";
                }
                else
                {
                    throw new Exception("aucun transfert/demande créé");
                }
            }
            catch(Exception ex)
            {
                response.status = "KO";
                response.message = ex.Message;
            }

            return response;
        }
        public class TransferItem
        {
            /// <summary>
            /// SKU article
            /// </summary>
            [Description("Identifiant de la variante")]
            public string sku;
            /// <summary>
            /// Statut de la demande
            /// </summary>
            [Description(@"Statut de la demande, peut-être : 
                            <ul>
                                <li><strong>OK</strong> : la création du transfert s'est déroulé sans problème</li>
                                <li><strong>KO</strong> : le transfert n'est pas possible : l'article n'existe pas</li>
                                <li><strong>KO_stock</strong> : la transfert n'est pas possible : il n'y a pas suffisament de stock</li>
                            </ul>")]
            public string status;
            /// <summary>
            /// Message d'erreur
            /// </summary>
            [Description("Message texte correspondant au statut ou à sa justification")]
            public string message;
            /// <summary>
            /// Quantité souhaitée
            /// </summary>
            [Description("Quantité souhaitée lors de la demande")]
            public int wanted_quantity;
        }
        [Description("Réponse EndPoint LorroTec.CreateTransfer")]
        public class TransferResponse
        {
            /// <summary>
            /// Référence du transfert
            /// </summary>
            [Description("Code du transfert créé (unique)")]
            public string code;
            /// <summary>
            /// Description de l'état du transfert
            /// </summary>
            [Description(@"Référence du transfert ou de la commande interne telle qu'elle est affichée sous Polaris (code + collection)")]
            public string libelle;
            /// <summary>
            /// Message d'erreur
            /// </summary>
            [Description("Message d'erreur, si le status n'est pas OK")]
            public string message;
            /// <summary>
            /// Statut du transfert
            /// </summary>
            [Description(@"Statut du transfert, peut-être : 
                            <ul>
                                <li><strong>OK</strong> : la demande de transfert a bien été créée, ou confirmée, selon l'appel</li>
                                <li><strong>KO</strong> : la demande n'a pas pu être créée ou confirmée</li>
                            </ul>")]
            public string status = "KO";
            /// <summary>
            /// Description de l'état du transfert
            /// </summary>
            [Description("Description de la demande de transfert")]
            public List<TransferItem> items = new List<TransferItem>();
        }
        #endregion

        #region EndPoint LorroTec.GetTransfer

        /// <summary>
        /// Obtient l'état d'une commande interne magasin à magasin
        /// </summary>
        /// <param name="ctx">Contexte du service</param>
        /// <param name="code_transfer">Code de transfert en provenance de LorroTec</param>
        /// <returns>Objet réponse</returns>
        [PHCAPI(TransfertRights)]
        [PHCAPIMethodDoc(@"Obtient les informations sur une commande interne magasin à magasin précise.", label = "Information de transfert")]
        public static TransferInfo GetTransfer(ContexteMetier ctx, String code_transfer)
        {
            // FromPublicCode is called outside the try block, so a malformed code throws instead
            // of returning status KO.
            long id = FromPublicCode(code_transfer);
            TransferInfo response = new TransferInfo();
            response.code = code_transfer;

            try
            {
                MetierMvt mvt = MetierMvt.LoadFromMetierMvtMagasin(ctx, id.ToString());
                if (mvt.IsCreation())
                {
                    throw new Exception("commande interne ou transfert introuvable");
                }
                // Only internal orders are accepted. A direct transfer code is reported as KO.
                if (mvt.GetMvtEntTypeEntConfiguration() != MetierMvt.TypeRealMvt.LCVDemande)
                {
                    throw new Exception("le code de transfert communiqué ne correspond pas à une commande interne");
                }

                response.libelle = GetTransferLabel(ctx, id);

                int productWanted = 0;
                int productResponded = 0;
                ctx.SQLReader(String.Format(@"SELECT 
                                                (SELECT MIN(code.code) FROM code LEFT JOIN critcode ON (code.no_code = critcode.no_code) WHERE critcode.no_critmod = art.no_critmod AND critcode.no_libtaille = art.no_libtaille AND code.type = 0) AS code,
                                                d.qt_cde,
                                                d.qt_mvt,
                                                d.qt_a
                                            FROM mvtdet AS d
                                                LEFT JOIN article AS art ON (art.no_article = d.no_article)
                                                LEFT JOIN mvtlig AS l ON (l.no_mvtlig = d.no_mvtlig)
                                                LEFT JOIN mvtmagasin AS m ON (m.no_mvtmagasin = l.no_mvtmagasin) 
                                            WHERE
                                                m.no_mvtmagasin = {0}", id), (row) =>
                {
                    productWanted++;
                    TransferInfoItem item = new TransferInfoItem();
                    item.sku = row.DataReader.GetString("code").Trim();
                    item.wanted_quantity = row.DataReader.GetInt32("qt_cde");
                    item.accepted_quantity = row.DataReader.GetInt32("qt_mvt");
                    item.refused_quantity = row.DataReader.GetInt32("qt_a");
                    // A line is accepted when accepted quantity is at least the wanted quantity.
                    // It is "not accepted" when everything was refused, and "partial" when
                    // accepted plus refused equals wanted. Example: wanted 3, accepted 1, refused
                    // 2 gives partial. Anything else is pending.
                    if (item.accepted_quantity >= item.wanted_quantity)
                    {
                        item.status = "accepted";
                        item.message = "transfert accepté";
                        productResponded++;
                    }
                    else if (item.refused_quantity == item.wanted_quantity)
                    {
                        item.status = "not accepted";
                        item.message = "non disponible";
                        productResponded++;
                    }
                    else if (item.accepted_quantity + item.refused_quantity == item.wanted_quantity)
                    {
                        item.status = "partial";
                        item.message = "transfert en partie accepté";
                        productResponded++;
                    }
                    else
                    {
                        item.status = "pending";
                        item.message = "en attente d'acceptation";
                    }
                    response.items.Add(item);
                });

                // The order is finished only when every line has a final status. A transfer with
                // no lines counts as finished.
                if (productWanted == productResponded)
                {
                    response.status = "finished";
                }
                else
                {
                    response.status = "pending";
                }
            }
            catch(Exception ex)
            {
                response.status = "KO";
                response.message = ex.Message;
                return response;
            }
            return response;
        }

        /// <summary>
        /// Réponse obtention d'un transfert
        /// </summary>
        [Description("Réponse EndPoint LorroTec.GetTransfer")]
        public class TransferInfo
        {
            /// <summary>
            /// Référence du transfert
            /// </summary>
            [Description("Code du transfert créé (unique)")]
            public string code;
            /// <summary>
            /// Description de l'état du transfert
            /// </summary>
            [Description(@"Référence du transfert ou de la commande interne telle qu'elle est affichée sous Polaris (code + collection)")]
            public string libelle;
            /// <summary>
            /// Message d'erreur
            /// </summary>
            [Description("Message d'erreur, si le status est KO")]
            public string message;
            /// <summary>
            /// Statut du transfert
            /// </summary>
            [Description(@"Statut du transfert, peut-être : 
                            <ul>
                                <li><strong>KO</strong> : la demande n'a pas pu être créée ou confirmée</li>
                                <li><strong>pending</strong> : la demande n'est toujours pas finie</li>
                                <li><strong>finished</strong> : la demande est terminée et n'évoluera plus</li>
                            </ul>")]
            public string status = "KO";
            /// <summary>
            /// Description de l'état du transfert
            /// </summary>
            [Description("Description de l'état du transfert")]
            public List<TransferInfoItem> items = new List<TransferInfoItem>();
        }
        public class TransferInfoItem
        {
            /// <summary>
            /// SKU article
            /// </summary>
            [Description("Identifiant de la variante")]
            public string sku;
            /// <summary>
            /// Statut du transfert
            /// </summary>
            [Description(@"Statut de la demande, peut-être : 
                            <ul>
                                <li><strong>accepted</strong> : la demande est entièrement acceptée</li>
                                <li><strong>partial</strong> : la demande est partiellement acceptée</li>
                                <li><strong>not accepted</strong> : la demande est entièrement refusée</li>
                                <li><strong>pending</strong> : la demande est en cours, les quantités sont provisoires</li>
                            </ul>")]
            public string status;
            /// <summary>
            /// Message d'erreur
            /// </summary>
            [Description("Message texte correspondant au statut ou à sa justification")]
            public string message;
            /// <summary>
            /// Quantité souhaitée
            /// </summary>
            [Description("Quantité souhaitée lors de la demande")]
            public int wanted_quantity;
            /// <summary>
            /// Quantité réelle
            /// </summary>
            [Description("Quantité actuellement acceptée")]
            public int accepted_quantity;
            /// <summary>
            /// Quantité refusée
            /// </summary>
            [Description("Quantité actuellement refusée")]
            public int refused_quantity;
        }
        #endregion
        #region EndPoint LorroTec.TransferTmpMappage

        /// <summary>
        /// Fournit la correspondance entre les codes LCV et les codes Polaris des transferts
        /// </summary>
        /// <param name="response">Réponse HTTP dans laquelle écrire la liste</param>
        /// <param name="ctx">Contexte du service</param>
        /// <param name="all">Vrai pour inclure les transferts archivés</param>
        [PHCAPI(TransfertRights)]
        [PHCAPIMethodDoc("Fourni une liste d'équivalence code LCV / code Polaris pour les transferts", label = "Liste des codes LCV / Polaris")]
        public static void TransferTmpMappage(EmbeddedHttpServer.Core.HttpResponse response, ContexteMetier ctx, bool all = false)
        {
            // The response is streamed as text with one line per transfer. It is not built in
            // memory.
            using (StreamWriter output = new StreamWriter(response.ConfigureResponseStream("text/plain; charset=utf-8", HttpStatusCode.OK, 10)))
            {
                output.WriteLine("Code LCV,Code Polaris,Code visuel");
                string filter = "";
                if (!all)
                {
                    // maj = 2 marks archived movements. ConfirmTransfer reports those as ALREADY.
                    filter = " AND m.maj <> 2";
                }
                // Only movements with a non-empty tag are listed, newest first.
                ctx.SQLReader("SELECT m.tag, m.no_mvtmagasin, m.code_ent FROM mvtmagasin AS m WHERE m.tag <> '' " + filter + " order by t_datecreate DESC", (r) =>
                {
                    output.Write(r.DataReader.GetString(0));
                    output.Write(",");
                    output.Write(ToPublicCode(ctx, r.DataReader.GetInt64(1)));
                    output.Write(",");
                    output.WriteLine(ProcedureFormatage.PCode(ctx.UserParams, null, r.DataReader.GetInt64(2)));
                });
            }
        }
        #endregion
        #region EndPoint LorroTec.TransferConfirm

        /// <summary>
        /// Réponse confirmation d'un transfert
        /// </summary>
        [Description("Réponse EndPoint LorroTec.ConfirmTransfer")]
        public class TransferConfirmResponse
        {
            /// <summary>
            /// Référence du transfert
            /// </summary>
            [Description("Code du transfert demandé")]
            public string code;
            /// <summary>
            /// Message d'erreur
            /// </summary>
            [Description("Message d'erreur, si le status n'est pas OK")]
            public string message;
            /// <summary>
            /// Statut de la confirmation
            /// </summary>
            [Description(@"Statut du transfert, peut-être : 
                            <ul>
                                <li><strong>OK</strong> : la confirmation du transfert (ou de la commande interne) a bien été effectué</li>
                                <li><strong>KO</strong> : le transfert (ou la commande interne) n'a pas pu être confirmée</li>
                                <li><strong>ALREADY</strong> : le transfert ou la commande interne a déjà été confirmée</li>
                            </ul>")]
            public string status = "KO";
            /// <summary>
            /// Description de l'état du transfert
            /// </summary>
            [Description("Description de la confirmation de transfert / commande interne")]
            public List<TransferConfirmItem> items = new List<TransferConfirmItem>();
        }

        public class TransferConfirmItem
        {
            /// <summary>
            /// SKU article
            /// </summary>
            [Description("Identifiant de la variante")]
            public string sku;
            /// <summary>
            /// Statut de la confirmation de l'article, si toutes les lignes retournent OK, le transfert est confirmé
            /// </summary>
            [Description(@"Statut de la demande, peut-être : 
                            <ul>
                                <li><strong>OK</strong> : la confirmation s'est déroulée sans problème</li>
                                <li><strong>KO</strong> : le confirmation n'est pas possible : l'article n'existe pas ou ne fait pas partie du transfert à confirmer</li>
                            </ul>")]
            public string status;
            /// <summary>
            /// Message d'erreur
            /// </summary>
            [Description("Message texte correspondant au statut ou à sa justification")]
            public string message;
            /// <summary>
            /// Quantité souhaitée par le transfert
            /// </summary>
            [Description("Quantité souhaitée lors de la demande")]
            public int wanted_quantity;
            /// <summary>
            /// Quantité réellement validée pour ce transfert (peut-être 0, peut-être inférieur à la quantité voulue : quantité inférieur à la quantité voulue : il est facile d'enlever un article à la création du mouvement)
            /// </summary>
            [Description("Quantité confirmée")]
            public int confirm_quantity;
        }
        /// <summary>
        /// Confirme la réception des articles du transfert en cours
        /// </summary>
        /// <param name="ctx">Contexte du service</param>
        /// <param name="code_transfer">Code de transfert en provenance de LorroTec</param>
        /// <param name="sku">Texte à scanner ? Précisez autant de fois le code barres qu'il a été reçu un article correspondant (si qté > 1)</param>
        /// <returns>Objet réponse</returns>
        [PHCAPI(TransfertRights)]
        [PHCAPIMethodDoc(@"Confirme les marchandises reçues d'un transfert ou d'une commande interne et annule les reliquats restants", label = "Transfert attendu")]
        public static TransferConfirmResponse ConfirmTransfer(ContexteMetier ctx, [PHCAPIParamDoc("Code du transfert concerné")] String code_transfer, [PHCAPIParamDoc("Liste des codes barres reçus séparés par une virgule. Spécifiez autant de fois le code barres qu'il a été reçu un article correspondant quand la quantité > 1")] String sku)
        {
            // FromPublicCode is called outside the try block, so a malformed code throws instead
            // of returning status KO.
            long id = FromPublicCode(code_transfer);
            TransferConfirmResponse response = new TransferConfirmResponse();
            response.code = code_transfer;

            try
            {
                bool found = false;
                bool finished = false;
                ctx.SQLReader(String.Format(@"SELECT maj FROM mvtmagasin WHERE no_mvtmagasin = {0}", id), (row) =>
                {
                    found = true;
                    // An archived movement (maj = 2) cannot be confirmed again. The call returns
                    // ALREADY without changing anything.
                    if (row.DataReader.GetInt32("maj") == 2)     //transfert archivé
                    {
                        finished = true;
                    }
                });
                if(!found)
                {
                    throw new Exception("commande interne ou transfert introuvable");
                }
                if(finished)
                {
                    response.status = "ALREADY";
                    response.message = "impossible de confirmer un transfert ou une commande interne déjà confirmée";
                    return response;
                }

                Dictionary<string, TransferConfirmItem> items = new Dictionary<string, TransferConfirmItem>();
                //Scinder les codes barres reçus
                List<string> itemsSKU = _GetSKUList(sku);
                if (itemsSKU.Count == 0)
                {
                    throw new Exception("vous n'avez précisé aucun article à confirmer");
                }
                Dictionary<string, MetierMvt.CodeQte> skus = new Dictionary<string, MetierMvt.CodeQte>();

                // Each repeated barcode adds 1 to its received quantity. Example: "A,A,B" gives A
                // = 2 and B = 1.
                foreach (String s in itemsSKU)
                {
                    if(!skus.ContainsKey(s))
                    {
                        MetierMvt.CodeQte cq = new MetierMvt.CodeQte();
                        cq.Code = s;
                        skus.Add(s, cq);
                    }
                    skus[s].Qte += 1;
                }

                //obtenir les lignes à appliquer par défaut comme non validées
                //KO par défaut car si une ligne n'est pas traitée et remonte en réponse, elle ne sera pas confirmée
                foreach (KeyValuePair<String, MetierMvt.CodeQte> to in skus)
                {
                    TransferConfirmItem item = new TransferConfirmItem();
                    item.sku = to.Value.Code;
                    item.status = "KO";
                    item.wanted_quantity = to.Value.Qte;
                    items.Add(item.sku, item);
                }

                //confirmer le transfert
                logger.ULog l = ctx.Logs;
                // All barcodes are applied in one call. Result Item1 tells whether the whole
                // confirmation was accepted, and Item2 lists the barcodes that failed.
                Tuple<bool, List<MetierMvt.MAJCBErreur>> result = MetierMvt.MiseTransfertBarre(ctx, new List<MetierMvt.CodeQte>(skus.Values), id, ref l, DateTime.Now, false, MetierMvt.TypeUniversalMvt.TransfertUniversel, "Confirmation de transfert par web service");
                if (!result.Item1)
                {
                    response.status = "KO";
                    response.message = "La confirmation n'est pas possible pour ce transfert";
                }
                else
                {
                    response.status = "OK";
                }

                Dictionary<string, MetierMvt.MAJCBErreur> erreurs = new Dictionary<string, MetierMvt.MAJCBErreur>();
                if (result.Item2 != null)
                {
                    foreach (MetierMvt.MAJCBErreur erreur in result.Item2)
                    {
                        // Two errors for the same barcode make Add throw. The catch then turns the
                        // whole response into KO with no items.
                        erreurs.Add(erreur.ean, erreur);
                    }
                }

                //status mis à jour en fonction des éléments confirmés
                foreach(var item in items.Values)
                {
                    if(erreurs.ContainsKey(item.sku))
                    {
                        item.status = "KO";
                        item.message = erreurs[item.sku].erreur;
                        if(erreurs[item.sku].refErreur == null)
                        {
                            item.confirm_quantity = 0;
                        }
                        else
                        {
                            // The confirmed quantity is the quantity received minus the quantity
                            // in error. Example: 3 received with 1 in error gives 2.
                            item.confirm_quantity = item.wanted_quantity - erreurs[item.sku].refErreur.Qte;
                        }
                    }
                    else if(result.Item1)
                    {
                        item.status = "OK";
                        item.confirm_quantity = item.wanted_quantity;
                    }
                }

                response.items = new List<TransferConfirmItem>(items.Values);
                return response;
            }
            catch(Exception ex)
            {
                response.status = "KO";
                response.message = ex.Message;
                return response;
            }
        }
        #endregion

        #endregion

        #region Service sur la gestion catalogue

        /// <summary>
        /// Retourne le nom du SKU sql correspondant
        /// </summary>
        /// <param name="aliasModele">Alias vers la table modèle</param>
        /// <param name="aliasCritmod">Alias vers la table critmod</param>
        /// <param name="useCodeRef">Si true utilisera les codes barres génériques, si false utilisera les codes barres ean corporate (déclinaisons)</param>
        /// <returns>Expression pour obtenir le champ</returns>
        protected static string GetProductSKUField(String aliasModele, String aliasCritmod, bool useCodeRef = true)
        {
            if (useCodeRef)
            {
                // The SKU is built by coderefint from the model and variant codes and cast to
                // BIGINT. GetProductSKUFieldFilter must be applied with it so that null codes are
                // excluded.
                return String.Format("(coderefint({0}.coderef, {1}.coderef)::BIGINT)", aliasModele, aliasCritmod);
            }
            else
            {
                // Without the code reference, the SKU is the variant's internal number.
                return String.Format("{0}.no_critmod", aliasCritmod);
            }
        }
        /// <summary>
        /// Retourne le nom du SKU sql correspondant
        /// </summary>
        /// <param name="aliasModele">Alias vers la table modèle</param>
        /// <param name="aliasCritmod">Alias vers la table critmod</param>
        /// <param name="useCodeRef">Si true utilisera les codes barres génériques, si false utilisera les codes barres ean corporate (déclinaisons)</param>
        /// <returns>Expression pour obtenir le champ</returns>
        protected static string GetProductSKUFieldFilter(String aliasModele, String aliasCritmod, bool useCodeRef = true)
        {
            if (useCodeRef)
            {
                return String.Format(" AND {0}.coderef IS NOT NULL AND {1}.coderef IS NOT NULL", aliasModele, aliasCritmod);
            }
            return "";
        }

        #region EndPoint LorroTec.GetProductSalesInfo

        /// <summary>
        /// Retourne l'information agrégées de ventes pour un produit particulier
        /// </summary>
        /// <param name="ctx">Contexte métier</param>
        /// <param name="sku">SKU du produit dont il faut les ventes</param>
        /// <returns>Information de ventes</returns>
        [PHCAPI(SalesRights)]
        [PHCAPIMethodDoc(@"Retourne les quantités vendues pour un produit particulier.", label = "Information de ventes")]
        public static ProductSalesInfoResponse GetProductSalesInfo(ContexteMetier ctx, [PHCAPIParamDoc("SKU du produit dont il faut consulter les informations de vente")] UInt64 sku)
        {
            ProductSalesInfoResponse response = new ProductSalesInfoResponse();

            // Only the first product returned is used, and the caller's SKU is passed as a
            // one-item list.
            foreach(ProductSalesInfo item in GetProductsSalesInfo(ctx, sku.ToString()).products)
            {
                response.product = item;
                return response;
            }
            // An unknown SKU returns null, not an empty response.
            return null;
        }
        /// <summary>
        /// Retourne les informations agrégées de ventes, triées dans l'ordre des dernières modifications
        /// </summary>
        /// <param name="ctx">Contexte métier</param>
        /// <param name="sku">Liste de SKU de produit (numéro identifiant) séparés par des virgules dont il faut obtenir les ventes</param>
        /// <param name="warehouse">Code de l'entrepôt/magasin pour n'obtenir que ses quantités vendues, ou rien si tirage tout magasin</param>
        /// <returns>Liste des produits</returns>
        [PHCAPI(SalesRights)]
        [PHCAPIMethodDoc("Obtient le nombre de ventes par produits", label = "Information de ventes")]
        public static ProductsSalesInfoResponse GetProductsSalesInfo(ContexteMetier ctx, [PHCAPIParamDoc("Liste de SKU de produit (numéro identifiant) séparés par une virgule dont il faut obtenir les ventes")] string sku = null, [PHCAPIParamDoc("Code de l'entrepôt/magasin pour n'obtenir que ses quantités vendues, ou rien si tirage tout magasin")] int? warehouse = null)
        {
            string skuField = GetProductSKUField("mo", "c");
            string skuFilter = GetProductSKUFieldFilter("mo", "c");

            ProductsSalesInfoResponse result = new ProductsSalesInfoResponse();

            StringBuilder query = new StringBuilder();
            List<String> filterWE = _GetSKUList(sku);
            if (filterWE.Count > 0)
            {
                // The SKU values are digit-only after _GetSKUList, so they can be compared
                // unquoted with the BIGINT expression.
                query.AppendFormat(" AND {0} IN ({1})", skuField, String.Join(",", filterWE));
            }
            if (warehouse.HasValue)
            {
                query.AppendFormat(" AND art.no_magasin = {0}", Stock.CheckMagasin(ctx, warehouse.Value));
            }

            ctx.SQLReader(String.Format(@"SELECT 
                                    {1},
                                    COALESCE(
                                        (SELECT MIN(code.code) FROM code LEFT JOIN critcode ON (code.no_code = critcode.no_code) WHERE critcode.no_critmod = art.no_critmod AND critcode.no_libtaille = art.no_libtaille AND code.type = 1),
                                        (SELECT MIN(code.code) FROM code LEFT JOIN critcode ON (code.no_code = critcode.no_code) WHERE critcode.no_critmod = art.no_critmod AND critcode.no_libtaille = art.no_libtaille AND code.type = 0)),
                                    mag.code_magasin,
                                    art.qvt
                                FROM article AS art 
                                LEFT JOIN magasin AS mag ON (mag.no_magasin = art.no_magasin)
                                LEFT JOIN critmod AS c ON (c.no_critmod = art.no_critmod)
                                LEFT JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                                WHERE mag.quarantaine = 0 AND art.quarantaine = 0 AND c.quarantaine = 0 {0}
                                ORDER BY art.no_critmod, art.no_libtaille, art.no_magasin ASC", query, skuField), (stats, row)=>
            {
                SizeSalesInfo size = null;
                ProductSalesInfo product = null;
                // This overload passes the reader itself, so every row is read here. Grouping by
                // product and size relies on the ORDER BY of the query.
                while (row.DataReader.Read())
                {
                    string productSKU = row.DataReader.GetString(0);
                    string sizeSKU = row.DataReader.GetString(1);
                    if(sizeSKU != null)
                    {
                        sizeSKU = sizeSKU.Trim();

                        // A new product or size starts only when the SKU differs from the previous
                        // row. Rows that are not adjacent would produce duplicate entries.
                        if(product == null || product.sku != productSKU)
                        {
                            product = new ProductSalesInfo();
                            product.sku = productSKU;
                            result.products.Add(product);
                        }

                        if(size == null || size.sku != sizeSKU)
                        {
                            size = new SizeSalesInfo();
                            size.sku = sizeSKU;
                            size.warehouses = new List<WarehouseSalesInfo>();
                            product.variants.Add(size);
                        }

                        WarehouseSalesInfo warehouseSales = new WarehouseSalesInfo();
                        warehouseSales.code = row.DataReader.GetString(2);
                        warehouseSales.quantity = row.DataReader.GetInt32(3);
                        // Negative sold quantities are reported as 0.
                        if(warehouseSales.quantity < 0)
                        {
                            warehouseSales.quantity = 0;
                        }
                        size.warehouses.Add(warehouseSales);
                    }
                }
            });

            return result;
        }
        /// <summary>
        /// Informations sur les ventes d'un produit
        /// </summary>
        [Description("Information sur les ventes d'un article")]
        public class ProductSalesInfo
        {
            /// <summary>
            /// Code barres produit
            /// </summary>
            [Description("ID produit (unique)")]
            public string sku;
            /// <summary>
            /// Liste des tailles
            /// </summary>
            [Description("Liste des articles par taille avec leur stock")]
            public List<SizeSalesInfo> variants = new List<SizeSalesInfo>();
        }
        /// <summary>
        /// Information détaillée sur un article
        /// </summary>
        [Description("Information détaillée sur les ventes d'un article")]
        public class SizeSalesInfo
        {
            /// <summary>
            /// Code barres article
            /// </summary>
            [Description("Code barres article (unique)")]
            public string sku;
            /// <summary>
            /// Quantités vendues par entrepôts
            /// </summary>
            [System.ComponentModel.Description("Détail par entrepôt")]
            [DefaultValue(null)]
            public List<WarehouseSalesInfo> warehouses;
        }

        /// <summary>
        /// Information détaillée sur les ventes d'un article dans un magasin
        /// </summary>
        [Description("Information détaillée sur le stock d'un article pour un magasin spécifique")]
        public class WarehouseSalesInfo
        {
            /// <summary>
            /// Quantité
            /// </summary>
            [Description("Quantité vendue")]
            public int quantity;
            /// <summary>
            /// Code entrepot
            /// </summary>
            [Description("Code de l'entrepôt")]
            public string code = "";
        }

        /// <summary>
        /// Réponse EndPoint LorroTec.GetProductSalesInfo
        /// </summary>
        [Description("Réponse EndPoint LorroTec.GetProductSalesInfo")]
        public class ProductSalesInfoResponse
        {
            /// <summary>
            /// Ventes du produit
            /// </summary>
            [Description("Ventes du produit")]
            public ProductSalesInfo product;
        }

        /// <summary>
        /// Réponse EndPoint LorroTec.GetProductsSalesInfo
        /// </summary>
        [Description("Réponse EndPoint LorroTec.GetProductsSalesInfo")]
        public class ProductsSalesInfoResponse
        {
            /// <summary>
            /// Liste des produits
            /// </summary>
            [Description("Ventes par produits")]
            public List<ProductSalesInfo> products = new List<ProductSalesInfo>();
        }
        #endregion

        #region EndPoint LorroTec.GetProductCatalogInfo

        /// <summary>
        /// Retourne le catalogue pour un produit particulier
        /// </summary>
        /// <param name="ctx">Contexte métier</param>
        /// <param name="sku">SKU du produit dont il faut obtenir les qties</param>
        /// <param name="priceStoreCode">Optionnel, code magasin où vérifier les tarifs, si invalide ou non spécifié, vérifie dans tous les magasins</param>
        /// <returns>Liste des produits</returns>
        [PHCAPI(CatalogRights)]
        [PHCAPIMethodDoc("Retourne les informations catalogue pour un produit.", label = "Information catalogue du produit")]
        public static ProductCatalogInfoResponse GetProductCatalogInfo(ContexteMetier ctx, [PHCAPIParamDoc("SKU du produit (numéro identifiant) dont il faut obtenir les informations catalogue")] UInt64 sku, [PHCAPIParamDoc("Pour obtenir un relevé de prix, précisez le code du magasin/entrepot dont vous souhaitez tirer les prix. Si non précisé, le prix le plus bas sera tiré")] string priceStoreCode = null)
        {
            ProductCatalogInfoResponse response = new ProductCatalogInfoResponse();

            foreach (ProductCatalogInfo item in GetProductsCatalogInfo(ctx, sku.ToString()).products)
            {
                response.product = item;
                return response;
            }
            return null;
        }

        /// <summary>
        /// Retourne les informations catalogue trié dans l'ordre des dernières modifications
        /// </summary>
        /// <param name="ctx">Contexte métier</param>
        /// <param name="sku">Liste de SKU de produit (numéro identifiant) séparés par des virgules dont il faut obtenir les résultats</param>
        /// <param name="lastModif">Date de dernière modification (UTC) ou Tag de dernière modification</param>
        /// <param name="lastSKU">Dernier SKU renvoyé dans le cas d'une limite avec date de dernière modification</param>
        /// <param name="limit">Nombre maximum de résultats (50000 maximum)</param>
        /// <returns>Liste des produits</returns>
        [PHCAPI(CatalogRights)]
        [PHCAPIMethodDoc("Retourne les informations catalogues, dans l'ordre des dernières modifications", label = "Informations catalogue")]
        public static ProductsCatalogInfoResponse GetProductsCatalogInfo(ContexteMetier ctx, [PHCAPIParamDoc("Liste de SKU de produit (numéro identifiant) séparés par une virgule")] string sku = null, [PHCAPIParamDoc("Date de dernière modification (UTC) ou Tag de dernière modification")] DateTime? lastModif = null, [PHCAPIParamDoc("Dernier SKU renvoyé dans le cas d'une limite avec date de dernière modification")] string lastSKU = null, [PHCAPIParamDoc("Nombre maximum de résultats (50000 maximum)")] int limit = 50000)
        {
            // Only the upper bound is clamped. A limit of zero or below goes into the SQL
            // unchanged.
            if(limit > 50000)
            {
                limit = 50000;
            }

            string skuField = GetProductSKUField("modele", "critmod");
            string skuFilter = GetProductSKUFieldFilter("modele", "critmod");

            ProductsCatalogInfoResponse result = new ProductsCatalogInfoResponse();

            StringBuilder query = new StringBuilder();
            query.Append(@"SELECT critcode.no_critmod, ");
            query.Append(skuField);
            query.Append(
                @", MAX(GREATEST(critcode.t_lastmodif, critmod.t_lastmodif, modele.t_lastmodif, libtaille.t_lastmodif))
                                FROM critcode
                                LEFT JOIN libtaille ON (libtaille.no_libtaille = critcode.no_libtaille) 
                                LEFT JOIN critmod ON (critmod.no_critmod = critcode.no_critmod)
                                LEFT JOIN modele ON (modele.no_modele = critmod.no_modele)
                                WHERE 
                                    critmod.quarantaine = 0 AND libtaille.quarantaine = 0");
            query.Append(skuFilter);
            List<String> filterWE = _GetSKUList(sku);
            if (filterWE.Count > 0)
            {
                query.AppendFormat(" AND {0} IN ({1})", skuField, String.Join(",", filterWE));
            }
            if (lastModif != null)
            {
                query.Append(" AND (");
                query.AppendFormat("GREATEST(critcode.t_lastmodif, critmod.t_lastmodif, modele.t_lastmodif, libtaille.t_lastmodif) > '{0}'", StringSQL.FormatSQLDateTime(lastModif.Value));
                // lastSKU lets a caller resume inside a group of rows with the same timestamp. It
                // matches the SKU given and the SKUs after it.
                if (lastSKU != null)
                {
                    query.AppendFormat("OR (GREATEST(critcode.t_lastmodif, critmod.t_lastmodif, modele.t_lastmodif, libtaille.t_lastmodif) = '{0}' AND {2} >= '{1}')", StringSQL.FormatSQLDateTime(lastModif.Value), FormatString.SqlEscape(lastSKU), skuField);
                }
                query.Append(")");
            }
            query.Append(" GROUP BY critcode.no_critmod, ");
            query.Append(skuField);
            // Sorting by date and then SKU keeps pages stable when many products share a
            // timestamp.
            query.Append(" ORDER BY MAX(GREATEST(critcode.t_lastmodif, critmod.t_lastmodif, modele.t_lastmodif, libtaille.t_lastmodif)) ASC, ");
            query.Append(skuField);
            query.Append(" ASC");
            query.AppendFormat(" LIMIT {0}", limit);

            Dictionary<string, ProductCatalogInfo> critmods = new Dictionary<string, ProductCatalogInfo>();

            ctx.SQLReader(query.ToString(), (row) =>
            {
                string noCritmod = row.DataReader.GetString(0);
                DateTime lastModifDate = row.DataReader.GetDateTime(2);
                // Only the first row per variant is kept, together with its SKU and its latest
                // change date.
                if (!critmods.ContainsKey(noCritmod))
                {
                    ProductCatalogInfo product = new ProductCatalogInfo();
                    product.sku = row.DataReader.GetString(1);
                    product.lastModif = lastModifDate;
                    critmods.Add(noCritmod, product);
                    result.products.Add(product);
                }
            }
            );
            if(result.products.Count > 0)
            {
                ctx.SQLReader(String.Format(@"SELECT 
                                    c.no_critmod,
                                    code.code AS sku_size,                                    
                                    (SELECT MIN(c2.code) FROM code AS c2 LEFT JOIN critcode AS cc2 ON (cc2.no_code = c2.no_code) WHERE c2.type = 1 AND cc2.no_critmod = cc.no_critmod AND cc2.no_libtaille = cc.no_libtaille) AS alt_sku_size,
                                    lt.libelle AS lt_libelle,
                                    ma.no_marque AS ma_id, ma.nom As ma_nom,
                                    co.no_collection AS co_id, co.libelle As co_libelle,
                                    ra.no_rayon AS ra_id, ra.code_rayon AS ra_code, ra.libelle As ra_libelle,
                                    fa.no_famille AS fa_id, fa.code_rf AS fa_code, fa.libelle As fa_libelle,
                                    rfs.no_sous_famille AS rfs_id, rfs.code_rfs as rfs_code, rfs.libelle As rfs_libelle,
                                    mo.code_modele AS mo_code_modele,
                                    mo.libelle AS mo_libelle,
                                    n1.no_niveau1 AS n1_id, n2.no_niveau2 AS n2_id, n3.no_niveau3 AS n3_id, n4.no_niveau4 AS n4_id,
                                    n1.libelle AS n1_libelle, n2.libelle AS n2_libelle, n3.libelle AS n3_libelle, n4.libelle AS n4_libelle,
                                    mo.zonage as zone_m, c.zonage as zone_c

                                FROM critcode AS cc 
                                LEFT JOIN code ON (code.no_code = cc.no_code)
                                LEFT JOIN libtaille AS lt ON (lt.no_libtaille = cc.no_libtaille) 
                                LEFT JOIN critmod AS c ON (c.no_critmod = cc.no_critmod)
                                LEFT JOIN collection AS co ON (co.no_collection = c.no_collection)
                                LEFT JOIN modele AS mo ON (mo.no_modele = c.no_modele)  
                                LEFT JOIN sous_famille AS rfs ON (rfs.no_sous_famille = mo.no_sous_famille)  
                                LEFT JOIN famille AS fa ON (fa.no_famille = rfs.no_famille)  
                                LEFT JOIN rayon AS ra ON (ra.no_rayon = fa.no_rayon)  
                                LEFT JOIN marque AS ma ON (ma.no_marque = mo.no_marque)  
                                LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = c.no_niveau1)  
                                LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = c.no_niveau2)  
                                LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = c.no_niveau3)  
                                LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = c.no_niveau4)  
                                WHERE 
                                    cc.no_critmod IN ({0}) AND code.type = 0 AND lt.quarantaine = 0 AND c.quarantaine = 0
                                ORDER BY cc.no_critmod, lt.ordre", String.Join(",", critmods.Keys)),
                (stats, row)=>
                {
                    while (row.DataReader.Read())
                    {
                        string noCritmod = row.DataReader.GetString(0);
                        if (critmods.ContainsKey(noCritmod))
                        {
                            ProductCatalogInfo product = critmods[noCritmod];
                            string skuSize = row.DataReader.GetString(1);
                            if (skuSize != null)
                            {
                                // A type-1 barcode replaces the type-0 size barcode when it exists
                                // and is not blank.
                                string altSize = row.DataReader.GetString("alt_sku_size");
                                if(altSize != null && altSize.Trim() != "")
                                {
                                    skuSize = altSize;
                                }
                                skuSize = skuSize.Trim();

                                // The model data is filled from the first matching row only. brand
                                // stands in for "already filled" because it is never null after
                                // that.
                                if (product.brand == null)
                                {
                                    product.RFS = new PolarisItem(row.DataReader.GetString("rfs_code"), row.DataReader.GetString("rfs_libelle"));
                                    product.family = new PolarisItem(row.DataReader.GetString("fa_code"), row.DataReader.GetString("fa_libelle"));
                                    product.shelve = new PolarisItem(row.DataReader.GetString("ra_code"), row.DataReader.GetString("ra_libelle"));
                                    product.brand = new PolarisItem(row.DataReader.GetString("ma_id"), row.DataReader.GetString("ma_nom"));
                                    product.collection = new PolarisItem(row.DataReader.GetString("co_id"), row.DataReader.GetString("co_libelle"));
                                    product.code = row.DataReader.GetString("mo_code_modele").ToUpper();
                                    product.name = row.DataReader.GetString("mo_libelle");
                                    // An attribute id equal to 16384 leaves that attribute null.
                                    product.attr1 = (row.DataReader.GetString("n1_id") == "16384") ? null : new PolarisItem(row.DataReader.GetString("n1_id"), row.DataReader.GetString("n1_libelle"));
                                    product.attr2 = (row.DataReader.GetString("n2_id") == "16384") ? null : new PolarisItem(row.DataReader.GetString("n2_id"), row.DataReader.GetString("n2_libelle"));
                                    product.attr3 = (row.DataReader.GetString("n3_id") == "16384") ? null : new PolarisItem(row.DataReader.GetString("n3_id"), row.DataReader.GetString("n3_libelle"));
                                    product.attr4 = (row.DataReader.GetString("n4_id") == "16384") ? null : new PolarisItem(row.DataReader.GetString("n4_id"), row.DataReader.GetString("n4_libelle"));
                                    // A blank model name falls back to the model code, which is
                                    // upper-cased.
                                    if (product.name.Trim() == "")
                                    {
                                        product.name = product.code;
                                    }
                                    product.complete_name = product.name;
                                    product.zonage_modele = row.DataReader.GetString("zone_m");
                                    product.zonage_declinaison = row.DataReader.GetString("zone_c");
                                    // complete_name appends each non-blank attribute label.
                                    // Example: "Shirt" with n1 "Cotton" and n2 "Blue" gives "Shirt
                                    // - Cotton - Blue".
                                    if (row.DataReader.GetString("n1_libelle").Trim() != "")
                                    {
                                        product.complete_name += " - " + row.DataReader.GetString("n1_libelle").Trim();
                                    }
                                    if (row.DataReader.GetString("n2_libelle").Trim() != "")
                                    {
                                        product.complete_name += " - " + row.DataReader.GetString("n2_libelle").Trim();
                                    }
                                    if (row.DataReader.GetString("n3_libelle").Trim() != "")
                                    {
                                        product.complete_name += " - " + row.DataReader.GetString("n3_libelle").Trim();
                                    }
                                    if (row.DataReader.GetString("n4_libelle").Trim() != "")
                                    {
                                        product.complete_name += " - " + row.DataReader.GetString("n4_libelle").Trim();
                                    }
                                }

                                SizeCatalogInfo size = new SizeCatalogInfo();
                                size.sku = skuSize;
                                size.size = row.DataReader.GetString("lt_libelle");
                                product.variants.Add(size);
                            }
                        }
                    }
                });
            }

            return result;
        }
        /// <summary>
        /// Informations sur un produit produit catalogue
        /// </summary>
        [Description("Information catalogue sur un produit")]
        public class ProductCatalogInfo
        {
            /// <summary>
            /// Code barres identifiant du produit (déclinaison)
            /// </summary>
            [Description("ID produit (unique)")]
            public string sku;
            /// <summary>
            /// Dernière modification
            /// </summary>
            [Description("Date de la dernière modification de catalogue")]
            public DateTime lastModif;
            /// <summary>
            /// Code modèle
            /// </summary>
            [Description("Code modèle Polaris")]
            public string code;
            /// <summary>
            /// Nom du produit
            /// </summary>
            [Description("Nom du produit, ou code si non existant")]
            public string name;
            /// <summary>
            /// Nom du produit + attributs
            /// </summary>
            [Description("Nom de la déclinaison, ou code si non existant")]
            public string complete_name;
            /// <summary>
            /// Code zone modèle
            /// </summary>
            [Description("Code zone du modèle")]
            public string zonage_modele;
            /// <summary>
            /// Code zone déclinaison
            /// </summary>
            [Description("Code zone de la déclinaison")]
            public string zonage_declinaison;
            /// <summary>
            /// Attribut 1
            /// </summary>
            [Description("Attribut de rang 1 (matière)")]
            public PolarisItem attr1;
            /// <summary>
            /// Attribut 2
            /// </summary>
            [Description("Attribut de rang 2 (couleur)")]
            public PolarisItem attr2;
            /// <summary>
            /// Attribut 3
            /// </summary>
            [Description("Attribut de rang 3 (déclinaison de couleur)")]
            public PolarisItem attr3;
            /// <summary>
            /// Attribut 4
            /// </summary>
            [Description("Attribut de rang 4 (autre)")]
            public PolarisItem attr4;
            /// <summary>
            /// Marque
            /// </summary>
            [Description("Marque")]
            public PolarisItem brand;
            /// <summary>
            /// Collection
            /// </summary>
            [Description("Collection")]
            public PolarisItem collection;
            /// <summary>
            /// Sous-famille fiscal
            /// </summary>
            [Description("RFS")]
            public PolarisItem RFS;
            /// <summary>
            /// Famille fiscal
            /// </summary>
            [Description("Famille")]
            public PolarisItem family;
            /// <summary>
            /// Rayon
            /// </summary>
            [Description("Rayon")]
            public PolarisItem shelve;
            /// <summary>
            /// Liste des tailles
            /// </summary>
            [Description("Liste des variantes")]
            public List<SizeCatalogInfo> variants = new List<SizeCatalogInfo>();
        }
        /// <summary>
        /// Information détaillée sur un article
        /// </summary>
        [Description("Information détaillée sur un article")]
        public class SizeCatalogInfo
        {
            /// <summary>
            /// Code barres article
            /// </summary>
            [Description("Code barres article (unique)")]
            public string sku;
            /// <summary>
            /// Libellé de la taille/pointure
            /// </summary>
            [Description("Taille")]
            public string size;
        }

        /// <summary>
        /// Attribut Réponse EndPoint LorroTec.GetProductsCatalogInfo
        /// </summary>
        public class PolarisItem
        {
            /// <summary>
            /// Id de l'élément
            /// </summary>
            [Description("id de l'élément (peut-être alphanumérique)")]
            public string id;
            /// <summary>
            /// Libellé de l'élément
            /// </summary>
            [Description("nom de l'élément")]
            public string name;

            /// <summary>
            /// Constructeur
            /// </summary>
            public PolarisItem()
            {
            }

            /// <summary>
            /// Constructeur
            /// </summary>
            /// <param name="id">Code</param>
            /// <param name="name">Nom</param>
            /// <param name="format">Mettre la première lettre du nom en majuscule</param>
            public PolarisItem(string id, string name, bool format = true)
            {
                // The id is trimmed and a null id becomes "". The name stays null when null, and
                // otherwise gets an upper-case first letter by default.
                this.id = ((id == null) ? "" : id.Trim());
                this.name = name;
                if (format && this.name != null)
                {
                    this.name = FormatString.UcFirst(this.name);
                }
            }
        }
        /// <summary>
        /// Réponse EndPoint LorroTec.GetProductCatalogInfo
        /// </summary>
        [Description("Réponse EndPoint LorroTec.GetProductCatalogInfo")]
        public class ProductCatalogInfoResponse
        {
            /// <summary>
            /// Information sur le produit
            /// </summary>
            [Description("Information sur le produit")]
            public ProductCatalogInfo product;
        }
        /// <summary>
        /// Réponse EndPoint LorroTec.GetProductsCatalogInfo
        /// </summary>
        [Description("Réponse EndPoint LorroTec.GetProductsCatalogInfo")]
        public class ProductsCatalogInfoResponse
        {
            /// <summary>
            /// Liste des produits
            /// </summary>
            [Description("Information catalogue pour chaque produit")]
            public List<ProductCatalogInfo> products = new List<ProductCatalogInfo>();
        }
        #endregion

        #region EndPoint LorroTec.GetStockInfo

        /// <summary>
        /// Informations sur un produit stock catalogue
        /// </summary>
        [Description("Information sur le stock d'un article")]
        public class ProductStockInfo
        {
            /// <summary>
            /// Code barres produit
            /// </summary>
            [Description("ID produit (unique)")]
            public string sku;
            /// <summary>
            /// Dernière modification
            /// </summary>
            [Description("Date du dernier mouvement de stock (UTC)")]
            public DateTime lastModif;
            /// <summary>
            /// Liste des tailles
            /// </summary>
            [Description("Liste des articles par taille avec leur stock")]
            public List<SizeStockInfo> variants = new List<SizeStockInfo>();
        }
        /// <summary>
        /// Information détaillée sur le stock d'un article
        /// </summary>
        [Description("Information détaillée sur le stock d'un article")]
        public class SizeStockInfo
        {
            /// <summary>
            /// Code barres article
            /// </summary>
            [Description("Code barres article (unique)")]
            public string sku;
            /// <summary>
            /// Libellé de la taille/pointure
            /// </summary>
            [Description("Libellé de la taille/pointure")]
            public string size;
            /// <summary>
            /// Quantités en stock par entrepôts
            /// </summary>
            [System.ComponentModel.Description("Détail par entrepôt")]
            [DefaultValue(null)]
            public List<WarehouseStockInfo> warehouses;
            /// <summary>
            /// Prix de vente
            /// </summary>
            [System.ComponentModel.Description("Détail des prix")]
            [DefaultValue(null)]
            public PriceInfo prices;
        }

        /// <summary>
        /// Prix de vente
        /// </summary>
        [Description("Information détaillée sur le stock d'un article pour un magasin spécifique")]
        public class PriceInfo
        {
            /// <summary>
            /// Prix d'achat HT
            /// </summary>
            [Description("Prix d'achat HT")]
            public decimal cost_price;
            /// <summary>
            /// Prix d'affaires
            /// </summary>
            [Description("Prix d'affaires (miniprix)")]
            public Decimal? deal_price;
            /// <summary>
            /// Prix de base solde/promotion TTC
            /// </summary>
            [Description("Meilleur prix promotionnel ou soldes TTC")]
            public decimal? sales_price;
            /// <summary>
            /// Prix de base TTC
            /// </summary>
            [Description("Prix de vente TTC")]
            public decimal base_price;
        }

        /// <summary>
        /// Information détaillée sur le stock d'un article pour un magasin spécifique
        /// </summary>
        [Description("Information détaillée sur le stock d'un article pour un magasin spécifique")]
        public class WarehouseStockInfo
        {
            /// <summary>
            /// Quantité
            /// </summary>
            [Description("Quantité en stock disponible à la vente (Stocks actuels - réservations)")]
            public int quantity;
            /// <summary>
            /// Quantité
            /// </summary>
            [Description("Quantité vendue totale")]
            public int sold_quantity;
            /// <summary>
            /// Code entrepot
            /// </summary>
            [Description("Code de l'entrepôt")]
            public string code = "";
        }

        /// <summary>
        /// Réponse EndPoint LorroTec.GetStockInfo
        /// </summary>
        [Description("Réponse EndPoint LorroTec.GetStockInfo")]
        public class StockInfoResponse
        {
            /// <summary>
            /// Liste des produits
            /// </summary>
            [Description("Stocks du produit")]
            public ProductStockInfo product;
        }

        /// <summary>
        /// Retourne le stock disponible d'un produit particulier
        /// </summary>
        /// <param name="ctx">Contexte métier</param>
        /// <param name="sku">SKU du produit dont il faut obtenir les qties</param>
        /// <param name="priceStoreCode">Optionnel, code magasin où vérifier les tarifs, si invalide ou non spécifié, vérifie dans tous les magasins</param>
        /// <returns>Liste des produits</returns>
        [PHCAPI(StocksRights)]
        [PHCAPIMethodDoc("Retourne le stock pour un produit particulier.", label = "Information de stocks")]
        public static StockInfoResponse GetProductStocksInfo(ContexteMetier ctx, [PHCAPIParamDoc("SKU du produit dont il faut consulter les informations de stock")] UInt64 sku, [PHCAPIParamDoc("Pour obtenir un relevé de prix, précisez le code du magasin/entrepot dont vous souhaitez tirer les prix. Si non précisé, le prix le plus bas sera tiré")] int? priceStoreCode = null)
        {
            StockInfoResponse response = new StockInfoResponse();

            // Stocks and prices are both requested. Only the first product returned is used, and
            // an unknown SKU returns null.
            foreach (ProductStockInfo item in GetProductsStocksInfo(ctx, sku.ToString(), null, priceStoreCode).products)
            {
                response.product = item;
                return response;
            }
            return null;
        }

        /// <summary>
        /// Réponse EndPoint LorroTec.GetStocksInfo
        /// </summary>
        [Description("Réponse EndPoint LorroTec.GetStocksInfo")]
        public class StocksInfoResponse
        {
            /// <summary>
            /// Liste des produits
            /// </summary>
            [Description("Stocks par produits")]
            public List<ProductStockInfo> products = new List<ProductStockInfo>();
        }

        /// <summary>
        /// Retourne le stock disponible trié dans l'ordre des dernières modifications
        /// </summary>
        /// <param name="ctx">Contexte métier</param>
        /// <param name="sku">Liste de SKU de produit (numéro identifiant) séparés par des virgules dont il faut obtenir les qties</param>
        /// <param name="lastModif">Date de dernière modification (UTC)</param>
        /// <param name="priceStoreCode">Filtre les informations sur le prix pour un magasin particulier, si null obtiendra les tarifs de chaque magasin</param>
        /// <param name="getPrices">Obtenir les informations de prix</param>
        /// <param name="getStocks">Obtenir les informations de stocks</param>
        /// <param name="limit">Nombre maximum de résultats (50000 maximum)</param>
        /// <returns>Liste des produits</returns>
        [PHCAPI(StocksRights)]
        [PHCAPIMethodDoc(@"Retourne le stock disponible, trié dans l'ordre des dates de mouvements.<p>Le stock est calculé de la manière suivante : Qté en stock + Qté en transit (devant être livrée rapidement) - réservations boutique - commandes internes déjà reçues</p>", label = "Information de stocks")]
        public static StocksInfoResponse GetProductsStocksInfo(ContexteMetier ctx, [PHCAPIParamDoc("Liste de SKU de produit (numéro identifiant) séparés par une virgule dont il faut obtenir le stock")] string sku = null, [PHCAPIParamDoc("Date de dernière modification (UTC)")] DateTime? lastModif = null, [PHCAPIParamDoc("Pour obtenir un relevé de prix, précisez le code du magasin/entrepot dont vous souhaitez tirer les prix. Si non précisé, le prix le plus bas sera tiré")] int? priceStoreCode = null, [PHCAPIParamDoc("Préciser False pour ne pas tirer les informations de stocks")] bool getStocks = true, [PHCAPIParamDoc("Préciser False pour ne pas tirer les informations de prix")] bool getPrices = true, [PHCAPIParamDoc("Nombre maximum de résultats (50000 maximum)")] int limit = 50000)
        {
            // The limit is clamped to the range 1 to 50000.
            if(limit < 1)
            {
                limit = 1;
            }
            if (limit > 50000)
            {
                limit = 50000;
            }

            string skuField = GetProductSKUField("modele", "critmod");
            string skuFilter = GetProductSKUFieldFilter("modele", "critmod");

            StocksInfoResponse result = new StocksInfoResponse();

            StringBuilder query = new StringBuilder();
            query.Append(@"SELECT article.no_critmod, ");
            query.Append(skuField);
            query.Append(@", MAX(article.t_lastmodif)
                                FROM article
                                LEFT JOIN magasin ON (magasin.no_magasin = article.no_magasin) 
                                LEFT JOIN libtaille ON (libtaille.no_libtaille = article.no_libtaille) 
                                LEFT JOIN critmod ON (critmod.no_critmod = article.no_critmod)
                                LEFT JOIN modele ON (modele.no_modele = critmod.no_modele)
                                WHERE 
                                    magasin.quarantaine = 0 AND article.quarantaine = 0 AND critmod.quarantaine = 0 AND libtaille.quarantaine = 0");
            query.Append(skuFilter);
            List<String> filterWE = _GetSKUList(sku);
            if (filterWE.Count > 0)
            {
                query.AppendFormat(" AND {0} IN ({1})", skuField, String.Join(",", filterWE));
            }
            if (lastModif != null)
            {
                query.Append(" AND (");
                query.AppendFormat("article.t_lastmodif > '{0}'", StringSQL.FormatSQLDateTime(lastModif.Value));
                // With prices requested, a product also counts as changed when a sale price linked
                // to it changed after lastModif, even if its stock did not move.
                if (getPrices)
                {
                    query.AppendFormat(@"OR article.no_critmod IN (SELECT critmod.no_critmod FROM 
                                                    soldeprix LEFT JOIN soldemagasin ON (soldemagasin.no_soldemagasin = soldeprix.no_soldemagasin) LEFT JOIN soldeentete ON (soldeentete.no_soldeentete = soldemagasin.no_soldeentete) 
                                                    LEFT JOIN article ON (article.no_article = soldeprix.no_article) LEFT JOIN magasin ON (magasin.no_magasin = article.no_magasin) LEFT JOIN critmod ON (critmod.no_critmod = article.no_critmod) 
                                                    WHERE magasin.quarantaine = 0 AND article.quarantaine = 0 AND critmod.quarantaine = 0 AND GREATEST(soldeprix.t_lastmodif, soldemagasin.t_lastmodif, soldeentete.t_lastmodif) > '{0}')", 
                        StringSQL.FormatSQLDateTime(lastModif.Value));
                }
                query.Append(")");
            }
            query.Append(" GROUP BY article.no_critmod, ");
            query.Append(skuField);
            // Sorting by the latest stock change and then the internal variant number gives a
            // stable order for paging by lastModif.
            query.Append(" ORDER BY MAX(article.t_lastmodif) ASC, article.no_critmod ASC");
            query.AppendFormat(" LIMIT {0}", limit);
            
            Dictionary<string, ProductStockInfo> critmods = new Dictionary<string, ProductStockInfo>();

            ctx.SQLReader(query.ToString(), (row) =>
            {
                string noCritmod = row.DataReader.GetString(0);
                DateTime lastModifDate = row.DataReader.GetDateTime(2);
                if (!critmods.ContainsKey(noCritmod))
                {
                    ProductStockInfo product = new ProductStockInfo();
                    product.sku = row.DataReader.GetString(1);
                    product.lastModif = lastModifDate;
                    critmods.Add(noCritmod, product);
                    result.products.Add(product);
                }
            }
            );
            if (critmods.Count > 0)
            {
                // Sale prices are computed only while an active internet sale with an empty code
                // exists. Otherwise columns 6 and 7 come back NULL.
                bool getSolde = getPrices ? (ctx.SqlList<String>("SELECT no_soldeentete FROM soldeentete WHERE quarantaine = 0 AND internet = TRUE AND code = '' AND CURRENT_DATE BETWEEN date_debut AND date_fin").Count > 0) : false;
                ctx.SQLReader(String.Format(@"SELECT 
                                    c.no_critmod,                                    
                                    COALESCE(
                                        (SELECT MIN(code.code) FROM code LEFT JOIN critcode ON (code.no_code = critcode.no_code) WHERE critcode.no_critmod = art.no_critmod AND critcode.no_libtaille = art.no_libtaille AND code.type = 1),
                                        (SELECT MIN(code.code) FROM code LEFT JOIN critcode ON (code.no_code = critcode.no_code) WHERE critcode.no_critmod = art.no_critmod AND critcode.no_libtaille = art.no_libtaille AND code.type = 0)),                                    
                                    mag.code_magasin,
                                    art.stock - art.qrev,
                                    art.pva,
                                    art.pamp,                                    
                                    {1},
                                    {2},
                                    lt.libelle,
                                    art.qvt
                                FROM article AS art 
                                LEFT JOIN magasin AS mag ON (mag.no_magasin = art.no_magasin)
                                LEFT JOIN libtaille AS lt ON (lt.no_libtaille = art.no_libtaille)
                                LEFT JOIN critmod AS c ON (c.no_critmod = art.no_critmod)                                
                                WHERE mag.quarantaine = 0 AND lt.quarantaine = 0 AND art.quarantaine = 0 AND c.quarantaine = 0 AND art.no_critmod IN ({0})", String.Join(",", critmods.Keys), getSolde ? "returnsolde(art.no_article, CURRENT_DATE, TRUE, FALSE, TRUE, FALSE, '')" : "NULL", getSolde ? "returnsolde(art.no_article, CURRENT_DATE, FALSE, TRUE, TRUE, FALSE, '')" : "NULL"),
                (stats, row) =>
                {
                    while (row.DataReader.Read())
                    {
                        string sizeSKU = row.DataReader.GetString(1);
                        if (sizeSKU != null)
                        {
                            // The size barcode prefers a type-1 code over a type-0 code. Rows with
                            // neither are skipped.
                            ProductStockInfo product = critmods[row.DataReader.GetString(0)];
                            sizeSKU = sizeSKU.Trim();

                            SizeStockInfo size = null;
                            // Sizes are searched linearly within the product, because the query is
                            // not ordered by size.
                            foreach(SizeStockInfo check in product.variants)
                            {
                                if(check.sku == sizeSKU)
                                {
                                    size = check;
                                    break;
                                }
                            }
                            if (size == null)
                            {
                                size = new SizeStockInfo();
                                size.sku = sizeSKU;
                                // The size label is taken from the first row seen for that
                                // barcode.
                                size.size = row.DataReader.GetString(8).Trim();
                                if (getStocks)
                                {
                                    size.warehouses = new List<WarehouseStockInfo>();
                                }
                                product.variants.Add(size);
                            }

                            if (getStocks)
                            {
                                WarehouseStockInfo warehouse = new WarehouseStockInfo();
                                warehouse.code = row.DataReader.GetString(2);
                                warehouse.quantity = row.DataReader.GetInt32(3);
                                warehouse.sold_quantity = row.DataReader.GetInt32(9);
                                // Negative available stock is reported as 0. sold_quantity is not
                                // clamped.
                                if (warehouse.quantity < 0)
                                {
                                    warehouse.quantity = 0;
                                }
                                size.warehouses.Add(warehouse);
                            }

                            if (getPrices)
                            {
                                // Without priceStoreCode, every store competes and the lowest
                                // positive base price wins. With it, only that store's row is
                                // used.
                                if (!priceStoreCode.HasValue || row.DataReader.GetInt32(2) == priceStoreCode.Value)
                                {
                                    decimal price = row.DataReader.GetDecimal(4);
                                    if (size.prices == null)
                                    {
                                        size.prices = new PriceInfo();
                                    }
                                    // A new price replaces the stored one when none is set yet or
                                    // when it is lower and above 0. Example: stores at 0, 59 and
                                    // 49 give 49. The cost, sale and deal prices are always taken
                                    // from the same row.
                                    if(size.prices.base_price <= 0 || (price > 0 && size.prices.base_price > price))
                                    {
                                        size.prices.base_price = price;
                                        size.prices.cost_price = row.DataReader.GetDecimal(5);
                                        size.prices.sales_price = row.DataReader.GetDecimal(6);
                                        size.prices.deal_price = row.DataReader.GetDecimal(7);

                                        // A zero sale or deal price means there is none, and it is
                                        // reported as null.
                                        if (size.prices.sales_price == 0)
                                        {
                                            size.prices.sales_price = null;
                                        }
                                        if (size.prices.deal_price == 0)
                                        {
                                            size.prices.deal_price = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            }

            return result;
        }

        private static List<string> _GetSKUList(string sku)
        {
            List<string> filterWE = new List<string>();
            // A null or blank input returns an empty list, and callers read that as "no SKU
            // filter".
            if (sku != null && sku.Trim() != "")
            {
                foreach (string _sku in sku.Split(','))
                {
                    // Leading zeros are removed so that "000123" and "123" give the same filter
                    // value. That matters because callers insert these values unquoted into SQL IN
                    // lists.
                    string code = _sku.Trim().TrimStart('0');
                    // Only digit strings are accepted, because the values are spliced straight
                    // into the SQL text. Any other character makes the whole call throw, even if
                    // the other SKUs are valid.
                    if (!code.All(Char.IsDigit))
                    {
                        throw new Exception(String.Format("le SKU «{0}» n'est pas une référence valide pour un produit ou une variante", code));
                    }
                    filterWE.Add(code);
                }
            }
            return filterWE;
        }

        #endregion

        #endregion
    }
}
