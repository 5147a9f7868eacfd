namespace norteRo.Metier.Produit
{
    /// <summary>
    /// Type d'un code d'article (code.type) : 1 is the article's gencod, the barcode its size is
    /// scanned by (RepCommon.ConditionCode lists the other types).
    /// </summary>
    public enum TTypeDeCode
    {
        CodeBarre = 1
    }
}
