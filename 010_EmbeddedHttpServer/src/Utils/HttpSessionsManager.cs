namespace EmbeddedHttpServer.Utils
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using EmbeddedHttpServer.Core;

    /// <summary>
    /// Registre des sessions HTTP ouvertes
    /// </summary>
    public class HttpSessionsManager
    {
        /// <summary>
        /// Nom du cookie qui porte l'identifiant de session
        /// </summary>
        public const string COOKIE_NAME = "SESSION_ID";

        private readonly ConcurrentDictionary<string, HttpSession> _Sessions = new ConcurrentDictionary<string, HttpSession>();

        /// <summary>
        /// Enregistre une session. Si une réponse est donnée, la session devient celle de la requête et le cookie de
        /// session est envoyé au client.
        /// </summary>
        public void RegisterSession(HttpSession session, HttpResponse response = null)
        {
            if (_Sessions.TryGetValue(session.ID, out HttpSession previous) && previous != session)
            {
                DestroySession(previous);
            }
            // les sessions expirées qui ne sont plus demandées sont fermées ici
            foreach (var kv in _Sessions)
            {
                if (kv.Value.IsExpired)
                {
                    DestroySession(kv.Value);
                }
            }

            session.Touch();
            _Sessions[session.ID] = session;

            if (response != null)
            {
                response.SetCookie(COOKIE_NAME, session.ID);
                response.Request.ReinitSession(session);
            }
        }

        /// <summary>
        /// Retrouve une session par son identifiant ; une session expirée est détruite et n'est pas rendue
        /// </summary>
        public HttpSession FetchById(string id)
        {
            if (id == null || !_Sessions.TryGetValue(id, out HttpSession session))
            {
                return null;
            }

            if (session.IsExpired)
            {
                DestroySession(session);
                return null;
            }

            session.Touch();
            return session;
        }

        /// <summary>
        /// Retire la session du registre et la ferme
        /// </summary>
        public void DestroySession(HttpSession session)
        {
            if (session == null)
            {
                return;
            }

            if (((ICollection<KeyValuePair<string, HttpSession>>)_Sessions).Remove(new KeyValuePair<string, HttpSession>(session.ID, session)))
            {
                session.Close();
            }
        }
    }
}
