using System.Collections.Generic;
using NetworkLayer.Comm;
using RepClient;

namespace LienSGBDM
{
    /// <summary>
    /// Service de réplication auquel le poste est lié : its host (name or address, an IPv6
    /// address without brackets), its web API with the session opened on it, and the licence it
    /// runs under.
    /// The user logged on the linked service, and the rights of its profile.
    /// </summary>
    public partial class LienReplicateur
    {
        /// <summary>
        /// Host of the service, "" until linked.
        /// </summary>
        public string Host { get; set; } = "";

        /// <summary>
        /// Web API of the service, carrying the session.
        /// </summary>
        public WebAPI WebAPI { get; set; }

        /// <summary>
        /// Licence of the service.
        /// </summary>
        public IOLicence.IOLicence CurrentLicence { get; set; }

        private readonly Dictionary<string, List<VNWClient.NoticeInterceptor>> _Notices = new Dictionary<string, List<VNWClient.NoticeInterceptor>>();
        private VNWClient _NoticeClient;

        /// <summary>
        /// Link on which the service sends its notices ("NEWMSG", ...); null when there is none.
        /// </summary>
        public VNWClient NoticeClient
        {
            get { return _NoticeClient; }
            set
            {
                _NoticeClient = value;
                lock (_Notices)
                    foreach (string head in _Notices.Keys)
                        _Listen(head);
            }
        }

        /// <summary>
        /// Hands the service's notices with this head to the interceptor, until
        /// StopInterceptNotice.
        /// </summary>
        public void InterceptNotice(string NoticeHead, VNWClient.NoticeInterceptor Interceptor)
        {
            lock (_Notices)
            {
                List<VNWClient.NoticeInterceptor> list;
                if (!_Notices.TryGetValue(NoticeHead, out list))
                {
                    _Notices[NoticeHead] = list = new List<VNWClient.NoticeInterceptor>();
                    _Listen(NoticeHead);
                }
                list.Add(Interceptor);
            }
        }

        public void StopInterceptNotice(string NoticeHead, VNWClient.NoticeInterceptor Interceptor)
        {
            lock (_Notices)
            {
                List<VNWClient.NoticeInterceptor> list;
                if (_Notices.TryGetValue(NoticeHead, out list))
                    list.Remove(Interceptor);
            }
        }

        private void _Listen(string NoticeHead)
        {
            _NoticeClient?.InterceptNotice(NoticeHead, (client, head, data) =>
            {
                List<VNWClient.NoticeInterceptor> list;
                lock (_Notices)
                    list = _Notices.TryGetValue(head, out list) ? new List<VNWClient.NoticeInterceptor>(list) : new List<VNWClient.NoticeInterceptor>();
                bool handled = false;
                foreach (VNWClient.NoticeInterceptor interceptor in list)
                    handled |= interceptor(client, head, data);
                return handled;
            });
        }

        public class Utilisateur
        {
            /// <summary>
            /// Profile number (profil.no_profil).
            /// </summary>
            public string No_Profil = "";

            /// <summary>
            /// Name the user logs on with; recipients of internal messages are given by it.
            /// </summary>
            public string Name = "";
        }

        /// <summary>
        /// Null until a user has logged on.
        /// </summary>
        public Utilisateur CurrentUser { get; set; }

        public IOLicence.Rights CurrentRights { get; set; }
    }
}
