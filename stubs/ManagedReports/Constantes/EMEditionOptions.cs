// Stand-in for the options of an edition of the ManagedReports report engine
// (ManagedReports.Constantes.EMEditionOptions), whose engine is not part of the shipped source.
using System;

namespace ManagedReports.Constantes
{
    /// <summary>
    /// Options d'une analyse : its user may change what it selects (VariableSelect), down to the
    /// whole selection (VariableSelectAll); GlobalOption: shared by every profile. Carried with
    /// the edition; the stand-in engine computes an edition the same way whatever they are.
    /// </summary>
    [Flags]
    public enum EMEditionOptions
    {
        None = 0,
        VariableSelect = 1,
        VariableSelectAll = 2,
        GlobalOption = 4,
    }
}
