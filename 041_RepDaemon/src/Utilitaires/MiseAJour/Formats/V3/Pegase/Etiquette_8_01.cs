/*
 * Migration step for etiquette at version 8.01 that imports label definitions from an XML file
 * embedded in the RepDaemon assembly, passing its stream to MetierEtiquettes.Importation.
 */
using System;
using System.IO;
using System.Reflection;
using norteRo.Metier.BaseSetup;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class Etiquette_8_01 : ConversionTable
    {
        protected override string Table =>
            "etiquette";

        protected override decimal Version =>
            8.01m;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            var contexteReplicateur = GetContexteMetier(ConversionTraitment);

            // GetManifestResourceStream returns null when no resource has this exact name, so
            // moving or renaming the XML changes what Importation receives. The using block closes
            // the stream once the import returns.
            using (Stream stream = Assembly.Load("RepDaemon").GetManifestResourceStream("RepDaemon.Utilitaires.MiseAJour.Formats.V8.V8_01.etiq-t14.xml"))
            {
                MetierEtiquettes.Importation(contexteReplicateur, stream);
            }
        }
    }
}
