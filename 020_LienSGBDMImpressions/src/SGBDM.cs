using RepGestionSQL;

namespace LienSGBDM
{
    /// <summary>
    /// Lien du poste avec la base : the pool of connections the front end's readers and filters
    /// work on.
    /// </summary>
    public static partial class SGBDM
    {
        public static SqlConnectionsPool ListeConnexions;
    }
}
