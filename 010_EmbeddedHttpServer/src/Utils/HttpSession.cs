namespace EmbeddedHttpServer.Utils
{
    using System;
    using logger;

    /// <summary>
    /// Session HTTP : retrouvée d'une requête à l'autre par son identifiant (cookie <see cref="HttpSessionsManager.COOKIE_NAME"/>
    /// ou jeton d'API), elle expire après une durée d'inactivité.
    /// </summary>
    public class HttpSession
    {
        /// <summary>
        /// Durée d'inactivité par défaut avant expiration
        /// </summary>
        public static readonly TimeSpan DEFAULT_MAX_IDLE_TIME = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Identifiant de la session
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// Durée d'inactivité avant expiration
        /// </summary>
        public TimeSpan MaxIdleTime { get; private set; }

        /// <summary>
        /// Date du dernier usage (UTC)
        /// </summary>
        public DateTime LastAccess { get; private set; } = DateTime.UtcNow;

        /// <summary>
        /// Vrai si la session n'a pas servi depuis plus de <see cref="MaxIdleTime"/>
        /// </summary>
        public bool IsExpired => DateTime.UtcNow - LastAccess > MaxIdleTime;

        /// <summary>
        /// Construire une session
        /// </summary>
        /// <param name="id">identifiant de la session, un GUID s'il n'est pas donné</param>
        /// <param name="maxIdleTime">durée d'inactivité avant expiration, <see cref="DEFAULT_MAX_IDLE_TIME"/> s'il n'est pas donné</param>
        public HttpSession(string id = null, TimeSpan? maxIdleTime = null)
        {
            ID = id ?? Guid.NewGuid().ToString("N");
            MaxIdleTime = maxIdleTime ?? DEFAULT_MAX_IDLE_TIME;
        }

        internal void Touch()
        {
            LastAccess = DateTime.UtcNow;
        }

        /// <summary>
        /// Renseigne le journal d'une requête qui utilise cette session
        /// </summary>
        public virtual void SetLogInformation(ULog logs)
        {
        }

        /// <summary>
        /// Appelé quand la session est détruite ou expire
        /// </summary>
        public virtual void Close()
        {
        }
    }
}
