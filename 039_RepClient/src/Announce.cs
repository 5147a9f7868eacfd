using NetworkLayer.Utilitaires;
using System;
using System.Collections.Generic;
using System.Xml.Schema;

using TemplateObjet;
using System.Net;
using System.Linq;
using System.Text;
using System.Net.Sockets;

namespace RepClient
{
	/// <summary>
	/// Annonce du réplicateur
	/// </summary>
	[Serializable]
	public class Announce : SerializableXml<Announce>
	{
        /// <summary>Répliquer une classe donnée pour la recherche</summary>
        public const string class_research = "1";

		/// <summary>Signature unique de l'annonce</summary>
		public const string announce = "discover.polaris.class.1";

		/// <summary>Nom racine de la license</summary>
		public string LicenceID = "";
		public string LicenceName = "n/d";

		/// <summary>Machine expéditrice</summary>
		public string Hostname = "";
		/// <summary>
		/// Empty means no address was resolved or set; SenderIP then falls back to Hostname.
		/// </summary>
		private string _SenderIP = "";
        public string SenderIP { get {
                if (_SenderIP != "")
                    return _SenderIP;
                else
                    return Hostname;
            } }

        /// <summary>
        /// Both flags are set only by SetSenderIP(IPAddress) and describe the address held in
        /// _SenderIP.
        /// </summary>
        private bool _IsLoopBack;
        private bool _SentInIPv6;

        public bool SentInIPv6 { get { return _SentInIPv6; } }
        public bool IsLoopback { get { return _IsLoopBack; } }

        /// <summary>Alias</summary>
        public string Alias = "";

		/// <summary>Port de la réplication</summary>
		public int Port;

        private string _ServiceIPs = "";
        /// <summary>
        /// Cache of GetHostsList; null means stale, so every write to ServiceIPs must go through
        /// the setter to clear it.
        /// </summary>
        private string _CacheHostsLists;
        public string ServiceIPs
        {
            get
            {
                // With no explicit list, the host list is built from SenderIP alone, which may be
                // a hostname that GetHostsList resolves again.
                if (_ServiceIPs == null || _ServiceIPs == "")
                    return SenderIP;
                return _ServiceIPs;
            }
            set
            {
                _ServiceIPs = value;
                _CacheHostsLists = null;
            }
        }

		/// <summary>Constructeur de base</summary>
		public Announce() { }

		/// <summary>Constructeur normal</summary>
		public Announce(string url, int port)
		{
			// Hostname keeps the name as given; SetSenderIP then replaces the sender address only
			// if DNS returns at least one address.
			this.Hostname = url;
            this.Port = port;
            SetSenderIP(url);
        }

        /// <summary>
        /// Constructeur interne lors de la création d'un racé réseau
        /// </summary>
        /// <param name="url"></param>
        /// <param name="port"></param>
        /// <param name="senderIP"></param>
		internal Announce(string url, int port, IPAddress senderIP)
		{
            Hostname = url;
            Port = port;
            SetSenderIP(senderIP);
        }

		/// <summary>Rechercher l'addresse IP associée à la machine du host</summary>
		internal void SetSenderIP(string hostname)
		{
            // A DNS failure or an unknown name is swallowed, leaving the previous _SenderIP and
            // flags untouched.
            List<IPAddress> addr = new List<IPAddress>();
            try
            {
                addr.AddRange(Dns.GetHostAddresses(hostname));
            }
            catch { }

            if (addr.Count > 0) {
                // On place un tri sur les host pour ordonner
                // - On remonte le loopback
                // - Puis l'IPv4 avant l'IPv6
                addr.Sort(
                    delegate (IPAddress a, IPAddress b) {
                        // 4) On remonte le LoopBack
                        if (IPAddress.IsLoopback(a) && IPAddress.IsLoopback(b))
                        {
                            if (a.AddressFamily == AddressFamily.InterNetwork && b.AddressFamily == AddressFamily.InterNetwork)
                                return 0;
                            if (a.AddressFamily == AddressFamily.InterNetwork && b.AddressFamily == AddressFamily.InterNetworkV6)
                                return -1;
                            return 1;
                        }
                        // Any loopback ranks before any non-loopback, whatever its family.
                        if(IPAddress.IsLoopback(a))
                            return -1;
                        if ( IPAddress.IsLoopback(b))
                            return 1;

                        // 2) On remonte le A
                        if (a.AddressFamily == AddressFamily.InterNetwork && b.AddressFamily == AddressFamily.InterNetworkV6)
                            return -1;
                        // 3) On remonte le A
                        if (a.AddressFamily == AddressFamily.InterNetworkV6 && b.AddressFamily == AddressFamily.InterNetwork)
                            return 1;

                        // Same family and same loopback state rank equal; List.Sort is not stable,
                        // so their order among themselves is not kept.
                        return 0;
                    }
                );

                // Only the first address after sorting is kept: loopback first, then IPv4, then
                // IPv6.
                SetSenderIP(addr[0]);
            }
        }

