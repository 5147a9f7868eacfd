using System;

namespace RepGestionBase.Utilitaire.TacheCron
{
    /// <summary>
    /// Panneau qui connaît la date de dernière exécution de la tâche (given before LoadFromString).
    /// </summary>
    public interface ICronConfControlPlus : ICronConfControl
    {
        void SetLastExecution(DateTime LastExecution);
    }
}
