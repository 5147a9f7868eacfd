using RepCommon;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace Echeancier
{
    /// <summary>
    /// Gestion d'un échéancier.
    /// </summary>
    public class ManageEcheancier
    {
        /// <summary>
        /// Evénement déclanché lorsque les calculs sont terminés.
        /// </summary>
        [Description("FinishedComputeEcheances"), Category("Comportement"), Browsable(true)]
        public event EventHandler FinishedComputeEcheances;

        #region Membres privés.

        /// <summary>
        /// Numéro de l'échéancier.
        /// </summary>
        private string _NoEcheancier = "";
        /// <summary>
        /// Liste des échéances.
        /// </summary>
        private List<ManageEcheance> _Echeances = new List<ManageEcheance>();
        /// <summary>
        /// Liste des bons de réception liés à l'échéance.
        /// </summary>
        private Dictionary<string, ManageBonsReception> _BonsReception = new Dictionary<string, ManageBonsReception>();
        /// <summary>
        /// Liste des commandes liées à l'échéance.
        /// </summary>
        private Dictionary<string, ManageBonsCommande> _BonsCommandes = new Dictionary<string, ManageBonsCommande>();
        /// <summary>
        /// Liste des bons de réception supprimés à dissocier de l'échéance.
        /// </summary>
        private List<string> _BonsReceptionDeleted = new List<string>();
        /// <summary>
        /// Liste des commandes supprimées à dissocier de l'échéance.
        /// </summary>
        private List<string> _BonsCommandeDeleted = new List<string>();
        /// <summary>
        /// Fournisseur associé à l'échéance
        /// </summary>
        private string _NoFournisseur;
        /// <summary>
        /// Numéro de la Facture
        /// </summary>
        private string _NumFacture;
        /// <summary>
        /// Date de la Facture
        /// </summary>
        private DateTime _DateFacture;
        /// <summary>
        /// Montant HT de la facture.
        /// </summary>
        private decimal _MontantHT;
        /// <summary>
        /// Frais de la facture.
        /// </summary>
        private decimal _Frais;
        /// <summary>
        /// Avoir de la facture.
        /// </summary>
        private decimal _Avoir;
        /// <summary>
        /// Indique si le montant de la facture est TTC.
        /// </summary>
        private bool _TTC;
        /// <summary>
        /// Montant TTC de la facture.
        /// </summary>
        private decimal _MontantTTC;
        /// <summary>
        /// No société.
        /// </summary>
        private string _NoSociete = string.Empty;
        /// <summary>
        /// No magasin.
        /// </summary>
        private string _NoMagasin = string.Empty;
        /// <summary>
        /// Permet de savoir si le bon de réception concerne seulement le no_societe ou bien plusieurs
        /// par exemple le magasin et la société.
        /// </summary>
        private bool _UseNoSociete = true;

        /// <summary>
        /// Paramèters utilisateur.
        /// </summary>
        private readonly IParamsValues _UserParams;

        /// <summary>
        /// Mutex de la classe.
        /// </summary>
        private readonly object _Mutex = new object();

        #endregion

        #region Constructors.
        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="noEcheancier"></param>
        public ManageEcheancier(string noEcheancier, IParamsValues userParams)
        {
            _NoEcheancier = noEcheancier;
            _UserParams = userParams;
        }

        /// <summary>
        /// No Echéancier.
        /// </summary>
        /// <returns></returns>
        public string NoEcheancier
        {
            get
            {
                return _NoEcheancier;
            }
        }

        /// <summary>
        /// Liste des échéances.
        /// </summary>
        public List<ManageEcheance> Echeances
        {
            get
            {
                return _Echeances;
            }
        }

        /// <summary>
        /// Liste des bons de réceptions associés à l'échéance.
        /// </summary>
        public Dictionary<string, ManageBonsReception> BonsReception
        {
            get
            {
                return _BonsReception;
            }
        }

        /// <summary>
        /// Liste des commandes associées à l'échéance.
        /// </summary>
        public Dictionary<string, ManageBonsCommande> BonsCommande
        {
            get
            {
                return _BonsCommandes;
            }
        }

        /// <summary>
        /// Liste des bons de réception supprimés à dissocier.
        /// </summary>
        public List<string> BonsReceptionDeleted
        {
            get
            {
                return _BonsReceptionDeleted;
            }
        }

        /// <summary>
        /// Liste des commandes supprimées à dissocier.
        /// </summary>
        public List<string> BonsCommandeDeleted
        {
            get
            {
                return _BonsCommandeDeleted;
            }
        }
        #endregion

        /// <summary>
        /// No fournisseur.
        /// </summary>
        public string NoFournisseur
        {
            get
            {
                return _NoFournisseur;
            }
            set
            {
                _NoFournisseur = value;
            }
        }

        /// <summary>
        /// No société.
        /// </summary>
        public string NoSociete
        {
            get
            {
                return _NoSociete;
            }
            set
            {
                _NoSociete = value;
            }
        }

        /// <summary>
        /// No magasin.
        /// </summary>
        public string NoMagasin
        {
            get
            {
                return _NoMagasin;
            }
            set
            {
                _NoMagasin = value;
            }
        }

        /// <summary>
        /// Utilisation du numéro de société, permet de savoir si on enregistre le no de société ou bien le no de
        /// magasin dans les bons de réception, les commandes et les échéanciers.
        /// </summary>
        public bool UseNoSociete
        {
            get
            {
                return _UseNoSociete;
            }
            set
            {
                _UseNoSociete = value;
            }
        }

        /// <summary>
        /// Date de la facture.
        /// </summary>
        public DateTime DateFacture
        {
            get
            {
                return _DateFacture;
            }
            set
            {
                _DateFacture = value;
            }
        }

        /// <summary>
        /// No Facture.
        /// </summary>
        public string NumFacture
        {
            get
            {
                return _NumFacture;
            }
            set
            {
                _NumFacture = value;
            }
        }

        /// <summary>
        /// Montant Hors Taxe (HT) de la facture.
        /// </summary>
        public decimal MontantHT
        {
            get
            {
                return _MontantHT;
            }
            set
            {
                _MontantHT = value;
            }
        }

        /// <summary>
        /// Montant de la facture Toutes Taxes Comprises (TTC).
        /// </summary>
        public decimal MontantTTC
        {
            get
            {
                return _MontantTTC;
            }
            set
            {
                _MontantTTC = value;
            }
        }

        /// <summary>
        /// Frais de la facture.
        /// </summary>
        public decimal Frais
        {
            get
            {
                return _Frais;
            }
            set
            {
                _Frais = value;
            }
        }

        /// <summary>
        /// Avoir de la facture.
        /// </summary>
        public decimal Avoir
        {
            get
            {
                return _Avoir;
            }
            set
            {
                _Avoir = value;
            }
        }

        /// <summary>
        /// Indique si le montant de la facture est TTC.
        /// </summary>
        public bool TTC
        {
            get
            {
                return _TTC;
            }
            set
            {
                _TTC = value;
            }
        }

        /// <summary>
        /// Montant total des échéances.
        /// </summary>
        public decimal MontantTotalDesEcheances
        {
            get
            {
                decimal montant = 0;
                foreach(ManageEcheance echeance in _Echeances)
                {
                    montant += echeance.Montant;
                }
                return montant;
            }
        }

        /// <summary>
        /// Montant déjà payé.
        /// </summary>
        public decimal MontantDejaPaye
        {
            get
            {
                decimal montant = 0;
                foreach(ManageEcheance echeance in _Echeances)
                {
                    // Every status other than AVENIR counts as paid.
                    if(echeance.StatutPaiement != StatutEcheance.AVENIR)
                    {
                        montant += echeance.Montant;
                    }
                }
                return montant;
            }
        }

        /// <summary>
        /// Montant qu'il reste à payer.
        /// </summary>
        public decimal MontantPasEncorePaye
        {
            get
            {
                decimal montant = 0;
                foreach(ManageEcheance echeance in _Echeances)
                {
                    if(echeance.StatutPaiement == StatutEcheance.AVENIR)
                    {
                        montant += echeance.Montant;
                    }
                }
                return montant;
            }
        }

        /// <summary>
        /// Indique si toutes les échéances sont réglées.
        /// </summary>
        public bool AllEcheancesPayees
        {
            get
            {
                foreach(ManageEcheance echeance in _Echeances)
                {
                    if(echeance.StatutPaiement == StatutEcheance.AVENIR)
                    {
                        return false;
                    }
                }

                // An empty schedule counts as fully paid.
                return true;
            }
        }

        /// <summary>
        /// Montant total de la facture, en fonction du montant TTC ou HT sélectionné.
        /// </summary>
        public decimal TotalAPayer;

        /// <summary>
        /// Montant restant de la facture.
        /// Le montant de la facture diminué de la somme des échéances.
        /// </summary>
        public decimal MontantResteFacture
        {
            get
            {
                // Can be negative when the instalments add up to more than the amount due.
                return this.TotalAPayer - this.MontantTotalDesEcheances;
            }
        }

        /// <summary>
        /// Retourne la liste des numéros des bons de réception.
        /// </summary>
        /// <returns></returns>
        public List<string> GetNumerosBonsReception()
        {
            return new List<string>(_BonsReception.Keys);
        }

        /// <summary>
        /// Retourne la liste des numéros des bons de commande (pour le no fournisseur stocké dans l'objet).
        /// </summary>
        /// <returns></returns>
        public List<string> GetNumerosBonsCommande()
        {
            return new List<string>(_BonsCommandes.Keys);
        }

        /// <summary>
        /// Double les apostrophes d'une valeur insérée entre apostrophes dans une requête.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlString(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Charge un objet à partir d'un numéro.
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlPool"></param>
        /// <param name="NoEcheancier"></param>
        public void LoadFromNoEcheancier(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, string NoEcheancier)
        {
            lock (_Mutex)
            {
                System.Text.StringBuilder sqlStr = new System.Text.StringBuilder();
                sqlStr.Append("SELECT e.no_entech AS e_no_entech, e.no_fournisseur AS e_no_fournisseur, e.no_magasin AS e_no_magasin, ");
                sqlStr.Append("e.no_societe AS e_no_societe, e.facture AS e_facture, e.date_facture AS e_date_facture, ");
                sqlStr.Append("e.montant AS e_montant, e.frais AS e_frais, e.avoir AS e_avoir, e.tva AS e_tva, e.montantttc AS e_mttc ");
                sqlStr.Append("FROM entech AS e ");
                // Values are put between quotes in the query text, so apostrophes are doubled
                // first.
                sqlStr.AppendFormat("WHERE e.no_entech = '{0}'", EscapeSqlString(NoEcheancier));

                // Linked orders, receptions and instalments are loaded before the header row; each
                // call replaces the previous collection rather than merging into it.
                _BonsCommandes = ManageBonsCommande.GetCommandesForCondition(LoadingTraitment, String.Format("e.no_entech = '{0}'", EscapeSqlString(NoEcheancier)));
                _BonsReception = ManageBonsReception.GetReceptionsWithCondition(LoadingTraitment, String.Format("e.no_entech = '{0}'", EscapeSqlString(NoEcheancier)));
                // Instalments whose quarantine state is deleted are left out.
                _Echeances = ManageEcheance.GetEcheancesWithCondition(LoadingTraitment, this, String.Format("l.quarantaine <> {0} AND l.no_entech = '{1}'", (int)TypeQuarantaine.SUPPRIME, EscapeSqlString(NoEcheancier), NoEcheancier));

                SQLDirectReader SdrReader = new SQLDirectReader(SqlPool, sqlStr.ToString());
                SdrReader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    // The number is the key, so at most one row is expected; with several rows the
                    // last one wins, and with none the fields keep their previous values.
                    while (SqlDataResult.DataReader.Read())
                    {
                        Reader.CancelCheck();

                        _NoEcheancier = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("e_no_entech"));
                        _NoFournisseur = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("e_no_fournisseur"));
                        _NoMagasin = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("e_no_magasin"));
                        // Store and company numbers are made empty when null, because saving
                        // compares them to the empty string to decide whether to write the column.
                        if (_NoMagasin == null)
                            _NoMagasin = string.Empty;

                        _NoSociete = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("e_no_societe"));
                        if (_NoSociete == null)
                            _NoSociete = string.Empty;

                        _NumFacture = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("e_facture")).Trim();
                        _MontantHT = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("e_montant"));
                        _Frais = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("e_frais"));
                        _Avoir = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("e_avoir"));
                        _DateFacture = SqlDataResult.DataReader.GetDateTime(SqlDataResult.DataReader.GetOrdinal("e_date_facture"));
                        _TTC = SqlDataResult.DataReader.GetBoolean(SqlDataResult.DataReader.GetOrdinal("e_tva"));
                        _MontantTTC = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("e_mttc"));
                        // The amount due is based on the TTC or HT amount depending on the tva
                        // flag, plus fees, minus credit. Example: TTC 1200, fees 20, credit 50
                        // gives 1170.
                        if (_TTC)
                            this.TotalAPayer = _MontantTTC + _Frais - _Avoir;
                        else
                            this.TotalAPayer = _MontantHT + _Frais - _Avoir;
                    }

                };

                SdrReader.Execute(LoadingTraitment);
            }
        }

        /// <summary>
        /// Charge des bons de réception à partir d'une condition.
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlPool"></param>
        /// <param name="condition"></param>
        public void LoadBonsReception(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, string condition)
        {
            _BonsReception = ManageBonsReception.GetReceptionsWithCondition(LoadingTraitment, condition);
        }

        /// <summary>
        /// Charge des bons de commande à partir d'une condition.
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlPool"></param>
        /// <param name="condition"></param>
        public void LoadBonsCommande(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, string condition)
        {
            _BonsCommandes = ManageBonsCommande.GetCommandesForCondition(LoadingTraitment, condition);
        }

        /// <summary>
        /// Calcul de la date à laquelle le premier versement de la facture doit être effectué.
        /// </summary>
        /// <param name="dateFacture">Date de la Facture.</param>
        /// <param name="jourPaiement">Jour qui déterminera la date du premier paiement</param>
        /// <param name="delaiPaiement">Enumerateur qui représente les délais avant paiement.</param>        
        /// <returns></returns>
        public DateTime CalculeDateFirstEcheance(DateTime dateFacture, JourPaiement jourPaiement, DelaiPaiement delaiPaiement)
        {
            DateTime dateEch = new DateTime();

            switch (jourPaiement)
            {
                case JourPaiement.DateExacte:
                    dateEch = dateFacture;
                    break;
                case JourPaiement.Premier:
                    dateEch = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    break;
                case JourPaiement.Dix:
                    dateEch = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 10);
                    break;
                case JourPaiement.Quinze:
                    dateEch = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 15);
                    break;
                case JourPaiement.Vingt:
                    dateEch = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 20);
                    break;
                case JourPaiement.FinMois:
                    int nbJours = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
                    dateEch = new DateTime(DateTime.Now.Year, DateTime.Now.Month, nbJours);
                    break;
            }

            // The fixed day is taken in the current month, not the invoice month, and moved to
            // next month once already past. Example: today the 18th with Quinze gives the 15th of
            // next month.
            if (jourPaiement != JourPaiement.DateExacte)
            {
                // The exact invoice date is kept even if it is in the past.
                if (dateEch < DateTime.Now.Date)
                    dateEch = dateEch.AddMonths(1);
            }

            // Each delay is counted in whole calendar months, not in days: 30 days adds one month,
            // 120 adds four.
            switch (delaiPaiement)
            {
                case DelaiPaiement.Trente:
                    // AddMonths clamps to the last valid day, so 31 January plus one month gives
                    // the end of February.
                    dateEch = dateEch.AddMonths(1);
                    break;
                case DelaiPaiement.Soixante:
                    dateEch = dateEch.AddMonths(2);
                    break;
                case DelaiPaiement.QuatreVingtDix:
                    dateEch = dateEch.AddMonths(3);
                    break;
                case DelaiPaiement.CentVingt:
                    dateEch = dateEch.AddMonths(4);
                    break;
            }

            return dateEch;
        }

        /// <summary>
        /// Calcule le montant par échéance à rembourser en fonction du type de montant.
        /// </summary>
        /// <param name="typeMontant">Type de montant (quart, tiers, Moitié, ...)</param>
        /// <param name="saisieDirecte">Montant dans le cas où le type de montant est un montant saisi directement.</param>
        /// <returns></returns>
        private decimal CalculMontantParEcheance(TypeMontant typeMontant, decimal saisieDirecte)
        {
            decimal montant = 0;

            // The rule in typeMontant only applies to a single payment; with several payments the
            // total is always split evenly and typeMontant and saisieDirecte are ignored.
            if (this.NbPaiements == 1)
            {
                switch (typeMontant)
                {
                    case TypeMontant.Quart: // montant par echeance = montant total divisé par 4
                        {
                            montant = Math.Round((decimal)this.TotalAPayer / 4, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal);
                            break;
                        }
                    case TypeMontant.Tiers: // montant par echeance = montant total divisé par 3
                        {
                            montant = Math.Round((decimal)this.TotalAPayer / 3, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal);
                            break;
                        }
                    case TypeMontant.Moitie: // montant par echeance = montant total divisé par 2
                        {
                            montant = Math.Round((decimal)this.TotalAPayer / 2, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal);
                            break;
                        }
                    case TypeMontant.DeuxTiers: // montant par echeance = montant total, les 2/3
                        {
                            montant = Math.Round(((decimal)this.TotalAPayer * 2) / 3, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal);
                            break;
                        }
                    case TypeMontant.TroisQuarts: // montant par echeance = montant total, les 3/4
                        {
                            montant = Math.Round(((decimal)this.TotalAPayer * 3) / 4, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal);
                            break;
                        }
                    // Uses the instalments already in the list, so this is the whole total when
                    // called right after the list has been cleared.
                    case TypeMontant.ResteFacture: // montant par echeance = montant total moins la somme des échéances
                        {
                            montant = this.MontantResteFacture;
                            break;
                        }
                    case TypeMontant.SaisieDirecte: // montant par echeance = montant saisie directement.
                        {
                            montant = saisieDirecte;
                            break;
                        }
                    case TypeMontant.Pourcentage: // montant par echeance = pourcentage de la facture.
                        {
                            // saisieDirecte is read as a percentage here. Example: total 1200 and
                            // 25 gives 300.
                            montant = Math.Round((decimal)this.TotalAPayer * saisieDirecte / 100, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal);
                            break;
                        }
                }
            }
            else
                montant = Math.Round((decimal)this.TotalAPayer / this.NbPaiements, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal);

            return montant;
        }

        /// <summary>
        /// Nombre de paiements prévus.
        /// </summary>
        public int NbPaiements = 1;
        /// <summary>
        /// Calcule les échéances d'une facture.
        /// Le calcul se fait en fonction des paramètres fixés par l'utilisateur.
        /// </summary>
        /// <param name="dateFirstEch">Date de la première échéance.</param>
        /// <param name="noRegl">Numéro du réglement à utiliser pour le remboursement de la facture.</param>
        /// <param name="libRegl">Libellé du réglement à utiliser pour le remboursement de la facture.</param>
        /// <param name="statutEch">Statut des échéances.</param>
        /// <param name="typeMontant">Type de montant à utiliser pour le calcul.</param>
        /// <param name="saisieDirecte">Montant saisi si le type de montant est saisie directe.</param>
        /// <param name="jourPaiement">Unité de mesure pour le paiement après des mois successifs.(ex 1er de chaque mois) </param>
        public void CalculEcheances(DateTime dateFirstEch, string noRegl, string libRegl, StatutEcheance statutEch, TypeMontant typeMontant, decimal saisieDirecte, JourPaiement jourPaiement)
        {
            // A schedule with a number already exists, so only its unpaid instalments are
            // recomputed in place and flagged for saving; dates, payment type and typeMontant are
            // ignored and the event is not raised on this path.
            if (_NoEcheancier != "")
            {
                int nbEcheances = 0;
                decimal result = TotalAPayer;
                // vérifier le nombre d'échéances avec paiement en attente, total des paiements déjà réglés
                // retire les échances déjà payées.
                foreach (ManageEcheance echeance in _Echeances)
                {
                    if (echeance.StatutPaiement != StatutEcheance.AVENIR)
                        result -= echeance.Montant;
                    else
                        nbEcheances++;
                }
                // retourne si pas d'échéance
                if (nbEcheances == 0)
                    return;

                // The remaining balance is spread evenly over the unpaid instalments only; paid or
                // otherwise settled ones keep their amounts. Example: total 1000, one paid
                // instalment of 400, three unpaid: result 600, mtEch 200 each.
                decimal mtEch = Math.Round((decimal)result / nbEcheances, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal);
                int i = 1;
                foreach (ManageEcheance echeance in _Echeances)
                {
                    if (echeance.StatutPaiement == StatutEcheance.AVENIR)
                    {
                        echeance.BModified = true;
                        // pour garder le reste
                        if (i == nbEcheances)
                            echeance.Montant = result;
                        else
                            echeance.Montant = mtEch;
                        // result is reduced by the rounded share even on the last pass; it is not
                        // read again afterwards.
                        result -= mtEch;
                        i++;
                    }
                }
            }
            else
            {
                // A new schedule is rebuilt from scratch: any instalments computed earlier are
                // discarded.
                _Echeances.Clear();
                // With nothing to pay no instalments are created, but listeners are still notified
                // so they can refresh.
                if (this.TotalAPayer != 0)
                {
                    decimal montantParEcheance = this.CalculMontantParEcheance(typeMontant, saisieDirecte);
                    decimal montantRestant = this.TotalAPayer;
                    int nEcheance = 1;
                    DateTime dateEch = dateFirstEch;
                    for (int i = 0; i < this.NbPaiements; i++)
                    {
                        ManageEcheance echeance = new ManageEcheance(this, "");
                        echeance.DatePaiement = dateEch;
                        echeance.NoTypeReglement = noRegl;
                        echeance.LibTypeReglement = libRegl;
                        echeance.StatutPaiement = statutEch;
                        if (typeMontant == TypeMontant.Pourcentage)
                            echeance.Pourcentage = saisieDirecte;
                        // With several payments the last one absorbs the rounding remainder. With
                        // a single payment the amount comes from typeMontant instead (a third, a
                        // percentage, a typed amount), so it may be less than the total and leave
                        // a balance in MontantResteFacture.
                        if (nEcheance == this.NbPaiements && this.NbPaiements != 1)
                        {
                            echeance.Montant = montantRestant;
                        }
                        else
                            echeance.Montant = montantParEcheance;

                        _Echeances.Add(echeance);

                        // Each date is computed from the first date plus n months rather than from
                        // the previous date, so a short month does not drag later dates down.
                        // Example: first on 31 January gives 28 or 29 February, then 31 March.
                        dateEch = dateFirstEch.AddMonths(nEcheance);
                        // For end-of-month payment the date is pushed to the last day, since
                        // AddMonths from a 28th or 30th would otherwise stay on that day.
                        if (jourPaiement == JourPaiement.FinMois)
                        {
                            int nbJours = DateTime.DaysInMonth(dateEch.Year, dateEch.Month);
                            dateEch = new DateTime(dateEch.Year, dateEch.Month, nbJours);
                        }

                        montantRestant -= montantParEcheance;
                        nEcheance++;
                    }
                }
                if (FinishedComputeEcheances != null)
                    FinishedComputeEcheances(this, null);
            }
        }

        /// <summary>
        /// Supprime l'échéancier de la base de donnée.
        /// </summary>
        /// <param name="noEcheancier"></param>
        /// <param name="etatQuarantaine"></param>
        public static Instruction DeleteEcheancier(string noEcheancier, string etatQuarantaine)
        {
            // Quarantine state "0" marks the entry as deleted; any other value restores it as not
            // deleted.
            TypeQuarantaine bSuppressionDefinitive = TypeQuarantaine.SUPPRIME;
            if (etatQuarantaine != "0")
                bSuppressionDefinitive = TypeQuarantaine.NON_SUPPRIME;

            return new InstructionQuarantaine("entech", noEcheancier, bSuppressionDefinitive);
        }

        /// <summary>
        /// Créé ou met à jour l'échéancier.
        /// </summary>
        public Instruction SaveEcheancier()
        {
            Instruction cmd = null;
            Fields fields = new Fields();
            fields.Add(new Field("no_fournisseur", _NoFournisseur));
            // Store and company columns are written only when set, so an empty value never
            // overwrites what is stored.
            if (_NoSociete != "")
                fields.Add(new Field("no_societe", _NoSociete));
            if (_NoMagasin != "")
                fields.Add(new Field("no_magasin", _NoMagasin));
            fields.Add(new Field("facture", _NumFacture));
            fields.Add(new Field("date_facture", _DateFacture));
            fields.Add(new Field("montant", _MontantHT));
            fields.Add(new Field("montantttc", _MontantTTC));
            fields.Add(new Field("frais", _Frais));
            fields.Add(new Field("avoir", _Avoir));
            fields.Add(new Field("tva", _TTC));

            // An empty number means the schedule is not in the database yet: it is inserted
            // together with all its instalments, and the linked receptions and orders are attached
            // through child instructions of the insert.
            if (_NoEcheancier == "")
            {
                cmd = new InstructionInsert("entech", fields);
                foreach (ManageEcheance echeance in _Echeances)
                {
                    cmd.Instructions.Add(echeance.SaveEcheance());
                }
                foreach (string key in BonsReception.Keys)
                {
                    // An empty no_entech is written here, unlike the existing-schedule path which
                    // writes the schedule number.
                    cmd.Instructions.Add(new InstructionUpdate("entmvt", new Field[] { new Field("no_entech", "") }, key));
                }
                foreach (string key in BonsCommande.Keys)
                {
                    cmd.Instructions.Add(new InstructionUpdate("entcde", new Field[] { new Field("no_entech", "") }, key));
                }
            }
            else
            {
                // For an existing schedule only instalments flagged as modified are saved.
                cmd = new InstructionUpdate("entech", fields, _NoEcheancier);
                foreach (ManageEcheance echeance in _Echeances)
                {
                    if (echeance.BModified)
                        cmd.Instructions.Add(echeance.SaveEcheance());
                }
                // Detached receptions and orders are cleared with the nil marker before the
                // current links are written, so a number present in both lists still ends up
                // linked.
                foreach (string numBon in BonsReceptionDeleted)
                {
                    cmd.Instructions.Add(new InstructionUpdate("entmvt", new Field[] { new Field("no_entech", "%nil%") }, numBon));
                }
                foreach (string numBon in BonsCommandeDeleted)
                {
                    cmd.Instructions.Add(new InstructionUpdate("entcde", new Field[] { new Field("no_entech", "%nil%") }, numBon));
                }
                foreach (string key in BonsReception.Keys)
                {
                    cmd.Instructions.Add(new InstructionUpdate("entmvt", new Field[] { new Field("no_entech", _NoEcheancier) }, key));
                }
                foreach (string key in BonsCommande.Keys)
                {
                    cmd.Instructions.Add(new InstructionUpdate("entcde", new Field[] { new Field("no_entech", _NoEcheancier) }, key));
                }
            }

            return cmd;
        }
    }
}
