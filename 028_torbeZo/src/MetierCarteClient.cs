using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet;

namespace torbeZo
{
    /// <summary>
    /// Carte de fidélité d'un membre (table carte) with its codes (codecarte → code) and its
    /// dated points (cartepointflottant). When the member's family shares one account
    /// (TypeCompte.Famille), the "meta" card is the sum of the family's cards of the same type:
    /// the GetMetaCarte* getters add the other cards' figures, read when the card is loaded.
    /// </summary>
    public class MetierCarteClient : CMetier
    {
        /// <summary>
        /// Raison d'une ligne d'historique de la carte (his_carte.typemodification).
        /// </summary>
        public enum TypeModification
        {
            Modification = 0,
            ToChef = 1,
            ToClient = 2,
            ToMembre = 3,
            CompteSepare = 4,
            Alignement = 5,
            FixeFusionConserver = 6,
            FixeFusionAFusionner = 7,
            FixeFusionDoublon = 8,
        }

        /// <summary>
        /// Code (code barre) d'une carte
        /// </summary>
        public class CodeCarte
        {
            public long? NoCode;
            public string Code;
        }

        /// <summary>
        /// Genre (code.type) des codes de carte, apart from the article codes (ConditionCode).
        /// </summary>
        private const int TypeCodeCarte = 2;

        private TClassTable _Carte;

        /// <summary>
        /// Figures of the other cards of the meta card (same type, same family when it shares its
        /// account), read at load.
        /// </summary>
        private readonly List<long> _MetaNoMembres = new List<long>();
        private int _AutresNPoint, _AutresNArticle, _AutresNPassage, _AutresPointsFlottants;
        private decimal _AutresVente, _AutresMontantCadeaux;
        private DateTime? _AutresDateValidite;
        private List<(DateTime Date, int Points)> _AutresFlottants = new List<(DateTime, int)>();

        public MetierCarteClient() : base()
        {
            EvApresLoad += (sender, e) => LoadMeta(e.ContexteMetier);
        }

        public MetierCarteClient(List<PluginMetier> PluginMetiers) : base(PluginMetiers, false)
        {
            NewMetier();
            EvApresLoad += (sender, e) => LoadMeta(e.ContexteMetier);
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Carte = new TClassTable(Parent, new Ref_Carte(), ContexteCMetier);
            return new[] { _Carte };
        }

        [ErreurAttribut("1 : le type de carte n'est pas défini\r\n2 : la carte n'a pas de membre")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            var erreurs = new List<int>();
            if (_Carte["no_typecarte"] == null)
                erreurs.Add(1);
            if (_Carte["no_membre"] == null && !_Carte.IsMagicField("no_membre"))
                erreurs.Add(2);
            return erreurs;
        }

        public override void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
        {
            // A new card without a code gets one: its own number, given when the card is inserted.
            if (IsCreation() && !_Carte.GetTables("codecarte").Any(c => !c.A_Supprimer))
            {
                TClassTable code = _Carte.GetTables("codecarte").AddNewClassTable().GetTable("code");
                code["code"] = "";
                code["type"] = TypeCodeCarte;
                code.SetMagicField("code", new MagicField("code", "", _Carte.GetMagicField("no_carte").MagicID));
            }
            base.Sauvegarde(ContexteMetier, Reload);
        }

        public override Instructions InstructionDelete(string No_Metier, TypeQuarantaine Quarantaine)
        {
            return new Instructions { new InstructionQuarantaine("carte", No_Metier, Quarantaine) };
        }

        #region Chargement

        public static MetierCarteClient LoadFromCarteClient(ContexteMetier Contexte, long No_Carte, List<PluginMetier> PluginMetiers = null)
        {
            var carte = new MetierCarteClient(PluginMetiers);
            carte.Load(Contexte, No_Carte);
            return carte;
        }

