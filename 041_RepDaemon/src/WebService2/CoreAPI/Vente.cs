/*
 * Exposes sales as API calls. Callers can read one ticket, record or simulate a new ticket in an
 * open sales day, check whether a day can take sales, sum revenue over a period, list today's open
 * registers and create a register. Both ticket readers first load a MetierJourneeVente, then the
 * MetierDebit inside it, and turn the pair into a Ticket through _Affectation. PutTicket finds an
 * open day and hands over to CreateDebit, which builds the debit line by line and maps the result
 * back through that same _Affectation. When a day is closed, the register number moves up by 100,
 * and GetCA treats registers that share a value modulo 100 as one register.
 */
using LoadResources;
using norteRo;
using piu_Ventes;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http.Headers;
using WebServiceCore.API;

namespace RepDaemon.WebService2.CoreAPI {
    [PHCAPIDoc("L'API Vente permet de gérer les ventes.")]
    public class Vente : IPHCAPI {

        /// <summary>
        /// LectureRights guards every read method, and it is met by either the read right or the
        /// write right. EcritureRights guards PutTicket and NewCaisse. CreateDebit has no attribute
        /// and is reached here through PutTicket.
        /// </summary>
        private const string
            LectureRights = "droit:Ventes_Read OR droit:Ventes_Write",
            EcritureRights = "droit:Ventes_Write";

        #region GET
        /// <summary>
        /// Rechercher un ticket par le code du ticket
        /// </summary>
        /// <param name="ContexteMetier">Contexte metier</param>
        /// <param name="IDTicket">Numéro du ticket</param>
        /// <returns>Ticket ou null</returns>
        [PHCAPIAttribute(LectureRights)]
        [PHCAPIMethodDoc("Rechercher un ticket par le code du ticket", null, "Ticket ou null")]
        public static Ticket GetTicketIDTicket(ContexteMetier ContexteMetier, [PHCAPIParamDoc("Numéro du ticket")] long IDTicket) {

            // The sales day is found from the ticket number alone. A day still in creation state
            // means no stored sale matched, so the method answers null instead of mapping an empty
            // debit.
            MetierJourneeVente jv = MetierJourneeVente.LoadLigVte(ContexteMetier, IDTicket);
            if (jv.IsCreation())
                return null;

            // The debit is loaded from the same day object so that _Affectation can read day-level
            // values (date, store, register) from jv and line-level values from Debit.
            MetierDebit Debit = jv.LoadDebit(ContexteMetier, IDTicket);

            return _Affectation(ContexteMetier, jv, Debit);
        }

        /// <summary>
        /// Rechercher un ticket par le code du ticket
        /// </summary>
        [PHCAPIAttribute(LectureRights)]
        [PHCAPIMethodDoc("Rechercher un ticket par le code du ticket", null, "Ticket ou null")]
        public static Ticket GetTicketNDebit(ContexteMetier ContexteMetier, [PHCAPIParamDoc("Date de vente")] DateTime DateVte, [PHCAPIParamDoc("Code du magasin de la vente")] int CodeMagasin, [PHCAPIParamDoc("Code de la caisse de la vente")] int Caisse, [PHCAPIParamDoc("Numéro de débit (NUR sur les 14 premier bits et le compteur sur les 48 autres bit restant)")] long NDebit) {

            // Unlike GetTicketIDTicket, the day is located by date, store code and register. The
            // debit is then chosen inside it by NDebit.
            MetierJourneeVente jv = MetierJourneeVente.LoadEntVte(ContexteMetier, DateVte, CodeMagasin, Caisse);
            if (jv.IsCreation())
                return null;

            // NDebit is the composite number described on the parameter: NUR in the low 14 bits
            // and the counter in the remaining bits.
            MetierDebit Debit = jv.LoadNDebit(ContexteMetier, NDebit);

            return _Affectation(ContexteMetier, jv, Debit);
        }

