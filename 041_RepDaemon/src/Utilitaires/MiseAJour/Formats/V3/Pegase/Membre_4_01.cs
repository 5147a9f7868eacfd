using System;
using TemplateObjet;
using RepCommon;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>
    /// Version 4.01000 step keeping one leader per customer family.
    /// </summary>
    class Membre_4_01 : ConversionTable
    {
        protected override String Table { get { return "Membre"; } }

        /// <summary>
        /// IPSREV ACTUEL = 40.0.1.9222
        /// Que l'on considere comme la version 4.0.1.0000
        /// </summary>
        protected override decimal Version { get { return new decimal(401000, 0, 0, false, 5); } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            //Seul le premier client d'une famille reste "Chef"
            SQLExecuteNoError("update membre SET chef = false WHERE no_membre <> (SELECT min(m.no_membre) FROM membre AS m WHERE m.no_familleclient = membre.no_familleclient)");

            Progress.Done++;
        }
    }
}
