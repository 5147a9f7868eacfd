using System.Data.Common;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>
    /// Contexte du service lui-même et de ses tâches (commands, cron tasks, upgrade steps, web
    /// API): a ContexteMetier on the service's environment.
    /// </summary>
    public class ContexteReplicateur : ContexteMetier
    {
        public ContexteReplicateur(ProgressTraitment ProgressTraitment, RepEnvironment RepEnvironment, DbConnection SqlConnection = null)
            : base(ProgressTraitment, RepEnvironment, SqlConnection)
        {
        }

        /// <summary>
        /// Contexte au nom d'un profil ; null for the service itself.
        /// </summary>
        public ContexteReplicateur(ProgressTraitment ProgressTraitment, RepEnvironment RepEnvironment, DbConnection SqlConnection, string NoProfil)
            : base(ProgressTraitment, RepEnvironment, SqlConnection, NoProfil)
        {
        }
    }
}
