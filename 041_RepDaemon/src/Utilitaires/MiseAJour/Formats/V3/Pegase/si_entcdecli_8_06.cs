using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>
    /// Runs the bundled si_entcdecli script for version 8.0604, passing true as its extra flag.
    /// </summary>
    class si_entcdecli_8_06 : ConversionTable
    {
        protected override string Table => "si_entcdecli";

	    protected override decimal Version => 8.0604m;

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
            ExecuteSQLScript(ConversionTraitment, "V8.V8_06.si_entcdecli_8_06.sql", true);
        }
    }
}
