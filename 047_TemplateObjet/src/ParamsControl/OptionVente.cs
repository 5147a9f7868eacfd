namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Options de la vente, read from the values of the session.
    /// </summary>
    public class OptionVente
    {
        private readonly IParamsValues _ParamsValues;

        public OptionVente(IParamsValues ParamsValues)
        {
            _ParamsValues = ParamsValues;
        }

        /// <summary>
        /// Parties du libellé des articles vendus (ParamsTypeAffichageVte); none by default.
        /// </summary>
        public TypeAffichageVte TypeAffichageVte
        {
            get { return (TypeAffichageVte)(_ParamsValues == null ? 0 : _ParamsValues.GetInt32("ParamsTypeAffichageVte")); }
        }
    }
}
