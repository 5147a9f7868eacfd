/*
 * Rewrites the option text of every userguid row, for version 13.0300, which equals 13.03.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class userguid_13_03 : ConversionTable
    {
        protected override string Table
        {
            get { return "userguid"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(13.0300);
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            // nothing
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;

            // replace changes every occurrence in the string, so 'Propriete-Couleur' becomes
            // 'Propriete_Couleur'. A NULL option stays NULL, and a second run finds nothing to
            // change.
            SQLExecute("UPDATE userguid SET option = replace(option, 'Propriete-', 'Propriete_')");
        }
    }

}
