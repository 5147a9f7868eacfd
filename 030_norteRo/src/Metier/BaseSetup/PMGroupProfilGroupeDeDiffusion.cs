using System;
using norroZo.IMail;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Groupes de diffusion système d'un profil : the groups named after a system notification
    /// (TypeInfoSyst), to which MetierMsg.SystemSend writes.
    /// </summary>
    public class PMGroupProfilGroupeDeDiffusion : PMGroupProfil
    {
        protected override bool Accepte(string NomGroupe)
        {
            TypeInfoSyst type;
            return Enum.TryParse(NomGroupe, true, out type);
        }
    }
}
