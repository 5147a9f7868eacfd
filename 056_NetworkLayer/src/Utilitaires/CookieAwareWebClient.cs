using System;
using System.Net;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// WebClient qui garde les cookies reçus et les renvoie aux requêtes suivantes (sessions).
    /// </summary>
    public class CookieAwareWebClient : WebClient
    {
        public CookieContainer Cookies { get; } = new CookieContainer();

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var http = request as HttpWebRequest;
            if (http != null)
                http.CookieContainer = Cookies;
            return request;
        }
    }
}
