/*
 * Builds and edits one sale (a ligvte row with its detvte and modreg child rows) for a sales day,
 * then lets the base save it. Create and LoadDebit produce the instance, and both end in Prepare.
 * Prepare caches the payment types, seller, card, vouchers and line labels, keyed by child row,
 * and hooks two save events. The Add methods append child rows and register their labels or
 * vouchers in those caches; GetDetVtes and GetModRegs wrap only the rows not marked for deletion.
 * Before saving, the totals are recomputed from the lines; after saving, vouchers newly taken back
 * get their return counter raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LoadResources;
using norteRo;
using norteRo.Metier.Vente;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using torbeZo;

namespace piu_Ventes
{
    /// <summary>
    /// Saisie d'une vente dans sa journée : its card, its article and other lines, its payments
    /// (vouchers taken back included). Saving a sale marks the vouchers it takes back as returned,
    /// in the same transaction; its day's total (entvte.ca_reel) follows its lines by the base's
    /// trigger idetvte.
    /// </summary>
    public partial class MetierDebit
    {
        /// <summary>
        /// Ligne article (or other line) de la vente
        /// </summary>
        public class DetVte
        {
            /// <summary>
            /// Reads and writes go straight to this detvte row, so a wrapper's setters change the
            /// sale itself.
            /// </summary>
            internal readonly TClassTable Ligne;
            /// <summary>
            /// Filled from the sale's label cache; null when no label was looked up, as for a
            /// loaded line without article.
            /// </summary>
            internal string Descriptif;

            internal DetVte(TClassTable Ligne)
            {
                this.Ligne = Ligne;
            }

            public string Code
            {
                get { return ((string)Ligne["code"] ?? "").Trim(); }
            }

            public int QT_Vte
            {
                // A missing value reads as 0; Convert.ToInt32 accepts whatever numeric type the
                // row holds.
                get { return Convert.ToInt32(Ligne["qt_vte"] ?? 0); }
                set { Ligne["qt_vte"] = value; }
            }

            public decimal PV
            {
                get { return (decimal?)Ligne["pv"] ?? 0; }
                set { Ligne["pv"] = value; }
            }

            public decimal PVT
            {
                get { return (decimal?)Ligne["pvt"] ?? 0; }
                set { Ligne["pvt"] = value; }
            }

            public StatutVte Statut
            {
                get { return (StatutVte)Convert.ToInt32(Ligne["statutvte"] ?? 0); }
                set { Ligne["statutvte"] = (int)value; }
            }

            /// <summary>
            /// Coefficient de taxe (1 + taux)
            /// </summary>
            public decimal Taxe1
            {
                // Defaults to 1, so a line without a coefficient keeps its ex-tax price equal to
                // its price.
                get { return (decimal?)Ligne["taxe1_1"] ?? 1; }
                set { Ligne["taxe1_1"] = value; }
            }

            /// <summary>
            /// Désignation de la ligne : the model and size of its article, else its label or code.
            /// </summary>
            public string FormatDescriptif()
            {
                return string.IsNullOrEmpty(Descriptif) ? Code : Descriptif;
            }
        }

        /// <summary>
        /// Règlement de la vente
        /// </summary>
        public class ModReg
        {
            internal readonly TClassTable Ligne;
            /// <summary>
            /// Null when the row's no_reglement is missing or is not among the types loaded by
            /// Prepare; the labels below then read as empty.
            /// </summary>
            internal readonly Reglement Reglement;
            /// <summary>
            /// Voucher taken back by this payment, set by NewModReg from the sale's cache or by
            /// AddBonModReg.
            /// </summary>
            internal MetierBon Bon;
            /// <summary>
            /// True until CancelEvRg is called; it switches on the cap in the Rg setter.
            /// </summary>
            private bool _EvRg = true;

            internal ModReg(TClassTable Ligne, Reglement Reglement)
            {
                this.Ligne = Ligne;
                this.Reglement = Reglement;
            }

            public string Type_Reg
            {
                get { return Reglement?.TypeReg ?? ""; }
            }

            public string LibelleLongReg
            {
                get { return Reglement?.Libelle ?? ""; }
            }

            public string LibelleDevise
            {
                get { return Reglement?.Monnaie ?? ""; }
            }

            /// <summary>
            /// Montant du règlement ; for a voucher taken back, no more than the voucher is worth
            /// unless CancelEvRg was called.
            /// </summary>
            public decimal Rg
            {
                get { return (decimal?)Ligne["rg"] ?? 0; }
                set
                {
                    // The cap only applies with a voucher worth more than 0. Example: for a
                    // voucher worth 30, setting 30 passes and setting 40 throws; a voucher worth 0
                    // caps nothing.
                    if (_EvRg && Bon != null && Bon.GetBonMontant() > 0 && value > Bon.GetBonMontant())
                        throw new LException("Le règlement ({0}) dépasse le montant du bon {1}", value, Bon.GetBonCode());
                    Ligne["rg"] = value;
                }
            }

            /// <summary>
            /// Montant dans la monnaie du règlement ; null when not given.
            /// </summary>
            public decimal? ValeurDevise
            {
                get { return (decimal?)Ligne["devise"]; }
            }

            public DateTime? Date_Dif
            {
                get { return (DateTime?)Ligne["date_dif"]; }
                // Only the date part is stored; any time of day is dropped.
                set { Ligne["date_dif"] = value?.Date; }
            }

            public string TransacId
            {
                get { return (string)Ligne["transacid"]; }
                set { Ligne["transacid"] = value; }
            }

            public bool IsBonRetour
            {
                // True for a row loaded with a voucher number, and also for one added by
                // AddBonModReg before save.
                get { return Ligne["no_bon"] != null || Bon != null; }
            }

            public MetierBon GetMetierRetourBon()
            {
                return Bon;
            }

            public void SetDevise(decimal? ValeurDevise)
            {
                Ligne["devise"] = ValeurDevise;
            }

            public void SetDevise(decimal ValeurDevise, decimal Rg)
            {
                // The currency value is written first, then the amount goes through the Rg setter
                // and its voucher cap.
                SetDevise(ValeurDevise);
                this.Rg = Rg;
            }

            /// <summary>
            /// Le montant peut dépasser celui du bon repris.
            /// </summary>
            public void CancelEvRg()
            {
                // Only this wrapper changes: a new wrapper from GetModRegs starts with the cap on
                // again.
                _EvRg = false;
            }
        }

        /// <summary>
        /// Règlement possible (a row of reglement)
        /// </summary>
        internal class Reglement
        {
            public long No;
            public string TypeReg;
            public string Libelle;
            public string Monnaie;
        }

        /// <summary>
        /// Vendeur (caissier) de la vente
        /// </summary>
        public class Caissier
        {
            public long No_Vendeur;
            public int Code_Vendeur;
            /// <summary>
            /// Keeps the empty name when Prepare finds no vendeur row.
            /// </summary>
            public string Nom = "";
        }

        /// <summary>
        /// Bon valable d'un client
        /// </summary>
        public class OBon
        {
            public string Code;
            public decimal Montant;
            /// <summary>
            /// Read as 0 when the voucher has no percentage (COALESCE in the query).
            /// </summary>
            public decimal P100;
            /// <summary>
            /// Falls back to the requested date when the voucher has no emission date.
            /// </summary>
            public DateTime Date_Emis;
            public DateTime? Date_Validite;
            public TType_Bon TypeBon;
            /// <summary>
            /// Always 0 for vouchers listed here, since the query keeps only n_retour = 0.
            /// </summary>
            public int NbRetour;
        }

        /// <summary>
        /// Bons valables de clients
        /// </summary>
        public class ListeBons : List<OBon>
        {
            /// <summary>
            /// Les bons de ces membres valables à la date dans cette monnaie: not taken back, not
            /// in quarantine, emitted by then and not expired.
            /// </summary>
            public static ListeBons LoadFromMembre(ContexteMetier Contexte, IEnumerable<long> NoMembres, DateTime Date, long NoMonnaies)
            {
                var bons = new ListeBons();
                // A null or empty member list returns an empty list without querying.
                var membres = NoMembres?.ToList() ?? new List<long>();
                if (membres.Count == 0)
                    return bons;
                // The member numbers are longs pasted into IN (...); for example, 12 and 40 give
                // IN (12,40). The doubled braces survive string.Format as {0} and {1}, which
                // SqlForEach fills with the date and the currency number passed after the
                // callback.
                Contexte.SqlForEach(string.Format(@"SELECT c.code, b.montant, COALESCE(b.pourcentage, 0), b.date_emis, b.date_validite, b.type_bon, b.n_retour
                    FROM bon AS b LEFT JOIN code AS c ON (c.no_code = b.no_code)
                    WHERE b.no_membre IN ({0}) AND b.n_retour = 0 AND b.quarantaine = 0 AND b.no_monnaies = {{1}}
                        AND (b.date_emis IS NULL OR b.date_emis <= {{0}}) AND (b.date_validite IS NULL OR b.date_validite >= {{0}})
                    ORDER BY b.date_emis, b.no_bon", string.Join(",", membres)), row =>
                {
                    bons.Add(new OBon
                    {
                        Code = row.IsDBNull(0) ? "" : row.GetString(0).Trim(),
                        Montant = row.GetDecimal(1),
                        P100 = row.GetDecimal(2),
                        Date_Emis = row.IsDBNull(3) ? Date.Date : row.GetDateTime(3),
                        Date_Validite = row.IsDBNull(4) ? (DateTime?)null : row.GetDateTime(4),
                        TypeBon = (TType_Bon)Convert.ToInt32(row.GetValue(5)),
                        NbRetour = Convert.ToInt32(row.GetValue(6)),
                    });
                }, Date.Date, NoMonnaies);
                return bons;
            }
        }

        /// <summary>
        /// Store of the sale's day, used to find articles and valid cards; it stays 0 when
        /// LoadDebit finds no day.
        /// </summary>
        private long _NoMagasin;
        private long _NoEntVte;
        /// <summary>
        /// Payment types by no_reglement, filled by Prepare; AddModReg and NewModReg only see the
        /// types present here.
        /// </summary>
        private Dictionary<long, Reglement> _Reglements;
        private Caissier _Caissier;
        /// <summary>
        /// Line labels keyed by their detvte row object; Prepare fills them for loaded lines and
        /// AddDetail for new ones.
        /// </summary>
        private readonly Dictionary<TClassTable, string> _Descriptifs = new Dictionary<TClassTable, string>();
        /// <summary>
        /// Vouchers taken back, keyed by their modreg row; the after-save hook reads this to mark
        /// newly used vouchers as returned.
        /// </summary>
        private readonly Dictionary<TClassTable, MetierBon> _Bons = new Dictionary<TClassTable, MetierBon>();

        /// <summary>
        /// Carte du client de la vente ; null without one.
        /// </summary>
        public MetierCarteClient MetierCarteClient { get; private set; }

        #region Création et chargement

        /// <summary>
        /// Nouvelle vente d'une journée enregistrée
        /// </summary>
        internal static MetierDebit Create(ContexteMetier Contexte, MetierJourneeVente Journee, long NoVendeur, long NDebit, bool ModeEcole, bool VenteInternet)
        {
            // Prepare comes last, after no_vendeur is set, because it looks the seller up from
            // that column.
            var debit = new MetierDebit(null, true, true);
            debit._NoEntVte = Journee.GetEntVteNoEntVte();
            debit._NoMagasin = Journee.GetEntVteNoMagasin();
            debit._LigVte["no_entvte"] = debit._NoEntVte;
            debit._LigVte["no_vendeur"] = NoVendeur;
            debit._LigVte["n_debit"] = NDebit;
            debit._LigVte["heure"] = DateTime.Now;
            debit._LigVte["modeecole"] = ModeEcole;
            debit._LigVte["typeventeinternet"] = VenteInternet ? 1 : 0;
            debit._LigVte["libelle"] = "";
            debit._LigVte["tag"] = "";
            debit.Prepare(Contexte);
            return debit;
        }

        internal static MetierDebit LoadDebit(ContexteMetier Contexte, long No_LigVte, MetierJourneeVente Journee)
        {
            var debit = new MetierDebit(null, true, true);
            debit.Load(Contexte, No_LigVte);
            debit._NoEntVte = Journee?.GetEntVteNoEntVte() ?? 0;
            debit._NoMagasin = Journee?.GetEntVteNoMagasin() ?? 0;
            // Without a day, the store and day number are read through the sale's own entvte; they
            // stay 0 if the sale is not found.
            if (Journee == null)
                Contexte.SqlForEach("SELECT e.no_entvte, e.no_magasin FROM ligvte AS l JOIN entvte AS e ON (e.no_entvte = l.no_entvte) WHERE l.no_ligvte = {0}", row =>
                {
                    debit._NoEntVte = row.GetInt64(0);
                    debit._NoMagasin = row.GetInt64(1);
                }, No_LigVte);
            // Prepare reads the loaded modreg and detvte rows, so it must run after Load.
            debit.Prepare(Contexte);
            return debit;
        }

        /// <summary>
        /// Les ventes de cette référence extérieure (ligvte.tag)
        /// </summary>
        public static List<MetierDebit> LoadTag(ContexteMetier Contexte, string Tag, bool DetVtes, bool ModRegs)
        {
            var debits = new List<MetierDebit>();
            // Each sale is loaded on its own, in no_ligvte order, with its store read from its
            // day.
            foreach (long no in Contexte.SqlList<long>("SELECT no_ligvte FROM ligvte WHERE tag = {0} ORDER BY no_ligvte", Tag))
                debits.Add(LoadDebit(Contexte, no, null));
            return debits;
        }

        /// <summary>
        /// Reads what the sale shows besides its rows (payments, seller, card, voucher and line
        /// labels) and hooks its save.
        /// </summary>
        private void Prepare(ContexteMetier Contexte)
        {
            _Reglements = new Dictionary<long, Reglement>();
            // Quarantined payment types are kept when this sale already uses them, so old payments
            // keep their labels; a new sale has no number yet and binds 0.
            Contexte.SqlForEach("SELECT r.no_reglement, r.type_reg, r.libelle, COALESCE(m.nom, '') FROM reglement AS r LEFT JOIN monnaies AS m ON (m.no_monnaies = r.no_monnaies) WHERE r.quarantaine = 0 OR r.no_reglement IN (SELECT no_reglement FROM modreg WHERE no_ligvte = {0})", row =>
                _Reglements[row.GetInt64(0)] = new Reglement { No = row.GetInt64(0), TypeReg = row.GetString(1).Trim(), Libelle = row.GetString(2), Monnaie = row.GetString(3) }, GetLigVteNoLigVte() ?? 0);
            long noVendeur = (long?)_LigVte["no_vendeur"] ?? 0;
            Contexte.SqlForEach("SELECT no_vendeur, code_vendeur, nom FROM vendeur WHERE no_vendeur = {0}", row =>
                _Caissier = new Caissier { No_Vendeur = row.GetInt64(0), Code_Vendeur = Convert.ToInt32(row.GetValue(1)), Nom = row.GetString(2) }, noVendeur);
            // An unknown seller still gets an entry holding its number and an empty name, so
            // GetCaissier does not return null after Prepare.
            if (_Caissier == null)
                _Caissier = new Caissier { No_Vendeur = noVendeur };
            if (_LigVte["no_carte"] != null)
                MetierCarteClient = MetierCarteClient.LoadFromCarteClient(Contexte, (long)_LigVte["no_carte"]);
            // Vouchers of loaded payments are cached so their Rg stays capped; these rows are not
            // creations, so the save hook does not count them again.
            foreach (TClassTable reglement in _LigVte.GetTables("modreg"))
            {
                if (reglement["no_bon"] != null)
                    _Bons[reglement] = MetierBon.LoadFromBon(Contexte, (long)reglement["no_bon"]);
            }
            foreach (TClassTable ligne in _LigVte.GetTables("detvte"))
            {
                // Lines without article, such as classification lines, get no label here and show
                // their code.
                if (ligne["no_article"] != null)
                    _Descriptifs[ligne] = Descriptif(Contexte, "a.no_article = {0}", ligne["no_article"]);
            }

            EvAvantSauvegarde += (sender, e) =>
            {
                // Only lines not marked for deletion are summed. Example: a line with PVT 120 and
                // Taxe1 1.2 adds 120 to pvtttc and 100 to pvtht; a Taxe1 of 0 adds PVT unchanged
                // instead of dividing by zero.
                decimal total = GetDetVtes().Sum(d => d.PVT);
                _LigVte["pvtttc"] = total;
                _LigVte["pvtht"] = GetDetVtes().Sum(d => d.Taxe1 != 0 ? Math.Round(d.PVT / d.Taxe1, 4) : d.PVT);
            };
            EvApresSauvegardeAvantCommit += (sender, e) =>
            {
                var instructions = new Instructions();
                foreach (var bon in _Bons)
                {
                    // Only payment rows created in this session and not being deleted count, so
                    // saving a reloaded sale again does not raise n_retour twice. The update adds
                    // 1 to n_retour and stamps today's date_retour on the voucher's no_bon.
                    if (bon.Key.IsCreation && !bon.Key.A_Supprimer)
                        instructions.Add(new InstructionUpdate("bon", new Field[] { new UField("n_retour", 1, "+"), new Field("date_retour", DateTime.Today) }, bon.Value.GetBonNoBon().ToString()));
                }
                // Nothing is saved here when no voucher was newly taken back.
                if (instructions.Count > 0)
                    SauvegardeParBlock(0, instructions);
            };
        }

        private static string Descriptif(ContexteMetier Contexte, string Condition, object Valeur)
        {
            // The label is the model's libelle, or its code_modele when the libelle is empty,
            // followed by the size label and trimmed. Condition is pasted into the WHERE, and
            // Valeur is bound as its {0}.
            return Contexte.SqlGet<string>("SELECT TRIM(CONCAT(COALESCE(NULLIF(m.libelle, ''), m.code_modele), ' ', COALESCE(lt.libelle, ''))) FROM article AS a LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod) LEFT JOIN modele AS m ON (m.no_modele = c.no_modele) LEFT JOIN libtaille AS lt ON (lt.no_libtaille = a.no_libtaille) WHERE " + Condition, Valeur);
        }

        #endregion

        #region Vente

        public long? GetLigVteNoLigVte()
        {
            return (long?)_LigVte["no_ligvte"];
        }

        /// <summary>
        /// Numéro de débit : the station's NUR in the low 14 bits, its counter above.
        /// </summary>
        public long GetLigVteNDebit()
        {
            return (long?)_LigVte["n_debit"] ?? 0;
        }

        public string GetLigVteLibelle()
        {
            return (string)_LigVte["libelle"] ?? "";
        }

        public void SetLigVteLibelle(string Libelle)
        {
            _LigVte["libelle"] = Libelle;
        }

        /// <summary>
        /// Référence extérieure de la vente (LoadTag)
        /// </summary>
        public void SetLigVteTag(string Tag)
        {
            _LigVte["tag"] = Tag;
        }

        public void SetVenteInternet(bool VenteInternet)
        {
            _LigVte["typeventeinternet"] = VenteInternet ? 1 : 0;
        }

        public Caissier GetCaissier()
        {
            return _Caissier;
        }

        public bool IsCarte()
        {
            return _LigVte["no_carte"] != null;
        }

        /// <summary>
        /// Met la carte d'un client sur la vente: the card of this number, or holding this code,
        /// or the member's card valid in the sale's store today (none when it has no such card).
        /// </summary>
        public void AddCarte(ContexteMetier Contexte, long? IDCarte = null, long? NoMembre = null, string CodeCarte = null)
        {
            // Lookup order is card number, then card code, then member; only the first one given
            // is used.
            MetierCarteClient carte = null;
            if (IDCarte != null)
                carte = MetierCarteClient.LoadFromCarteClient(Contexte, IDCarte.Value);
            else if (!string.IsNullOrWhiteSpace(CodeCarte))
                carte = MetierCarteClient.LoadFromCarteClient(Contexte, Code: CodeCarte).FirstOrDefault();
            else if (NoMembre != null)
            {
                List<MetierCarteClient> toujours, valides, autres;
                MetierCarteClient.TriDesCartes(Contexte, MetierCarteClient.LoadFromCarteClient(Contexte, no_membre: NoMembre), out toujours, out valides, out autres, _NoMagasin, DateTime.Now);
                // Cards valid in this store now come before those in the toujours list; cards in
                // the other list are never chosen.
                carte = valides.Concat(toujours).FirstOrDefault();
            }
            // An unknown card (IsCreation) or no card leaves the sale's current card untouched.
            if (carte == null || carte.IsCreation())
                return;
            MetierCarteClient = carte;
            _LigVte["no_carte"] = carte.GetCarteClientNoCarte();
            // The member follows the card, so a card of another member switches the sale's member
            // too.
            _LigVte["no_membre"] = carte.GetCarteClientNoMembre();
        }

        public IEnumerable<DetVte> GetDetVtes()
        {
            foreach (TClassTable ligne in _LigVte.GetTables("detvte"))
            {
                // Rows marked for deletion stay in the table until save but are hidden here, and
                // so are left out of the totals.
                if (ligne.A_Supprimer)
                    continue;
                string descriptif;
                _Descriptifs.TryGetValue(ligne, out descriptif);
                // A new wrapper each time; the loop runs lazily, reading the rows only as the
                // caller enumerates.
                yield return new DetVte(ligne) { Descriptif = descriptif };
            }
        }

        public IEnumerable<ModReg> GetModRegs()
        {
            foreach (TClassTable reglement in _LigVte.GetTables("modreg"))
            {
                if (!reglement.A_Supprimer)
                    yield return NewModReg(reglement);
            }
        }

        private ModReg NewModReg(TClassTable Ligne)
        {
            Reglement reglement = null;
            // A payment row without no_reglement, or with a type not loaded, gets a null
            // Reglement.
            if (Ligne["no_reglement"] != null)
                _Reglements.TryGetValue((long)Ligne["no_reglement"], out reglement);
            MetierBon bon;
            _Bons.TryGetValue(Ligne, out bon);
            return new ModReg(Ligne, reglement) { Bon = bon };
        }

        /// <summary>
        /// Vend l'article de ce code (code barre, without its leading zeros) in the sale's store, at
        /// the given unit price or at its own (pva).
        /// </summary>
        public DetVte AddDetail(ContexteMetier Contexte, string Code, QueVeuxTu.TAction Action, int Qte, decimal? PV)
        {
            // Example: " 000123 " becomes "123" before the lookup.
            Code = (Code ?? "").Trim().TrimStart('0');
            long noArticle = 0, noCritmod = 0;
            decimal pva = 0;
            // When several code rows match, the one with the lowest c.type wins; the article must
            // belong to the sale's store.
            Contexte.SqlForEach(@"SELECT a.no_article, a.no_critmod, a.pva FROM code AS c
                    JOIN critcode AS cc ON (cc.no_code = c.no_code)
                    JOIN article AS a ON (a.no_critmod = cc.no_critmod AND a.no_libtaille = cc.no_libtaille AND a.no_magasin = {1})
                WHERE c.code = {0} ORDER BY c.type LIMIT 1", row =>
            {
                noArticle = row.GetInt64(0);
                noCritmod = row.GetInt64(1);
                pva = row.GetDecimal(2);
            }, Code, _NoMagasin);
            // noArticle stays 0 when nothing matched, so an unknown code throws before any row is
            // added.
            if (noArticle == 0)
                throw new LException("Article {0} inconnu dans le magasin de la vente", Code);
            TClassTable ligne = _LigVte.GetTables("detvte").AddNewClassTable();
            ligne["no_article"] = noArticle;
            ligne["no_critmod"] = noCritmod;
            ligne["code"] = Code;
            // The label is cached before NewDetail, which reads it back from the cache.
            _Descriptifs[ligne] = Descriptif(Contexte, "a.no_article = {0}", noArticle);
            // A null PV takes the article's own pva.
            return NewDetail(ligne, Qte, PV ?? pva);
        }

        /// <summary>
        /// Ligne sans article, on a classification (divers, frais de port...).
        /// </summary>
        public DetVte AddDetail(ContexteMetier Contexte, long NoClassification, int Qte, decimal PV, string Libelle = null, string Code = null)
        {
            TClassTable ligne = _LigVte.GetTables("detvte").AddNewClassTable();
            ligne["no_classification"] = NoClassification;
            ligne["code"] = Code ?? "";
            // Without a given label, the classification's libelle is used.
            _Descriptifs[ligne] = Libelle ?? Contexte.SqlGet<string>("SELECT libelle FROM classification WHERE no_classification = {0}", NoClassification);
            return NewDetail(ligne, Qte, PV);
        }

        private DetVte NewDetail(TClassTable Ligne, int Qte, decimal PV)
        {
            var detail = new DetVte(Ligne) { Descriptif = _Descriptifs[Ligne] };
            detail.QT_Vte = Qte;
            detail.PV = PV;
            // Example: PV 19.90 and Qte 3 give PVT 59.70.
            detail.PVT = PV * Qte;
            detail.Statut = StatutVte.Normal;
            return detail;
        }

        /// <summary>
        /// Règlement d'un type (reglement.type_reg) ; null for an unknown type.
        /// </summary>
        public ModReg AddModReg(string TypeReg, decimal Montant)
        {
            // Type matching is trimmed and case-insensitive, among the types loaded by Prepare;
            // with several matches, the lowest no_reglement wins.
            Reglement reglement = _Reglements.Values.Where(r => string.Equals(r.TypeReg, (TypeReg ?? "").Trim(), StringComparison.OrdinalIgnoreCase)).OrderBy(r => r.No).FirstOrDefault();
            return reglement == null ? null : AddModReg(reglement.No, Montant);
        }

        public ModReg AddModReg(long NoReglement, decimal Montant)
        {
            // The number is not checked against the loaded types; an unknown one yields a payment
            // whose labels read as empty.
            TClassTable ligne = _LigVte.GetTables("modreg").AddNewClassTable();
            ligne["no_reglement"] = NoReglement;
            // The amount is written straight to the row, bypassing the Rg setter and its voucher
            // cap.
            ligne["rg"] = Montant;
            return NewModReg(ligne);
        }

        /// <summary>
        /// Reprend un bon en règlement (type_reg "br") for its amount: a voucher of this code not
        /// taken back yet, not in quarantine and still valid. Null when there is none.
        /// </summary>
        public ModReg AddBonModReg(ContexteMetier Contexte, string CodeBon)
        {
            MetierBon bon = MetierBon.LoadFromCode(Contexte, CodeBon);
            // A voucher whose validity ends today is still accepted. One that is not found
            // (IsCreation), already taken back, in quarantine or past its validity date returns
            // null.
            if (bon.IsCreation() || bon.GetBonNRetour() > 0 || bon.GetBonQuarantaine() != TypeQuarantaine.NON
                || bon.GetBonDateValidite() != null && bon.GetBonDateValidite().Value < DateTime.Today)
                return null;
            // The payment's amount is the voucher's full amount.
            ModReg reglement = AddModReg("br", bon.GetBonMontant());
            if (reglement == null)
                return null;
            reglement.Ligne["no_bon"] = bon.GetBonNoBon();
            // Registering the row in _Bons makes the save hook count the voucher as returned; the
            // wrapper gets it as well, so its Rg stays capped.
            _Bons[reglement.Ligne] = bon;
            reglement.Bon = bon;
            return reglement;
        }

        #endregion
    }
}
