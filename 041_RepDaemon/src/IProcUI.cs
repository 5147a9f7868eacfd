using RepGestionBase;

namespace RepDaemon
{
    /// <summary>
    /// Procédure qui fournit les lignes d'une grille web (type de données «ProcUI» d'un
    /// GridGUIDParams), créée par son nom de type dans ConnecteurWebFrom.
    /// </summary>
    public interface IProcUI
    {
        /// <summary>
        /// Lignes de la grille.
        /// </summary>
        object[] GetData(ContexteReplicateur ContexteMetier);
    }
}
