using EmbeddedHttpServer.Utils;
using IOLicence;
using norroZo.Core;
using RepCommon;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using logger;
using WebServiceCore.RestApi;

namespace RepDaemon.WebService2
{
    /// Session de service web.
    public abstract class WebServiceSession : WebSession, IWebServiceSession
    {
        public abstract string NoProfil { get; }

        /// Pour l'EPI comme pour l'API avec l'accès applicatif où le UID est par nature utilisateur et sans lequel 
        /// l'appelant ne pourrait pas noter ses travaux, on se limite au profil utilisateur. Seul le profil est intéressant 
        /// en ce qui concerne les journaux de traces, l'autre utilisateur de la session n'apportant rien.
        public abstract string GetUnifiedID();

        #region notifications

        public class Notification
        {
            public DateTime Date { get; private set; } = DateTime.UtcNow;

            public string UID { get; private set; }
            public string TypeMsg { get; private set; }
            public string Body { get; private set; }

            public Notification() { }
            public Notification( string typeMsg, string body = null )
            {
                UID = Guid.NewGuid().ToString();
                TypeMsg = typeMsg;
                Body = body;
            }
        }

        private List<Notification> _Notifications = null;

        /// <summary>
        /// Notifications stay disabled until the first ConsumePendingNotifications call creates the
        /// list; before that, AddNotification discards everything.
        /// </summary>
        public bool NotificationsEnabled { get { return (_Notifications != null); }  }
        public int NotificationsCount { get { return _Notifications?.Count ?? 0; } }

        public void AddNotification(string typeMsg, string body = null)
        {
            AddNotification(new Notification(typeMsg,body));
        }

        public void AddNotification(Notification notification)
        {
            // The field is read once into a local so the null check and the lock act on the same
            // list.
            List<Notification> notifications = _Notifications;
            if (notifications == null || notification == null )
            {
                return;
            }

            lock (notifications)
            {
                for (int i = 0; i < notifications.Count; i++)
                {
                    // At most one pending notification is kept per TypeMsg; a newer one replaces
                    // the older in its slot, keeping its position.
                    if( notifications[i].TypeMsg == notification.TypeMsg )
                    {
                        notifications[i] = notification;
                        return;
                    }
                }

                notifications.Add(notification);
            }
        }

        public Notification[] ConsumePendingNotifications()
        {
            List<Notification> notifications = _Notifications;
            if (notifications == null)
            {
                // The first consume enables collection and returns an empty array; later calls
                // return and clear whatever has piled up.
                _Notifications = new List<Notification>();
                return new Notification[0];
            }

            Notification[] res;
            // Copying and clearing under one lock means a notification added meanwhile lands
            // either in this batch or the next, never lost or duplicated.
            lock (notifications)
            {
                res = notifications.ToArray();
                notifications.Clear();
            }
            return res;
        }

        #endregion

        /// Empreinte du session ID (jusqu'à avoir une API serveur centrale).
        public string IdHash { get; private set; } = null;

        /// Entreprise connectée.
        private readonly string _ConnectName;
        /// Name getter.
        public string ConnectName
        {
            get
            {
                return _ConnectName;
            }
        }

        protected string _No = null;

        protected string _UnifiedID = null;

        /// Accès unifié.
        public string UnifiedID 
        {
            get
            {
                // Computed lazily and cached; a subclass must return a stable value from
                // GetUnifiedID, because it is never recomputed.
                if( _UnifiedID == null )
                {
                    _UnifiedID = GetUnifiedID();
                }
                return _UnifiedID;
            }
        }

        /// <summary>L'identifiant unifié identifie un service.</summary>
        public bool IsService { get { return UnifiedID.StartsWith("service:"); } }

        /// <summary>L'identifiant unifié identifie un profil.</summary>
        public bool IsProfil { get { return UnifiedID.StartsWith("user:"); } }

        /// <summary>Numéro second identifiant.</summary>
        public string No { get {
                if( _No == null )
                {
                    // Splits only at the first colon, so "api:ab:cd" gives No "ab:cd"; with no
                    // colon, No stays null and is recomputed on each call.
                    string[] split = UnifiedID.Split(new char[] { ':' }, 2);
                    if( split.Length > 1 )
                    {
                        _No = split[1];
                    }
                }
                return _No;
            } }

        public WebServiceSession( string connectName, string epId = null, TimeSpan? maxIdleTime = null ) : base(epId, maxIdleTime)
        {
            _ConnectName = connectName;
            using (SHA1Managed sha1 = new SHA1Managed())
            {
                // Lowercase hex of the SHA-1 of ID, always 40 characters; ID must be set by the
                // base constructor before this runs.
                IdHash = BitConverter.ToString(sha1.ComputeHash(Encoding.ASCII.GetBytes(ID))).Replace("-", "").ToLower();
            }
        }

        /// Vérifie que le "mot de passe" donnée correspond au "mot de passe" en cache
        /// de la session.
        public override bool CheckIdentity(string secret)
        {
            // By default no secret matches, so a subclass must override this for identity checks
            // to succeed.
            return false;
        }

        /// Vérification globale de la session.
        public virtual bool CheckLogOwner(logger.ULog logs)
        {
            return false;
        }

        /// Listeur des messages d'exécution.
        public override void SetLogInformation(ULog logs)
        {
            base.SetLogInformation(logs);
            logs.SetInformation(null, 0, null, LocalSessionNumber, null);
        }

        /// <summary>Vérifier le droit unique d'accès aux informations.</summary>
        public virtual bool CheckRightsForBrowseGUID(string guid)
        {
            return false ;
        }
    }
}
