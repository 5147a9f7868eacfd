namespace piu_Referencier2020.Common
{
    /// <summary>
    /// Genre de valeur d'une option d'importation (InfoParam.Donnee), which says how the import
    /// settings screen shows and edits it (see TagTParam).
    /// </summary>
    public enum TypeParam
    {
        SBB,
        Numeric,
        SBB_Enum,
        AlenaGroupe,
        Boolean,
        Departement,
        Langue,
        Pays,
        RegleArrondis,
    }
}