        /// <summary>
        /// Les cartes d'un membre (or the card of this number), not in quarantine, the newest
        /// first; optionally of one type, or holding one code.
        /// </summary>
        public static List<MetierCarteClient> LoadFromCarteClient(ContexteMetier Contexte, long? No_Carte = null, long? no_membre = null, List<PluginMetier> PluginMetiers = null, long? No_TypeCarte = null, string Code = null)
        {
            var where = new List<string> { "quarantaine = 0" };
            if (No_Carte != null)
                where.Add("no_carte = " + No_Carte.Value);
            if (no_membre != null)
                where.Add("no_membre = " + no_membre.Value);
            if (No_TypeCarte != null)
                where.Add("no_typecarte = " + No_TypeCarte.Value);
            if (Code != null)
                where.Add(string.Format("no_carte IN (SELECT no_carte FROM codecarte JOIN code USING (no_code) WHERE code = '{0}')", StringSQL.AddSlash(Code.Trim().TrimStart('0').ToLower())));
            var cartes = new List<MetierCarteClient>();
            if (No_Carte == null && no_membre == null && Code == null)
                return cartes;
            foreach (long no in Contexte.SqlList<long>("SELECT no_carte FROM carte WHERE " + string.Join(" AND ", where) + " ORDER BY date_emit DESC, no_carte DESC"))
                cartes.Add(LoadFromCarteClient(Contexte, no, PluginMetiers));
            return cartes;
        }

        /// <summary>
        /// Reads the meta card: the members who share it and the figures of its other cards.
        /// </summary>
        private void LoadMeta(ContexteMetier Contexte)
        {
            _MetaNoMembres.Clear();
            _AutresFlottants.Clear();
            _AutresNPoint = _AutresNArticle = _AutresNPassage = _AutresPointsFlottants = 0;
            _AutresVente = _AutresMontantCadeaux = 0;
            _AutresDateValidite = null;
            long? noMembre = GetCarteClientNoMembre();
            if (noMembre == null || IsCreation())
                return;
            // With a shared account (bit 0 of the family's flag) the meta card is the family's.
            _MetaNoMembres.AddRange(Contexte.SqlList<long>(
                "SELECT m.no_membre FROM membre m JOIN familleclient f USING (no_familleclient) " +
                "WHERE (f.flag & 1) = 1 AND f.no_familleclient = (SELECT no_familleclient FROM membre WHERE no_membre = {0}) ORDER BY m.no_membre", noMembre.Value));
            if (!_MetaNoMembres.Contains(noMembre.Value))
                _MetaNoMembres.Add(noMembre.Value);
            string autres = string.Format("no_membre IN ({0}) AND no_typecarte = {1} AND no_carte <> {2} AND quarantaine = 0",
                string.Join(",", _MetaNoMembres), GetCarteClientNoTypeCarte(), GetCarteClientNoCarte());
            Contexte.SQLReader("SELECT COALESCE(SUM(n_point), 0), COALESCE(SUM(n_article), 0), COALESCE(SUM(n_passage), 0), COALESCE(SUM(vente), 0), COALESCE(SUM(montant_cadeaux), 0), MAX(date_validite) FROM carte WHERE " + autres, row =>
            {
                _AutresNPoint = Convert.ToInt32(row.DataReader.GetValue(0));
                _AutresNArticle = Convert.ToInt32(row.DataReader.GetValue(1));
                _AutresNPassage = Convert.ToInt32(row.DataReader.GetValue(2));
                _AutresVente = Convert.ToDecimal(row.DataReader.GetValue(3));
                _AutresMontantCadeaux = Convert.ToDecimal(row.DataReader.GetValue(4));
                _AutresDateValidite = row.DataReader.IsDBNull(5) ? (DateTime?)null : row.DataReader.GetDateTime(5);
            });
            Contexte.SQLReader("SELECT date_point, n_point FROM cartepointflottant WHERE no_carte IN (SELECT no_carte FROM carte WHERE " + autres + ")", row =>
                _AutresFlottants.Add((row.DataReader.GetDateTime(0), row.DataReader.GetInt32(1))));
        }

