using RepCommon;
using TemplateObjet.ParamsControl;

namespace Listes
{
    /// <summary>
    /// Procédure de formatage d'une colonne (ProcedureFormatage.P* or the host's own): from the
    /// profile's parameters, the column that asks and the values read for the cell, the text
    /// shown.
    /// </summary>
    public delegate string ProcStyle(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] Reader);
}
