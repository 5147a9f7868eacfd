using System;
using System.Collections.Generic;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Groupe de taxe (table groupe_taxe) with its tax for each country or province (taxe) and
    /// the rates of each tax (tauxtaxe: taux, and taux2 for a second tax such as the Canadian
    /// provincial ones, from their date), saved through the replication.
    /// </summary>
    public class MetierGroupeTaxe : CMetier
    {
        private TClassTable _GroupeTaxe;
        private TClassTables _Taxes;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _GroupeTaxe = new TClassTable(Parent, new Ref_GroupeTaxe(), ContexteCMetier);
            _Taxes = _GroupeTaxe.GetTables("taxe");
            return new[] { _GroupeTaxe };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// Le groupe de ce numéro with its taxes and rates; an unknown number leaves the object
        /// in creation (IsCreation).
        /// </summary>
        public static MetierGroupeTaxe LoadFromGroupeTaxe(ContexteMetier Contexte, string No_GroupeTaxe)
        {
            var groupe = new MetierGroupeTaxe();
            long no;
            if (long.TryParse(No_GroupeTaxe, out no))
            {
                groupe.Load(Contexte, no);
            }
            return groupe;
        }

        /// <summary>
        /// Ajoute au groupe un taux pour ce pays, from today: to the group's tax for the country,
        /// or to a new one named after the country's tax (pays.nomtaxe1). Rates are fractions
        /// (0.05 for 5 %).
        /// </summary>
        public void AddPays(ContexteMetier Contexte, long No_Pays, decimal Taux, decimal Taux2)
        {
            TClassTable taxe = null;
            foreach (TClassTable t in _Taxes)
            {
                if (!t.A_Supprimer && Convert.ToInt64(t["no_pays"]) == No_Pays)
                {
                    taxe = t;
                    break;
                }
            }
            if (taxe == null)
            {
                taxe = _Taxes.AddNewClassTable();
                taxe["no_pays"] = No_Pays;
                taxe["libelle"] = Contexte.SqlGet<string>("SELECT nomtaxe1 FROM pays WHERE no_pays = {0}", No_Pays) ?? "";
            }
            TClassTable taux = taxe.GetTables("tauxtaxe").AddNewClassTable();
            taux["date"] = DateTime.Today;
            taux["taux"] = Taux;
            taux["taux2"] = Taux2;
        }

        class Ref_GroupeTaxe : TRefTable
        {
            public Ref_GroupeTaxe() : base("groupe_taxe")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new Ref_Taxe());
                };
            }
        }

        class Ref_Taxe : TRefTable
        {
            public Ref_Taxe() : base("taxe")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new TRefTable("tauxtaxe") { TypeRW = TypeRW.Read });
                    e.Parent.SetLecture("libelle", "");
                };
            }
        }
    }
}
