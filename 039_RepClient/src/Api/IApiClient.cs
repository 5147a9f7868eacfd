using System;

namespace RepClient.Api
{
    /// <summary>
    /// Client d'une API REST d'un service de réplication, créé et configuré par ApiClientsManager
    /// </summary>
    public interface IApiClient
    {
        /// <summary>Adresse racine du service visé</summary>
        void Init(Uri host);

        /// <summary>Jeton de session HTTP (en-tête X-API-Token)</summary>
        void SetSessionToken(string token);

        /// <summary>Empreinte du certificat attendu du serveur</summary>
        void SetPinnedCertificate(string fingerprint);
    }
}
