namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Options des clients, read from the values of the session.
    /// </summary>
    public class OptionClient
    {
        private readonly IParamsValues _ParamsValues;

        public OptionClient(IParamsValues ParamsValues)
        {
            _ParamsValues = ParamsValues;
        }

        /// <summary>
        /// Type de carte donné aux nouveaux clients (ParamsCarteDefaut, as MetierClient's
        /// Meta-central import reads it), its number; "" for none.
        /// </summary>
        public string CarteDefaut
        {
            get { return _ParamsValues == null ? "" : _ParamsValues.GetString("ParamsCarteDefaut") ?? ""; }
        }
    }
}
