namespace LectureCodeBarres
{
    /// <summary>
    /// What a barcode read by ControlCode is resolved to: the article it is printed on, that
    /// article's criterion or its model.
    /// </summary>
    public enum TypeRecherche
    {
        Article,
        CritMod,
        Modele,
    }
}
