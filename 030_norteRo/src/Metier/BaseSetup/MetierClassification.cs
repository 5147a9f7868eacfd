using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Une classification (table classification): a node of the product tree under its parent
    /// (no_classificationlien), with its code, labels and customs code; a terminal node (branch
    /// end) also carries the size grid, tax group, label and season its models take. Its display
    /// options (options, JSON) and its texts for each web site (si_classification) are saved with
    /// it through the replication.
    /// </summary>
    public class MetierClassification : CMetier
    {
        private TClassTable _Classification;
        private TClassTables _SiClassifications;

        // The parent as last linked: its full code, its label, its terminal flag, and the numbers
        // of the parent and of its ancestors.
        private string _CodeRefParent = "";
        private string _NomParent = "";
        private bool _ParentTerminal;
        private readonly List<long> _Ascendants = new List<long>();
        private bool _AvecModeles;

        private readonly Dictionary<long, SiClassification> _Sites = new Dictionary<long, SiClassification>();

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Classification = new TClassTable(Parent, new Ref_Classification(), ContexteCMetier);
            _SiClassifications = _Classification.GetTables("si_classification");
            return new[] { _Classification };
        }

        /// <summary>
        /// Une classification nouvelle, under the parent of that number (none when null).
        /// </summary>
        public static MetierClassification CreateClassification(ContexteMetier Contexte, long? No_ClassificationLien)
        {
            var metier = new MetierClassification();
            metier._Classification["libelle"] = "";
            metier._Classification["code"] = "";
            metier._Classification["hscode"] = "";
            metier._Classification["terminal"] = false;
            metier._Classification["use"] = 1;
            metier.SetClassificationNoClassificationLien(Contexte, No_ClassificationLien);
            return metier;
        }

        /// <summary>
        /// La classification de ce numéro, with its web-site texts and its parent's.
        /// </summary>
        public static MetierClassification LoadClassification(ContexteMetier Contexte, long No_Classification)
        {
            var metier = new MetierClassification();
            metier.Load(Contexte, new ChampWhere("classification", "classification.no_classification = " + No_Classification));
            metier.LireParent(Contexte, metier.GetClassificationNoClassificationLien());
            metier._AvecModeles = Contexte.SqlGet<bool>("SELECT EXISTS (SELECT 1 FROM modele WHERE no_classification = {0})", No_Classification);
            return metier;
        }

        /// <summary>
        /// An empty classification, for a fiche that has none yet.
        /// </summary>
        public static MetierClassification PourDelete()
        {
            return new MetierClassification();
        }

        #region Champs

        private static long? Numero(object Valeur)
        {
            return Valeur == null || Valeur is DBNull ? (long?)null : Convert.ToInt64(Valeur);
        }

        private static string Texte(object Valeur)
        {
            return Valeur == null || Valeur is DBNull ? "" : Convert.ToString(Valeur);
        }

        public string GetClassificationCode() { return Texte(_Classification["code"]); }
        public void SetClassificationCode(string Code) { _Classification["code"] = Code ?? ""; }

        /// <summary>
        /// Code complet: the parent's full code followed by this one's.
        /// </summary>
        public string GetClassificationCodeRef() { return _CodeRefParent + GetClassificationCode(); }

        public string GetClassificationLibelle() { return Texte(_Classification["libelle"]); }
        public void SetClassificationLibelle(string Libelle) { _Classification["libelle"] = Libelle ?? ""; }

        public string GetClassificationHSCode() { return Texte(_Classification["hscode"]); }
        public void SetClassificationHSCode(string HSCode) { _Classification["hscode"] = HSCode ?? ""; }

        public long? GetClassificationNoGrilleTaille() { return Numero(_Classification["no_grille_taille"]); }
        public void SetClassificationNoGrilleTaille(long? No) { _Classification["no_grille_taille"] = No; }

        public long? GetClassificationNoGroupeTaxe() { return Numero(_Classification["no_groupe_taxe"]); }
        public void SetClassificationNoGroupeTaxe(long? No) { _Classification["no_groupe_taxe"] = No; }

        public long? GetClassificationNoEtiquette() { return Numero(_Classification["no_etiquette"]); }
        public void SetClassificationNoEtiquette(long? No) { _Classification["no_etiquette"] = No; }

        public long? GetClassificationNoSaison() { return Numero(_Classification["no_saison"]); }
        public void SetClassificationNoSaison(long? No) { _Classification["no_saison"] = No; }

        public bool GetClassificationTerminal()
        {
            object terminal = _Classification["terminal"];
            return terminal != null && !(terminal is DBNull) && Convert.ToBoolean(terminal);
        }

        public void SetClassificationTerminal(bool Terminal) { _Classification["terminal"] = Terminal; }

        public long? GetClassificationNoClassificationLien() { return Numero(_Classification["no_classificationlien"]); }

        /// <summary>
        /// Links the classification under the parent of that number (none when null) and reads the
        /// parent's code, label and terminal flag.
        /// </summary>
        public void SetClassificationNoClassificationLien(ContexteMetier Contexte, long? No_ClassificationLien)
        {
            _Classification["no_classificationlien"] = No_ClassificationLien;
            LireParent(Contexte, No_ClassificationLien);
        }

        private void LireParent(ContexteMetier Contexte, long? No_Parent)
        {
            _CodeRefParent = "";
            _NomParent = "";
            _ParentTerminal = false;
            _Ascendants.Clear();
            long? no = No_Parent;
            // Up the tree to the root; a loop in the stored links stops at a number seen.
            while (no.HasValue && !_Ascendants.Contains(no.Value))
            {
                _Ascendants.Add(no.Value);
                long? lien = null;
                string code = "";
                Contexte.SqlForEach("SELECT no_classificationlien, code, libelle, terminal FROM classification WHERE no_classification = {0}", r =>
                {
                    lien = Numero(r.GetValue(0));
                    code = Texte(r.GetValue(1));
                    if (_Ascendants.Count == 1)
                    {
                        _NomParent = Texte(r.GetValue(2));
                        _ParentTerminal = !(r.GetValue(3) is DBNull) && Convert.ToBoolean(r.GetValue(3));
                    }
                }, no.Value);
                _CodeRefParent = code + _CodeRefParent;
                no = lien;
            }
        }

        /// <summary>
        /// Label of the parent, "Parent" without one.
        /// </summary>
        public string GetNomClassificationParent()
        {
            return _NomParent != "" ? _NomParent : "Parent";
        }

        /// <summary>
        /// Label of the classification, "Classification" while it has none.
        /// </summary>
        public string GetNomClassification()
        {
            string libelle = GetClassificationLibelle();
            return libelle != "" ? libelle : "Classification";
        }

        /// <summary>
        /// True when models are filed under the classification: it then stays a branch end.
        /// </summary>
        public bool IsTerminalAssolue()
        {
            return _AvecModeles;
        }

        /// <summary>
        /// Libellé court (labels).
        /// </summary>
        public string LibelleCourt
        {
            get { return Texte(_Classification["libellecourt"]); }
            set { _Classification["libellecourt"] = value ?? ""; }
        }

        /// <summary>
        /// Usable for new products.
        /// </summary>
        public bool Use
        {
            get
            {
                object use = _Classification["use"];
                return use == null || use is DBNull || Convert.ToInt32(use) != 0;
            }
            set { _Classification["use"] = value ? 1 : 0; }
        }

        /// <summary>
        /// Display options by key (stored as JSON in options).
        /// </summary>
        public Dictionary<string, OptionClassification> Options
        {
            get
            {
                string json = Texte(_Classification["options"]);
                if (json.Trim() == "")
                    return new Dictionary<string, OptionClassification>();
                return JsonConvert.DeserializeObject<Dictionary<string, OptionClassification>>(json) ?? new Dictionary<string, OptionClassification>();
            }
            set { _Classification["options"] = JsonConvert.SerializeObject(value ?? new Dictionary<string, OptionClassification>()); }
        }

        #endregion

        /// <summary>
        /// The texts of the classification for the web site of that number, made when it has none
        /// (null when no site is given).
        /// </summary>
        public SiClassification AddSiClassification(long? No_SiSite)
        {
            if (!No_SiSite.HasValue)
                return null;
            SiClassification site;
            if (_Sites.TryGetValue(No_SiSite.Value, out site))
                return site;
            TClassTable ligne = _SiClassifications.FirstOrDefault(t => !t.A_Supprimer && Numero(t["no_si_site"]) == No_SiSite);
            if (ligne == null)
            {
                ligne = _SiClassifications.AddNewClassTable();
                ligne["no_si_site"] = No_SiSite.Value;
                ligne["libelle"] = "";
                ligne["description"] = "";
                ligne["summary"] = "";
                ligne["ordre"] = 0;
            }
            site = new SiClassification(ligne);
            _Sites[No_SiSite.Value] = site;
            return site;
        }

        /// <summary>
        /// Errors: 1 no label, 2 no code, 3 to 6 a branch end without its size grid, label,
        /// season or tax group, 7 the code is a sibling's, 8 the parent is a branch end, 9 the
        /// parent is the classification itself, 10 the parent is under it.
        /// </summary>
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            var erreurs = new List<int>();
            if (GetClassificationLibelle().Trim() == "")
                erreurs.Add(1);
            if (GetClassificationCode().Trim() == "")
                erreurs.Add(2);
            if (GetClassificationTerminal())
            {
                if (!GetClassificationNoGrilleTaille().HasValue) erreurs.Add(3);
                if (!GetClassificationNoEtiquette().HasValue) erreurs.Add(4);
                if (!GetClassificationNoSaison().HasValue) erreurs.Add(5);
                if (!GetClassificationNoGroupeTaxe().HasValue) erreurs.Add(6);
            }
            long? no = _Classification.PrimaryKey;
            long? parent = GetClassificationNoClassificationLien();
            if (GetClassificationCode().Trim() != ""
                && ContexteMetier.SqlGet<bool>("SELECT EXISTS (SELECT 1 FROM classification WHERE quarantaine = 0 AND upper(code) = upper({0}) AND no_classificationlien IS NOT DISTINCT FROM {1} AND no_classification <> {2})",
                    GetClassificationCode().Trim(), parent, no ?? 0L))
                erreurs.Add(7);
            if (parent.HasValue)
            {
                if (_ParentTerminal)
                    erreurs.Add(8);
                if (no.HasValue && parent == no)
                    erreurs.Add(9);
                else if (no.HasValue && _Ascendants.Contains(no.Value))
                    erreurs.Add(10);
            }
            return erreurs;
        }

        /// <summary>
        /// Texts of a classification for one web site (si_classification).
        /// </summary>
        public class SiClassification
        {
            private readonly TClassTable _Ligne;

            internal SiClassification(TClassTable Ligne)
            {
                _Ligne = Ligne;
            }

            public string Libelle
            {
                get { return Texte(_Ligne["libelle"]); }
                set { _Ligne["libelle"] = value ?? ""; }
            }

            public string Description
            {
                get { return Texte(_Ligne["description"]); }
                set { _Ligne["description"] = value ?? ""; }
            }

            /// <summary>
            /// The description, one line an entry.
            /// </summary>
            public string[] Descriptions
            {
                get { return Description.Replace("\r\n", "\n").Split('\n'); }
            }

            public string Summary
            {
                get { return Texte(_Ligne["summary"]); }
                set { _Ligne["summary"] = value ?? ""; }
            }

            public long No_SequencePhoto
            {
                get { return Numero(_Ligne["no_sequencephoto"]) ?? 0; }
                set { _Ligne["no_sequencephoto"] = value == 0 ? (long?)null : value; }
            }

            public int Ordre
            {
                get { object o = _Ligne["ordre"]; return o == null || o is DBNull ? 0 : Convert.ToInt32(o); }
                set { _Ligne["ordre"] = value; }
            }
        }

        /// <summary>
        /// One display option of the classification's products: the key it is stored under and
        /// the values offered.
        /// </summary>
        public class OptionClassification
        {
            public string Key { get; set; }

            public string[] Options { get; set; }
        }

        class Ref_Classification : TRefTable
        {
            public Ref_Classification() : base("classification")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new TRefTable("si_classification") { TypeRW = TypeRW.Read });
                };
            }
        }
    }
}