        /// <summary>
        /// Range les cartes pour un magasin à une date: the cards of a type accepted in the store
        /// (a type with no store listed in cartemagasin is accepted everywhere) with no end of
        /// validity, those still valid at the date, and the others (expired, refused by the store).
        /// </summary>
        public static void TriDesCartes(ContexteMetier Contexte, List<MetierCarteClient> Cartes,
            out List<MetierCarteClient> CartesToujoursValides, out List<MetierCarteClient> CartesValides, out List<MetierCarteClient> CartesNonValides,
            long NoMagasin, DateTime Date)
        {
            CartesToujoursValides = new List<MetierCarteClient>();
            CartesValides = new List<MetierCarteClient>();
            CartesNonValides = new List<MetierCarteClient>();
            var acceptes = new Dictionary<long, bool>();
            foreach (MetierCarteClient carte in Cartes)
            {
                long type = carte.GetCarteClientNoTypeCarte();
                if (!acceptes.ContainsKey(type))
                    acceptes[type] = Contexte.SqlGet<bool>("SELECT NOT EXISTS (SELECT 1 FROM cartemagasin WHERE no_typecarte = {0}) OR EXISTS (SELECT 1 FROM cartemagasin WHERE no_typecarte = {0} AND no_magasin = {1})", type, NoMagasin);
                DateTime? validite = carte.GetMetaCarteDateValidite();
                if (!acceptes[type] || validite != null && validite.Value.Date < Date.Date)
                    CartesNonValides.Add(carte);
                else if (validite == null)
                    CartesToujoursValides.Add(carte);
                else
                    CartesValides.Add(carte);
            }
        }

        #endregion

        #region Carte

        public long? GetCarteClientNoCarte()
        {
            return (long?)_Carte["no_carte"];
        }

        public long? GetCarteNoCarte()
        {
            return GetCarteClientNoCarte();
        }

        public long? GetCarteClientNoMembre()
        {
            return (long?)_Carte["no_membre"];
        }

        public long GetCarteClientNoTypeCarte()
        {
            return (long?)_Carte["no_typecarte"] ?? 0;
        }

        public DateTime? GetCarteClientDateEmit()
        {
            return (DateTime?)_Carte["date_emit"];
        }

        public DateTime? GetCarteClientDatePassage()
        {
            return (DateTime?)_Carte["date_passage"];
        }

        public int GetCarteClientCptBonus()
        {
            return (int)_Carte["cptbonus"];
        }

        /// <summary>
        /// Niveau de la carte (0 : normale, 1 : VIP...) ; null when not set.
        /// </summary>
        public int? CarteIndex
        {
            get { return (int?)_Carte["carteindex"]; }
            set { _Carte["carteindex"] = value; }
        }

        public void SetCarteClientDateEmit(DateTime DateEmit)
        {
            _Carte["date_emit"] = DateEmit.Date;
        }

        /// <summary>
        /// Type de la carte ; a new card takes the end of validity its type gives
        /// (typecarte.validite, Validite: none, months after the card's emission, or the next
        /// fixed day of the year).
        /// </summary>
        public void SetCarteClientNoTypeCarte(ContexteMetier Contexte, long NoTypeCarte)
        {
            _Carte["no_typecarte"] = NoTypeCarte;
            if (!IsCreation())
                return;
            DateTime emission = GetCarteClientDateEmit() ?? DateTime.Today;
            Contexte.SqlForEach("SELECT validite, duree, date_fixe FROM typecarte WHERE no_typecarte = {0}", row =>
            {
                switch ((Validite)Convert.ToInt32(row.GetValue(0)))
                {
                    case Validite.RelativeCreation:
                    case Validite.RelativeVente:
                        _Carte["date_validite"] = emission.AddMonths(Convert.ToInt32(row.GetValue(1)));
                        break;
                    case Validite.Fix:
                        if (!row.IsDBNull(2))
                        {
                            DateTime fixe = row.GetDateTime(2);
                            DateTime date = new DateTime(emission.Year, fixe.Month, Math.Min(fixe.Day, DateTime.DaysInMonth(emission.Year, fixe.Month)));
                            _Carte["date_validite"] = date >= emission.Date ? date : date.AddYears(1);
                        }
                        break;
                    default:
                        _Carte["date_validite"] = null;
                        break;
                }
            }, NoTypeCarte);
        }

