namespace AvSaisie.Lieur
{
    /// <summary>
    /// Fiche de stock ouverte pour choisir un modèle : it is put in selection mode before it is
    /// shown, and gives the criterion chosen once it closes.
    /// </summary>
    public interface IFormLierFiche
    {
        /// <summary>
        /// Puts the form in model-selection mode.
        /// </summary>
        void ActiveSelectModele();

        /// <summary>
        /// Number of the criterion (critmod) chosen; "" for none.
        /// </summary>
        string NoCritModSelected { get; }
    }
}
