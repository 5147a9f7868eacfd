using RepClient;
using RepGestionBase;
using TemplateObjet;

namespace LienSGBDM
{
    /// <summary>
    /// Contexte métier du poste : on behalf of the user logged on it (CurrentUser's parameters and
    /// profile), its connection taken from SGBDM.ListeConnexions when it first queries (none
    /// while the front end is not linked) and given back when the context is disposed.
    /// </summary>
    public class ContexteFrontEnd : ContexteMetier
    {
        public ContexteFrontEnd(ProgressTraitment ProgressTraitment)
            : base(ProgressTraitment, Environnement())
        {
        }

        private static RepEnvironment Environnement()
        {
            var user = Parametre.CurrentUser.Params;
            return new RepEnvironment(null) { Pool = SGBDM.ListeConnexions, UserParams = user, NoProfil = user?.No_Profil, NoMagasin = user?.No_Magasin };
        }

        /// <summary>
        /// Web API of the service the front end is linked to; null while not linked.
        /// </summary>
        public WebAPI WebAPI
        {
            get { return SGBDM.Replicateur?.WebAPI; }
        }
    }
}
