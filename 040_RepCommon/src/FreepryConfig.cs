using System.ComponentModel;

namespace RepCommon
{
    /// <summary>
    /// Réglages d'un partenaire Freepry pour l'échange de clients : store of the customers it
    /// creates, prefix of its customer keys, and whether it may create or change customers.
    /// </summary>
    [Description("Configuration Freepry")]
    public class FreepryConfig
    {
        [Description("Numéro du magasin des clients créés")]
        public long NoMagasin;

        [Description("Préfixe des clés extérieures des clients")]
        public string Prefix;

        [Description("Création des clients inconnus")]
        public bool ImportClients;

        [Description("Modification des clients trouvés")]
        public bool ModifyClients;
    }
}
