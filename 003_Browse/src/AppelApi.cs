/*
 * Builds the addresses that VegaGecko64's browser opens for the fichephoto service. Each builder
 * first sets a session cookie for the replicator host. It then serialises the request to JSON and
 * URL-encodes it, either as a POST body or in the query string.
 */
using System;
using static RepDaemon.WebService2.ConnecteurWebFrom;
using System.Web;
using System.CodeDom;

namespace Browse
{
    public class AppelApi
    {
        private static String Host()
        {
            String Host = LienSGBDM.SGBDM.Replicateur.Host;
            // A host containing a colon, such as the IPv6 address ::1, becomes [::1] so that it
            // forms a valid URI host.
            if (Host.IndexOf(":")>=0) Host = "[" + Host + "]";
            return Host;
        }

        public static String UriConnect(ComAPIBrowser ComAPIBrowser, out String Post)
        {
            VegaGecko64.WebBrowser.Cookie(AppelApi.Host(), LienSGBDM.SGBDM.Replicateur.WebAPI.SessionID);
            // The caller must send Post as the request body, because only the session id goes in
            // the returned query string.
            Post = String.Format("comapi={0}",HttpUtility.UrlEncode(ComAPIBrowser.ToJSON()));
            return new Uri(LienSGBDM.SGBDM.Replicateur.WebAPI.WebServiceURI + "/fichephoto?sessionId=" + LienSGBDM.SGBDM.Replicateur.WebAPI.SessionID, UriKind.Absolute).AbsoluteUri;
        }
        public static String UriBrowse(ComAPIBrowser ComAPIBrowser)
        {
            VegaGecko64.WebBrowser.Cookie(AppelApi.Host(), LienSGBDM.SGBDM.Replicateur.WebAPI.SessionID);
            return new Uri(LienSGBDM.SGBDM.Replicateur.WebAPI.WebServiceURI + String.Format("/fichephoto?sessionId={0}&comapi={1}", LienSGBDM.SGBDM.Replicateur.WebAPI.SessionID, HttpUtility.UrlEncode(ComAPIBrowser.ToJSON())), UriKind.Absolute).AbsoluteUri;
        }

        public static String[] InfoBrowse(LienSGBDM.ContexteFrontEnd ContexteMetier, ComAPIBrowser ComAPIBrowser)
        {
            try
            {
                // The Guid is URL-encoded so that it survives as a single query parameter.
                var L = ContexteMetier.WebAPI.Get<String[]>(ContexteMetier.ProgressTraitment, String.Format("ConnecteurWebFrom.InfoBrowse?guid={0}", HttpUtility.UrlEncode(ComAPIBrowser.Guid)), new String[] { });
                return L;
            }
            catch (System.Net.WebException x)
            {
                throw x;
            }
        }
    }
}
