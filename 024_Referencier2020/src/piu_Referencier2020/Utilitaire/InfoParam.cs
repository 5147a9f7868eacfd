namespace piu_Referencier2020.Utilitaire
{
    /// <summary>
    /// Option d'une importation: its name (OptionImportion, e.g. "Separateur", "LigneEntete")
    /// and its value.
    /// </summary>
    public class InfoParam
    {
        public string OptionImportion = "";
        public object Donnee;
    }
}