        /// <summary>
        /// Mettre à jour l'IP
        /// </summary>
        /// <param name="senderIP"></param>
		internal void SetSenderIP(IPAddress senderIP)
		{
            // Throws NullReferenceException if senderIP is null; the internal constructor passes
            // its argument straight through.
            _SenderIP = senderIP.ToString();
            _SentInIPv6 = senderIP.AddressFamily == AddressFamily.InterNetworkV6;
            _IsLoopBack = IPAddress.IsLoopback(senderIP);
		}

        /// <summary>
        /// Convertir en string
        /// </summary>
        /// <returns></returns>
		public override string ToString()
		{
			// Alias only affects display; URLToString always gives host:port.
			if (Alias != "")
				return Alias;
			else
				return Hostname + ":" + Port.ToString();
		}
		public string URLToString()
		{
			return Hostname + ":" + Port.ToString();
		}

		/// <summary>
		/// Dire que c'est le même hôte
		/// </summary>
		/// <param name="Other"></param>
		/// <returns></returns>
        public bool IsSameHost(Announce Other)
		{
            if (Other == null)
                return false;

			// Hostname comparison ignores case and surrounding spaces; a null Hostname on either
			// side throws.
			if (Other.Hostname.Trim().ToLower() == this.Hostname.Trim().ToLower() && Other.Port == this.Port)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

        /// <summary>
        /// Mettre à jour cette instance avec la nouvelle
        /// - Depuis le client, l'instance en cours est celle qui vient du timer d'analyse du réseau
        /// - Avec le timer, quelque soit le délais, c'est elle qui gagne
        /// </summary>
        /// <param name="OtherAnnounce"></param>
        public void Update(Announce OtherAnnounce)
        {
            // LicenceName, Alias and Port are always taken from the other announce, even when the
            // addresses are kept.
            LicenceName = OtherAnnounce.LicenceName;
            Alias = OtherAnnounce.Alias;
            Port = OtherAnnounce.Port;

            // Addresses are taken only when the incoming announce came over IPv4 and this one is
            // not loopback, so a local or IPv4 view is not replaced by an IPv6 one.
            if (OtherAnnounce.SentInIPv6 == false && IsLoopback == false)
            {
                Hostname = OtherAnnounce.Hostname;
                _SenderIP = OtherAnnounce._SenderIP;
                // Going through the setter also clears the host list cache.
                ServiceIPs = OtherAnnounce.ServiceIPs;
            }
        }

        /// <summary>
        /// Orders by resolving both hosts again: unresolvable hosts last, then hosts with any IPv6
        /// address last, then loopback first, then IPv6 link-local first. Dns failures are not
        /// caught here.
        /// </summary>
        private int MeilleureIP(NetworkLayer.Utilitaires.VNWURL A, NetworkLayer.Utilitaires.VNWURL B)
        {
            var a = Dns.GetHostAddresses(A.Host);
            var b = Dns.GetHostAddresses(B.Host);

            // An empty resolution sorts after any resolvable host; two empty ones rank equal.
            if (a.Length == 0 || b.Length == 0)
            {
                if (a.Length == 0 && b.Length == 0)
                    return 0;
                if (a.Length == 0)
                    return 1;
                else
                    return -1;
            }

            // En priorité les IPv4
            bool aipv6 = false;
            bool bipv6 = false;
            foreach (var ip in a)
                aipv6 |= ip.AddressFamily == AddressFamily.InterNetworkV6;
            
            foreach (var ip in b)
                bipv6 |= ip.AddressFamily == AddressFamily.InterNetworkV6;

            // A host counts as IPv6 if any of its addresses is IPv6, so a mixed host ranks behind
            // a pure IPv4 host.
            if (aipv6 && !bipv6)
                return 1;
            if (bipv6 && !aipv6)
                return -1;

            // Puis les loopBack en premier
            bool aloopback = false;
            bool bloopback = false;
            foreach (var ip in a)
                aloopback |= IPAddress.IsLoopback(ip);

            foreach (var ip in b)
                bloopback |= IPAddress.IsLoopback(ip);

            if (aloopback && !bloopback)
                return -1;
            if (bloopback && !aloopback)
                return 1;

            // Puis ceux en linklocal en premier
            bool aLinkLocal = false;
            bool bLinkLocal = false;
            foreach (var ip in a)
                aLinkLocal |= ip.IsIPv6LinkLocal;

            foreach (var ip in b)
                bLinkLocal |= ip.IsIPv6LinkLocal;

            if (aLinkLocal && !bLinkLocal)
                return -1;
            if (bLinkLocal && !aLinkLocal)
                return 1;

            return 0;
        }

        /// <summary>
        /// Générer la liste des hosts
        /// </summary>
        /// <returns></returns>
        public string GetHostsList()
        {
            // Read once into a local, so a concurrent ServiceIPs change can at worst cause one
            // rebuild.
            var ret = _CacheHostsLists;
            if (ret == null)
            {
                List<VNWURL> urls = new List<VNWURL>();
                // Comma, semicolon and space all separate entries; empty pieces from repeated
                // separators are skipped.
                foreach (var str in ServiceIPs.Split(new char[] { ',', ';', ' ' }))
                {
                    if (str.Trim() != "")
                    {
                        try
                        {
                            List<IPAddress> newAddr = new List<IPAddress>();

                            IPAddress adr;
                            // Literal IPs are used as they are; names are resolved and each of
                            // their addresses becomes an entry.
                            if (IPAddress.TryParse(str, out adr))
                                newAddr.Add(adr);
                            else
                                newAddr.AddRange(Dns.GetHostAddresses(str));

                            foreach (var ip in newAddr)
                            {
                                var url = new VNWURL();
                                url.Protocol = "null";
                                url.Port = (ushort)this.Port;
                                // A loopback entry is offered only when no sender is known or the
                                // sender is this machine, since a remote peer cannot reach it.
                                if (IPAddress.IsLoopback(ip))
                                {
                                    // Si la boucle retour est utilisée, nous devons avoir l'expéditeur
                                    if (_SenderIP == "")
                                        url.Host = ip.ToString();
                                    else
                                    {
                                        // Nous ne proposons pas l'IP de boucle retour, sauf pour les machines locales
                                        if (NetworkLayer.Comm.VNWNetworks.IsLocalMachine(_SenderIP))
                                            url.Host = ip.ToString();
                                        else
                                            url = null;
                                    }
                                }
                                else if (ip.Equals(IPAddress.Any))
                                    url.Host = SenderIP;
                                else if (ip.Equals(IPAddress.IPv6Any))
                                    url.Host = SenderIP;
                                else
                                    url.Host = ip.ToString();

                                if (url != null)
                                    urls.Add(url);
                            }
                        }
                        catch { }
                    }
                }

                var result = new StringBuilder();
                // On trie les IP pour mettre celles que préfèrent le client dans les autres pour simplifier sont travail
                urls.Sort((a, b) => MeilleureIP(a, b));


                // The string form without protocol is the key, so the same address found through
                // two names is listed once, at its first sorted position.
                var count = new Dictionary<string, bool>();
                foreach (var url in urls)
                {
                    string urlStr = url.ToString(false);
                    if (count.ContainsKey(urlStr) == false)
                    {
                        result.Append(",");
                        result.Append(url.ToString(false));
                        count.Add(urlStr, true);
                    }
                }

                if (result.Length > 0)
                    result.Remove(0, 1);

                ret = result.ToString();
                // An empty result is cached as "" (not null), so it is not rebuilt until
                // ServiceIPs is set again.
                _CacheHostsLists = ret;
            }

			return ret;
		}
	}
}
