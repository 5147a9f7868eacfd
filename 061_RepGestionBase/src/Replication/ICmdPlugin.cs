using System.Data.Common;
using System.Globalization;
using IOLicence;
using TemplateObjet;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Traitement d'un plug-in lancé par un poste de travail (commande PLUGIN).
    /// </summary>
    public interface ICmdPlugin
    {
        /// <summary>
        /// Droits nécessaires pour lancer le traitement
        /// </summary>
        CSTRights[] NeedRights();

        string GetTraitmentName();

        /// <summary>
        /// Exécute le traitement avec les arguments du poste de travail ; returns what the
        /// replication gave, or null.
        /// </summary>
        NoReturns Run(ProgressTraitment tt, RepEnvironment Environment, DbConnection SqlConnection, CultureInfo Culture, string[] Arguments);
    }
}
