using System.Collections.Generic;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Mode de règlement (table reglement): its kind (type_reg), its labels and its behaviour
    /// (flag), saved through the replication. Kinds and labels are kept in lower case, as the
    /// program writes them (Reglement_4_03 lowered the kinds) and shows them styled.
    /// </summary>
    public class MetierReglement : CMetier
    {
        private TClassTable _Reglement;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Reglement = new TClassTable(Parent, new Ref_Reglement(), ContexteCMetier);
            return new[] { _Reglement };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        public void SetReglementComportementReglement(ComportementReglement Comportement)
        {
            _Reglement["flag"] = (int)Comportement;
        }

        public void SetReglementLibelle(string Libelle)
        {
            _Reglement["libelle"] = Libelle.Trim().ToLower();
        }

        public void SetReglementLibelleCourt(string LibelleCourt)
        {
            _Reglement["libellecourt"] = LibelleCourt.Trim().ToLower();
        }

        public void SetReglementTypeReg(string TypeReg)
        {
            _Reglement["type_reg"] = TypeReg.Trim().ToLower();
        }

        class Ref_Reglement : TRefTable
        {
            public Ref_Reglement() : base("reglement")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    e.Parent.SetLecture("flag", 0);
                };
            }
        }
    }
}
