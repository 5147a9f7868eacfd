/*
 * Registers the detentrer step at version 8.509, which runs one embedded script inside a
 * transaction and reports one unit of work.
 */
using RepGestionBase;
using RepGestionSQL;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class detentrer : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "detentrer";
            }
        }
        protected override decimal Version
        {
            get
            {
                return 8.509m;
            }
        }
        protected override bool DoTransaction()
        {
            return true;
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // As a decimal, 8.509 sorts above every other version in these files, including 8.05
            // and 8.0501.
            ExecuteSQLScript(ConversionTraitment, "V8.V8_02.DetEntrer_8_05.sql");
        }
    }
}
