/*
 * Installs the invcode trigger logic by running the embedded script
 * V4.V4_03.TriggerInvCode_4_03.sql at version 4.04. DoTransaction and CleanUp are not overridden,
 * so the base class defaults apply to this step.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class InvCode_4_04 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "invcode";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 4.040000M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.ExecuteSQLScript(ConversionTraitment, "V4.V4_03.TriggerInvCode_4_03.sql");
            Progress.Done++;
        }
    }
}