        public void SetCarteClientNoMembre(MagicField NoMembre)
        {
            _Carte.SetMagicField("no_membre", NoMembre);
            _Carte["no_membre"] = string.IsNullOrEmpty(NoMembre.Value) ? null : (object)long.Parse(NoMembre.Value);
        }

        public void SetCarteClientNoMembre(long? NoMembre)
        {
            _Carte["no_membre"] = NoMembre;
        }

        public void SetCarteClientNPoint(int NPoint)
        {
            _Carte["n_point"] = NPoint;
        }

        #endregion

        #region Codes

        public List<CodeCarte> GetCodes()
        {
            var codes = new List<CodeCarte>();
            foreach (TClassTable lien in _Carte.GetTables("codecarte"))
            {
                if (lien.A_Supprimer)
                    continue;
                TClassTable code = lien.GetTable("code");
                codes.Add(new CodeCarte { NoCode = (long?)code["no_code"], Code = (string)code["code"] });
            }
            return codes;
        }

        /// <summary>
        /// Ajoute un code à la carte (written as LoadCode looks it up: trimmed, without leading
        /// zeros, lower case) unless the card already has it.
        /// </summary>
        public void SetCode(string Code)
        {
            Code = Code.Trim().TrimStart('0').ToLower();
            if (GetCodes().Any(c => c.Code == Code))
                return;
            TClassTable code = _Carte.GetTables("codecarte").AddNewClassTable().GetTable("code");
            code["code"] = Code;
            code["type"] = TypeCodeCarte;
        }

        #endregion

        #region Points

        /// <summary>
        /// Ajoute des points, saved at once: plain points without a date, else points dated
        /// (cartepointflottant) counted from that date on.
        /// </summary>
        public void AddPoints(ContexteMetier Contexte, int NbPoints, DateTime? DatePoints)
        {
            if (DatePoints == null)
                _Carte["n_point"] = (int)_Carte["n_point"] + NbPoints;
            else
                AddCartePointFlottant(NbPoints, DatePoints.Value);
            Sauvegarde(Contexte, true);
        }

        /// <summary>
        /// Ajoute des points datés d'aujourd'hui (saved with the card).
        /// </summary>
        public void AddCartePointFlottant(int NbPoints)
        {
            AddCartePointFlottant(NbPoints, DateTime.Today);
        }

        private void AddCartePointFlottant(int NbPoints, DateTime Date)
        {
            TClassTable point = _Carte.GetTables("cartepointflottant").AddNewClassTable();
            point["date_point"] = Date.Date;
            point["n_point"] = NbPoints;
        }

        private IEnumerable<(DateTime Date, int Points)> PointsFlottants()
        {
            foreach (TClassTable point in _Carte.GetTables("cartepointflottant"))
            {
                if (!point.A_Supprimer)
                    yield return ((DateTime)point["date_point"], (int)point["n_point"]);
            }
            foreach (var point in _AutresFlottants)
                yield return point;
        }

        #endregion

        #region Carte méta (compte famille)

        /// <summary>
        /// Membres qui partagent la carte : the family when its account is shared, else the card's
        /// member.
        /// </summary>
        public List<long> GetMetaCartNoMembres()
        {
            if (_MetaNoMembres.Count == 0 && GetCarteClientNoMembre() != null)
                return new List<long> { GetCarteClientNoMembre().Value };
            return new List<long>(_MetaNoMembres);
        }

