using System.Collections.Generic;
using RepGestionBase;
using RepMetier;
using TemplateObjet.ParamsControl;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Profil utilisateur (table profil), read only: its number, its user name and its store.
    /// </summary>
    public class MetierProfil : CMetier
    {
        private TClassTable _Profil;

        private MetierProfil(IEnumerable<PluginMetier> PluginMetiers) : base(PluginMetiers)
        {
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Profil = new TClassTable(Parent, new TRefTable("profil") { TypeRW = TypeRW.LECTURE }, ContexteCMetier);
            return new[] { _Profil };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// Le profil de ce numéro ; an unknown number leaves the object in creation (IsCreation),
        /// with no user and no store. The licence and the parameter set are not needed to read
        /// it.
        /// </summary>
        public static MetierProfil LoadFromProfil(ContexteMetier Contexte, string No_Profil, IEnumerable<PluginMetier> PluginMetiers, IOLicence.IOLicence Licence, ParamsSet Set)
        {
            var profil = new MetierProfil(PluginMetiers);
            long no;
            if (long.TryParse(No_Profil, out no))
            {
                profil.Load(Contexte, no);
            }
            return profil;
        }

        /// <summary>
        /// Numéro du profil ; "" when it was not found.
        /// </summary>
        public string GetNoProfil()
        {
            return IsCreation() ? "" : _Profil["no_profil"].ToString();
        }

        public string GetProfilUtilisateur()
        {
            return (string)_Profil["utilisateur"] ?? "";
        }

        /// <summary>
        /// Magasin du profil ; 0 for none.
        /// </summary>
        public long GetProfilNoMagasin()
        {
            return (long?)_Profil["no_magasin"] ?? 0;
        }
    }
}
