using System.ComponentModel;

namespace norroZo.MetaCentral
{
    /// <summary>
    /// Comportement d'une base dans l'échange de clients entre bases : the prefix of the
    /// customer keys the exchange uses, and the store given to the customers it brings in.
    /// </summary>
    public class MetaComportement
    {
        [Description("Préfixe des clés des clients échangés")]
        public string PrefixClient = "meta";

        [Description("Code du magasin des clients importés")]
        public string CodeMagasinCLient = "";
    }
}
