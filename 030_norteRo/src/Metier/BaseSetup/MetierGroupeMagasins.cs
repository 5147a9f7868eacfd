using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Groupe de magasins (table groupe_magasins) with its stores (link rows of magasin_groupe),
    /// saved through the replication; a new group gets its number from the replication.
    /// </summary>
    public class MetierGroupeMagasins : CMetier
    {
        private TClassTable _GroupeMagasins;
        private TClassTables _Magasins;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _GroupeMagasins = new TClassTable(Parent, new Ref_GroupeMagasins(), ContexteCMetier);
            _Magasins = _GroupeMagasins.GetTables("magasin_groupe");
            return new[] { _GroupeMagasins };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        public void SetGroupeMagasinsLibelle(string Libelle)
        {
            _GroupeMagasins["libelle"] = Libelle;
        }

        /// <summary>
        /// Les magasins du groupe deviennent ceux-ci (by number): the others leave it.
        /// </summary>
        public void SetMagasin(List<string> NoMagasins)
        {
            var wanted = new HashSet<long>(NoMagasins.Select(long.Parse));
            foreach (TClassTable lien in _Magasins.ToList())
            {
                if (!lien.A_Supprimer && !wanted.Remove((long)lien["no_magasin"]))
                {
                    lien.Delete();
                }
            }
            foreach (long no in wanted)
            {
                _Magasins.AddNewClassTable()["no_magasin"] = no;
            }
        }

        /// <summary>
        /// Numéro du groupe ; 0 until it is saved.
        /// </summary>
        public long GetNoGroupeMagasins()
        {
            return (long?)_GroupeMagasins["no_groupe_magasins"] ?? 0;
        }

        class Ref_GroupeMagasins : TRefTable
        {
            public Ref_GroupeMagasins() : base("groupe_magasins")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new TRefTable("magasin_groupe") { TypeRW = TypeRW.Read, TypeInsWrite = TypeInsWrite.Lien });
                    e.Parent.SetLecture("libelle", "");
                };
            }
        }
    }
}