        /// <summary>
        /// Points de la carte, dated points included.
        /// </summary>
        public int GetMetaCarteNPoint()
        {
            return (int)_Carte["n_point"] + _AutresNPoint + PointsFlottants().Sum(p => p.Points);
        }

        /// <summary>
        /// Points utilisables à la date : plain points and dated points reached by then.
        /// </summary>
        public int GetMetaCartePointFlottantRestant(DateTime Date)
        {
            return (int)_Carte["n_point"] + _AutresNPoint + PointsFlottants().Where(p => p.Date.Date <= Date.Date).Sum(p => p.Points);
        }

        public int GetMetaCarteNArticle()
        {
            return (int)_Carte["n_article"] + _AutresNArticle;
        }

        public int GetMetaCarteNPassage()
        {
            return (int)_Carte["n_passage"] + _AutresNPassage;
        }

        public decimal GetMetaCarteVente()
        {
            return (decimal)_Carte["vente"] + _AutresVente;
        }

        public decimal GetCarteMetaCarteMontantCadeaux()
        {
            return (decimal)_Carte["montant_cadeaux"] + _AutresMontantCadeaux;
        }

        /// <summary>
        /// Fin de validité de la carte : the latest of the meta card's; null for none.
        /// </summary>
        public DateTime? GetMetaCarteDateValidite()
        {
            var validite = (DateTime?)_Carte["date_validite"];
            if (_AutresDateValidite != null && (validite == null || _AutresDateValidite > validite))
                return _AutresDateValidite;
            return validite;
        }

        #endregion

        #region Historique

        /// <summary>
        /// Ecrit une ligne d'historique de la carte (his_carte) with its figures and the reason.
        /// </summary>
        public void SendToReplicateurHisCarte(ContexteMetier Contexte, TypeModification Modification)
        {
            var insert = new InsInsertMagic("his_carte",
                new Field("no_carte", GetCarteClientNoCarte()),
                new Field("no_membre", GetCarteClientNoMembre()),
                new Field("no_typecarte", GetCarteClientNoTypeCarte()),
                new Field("date_modif", DateTime.Now),
                new NumField("typemodification", ((int)Modification).ToString()),
                new NumField("n_point", _Carte["n_point"].ToString()),
                new NumField("n_article", _Carte["n_article"].ToString()),
                new NumField("n_passage", _Carte["n_passage"].ToString()),
                new NumField("vente", StringSQL.FormatSQLDecimal((decimal)_Carte["vente"])));
            Contexte.SendToReplicateur(insert, RepPriorities, RepCommon.Constantes.JobTypes.Object);
        }

        /// <summary>
        /// Aligne la carte sur son compte : after a change of the family's account, the card's
        /// history records the figures it now shares.
        /// </summary>
        public void AlignementCarte(ContexteMetier Contexte)
        {
            SendToReplicateurHisCarte(Contexte, TypeModification.Alignement);
        }

        #endregion

        class Ref_Carte : TRefTable
        {
            public Ref_Carte() : base("carte")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new Ref_CodeCarte());
                    new TClassTables(e.Parent, new TRefTable("cartepointflottant") { TypeRW = TypeRW.Read });
                    e.Parent.SetLecture("n_point", 0);
                    e.Parent.SetLecture("n_article", 0);
                    e.Parent.SetLecture("n_passage", 0);
                    e.Parent.SetLecture("total_article", 0);
                    e.Parent.SetLecture("total_passage", 0);
                    e.Parent.SetLecture("cptbonus", 0);
                    e.Parent.SetLecture("vente", 0m);
                    e.Parent.SetLecture("total_vente", 0m);
                    e.Parent.SetLecture("montant_cadeaux", 0m);
                };
            }
        }

        class Ref_CodeCarte : TRefTable
        {
            public Ref_CodeCarte() : base("codecarte")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTable(e.Parent, new TRefTable("code") { TypeRW = TypeRW.Read });
                };
            }
        }
    }
}
