using System.Globalization;
using IOLicence;
using TemplateObjet;
using TemplateObjet.API;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Traitement lancé par un poste de travail (commande TRAITMENT) : the rights it needs are
    /// checked, then it is given a context and run.
    /// </summary>
    public abstract class MAJGeneric
    {
        /// <summary>
        /// Contexte du traitement
        /// </summary>
        protected ContexteReplicateur Contexte { get; private set; }

        /// <summary>
        /// Culture du poste de travail
        /// </summary>
        protected CultureInfo Culture { get; private set; }

        /// <summary>
        /// Argument donné par le poste de travail
        /// </summary>
        protected string Argument { get; private set; }

        /// <summary>
        /// Droits nécessaires pour lancer le traitement
        /// </summary>
        public abstract CSTRights[] NeedRights();

        public abstract string GetTraitmentName();

        public void InitTraitment(ContexteReplicateur Contexte, CultureInfo Culture, string Argument)
        {
            this.Contexte = Contexte;
            this.Culture = Culture;
            this.Argument = Argument;
        }

        /// <summary>
        /// Exécute le traitement ; returns information for the workstation, or null.
        /// </summary>
        public abstract ULogInfo Execute();
    }
}
