using System;
using System.Collections.Generic;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.Import
{
    /// <summary>
    /// Référencier fournisseur (table param_referencier): a label, the supplier, and the import
    /// settings (donneexml, an OptionImp as XML) that the import screen reads, saved through the
    /// replication.
    /// </summary>
    public class MetierReferencier : CMetier
    {
        private TClassTable _Referencier;

        public MetierReferencier() : base(false)
        {
            NewMetier();
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Referencier = new TClassTable(Parent, new TRefTable("param_referencier"), ContexteCMetier);
            return new[] { _Referencier };
        }

        /// <summary>
        /// Erreurs de CheckData: no supplier, no label.
        /// </summary>
        public enum CheckDataEnError
        {
            FournisseurNull = 1,
            LibelleVide = 3,
        }

        /// <summary>
        /// Le référencier de ce numéro.
        /// </summary>
        public static MetierReferencier LoadReferencier(ContexteMetier Contexte, long No_Param_Referencier)
        {
            var referencier = new MetierReferencier();
            referencier.Load(Contexte, No_Param_Referencier);
            return referencier;
        }

        /// <summary>
        /// Une copie, à créer, du référencier de ce numéro.
        /// </summary>
        public static MetierReferencier CloneReferencier(ContexteMetier Contexte, long No_Param_Referencier)
        {
            MetierReferencier referencier = LoadReferencier(Contexte, No_Param_Referencier);
            referencier.CloneNew();
            return referencier;
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            var erreurs = new List<int>();
            if (NoFournisseur == null)
                erreurs.Add((int)CheckDataEnError.FournisseurNull);
            if (Libelle.Trim() == "")
                erreurs.Add((int)CheckDataEnError.LibelleVide);
            return erreurs;
        }

        public long? NoParamReferencier
        {
            get { return _Referencier["no_param_referencier"] == null ? (long?)null : Convert.ToInt64(_Referencier["no_param_referencier"]); }
        }

        public string Libelle
        {
            get { return (string)_Referencier["libelle"] ?? ""; }
            set { _Referencier["libelle"] = value ?? ""; }
        }

        public long? NoFournisseur
        {
            get { return _Referencier["no_fournisseur"] == null ? (long?)null : Convert.ToInt64(_Referencier["no_fournisseur"]); }
            set { _Referencier["no_fournisseur"] = value; }
        }

        /// <summary>
        /// Réglages d'importation, en XML (OptionImp).
        /// </summary>
        public string DonneeXml
        {
            get { return (string)_Referencier["donneexml"] ?? ""; }
            set { _Referencier["donneexml"] = value ?? ""; }
        }

        /// <summary>
        /// Référencier dont les correspondances de codes servent à celui-ci; null: les siennes.
        /// </summary>
        public long? NoMappageReferencier
        {
            get { return _Referencier["no_mappage_referencier"] == null ? (long?)null : Convert.ToInt64(_Referencier["no_mappage_referencier"]); }
            set { _Referencier["no_mappage_referencier"] = value; }
        }
    }
}
