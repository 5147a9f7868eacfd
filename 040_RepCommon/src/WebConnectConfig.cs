using System.Collections.Generic;
using System.ComponentModel;

namespace RepCommon
{
    /// <summary>
    /// Réglages d'un partenaire WebConnect pour l'échange de clients et de tickets : as
    /// FreepryConfig, and the stores whose customers it sees (all when empty).
    /// </summary>
    [Description("Configuration WebConnect")]
    public class WebConnectConfig
    {
        [Description("Numéro du magasin des clients créés")]
        public long NoMagasin;

        [Description("Préfixe des clés extérieures des clients")]
        public string Prefix;

        [Description("Création des clients inconnus")]
        public bool ImportClients;

        [Description("Modification des clients trouvés")]
        public bool ModifyClients;

        [Description("Magasins dont les clients sont visibles (tous si vide)")]
        public List<long> NoMagasinsClients = new List<long>();
    }
}
