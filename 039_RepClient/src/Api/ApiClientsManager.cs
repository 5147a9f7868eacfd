using System;
using System.Collections.Concurrent;

namespace RepClient.Api
{
    /// <summary>
    /// Clients des API REST d'un même service : un client par type, tous sur la même adresse et
    /// avec les mêmes identifiants
    /// </summary>
    public class ApiClientsManager
    {
        /// <summary>
        /// Client HTTP partagé pour les accès directs (sauvegardes distantes...)
        /// </summary>
        public static readonly System.Net.Http.HttpClient HttpClient = new System.Net.Http.HttpClient();

        readonly ConcurrentDictionary<Type, IApiClient> _Clients = new ConcurrentDictionary<Type, IApiClient>();
        Uri _Host;
        string _SessionToken;
        string _CertificateFingerPrint;

        /// <summary>
        /// Change l'adresse du service ; les clients déjà créés sont repositionnés
        /// </summary>
        public void Init(string host)
        {
            _Host = new Uri(host);
            foreach (var client in _Clients.Values)
                Configure(client);
        }

        /// <summary>
        /// Change les identifiants ; les clients déjà créés les reçoivent. Un argument null garde
        /// la valeur en place.
        /// </summary>
        public void SetCredentials(string sessionToken = null, string currentTrentCertificateFingerPrint = null)
        {
            if (sessionToken != null)
                _SessionToken = sessionToken;
            if (currentTrentCertificateFingerPrint != null)
                _CertificateFingerPrint = currentTrentCertificateFingerPrint;
            foreach (var client in _Clients.Values)
                Configure(client);
        }

        /// <summary>
        /// Le client de type T, créé et configuré au premier appel
        /// </summary>
        public T GetApi<T>() where T : IApiClient, new()
        {
            return (T)_Clients.GetOrAdd(typeof(T), t => Configure(new T()));
        }

        IApiClient Configure(IApiClient client)
        {
            if (_Host != null)
                client.Init(_Host);
            if (_SessionToken != null)
                client.SetSessionToken(_SessionToken);
            client.SetPinnedCertificate(_CertificateFingerPrint);
            return client;
        }
    }
}
