using System.Collections.Generic;
using NetworkLayer.Comm;

namespace LienSGBDM
{
    public partial class LienReplicateur
    {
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
    }
}
