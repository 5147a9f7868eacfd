namespace EmbeddedHttpServer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Configuration du serveur HTTP
    /// </summary>
    public class HttpConfig
    {
        /// <summary>
        /// Adresses d'écoute séparées par des espaces, de la forme http://adresse:port/ ou https://adresse:port/
        /// </summary>
        public string BindAddressesList { get; set; } = "";

        /// <summary>
        /// Dossier où sont rangés les certificats SSL (un fichier &lt;domaine&gt;.pfx par domaine)
        /// </summary>
        public string SSLCertsStorePath { get; set; }

        /// <summary>
        /// Les adresses d'écoute lues dans <see cref="BindAddressesList"/>
        /// </summary>
        public IEnumerable<ListenAddressDirective> BindAddresses
        {
            get
            {
                var result = new List<ListenAddressDirective>();
                foreach (string address in (BindAddressesList ?? "").Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var directive = ListenAddressDirective.Parse(address);
                    if (!result.Contains(directive))
                    {
                        result.Add(directive);
                    }
                }
                return result;
            }
        }
    }
}
