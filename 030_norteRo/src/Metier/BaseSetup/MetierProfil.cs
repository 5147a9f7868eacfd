using System;
using RepGestionBase;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Profil utilisateur (table profil), as the web page controllers read it: its store.
    /// </summary>
    public class MetierProfil
    {
        private long _NoMagasin;

        /// <summary>
        /// Le profil de ce numéro ; null s'il n'existe pas. The other arguments (reading options)
        /// are not used.
        /// </summary>
        public static MetierProfil LoadFromProfil(ContexteMetier Contexte, string No_Profil, object Lecture = null, object PluginMetiers = null, object Options = null)
        {
            MetierProfil profil = null;
            Contexte.SqlForEach("SELECT no_magasin FROM profil WHERE no_profil = {0}", r =>
            {
                profil = new MetierProfil { _NoMagasin = r.IsDBNull(0) ? 0 : Convert.ToInt64(r.GetValue(0)) };
            }, Convert.ToInt64(No_Profil));
            return profil;
        }

        public long GetProfilNoMagasin()
        {
            return _NoMagasin;
        }
    }
}