        /// <summary>
        /// Affectation des valeurs Debit et MJV vers un ticket PHC
        /// </summary>
        private static Ticket _Affectation(ContexteMetier ContexteMetier, MetierJourneeVente MJV, MetierDebit md) {
            // Builds a detached Ticket snapshot. Header fields come from the day object, and the
            // card, line and payment fields come from the debit.
            Ticket t = new Ticket();
            t.IDTicket = md.GetLigVteNoLigVte();
            t.DateVente = MJV.GetEntVteDateVte();
            // GetCodeMagasin returns a nullable value that is read with .Value, so the day must
            // have a store code when this runs.
            t.CodeMagasin = MJV.GetCodeMagasin().Value;
            t.Caisse = MJV.GetEntVteCaisse();
            t.NDebit = md.GetLigVteNDebit();
            t.CodeVendeur = md.GetCaissier().Code_Vendeur;
            t.Notes = md.GetLigVteLibelle();
            // Only a debit with a client card gets card data. The code is taken from the first
            // entry in the card's code list. Without a card, CodeCarte becomes an empty string and
            // IDCarte becomes null, which matches the "empty or null" rule documented on Ticket.
            if (md.IsCarte()) {
                t.CodeCarte = md.MetierCarteClient.GetCodes()[0].Code;
                t.IDCarte = md.MetierCarteClient.GetCarteNoCarte();
            } else {
                t.CodeCarte = "";
                t.IDCarte = null;
            }

            List<ArticleTicket> TicketsArticles = new List<ArticleTicket>();
            List<ReglementTicket> TicketsReglements = new List<ReglementTicket>();

            // Each sale detail becomes one ArticleTicket. The description comes from
            // FormatDescriptif, not from a stored field. TypeRemise is not read back, so a
            // returned line keeps the default StatutVte value.
            foreach (piu_Ventes.MetierDebit.DetVte dv in md.GetDetVtes()) {
                ArticleTicket a = new ArticleTicket();

                a.CodeArticle = dv.Code;
                a.Description = dv.FormatDescriptif();
                a.Qte = dv.QT_Vte;
                a.PVU = dv.PV;
                a.PVT = dv.PVT;

                TicketsArticles.Add(a);
            }

            // Each payment becomes one ReglementTicket, with Libelle and Monnaies filled from the
            // debit's labels. TransacId is not copied back, so it is null on tickets returned by
            // this method.
            foreach (piu_Ventes.MetierDebit.ModReg mr in md.GetModRegs()) {
                ReglementTicket r = new ReglementTicket();

                r.TypeReglement = mr.Type_Reg;
                r.Libelle = mr.LibelleLongReg;
                r.Montant = mr.Rg;
                r.Monnaies = mr.LibelleDevise;
                r.Devise = mr.ValeurDevise;
                r.DateDeRemise = mr.Date_Dif;

                // Only return-voucher payments carry a voucher code. All other payments get an
                // empty string rather than null.
                if (mr.IsBonRetour) {
                    r.CodeBon = mr.GetMetierRetourBon().GetBonCode();
                } else {
                    r.CodeBon = "";
                }

                TicketsReglements.Add(r);
            }
            // The lists are turned into arrays because the Ticket contract exposes arrays. A debit
            // with no lines or payments therefore gives empty arrays, not null.
            t.ArticleTickets = TicketsArticles.ToArray();
            t.ReglementTickets = TicketsReglements.ToArray();

            return t;
        }

