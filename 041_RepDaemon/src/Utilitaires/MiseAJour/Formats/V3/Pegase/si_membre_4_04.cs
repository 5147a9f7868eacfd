/*
 * Applies V4.V4_04.si_membre_4_04.sql for si_membre at version 4.044, with DoTransaction answering
 * true and an empty CleanUp.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class si_membre_4_04 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "si_membre";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 4.044M;
            }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            this.ExecuteSQLScript(ConversionTraitment, "V4.V4_04.si_membre_4_04.sql");
        }
    }
}
