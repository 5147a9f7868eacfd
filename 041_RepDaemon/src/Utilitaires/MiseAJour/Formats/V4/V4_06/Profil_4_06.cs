using System;
using TemplateObjet;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_06
{
    public class Profil_4_06 : ConversionTable
    {
        /// <summary>
        /// Var table.
        /// </summary>
        /// <value></value>
        protected override string Table
        {
            get
            {
                return "profil";
            }
        }

        /// <summary>
        /// Spécifie la version à joindre
        /// </summary>
        /// <value></value>
        protected override decimal Version { get { return 4.0600m; } }

        /// <summary>
        /// Conversion.
        /// </summary>
        /// <param name="ConversionTraitment">Traitement de la conversion</param>
        /// <param name="Progress">Etat de la conversion</param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // Sets the WRITEDOC_DEVIS right to true for every profile. It runs unconditionally, so
            // profiles that had it turned off get it back.
            ChangeRightsForEveryone(ConversionTraitment, true, CSTRights.WRITEDOC_DEVIS);
            Progress.Done++;
        }
    }
}