        /// <summary>
        /// Création d'un ticket à partir d'un objet Ticket
        /// </summary>
        /// <returns>le ticket crée avec réponse du programme ou null</returns>
        internal static Ticket CreateDebit(ContexteMetier ContexteMetier, MetierJourneeVente MJV, Ticket Ticket, bool Sauvegarde) {

            // The seller is found from CodeVendeur. If no row matches, NoVendeur stays null and
            // the whole method returns null without creating a debit.
            long? NoVendeur = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_vendeur FROM vendeur WHERE code_vendeur = {0}", Ticket.CodeVendeur));
            if (NoVendeur != null) {
                // Creates the debit in the given day for the seller that was found. Every later
                // step changes this one in-memory debit.
                MetierDebit md = MJV.CreateDebit(ContexteMetier, NoVendeur.Value, false);

                // IDCarte wins over CodeCarte. A code is used only when no ID is given and the
                // code is not null or empty. If neither is set, the debit has no client card.
                if (Ticket.IDCarte != null) {
                    md.AddCarte(ContexteMetier, IDCarte: Ticket.IDCarte);
                } else if (Ticket.CodeCarte != null && Ticket.CodeCarte != "") {
                    md.AddCarte(ContexteMetier, CodeCarte: Ticket.CodeCarte);
                }

                if (Ticket.ArticleTickets != null) {

                    foreach (ArticleTicket a in Ticket.ArticleTickets) {

                        decimal? PVUCalcul = null;

                        // A missing quantity defaults to 1. Because of this, the a.Qte != null
                        // checks below always succeed, and a.Qte.Value in AddDetail cannot be
                        // null.
                        if (a.Qte == null) {
                            a.Qte = 1;
                        }

                        // When PVT is given, the line total is recomputed so that its sign follows
                        // the quantity: absolute PVT times Qte, divided by absolute Qte. For
                        // example, PVT 10 with Qte -2 gives 10 × -2 = -20, and -20 / 2 = -10. PVT
                        // -10 with Qte 3 gives 30 / 3 = 10.
                        if (a.PVT != null && a.Qte != null) {

                            decimal MontantPositifdelaligne = Math.Abs(a.PVT.Value);
                            decimal? MontantdelaligneX = a.Qte;

                            decimal? GlobalPVT = MontantPositifdelaligne * MontantdelaligneX;

                            decimal QteAbsolue = Math.Abs(a.Qte.Value);
                            PVUCalcul = GlobalPVT / QteAbsolue;

                        } else if (a.Qte != null && a.PVU != null) {

                            // With no PVT but a PVU, the line total is Qte × PVU. For example, Qte
                            // 3 and PVU 4.50 give 13.50. Despite its name, PVUCalcul holds a line
                            // total in both branches.
                            decimal? qtetemp = a.Qte;
                            decimal? PVTdecimal = qtetemp * a.PVU;

                            PVUCalcul = PVTdecimal;
                        }


                        // The line is added with the caller's PVU, which may be null. When
                        // PVUCalcul was computed, the total set by AddDetail is then replaced
                        // below.
                        MetierDebit.DetVte dv = md.AddDetail(ContexteMetier, a.CodeArticle, QueVeuxTu.TAction.Changement, a.Qte.Value, a.PVU);

                        // The status is changed only when the caller asked for something other
                        // than Normal. Otherwise the status set by AddDetail stays.
                        if (a.TypeRemise != StatutVte.Normal)
                            dv.Statut = a.TypeRemise;

                        if (PVUCalcul != null) {
                            dv.PVT = PVUCalcul.Value;
                        }
                    }
                }

                if (Ticket.ReglementTickets != null) {
                    foreach (ReglementTicket r in Ticket.ReglementTickets) {
                        // A voucher code takes priority over the type and the amount. The voucher
                        // is handed to AddBonModReg, and the rest of the payment's fields are not
                        // used.
                        if (r.CodeBon != null && r.CodeBon != "") {
                            md.AddBonModReg(ContexteMetier, r.CodeBon);
                        } else if (r.TypeReglement.ToLower() != "rf" && r.TypeReglement.ToLower() != "ru" && r.TypeReglement.ToLower() != "epa" && r.TypeReglement.ToLower() != "era") {
                            MetierDebit.ModReg mr = md.AddModReg(r.TypeReglement, r.Montant);
                            // AddModReg returns null for a type it does not know. That case throws
                            // LException, so the whole ticket is rejected instead of saved with a
                            // payment missing.
                            if (mr == null) {
                                throw new LException("type de règlement {0} inconnu", r.TypeReglement.ToLower());
                            }

                            // The optional currency value, remittance date and external
                            // transaction id are applied only when given, so null leaves the
                            // defaults that AddModReg set.
                            if (r.Devise != null) {
                                mr.SetDevise(r.Devise);
                            }

                            if (r.DateDeRemise != null) {
                                mr.Date_Dif = r.DateDeRemise.Value;
                            }

                            if (r.TransacId != null) {
                                mr.TransacId = r.TransacId;
                            }
                        }
                    }
                }

                // Notes overwrite the debit label only when not empty. The Ticket contract
                // documents a 50-character limit, which this line does not check.
                if (Ticket.Notes != null && Ticket.Notes != "")
                    md.SetLigVteLibelle(Ticket.Notes);

                // Tags the debit with "CoreAPI" as the software that created it, before any save.
                md.SetNomLogiciel("CoreAPI");

                // With Sauvegarde false the debit is built in memory but not saved. The mapped
                // ticket that comes back still shows the result of the business processing, which
                // is the preview that PutTicket's documentation describes.
                if (Sauvegarde)
                    md.Sauvegarde(ContexteMetier, true);

                // The ticket is mapped from the debit built here, so the caller sees the values
                // the business layer worked out, not the ones it sent.
                return _Affectation(ContexteMetier, MJV, md);
            }

            return null;
        }

