using System.ComponentModel;

namespace piu_Referencier.ExportationEDI
{
    /// <summary>
    /// Genre d'export EDI: restocking in the new mode (store codes API/ADJ and ZZZ) or the
    /// packaging mode (store codes PQ and X47).
    /// </summary>
    public enum TypeExportEdit
    {
        [Description("Réassort mode nouveau")]
        ReassortModeNouveau = 0,
        [Description("Mode condition")]
        ModeCondition = 1,
    }
}
