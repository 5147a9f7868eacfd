namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Kind of value a parameter holds.
    /// </summary>
    public enum ParamType
    {
        Bool,
        Int,
        Int64,
        Decimal,
        String,
        DateTime,
        Color,
        Font,
        /// <summary>A value of an enum, the type of the default value.</summary>
        Enum,
        /// <summary>The UID of a stored definition (report, label...).</summary>
        ParameterInfoDef,
    }
}
