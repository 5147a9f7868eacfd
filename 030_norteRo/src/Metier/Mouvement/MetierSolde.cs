using System;
using System.Collections.Generic;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet.ParamsControl;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Plan de solde (table soldeentete): a clearance or a promotion with its dates and its
    /// number of markdowns, the stores it runs in (soldemagasin, with the date of each markdown)
    /// and the price of each article for each markdown (soldeprix: pvs1..pvs6, and p1..p6 the
    /// rate taken off the article's price), saved through the replication.
    /// </summary>
    public class MetierSolde : CMetier
    {
        private TClassTable _Entete;
        private TClassTables _Magasins;

        /// <summary>
        /// Magasins que le plan peut prendre (LoadMagasins)
        /// </summary>
        private readonly HashSet<long> _MagasinsPossibles = new HashSet<long>();

        /// <summary>
        /// Articles du critère chargé (LoadCritMod): their store and their price (pva).
        /// </summary>
        private readonly Dictionary<long, Tuple<long, decimal>> _Articles = new Dictionary<long, Tuple<long, decimal>>();

        protected readonly IParamsValues ParamsValues;

        protected MetierSolde(IParamsValues ParamsValues)
        {
            this.ParamsValues = ParamsValues;
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Entete = new TClassTable(Parent, new Ref_SoldeEntete(), ContexteCMetier);
            _Magasins = _Entete.GetTables("soldemagasin");
            return new[] { _Entete };
        }

        [ErreurAttribut("1 : Le libellé du plan n'est pas défini")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            var erreurs = new List<int>();
            if (string.IsNullOrEmpty(GetSoldeEnteteLibelle()))
            {
                erreurs.Add(1);
            }
            return erreurs;
        }

        /// <summary>
        /// Lit les magasins que le plan peut prendre : those of the base, only the ones not in
        /// the bin when Actifs.
        /// </summary>
        public void LoadMagasins(ContexteMetier Contexte, bool Actifs)
        {
            _MagasinsPossibles.Clear();
            foreach (long no in Contexte.SqlList<long>("SELECT no_magasin FROM magasin WHERE NOT {0} OR quarantaine = 0", Actifs))
            {
                _MagasinsPossibles.Add(no);
            }
        }

        /// <summary>
        /// Met ce magasin dans le plan, not checked yet (SetMagasinCheck), with the plan's dates
        /// as its first markdown date and end; gives its number in the plan, the same when it is
        /// there already, or null for a store LoadMagasins did not give.
        /// </summary>
        public MagicNumber AddMagasin(long No_Magasin)
        {
            if (!_MagasinsPossibles.Contains(No_Magasin))
            {
                return null;
            }
            TClassTable magasin = Magasin(No_Magasin);
            if (magasin == null)
            {
                magasin = _Magasins.AddNewClassTable();
                magasin["no_magasin"] = No_Magasin;
                magasin["date1"] = _Entete["date_debut"];
                magasin["date_fin"] = _Entete["date_fin"];
                magasin.Delete();
            }
            return magasin.MagicNumber;
        }

        /// <summary>
        /// Prend (Check) ou retire ce magasin du plan ; only the checked ones are saved.
        /// </summary>
        public void SetMagasinCheck(MagicNumber Magasin, bool Check)
        {
            TClassTable magasin = _Magasins[Magasin];
            if (Check)
            {
                magasin.Restore();
            }
            else
            {
                magasin.Delete();
            }
        }

        private TClassTable Magasin(long No_Magasin)
        {
            foreach (TClassTable magasin in _Magasins)
            {
                if (Convert.ToInt64(magasin["no_magasin"]) == No_Magasin)
                {
                    return magasin;
                }
            }
            return null;
        }

        /// <summary>
        /// Lit les articles de ce critère (modèle et couleur), whose prices SetSoldePrixPVSX then
        /// sets.
        /// </summary>
        public void LoadCritMod(ContexteMetier Contexte, string No_CritMod)
        {
            _Articles.Clear();
            Contexte.SqlForEach("SELECT no_article, no_magasin, pva FROM article WHERE no_critmod = {0}", r =>
            {
                _Articles[r.GetInt64(0)] = Tuple.Create(r.IsDBNull(1) ? 0L : r.GetInt64(1), r.IsDBNull(2) ? 0m : Convert.ToDecimal(r.GetValue(2)));
            }, long.Parse(No_CritMod));
        }

        /// <summary>
        /// Prix de l'article à la démarque Slot (1 to 6), in the plan's row of its store; with
        /// CalculTaux the rate of that markdown too (p1..p6: the share of its price taken off, in
        /// percent). An article of the loaded criterion only, in a store checked in the plan.
        /// </summary>
        public void SetSoldePrixPVSX(long No_Article, int Slot, decimal PVS, bool CalculTaux)
        {
            Tuple<long, decimal> article;
            if (!_Articles.TryGetValue(No_Article, out article))
            {
                return;
            }
            TClassTable magasin = Magasin(article.Item1);
            if (magasin == null || magasin.A_Supprimer)
            {
                return;
            }
            TClassTable prix = null;
            foreach (TClassTable p in magasin.GetTables("soldeprix"))
            {
                if (Convert.ToInt64(p["no_article"]) == No_Article)
                {
                    prix = p;
                    break;
                }
            }
            if (prix == null)
            {
                prix = magasin.GetTables("soldeprix").AddNewClassTable();
                prix["no_article"] = No_Article;
            }
            prix["pvs" + Slot] = PVS;
            if (CalculTaux && article.Item2 != 0)
            {
                prix["p" + Slot] = Math.Round((article.Item2 - PVS) * 100 / article.Item2, 4);
            }
        }

        public void SetSoldeEnteteCode(string Code)
        {
            _Entete["code"] = Code;
        }

        public void SetSoldeEnteteLibelle(string Libelle)
        {
            _Entete["libelle"] = Libelle.Trim().ToLower();
        }

        public string GetSoldeEnteteLibelle()
        {
            return (string)_Entete["libelle"];
        }

        public void SetSoldeEnteteInternet(bool Internet)
        {
            _Entete["internet"] = Internet;
        }

        public void SetSoldeEnteteMagasin(bool Magasin)
        {
            _Entete["magasin"] = Magasin;
        }

        public void SetSoldeEntetePromotion(bool Promotion)
        {
            _Entete["promotion"] = Promotion;
        }

        /// <summary>
        /// Nombre de démarques du plan (1 to 6)
        /// </summary>
        public void SetSoldeEnteteNDemarque(int NDemarque)
        {
            _Entete["ndemarque"] = NDemarque;
        }

        public void SetEnteteSoldeDateDebut(DateTime Date)
        {
            _Entete["date_debut"] = Date;
        }

        public void SetEnteteSoldeDateFin(DateTime Date)
        {
            _Entete["date_fin"] = Date;
        }

        class Ref_SoldeEntete : TRefTable
        {
            public Ref_SoldeEntete() : base("soldeentete")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new Ref_SoldeMagasin());
                    e.Parent.SetLecture("libelle", "");
                };
            }
        }

        class Ref_SoldeMagasin : TRefTable
        {
            public Ref_SoldeMagasin() : base("soldemagasin")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new TRefTable("soldeprix") { TypeRW = TypeRW.Read });
                };
            }
        }
    }
}
