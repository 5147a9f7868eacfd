using System;
using System.Collections.Generic;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.Import
{
    /// <summary>
    /// Correspondance d'un code fournisseur (table ref_mapping): within a supplier catalogue
    /// setting (no_param_referencier), the code a supplier gives (code_mapping) and the base's own
    /// reference it stands for (no_lien), for one kind of reference (typemapping), saved through
    /// the replication.
    /// </summary>
    public class MetierRefMapping : CMetier
    {
        /// <summary>
        /// Genre de référence (ref_mapping.typemapping). The name is also the suffix of the
        /// older table of that kind and of its columns: ref_categorie1 (code_categorie1,
        /// no_categorie1)..., which param_referencier_8_06 copies from.
        /// </summary>
        public enum TypeRefMapping
        {
            CATEGORIE1 = 0,
            CATEGORIE2 = 1,
            CATEGORIE3 = 2,
            CATEGORIE4 = 3,
            NIVEAU1 = 4,
            NIVEAU2 = 5,
            NIVEAU3 = 6,
            NIVEAU4 = 7,
            COLLECTION = 8,
            MAGASIN = 9,
            MARQUE = 10,
            GRILLETAILLE = 11,
            SAISON = 12,
            RFS = 13,
            FOURNISSEUR = 14,
            PAYS = 15,
        }

        private readonly TypeRefMapping _Type;
        private TClassTable _RefMapping;

        public MetierRefMapping(TypeRefMapping Type) : base(false)
        {
            _Type = Type;
            NewMetier();
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _RefMapping = new TClassTable(Parent, new TRefTable("ref_mapping") { TypeRW = TypeRW.Read }, ContexteCMetier);
            _RefMapping["typemapping"] = (int)_Type;
            return new[] { _RefMapping };
        }

        /// <summary>
        /// Erreurs de CheckData: an empty supplier code, a code already given to another link of
        /// the same kind in the same setting, no setting, no reference of the base.
        /// </summary>
        public enum CheckDataEnError
        {
            CodeVide = 1,
            CodeDejaExistant = 2,
            LienReferencierNull = 3,
            LienTableauReferenceNull = 4,
        }

        /// <summary>
        /// La correspondance de ce numéro; an unknown number leaves it in creation.
        /// </summary>
        public static MetierRefMapping LoadFromRefMapping(ContexteMetier Contexte, string No_RefMapping)
        {
            var mapping = new MetierRefMapping(default(TypeRefMapping));
            long no;
            if (long.TryParse(No_RefMapping, out no))
                mapping.Load(Contexte, no);
            return mapping;
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            var erreurs = new List<int>();
            if (CodeMapping == "")
                erreurs.Add((int)CheckDataEnError.CodeVide);
            else if (ContexteMetier.SqlList<long>("SELECT no_ref_mapping FROM ref_mapping WHERE quarantaine = 0 AND typemapping = {0} AND no_param_referencier = {1} AND code_mapping = {2} AND no_ref_mapping <> {3}",
                         Convert.ToInt32(_RefMapping["typemapping"]), NoParamReferencier ?? 0, CodeMapping, Convert.ToInt64(_RefMapping["no_ref_mapping"] ?? 0L)).Count > 0)
                erreurs.Add((int)CheckDataEnError.CodeDejaExistant);
            if (_RefMapping["no_param_referencier"] == null)
                erreurs.Add((int)CheckDataEnError.LienReferencierNull);
            if (_RefMapping["no_lien"] == null)
                erreurs.Add((int)CheckDataEnError.LienTableauReferenceNull);
            return erreurs;
        }

        public long? NoParamReferencier
        {
            get { return _RefMapping["no_param_referencier"] == null ? (long?)null : Convert.ToInt64(_RefMapping["no_param_referencier"]); }
            set { _RefMapping["no_param_referencier"] = value; }
        }

        public string CodeMapping
        {
            get { return (string)_RefMapping["code_mapping"] ?? ""; }
            set { _RefMapping["code_mapping"] = (value ?? "").Trim(); }
        }

        public long? NoLien
        {
            get { return _RefMapping["no_lien"] == null ? (long?)null : Convert.ToInt64(_RefMapping["no_lien"]); }
            set
            {
                _RefMapping["no_lien"] = value;
                // The mapping screens join the kind's table on the kind's own column (no_marque, ...).
                _RefMapping["no_" + ((TypeRefMapping)Convert.ToInt32(_RefMapping["typemapping"])).ToString().ToLower()] = value;
            }
        }
    }
}
