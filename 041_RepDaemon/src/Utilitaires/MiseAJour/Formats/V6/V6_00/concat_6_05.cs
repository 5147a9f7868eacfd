/*
 * Upgrade step at version 6.05 that removes one database function, the concat that takes two
 * character arguments. The cleanup is empty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class concat_6_05 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "concat";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 6.05M;
            }
        }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {

        }

        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progresion</param>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // PostgreSQL identifies a function by its argument types, so only the (character,
            // character) overload is dropped and other concat functions remain.
            SQLExecuteNoError("DROP FUNCTION concat(character, character);");
        }
    }
}
