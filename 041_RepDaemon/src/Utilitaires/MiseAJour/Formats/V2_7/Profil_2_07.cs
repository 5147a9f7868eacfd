using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_7
{
    /// <summary>
    /// Version marker for profil at 2.0701; its conversion does nothing.
    /// </summary>
    class Profil_2_07 : ConversionTable
    {
        protected override string Table
        {
            get { return "profil"; }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0701M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
        }
    }
}