        /// <summary>
        /// API permettant d'enregistrer une vente dans une journée de vente existante et ouverte
        /// </summary>
        [PHCAPIAttribute(EcritureRights)]
        [PHCAPIMethodDoc("Enregistre en ticket ou applique les promotions, les soldes et le remise automatique a un ticket sans l'enregistrer<br/>\r\n"
          + "Note :<br/>"
          + "La journée de vente doit exister et être ouverte, sinon la fonction retournera null<br/>"
          + "Si le client n'est pas connu le programme l'ignore<br/>\r\n"
          + "Si le client n'est pas connu le programme l'ignore lors d'un PutTicket<br/>\r\n"
          + "Les règlements \"RF\"(remise fidélité), \"RU\"(remise automatique), \"ERA\"(émission arrhes auto) et \"EPA\"(émission acompte auto) sont ignorées par système, car c'est lui qui les fixe.<br/>\r\n"
          + "La valeur et le type de règlement sont ignorés si un code barre est fourni et le règlement est ignoré si le code barre n'est pas connu.<br/>\r\n"
          + "Si IDCarte est != null alors CodeCarte est ignoré", null, "Ticket ou null")]
        public static Ticket PutTicket(
            ContexteMetier ContexteMetier,
            [PHCAPIParamDoc("Données de la vente à modifier en XML ou en JSON<br/>Les valeurs nulles ne provoquent aucune modification")] Ticket Ticket,
            [PHCAPIParamDoc("Sauvegarde la vente, sinon retourne les informatations de ventes après modification par le programme")] bool Sauvegarde = true) {

            while (true) {
                // retourNouvelle: false is passed on this lookup, while GetValideJournee calls
                // LoadEntVte without it.
                MetierJourneeVente jv = MetierJourneeVente.LoadEntVte(ContexteMetier, Ticket.DateVente, Ticket.CodeMagasin, Ticket.Caisse, retourNouvelle: false);
                // An existing open day takes the ticket. An existing closed day sends the search
                // to register + 100 (register 1 closed → try 101 → try 201 …). A day in creation
                // state ends the loop with null. Ticket.Caisse itself is changed, so the caller's
                // object ends up holding the register that was actually used.
                if (!jv.IsCreation() && !jv.IsFinDeJournee) {
                    return CreateDebit(ContexteMetier, jv, Ticket, Sauvegarde);
                }
                else if (!jv.IsCreation() && jv.IsFinDeJournee) {
                    Ticket.Caisse += 100;
                }
                else {
                    return null;
                }
            }
        }
        #endregion

        #region Journee de vente

