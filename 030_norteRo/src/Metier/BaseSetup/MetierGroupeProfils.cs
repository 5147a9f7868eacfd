using System.Collections.Generic;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Groupe de profils (table groupe_profils): its name, its rights ("*" for all of them) and
    /// the profiles it holds (rows of groupe_profils_composition), saved through the replication.
    /// The system notifications are sent to the group named after them (MetierMsg.SystemSend).
    /// </summary>
    public class MetierGroupeProfils : CMetier
    {
        private TClassTable _GroupeProfils;
        private TClassTables _Composition;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _GroupeProfils = new TClassTable(Parent, new Ref_GroupeProfils(), ContexteCMetier);
            _Composition = _GroupeProfils.GetTables("groupe_profils_composition");
            return new[] { _GroupeProfils };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        public void SetGroupeProfilsGroupName(string GroupName)
        {
            _GroupeProfils["groupname"] = GroupName;
        }

        public void SetGroupeProfilsRights(string Rights)
        {
            _GroupeProfils["rights"] = Rights;
        }

        /// <summary>
        /// Ajoute ce profil au groupe ; one already in it is not added twice.
        /// </summary>
        public void AddProfil(long No_Profil)
        {
            foreach (TClassTable lien in _Composition)
            {
                if (System.Convert.ToInt64(lien["no_profil"]) == No_Profil)
                    return;
            }
            _Composition.AddNewClassTable()["no_profil"] = No_Profil;
        }

        class Ref_GroupeProfils : TRefTable
        {
            public Ref_GroupeProfils() : base("groupe_profils")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new TRefTable("groupe_profils_composition") { TypeRW = TypeRW.Read, TypeInsWrite = TypeInsWrite.Lien });
                    e.Parent.SetLecture("rights", "");
                };
            }
        }
    }
}
