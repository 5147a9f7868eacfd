using System;
using System.Collections.Generic;
using RepGestionBase;

namespace RepDaemon
{
    /// <summary>
    /// Procédure de calcul appliquée aux lignes lues d'une série de graphe (ProcCal d'un
    /// GridGUIDParams), créée par son nom de type dans ConnecteurWebFrom.
    /// </summary>
    public interface IProcCal
    {
        /// <summary>
        /// Retourne les lignes à afficher, calculées depuis les lignes lues.
        /// </summary>
        List<Dictionary<string, Object>> GetData(ContexteMetier ContexteMetier, List<Dictionary<string, Object>> ListDonnees);
    }
}