        /// <summary>
        /// Cette fonction recherche si une journée de vente existe et si elle peut être complétée
        /// </summary>
        /// <param name="ContexteMetier">Context metier</param>
        /// <param name="DateVente">Date de vente</param>
        /// <param name="CodeMagasin">Code du magasin</param>
        /// <param name="Caisse">Code de la caisse</param>
        /// <returns>vrai ou faux</returns>
        [PHCAPIAttribute(LectureRights)]
        [PHCAPIMethodDoc("Cette fonction recherche si une journée de vente existe et si elle peut être complétée", null, "vrai ou faux")]
        public static bool GetValideJournee(ContexteMetier ContexteMetier, [PHCAPIParamDoc("Date de vente")] DateTime DateVente, [PHCAPIParamDoc("Code du magasin")] int CodeMagasin, [PHCAPIParamDoc("Code de la caisse")] int Caisse) {
            // Same walk as PutTicket. It returns true at the first existing day that is not
            // closed, and false as soon as a register number has no existing day. Here the local
            // Caisse copy is what changes.
            while (true) {
                MetierJourneeVente jv = MetierJourneeVente.LoadEntVte(ContexteMetier, DateVente, CodeMagasin, Caisse);
                if (!jv.IsCreation() && !jv.IsFinDeJournee) {
                    return true;
                }
                else if (!jv.IsCreation() && jv.IsFinDeJournee) {
                    Caisse += 100;
                }
                else {
                    return false;
                }
            }
        }
        #endregion

        #region GET

