using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using logger;

namespace RepClient
{
    /// <summary>
    /// Annonceur réseau : répond aux recherches de services sur le réseau local. Une recherche est
    /// un datagramme UDP contenant Announce.announce envoyé au port DiscoveryPort ; chaque service
    /// inscrit répond à l'expéditeur par un datagramme contenant son annonce en XML.
    /// </summary>
    public class NewAnnouncer
    {
        /// <summary>Port UDP des recherches de services</summary>
        public const int DiscoveryPort = 8579;

        readonly ULog _Logs;
        readonly List<Announce> _Services = new List<Announce>();
        UdpClient _Socket;
        Thread _Thread;

        public NewAnnouncer(ULog logs)
        {
            _Logs = logs;
        }

        /// <summary>
        /// Inscrit un service ; sans licence chargée, l'annonce n'en porte pas le nom
        /// </summary>
        public void AddService(IOLicence.IOLicence licence, RepConfig config)
        {
            var announce = new Announce(config.HostName, config.StdListenPort);
            if (licence != null)
            {
                announce.LicenceID = licence.LicenceID;
                announce.LicenceName = licence.Name;
            }
            announce.Alias = config.RemoteConfiguration.RepAlias;
            announce.ServiceIPs = config.ListenAddress;
            lock (_Services)
                _Services.Add(announce);
        }

        /// <summary>
        /// Retire tous les services inscrits
        /// </summary>
        public void Clean()
        {
            lock (_Services)
                _Services.Clear();
        }

        /// <summary>
        /// Ecoute les recherches (toutes les adresses IPv4)
        /// </summary>
        public void Start()
        {
            _Socket = new UdpClient(new IPEndPoint(IPAddress.Any, DiscoveryPort));
            _Thread = new Thread(Listen);
            _Thread.Name = "Announcer";
            _Thread.IsBackground = true;
            _Thread.Start();
        }

        public void Stop()
        {
            var socket = _Socket;
            _Socket = null;
            if (socket != null)
            {
                socket.Close();
                _Thread.Join();
            }
        }

        void Listen()
        {
            var socket = _Socket;
            while (_Socket != null)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var request = Encoding.UTF8.GetString(socket.Receive(ref from)).Trim();
                    if (request != Announce.announce)
                        continue;
                    Announce[] services;
                    lock (_Services)
                        services = _Services.ToArray();
                    foreach (var service in services)
                    {
                        var answer = Encoding.UTF8.GetBytes(service.ToXml());
                        socket.Send(answer, answer.Length, from);
                    }
                }
                catch (Exception ex)
                {
                    // La fermeture de la socket par Stop termine l'écoute
                    if (_Socket != null)
                        _Logs.Warning(ex, "Erreur de l'annonceur réseau");
                }
            }
        }
    }
}
