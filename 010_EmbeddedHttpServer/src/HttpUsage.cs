/*
 * Holds one HTTP connection's state: the caller's address, the listen address that took it, link
 * type and status, the method, URL and session name of its current or last request, its connect
 * and last-activity times in UTC, and counts of requests and of bytes read and written. Every
 * field is public and carries a Description attribute, so any tool that reads these attributes can
 * label each value.
 */
namespace EmbeddedHttpServer
{
    using System;
    using System.ComponentModel;
    using EmbeddedHttpServer.Constants;

    /// <summary>
    /// Description de l'usage d'une connexion HTTP en cours
    /// </summary>
    [Description("Description d'une connexion HTTP en cours")]
    public class HttpUsage
    {
        [Description("Adresse de l'appelant")]
        public string RemoteEndPoint;

        [Description("Adresse d'écoute qui a reçu la connexion")]
        public string ListenAddress;

        [Description("Type de lien réseau")]
        public LinkType LinkType;

        [Description("Etat de la connexion")]
        public HttpClientStatus Status;

        [Description("Méthode de la requête en cours ou de la dernière requête")]
        public string Method;

        [Description("Adresse de la requête en cours ou de la dernière requête")]
        public string Url;

        [Description("Nom de la session de la requête en cours ou de la dernière requête")]
        public string SessionName;

        [Description("Date de connexion (UTC)")]
        public DateTime ConnectedSince;

        [Description("Date de la dernière activité (UTC)")]
        public DateTime LastActivity;

        [Description("Nombre de requêtes traitées sur cette connexion")]
        public int Requests;

        /// <summary>
        /// The byte counters are long, so they can pass the int range on a long-lived connection.
        /// </summary>
        [Description("Octets lus")]
        public long Readed;

        [Description("Octets écrits")]
        public long Written;
    }
}