        /// <summary>
        /// Retourne le C.A. TTC des articles sans les soldes, remise et promotion
        /// </summary>
        /// <param name="ContexteMetier">Context metier</param>
        /// <param name="DateVenteDebut">Date de début de la période</param>
        /// <param name="DateVenteFin">Date de fin de la période</param>
        /// <param name="CodeMagasin">Code du magasin</param>
        /// <param name="Caisse">Code de la caisse. -1 pour toutes les caisses<br/>NOTE : la caisse 1 et 101 ne font qu'une</param>
        /// <returns>montant du C.A.</returns>
        [PHCAPIAttribute(LectureRights)]
        [PHCAPIMethodDoc("Retourne le C.A. TTC des articles sans les soldes, remise et promotion", null, "montant du C.A.")]
        public static decimal GetCA(ContexteMetier ContexteMetier, [PHCAPIParamDoc("Date de début de la période")] DateTime DateVenteDebut, [PHCAPIParamDoc("Date de fin de la période")] DateTime DateVenteFin, [PHCAPIParamDoc("Code du magasin")] int CodeMagasin, [PHCAPIParamDoc("Code de la caisse. -1 pour toutes les caisses</br>NOTE : la caisse 1 et 101 ne font qu'une")] int Caisse) {
            // SUM returns NULL when no entvte row matches, so a missing value is turned into 0. An
            // empty period or an unknown store therefore yields 0 rather than an error.
            decimal? CA = (decimal?)0;
            decimal value = 0;
            // With Caisse -1 the register filter is left out and every register counts. Otherwise
            // registers are compared modulo 100: Caisse 101 becomes "caisse % 100 = 1", which also
            // matches registers 1, 201 and so on. Both dates are inclusive bounds on date_vte.
            CA = (decimal?)ContexteMetier.SQLReader(string.Format(@"SELECT SUM(ca_reel) 
                                                                    FROM entvte
                                                                    LEFT JOIN magasin USING(no_magasin) 
                                                                    WHERE date_vte >= '{0}' AND date_vte <= '{1}' AND code_magasin = {2}{3} ", StringSQL.FormatSQLDate(DateVenteDebut), StringSQL.FormatSQLDate(DateVenteFin), CodeMagasin, Caisse != -1 ? string.Format(" AND caisse % 100 = {0}", Caisse % 100) : ""));
            if (!CA.HasValue) {
                CA = value;
            }
            return CA.Value;
        }

        /// <summary>
        /// Retourne la liste des caisses ouvertes du jour sur le poste pour le magasin du service ou le magasin demandé
        /// </summary>
        /// <param name="ContexteMetier">Context metier</param>
        /// <param name="CodeMagasin">Code du magasin</param>
        /// <returns>Tableaux d'interger</returns>
        [PHCAPIAttribute(LectureRights)]
        [PHCAPIMethodDoc("Retourne la liste des caisses ouvertes du jour sur le poste pour le magasin du service ou le magasin demandé", null, "Tableaux d'interger")]
        public static int[] GetCaisseOpen(ContexteMetier ContexteMetier, [PHCAPIParamDoc("Code du magasin")] int? CodeMagasin = null) {
            List<int> ret = new List<int>();

            // The store defaults to the service's own store. A given CodeMagasin replaces it with
            // the store found by code, which can be null if the code is unknown.
            long? IDMagasin = Convert.ToInt64(ContexteMetier.RepNoMagasin);
            if (CodeMagasin != null) {
                IDMagasin = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_magasin FROM magasin WHERE code_magasin = {0}", CodeMagasin));
            }

            // Keeps only today's registers that are not closed, for this store, whose entvte
            // number has this NUR in its low 14 bits (mask 16383). Each distinct register is added
            // in ascending order through the row callback.
            ContexteMetier.SQLReader(string.Format("SELECT distinct caisse FROM entvte WHERE no_entvte & 16383 = {0} and date_vte = '{1}' and cloture = false and no_magasin = {2} ORDER BY caisse", ContexteMetier.NUR, StringSQL.FormatSQLDate(DateTime.Now), IDMagasin), delegate (SQLReaderResult data) {
                ret.Add(data.DataReader.GetInt32(0));
            });

            return ret.ToArray();
        }
        #endregion

        #region Put
        /// <summary>
        /// Créer une caisse à la date du jour dans le magasin par défaut.
        /// Le fond caisse est à zéro
        /// </summary>
        /// <param name="ContexteMetier">Context metier</param>
        /// <param name="CodeMagasin">Code du magasin</param>
        /// <param name="Caisse">Numéro de caisse compris entre 0 et 99</param>
        /// <returns>le numéro de caisse réellement (de type X[Caisse], où X peut prendre une valeur de 0 à 400) créer ou -1 en cas d'erreur</returns>
        [PHCAPIAttribute(EcritureRights)]
        [PHCAPIMethodDoc("Créer une caisse à la date du jour dans le magasin par défaut.\r\nLe fond caisse est à zéro", null, "le numéro de caisse réellement (de type X[Caisse], où X peut prendre une valeur de 0 à 400) créer ou -1 en cas d'erreur")]
        public static int NewCaisse(ContexteMetier ContexteMetier, [PHCAPIParamDoc("Code du magasin")] int? CodeMagasin = null, [PHCAPIParamDoc("Numéro de caisse compris entre 0 et 99")] int Caisse = 0) {
            try {
                // The store is resolved the same way as in GetCaisseOpen. Here an unknown store
                // code is caught explicitly and gives -1.
                long? IDMagasin = Convert.ToInt64(ContexteMetier.RepNoMagasin);
                if (CodeMagasin != null) {
                    IDMagasin = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_magasin FROM magasin WHERE code_magasin = {0}", CodeMagasin));
                }

                if (IDMagasin == null) {
                    return -1;
                }

                // Only the last two digits of the requested register are used (105 → 5). The day
                // is created for today, and the register number actually assigned can differ,
                // which is why it is read back after saving.
                MetierJourneeVente ret = MetierJourneeVente.AutoCreateVente(ContexteMetier, DateTime.Now, IDMagasin.Value, (short)(Caisse % 100), true, false);
                ret.Sauvegarde(ContexteMetier, true);
                // The register number comes from the saved day. Any exception while creating or
                // saving gives -1 instead of propagating.
                return ret.GetEntVteCaisse();
            }
            catch {
                return -1;
            }
        }

        #endregion

        #region Classes

        /// <summary>
        /// Informations sur TICKET
        /// </summary>
        [Description("Informations sur TICKET")]
        public class Ticket {
            /// <summary>
            /// Filled from the debit line number when read. CreateDebit does not read it.
            /// </summary>
            [Description("Numéro du ticket")]
            public long? IDTicket;

            [Description("Code barre du client (vide ou null, si aucun client n'est lié à la vente)")]
            public string CodeCarte;

            /// <summary>
            /// CreateDebit uses this in place of CodeCarte whenever it is not null.
            /// </summary>
            [Description("Numéro de la carte (vide ou null, si aucun client n'est lié à la vente)<br/>Cette valeur prime sur CodeCarte")]
            public long? IDCarte;

            /// <summary>
            /// DateVente, CodeMagasin and Caisse together find the sales day in PutTicket. Caisse
            /// can be raised by 100 there when the day is closed.
            /// </summary>
            [Description("Date de vente (obligatoire création de ticket)")]
            public DateTime DateVente;

            [Description("Code du magasin de la vente (obligatoire création de ticket)")]
            public int CodeMagasin;

            [Description("Code de la caisse (obligatoire création de ticket)")]
            public int Caisse;

            [Description("Numéro de débit (NUR sur les 14 premier bits et le compteur sur les 48 autres bit restant)")]
            public long? NDebit;

            /// <summary>
            /// CreateDebit looks this up in the seller table. A code with no match makes PutTicket
            /// return null.
            /// </summary>
            [Description("Code du caissier(vendeur) de la vente (obligatoire création de ticket)")]
            public int? CodeVendeur;

            [Description("Articles en ventes")]
            public ArticleTicket[] ArticleTickets;

            [Description("Articles en ventes")]
            public ReglementTicket[] ReglementTickets;

            [Description("Notes sur le débit (50 caractères maximum)")]
            public string Notes;
        }

        /// <summary>
        /// Informations sur les articles vendus
        /// </summary>
        [Description("Informations sur les articles vendus")]
        public class ArticleTicket {
            [Description("Code barre de l'article")]
            public string CodeArticle;

            [Description("Description")]
            public string Description;

            /// <summary>
            /// Defaults to 1 when null in CreateDebit. Its sign decides the sign of the recomputed
            /// PVT.
            /// </summary>
            [Description("Qantité vendu (négatif en cas de retour (1 par défaut))")]
            public int? Qte;

            [Description("Prix de vente unitaire TTC de la ligne (toujours positif et égale à la valeur dans base Polaris)<br/>En création, il est utilisé pour calculer le PVT si PVT est NULL et PVU et Qte ne le sont pas")]
            public decimal? PVU;

            /// <summary>
            /// On creation, only its absolute value is used. The stored sign comes from Qte.
            /// </summary>
            [Description("Prix de vente total TTC de la ligne (négatif en cas de retour")]
            public decimal? PVT;

            /// <summary>
            /// Applied to the line only when it differs from StatutVte.Normal.
            /// </summary>
            [Description("Type de remise")]
            public StatutVte TypeRemise;
        }

        /// <summary>
        /// Informations sur les règlements de la vente
        /// </summary>
        [Description("Informations sur les règlements de la vente")]
        public class ReglementTicket {
            /// <summary>
            /// Compared case-insensitively against RF, RU, EPA and ERA, which are skipped. An
            /// unknown type makes creation throw.
            /// </summary>
            [Description("Type de règlement Polaris (ES, CC, CH, RE ...)")]
            public string TypeReglement;

            /// <summary>
            /// Libelle and Monnaies are filled on read and ignored on creation.
            /// </summary>
            [Description("Nom du règlement")]
            public string Libelle;

            /// <summary>
            /// Used on creation only when no CodeBon is given.
            /// </summary>
            [Description("Montant du règlement (dans la monnaies du magasin (Euros par défaut))")]
            public decimal Montant;

            [Description("Monnaies de la devise")]
            public string Monnaies;

            [Description("Valeur dans la devise")]
            public decimal? Devise;

            [Description("Date de remise en banque du règlement")]
            public DateTime? DateDeRemise;

            /// <summary>
            /// On creation, a non-empty code makes the payment a voucher and the type and amount
            /// are ignored. On read it is empty unless the payment is a return voucher.
            /// </summary>
            [Description("Code bon")]
            public string CodeBon;

            /// <summary>
            /// Applied on creation when not null. It is never filled on read.
            /// </summary>
            [Description("Numéro de transation extérieur")]
            public string TransacId;
        }

        #endregion
    }
}
