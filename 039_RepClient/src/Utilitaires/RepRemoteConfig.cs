using System;

using TemplateObjet;

namespace RepClient.Utilitaires
{
    /// <summary>
    /// Configuration d'un service de réplication tenue par le superviseur : elle est stockée en XML
    /// dans rep_replicateur.repconf (le magasin vient de la colonne no_magasin) ; la copie du
    /// fichier de configuration local sert tant que la base n'en fournit pas.
    /// </summary>
    [Serializable]
    public class RepRemoteConfig : SerializableXml<RepRemoteConfig>
    {
        /// <summary>Magasin géré par le service</summary>
        public string NoMagasin = "";

        /// <summary>Nom d'affichage du service (vide : hôte et port)</summary>
        public string RepAlias = "";

        /// <summary>Description du magasin géré, recalculée à chaque rechargement</summary>
        public string InfoMagasin = "";

        /// <summary>Compression gzip des échanges avec les clients</summary>
        public bool EnableZipping = true;

        /// <summary>Nombre de mots de passe erronés acceptés avant déconnexion</summary>
        public int BadPasswordAccepted = 3;

        /// <summary>Attente, en ms, multipliée par le nombre d'erreurs successives de mot de passe</summary>
        public int BadPasswordDelay = 1000;

        /// <summary>Attente, en secondes, avant une reconnexion au service parent</summary>
        public int SyncReconnectWait = 30;

        /// <summary>Connexions SQL simultanées maximales (0 : sans limite)</summary>
        public int MaxSqlConnections = 20;

        /// <summary>Opérations envoyées simultanément au maximum</summary>
        public int MaxConcurrentOperationsDispatch = 8;

        /// <summary>Transferts de fichiers simultanés maximum pour les clients hors réseau local</summary>
        public int MaxConcurrentTransfert = 2;

        /// <summary>Clients réseau maximum (0 ou moins : calculé d'après les services et les jetons)</summary>
        public int MaximumSlots = 0;

        /// <summary>Charge de réplication (100 pour un maître)</summary>
        public int ChargeReplication = 0;

        /// <summary>Les données du service sont filtrées sur son magasin</summary>
        public bool RepFiltreMagasin = false;

        /// <summary>Envoyer ses opérations avant de recevoir celles du parent à priorité égale</summary>
        public bool SendBeforeReceive = false;

        /// <summary>Téléchargement automatique des mises à jour</summary>
        public bool AutoUpdate = false;

        /// <summary>Les adresses sont résolues par leur nom</summary>
        public bool UseNameResolution = false;

        /// <summary>Le téléchargement de la base passe par le proxy de synchronisation quand il existe</summary>
        public bool UseProxyForSyncIfAvailable = false;

        /// <summary>Pas de proxy de synchronisation sur le réseau local</summary>
        public bool DisableProxyForSyncOnLAN = true;
    }
}
