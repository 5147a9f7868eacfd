using System;

using TemplateObjet;

namespace RepClient
{
    /// <summary>
    /// Etat d'un service de réplication, publié à ses clients (notice REPSTAT) et au superviseur
    /// (CTRLREP PUTREPSSTATUS) sous forme XML
    /// </summary>
    [Serializable]
    public class RepState : SerializableXml<RepState>
    {
        /// <summary>
        /// Sens de propagation en cours avec le service parent
        /// </summary>
        [Flags]
        public enum PropagateWay
        {
            None = 0,
            /// <summary>Réception des opérations du parent</summary>
            InProgressIn = 1,
            /// <summary>Envoi des opérations au parent</summary>
            InProgressOut = 2,
            /// <summary>Dans les deux sens</summary>
            ANY = InProgressIn | InProgressOut,
        }

        /// <summary>
        /// Action particulière en cours avec le service parent
        /// </summary>
        [Flags]
        public enum SpecialAction
        {
            None = 0,
            /// <summary>Téléchargement de la base du parent</summary>
            ClonePending = 1,
            /// <summary>Mise à jour du logiciel</summary>
            UpdatePending = 2,
        }

        /// <summary>
        /// Identité d'un service : hôte (en minuscules), port et NUR
        /// </summary>
        [Serializable]
        public class IDReplicateur
        {
            public string Host = "";
            public ushort Port;
            public int NUR;

            public IDReplicateur() { }

            public IDReplicateur(string host, ushort port, int nur)
            {
                Host = host;
                Port = port;
                NUR = nur;
            }
        }

        /// <summary>Identité du service</summary>
        public IDReplicateur ServiceID = new IDReplicateur();

        /// <summary>Sens de propagation en cours</summary>
        public PropagateWay IsPropagating = PropagateWay.None;

        /// <summary>Action en cours avec le parent</summary>
        public SpecialAction ActionInProgress = SpecialAction.None;

        /// <summary>Prochaine tentative de connexion au parent (UTC)</summary>
        public DateTime NextTryConnectDate = DateTime.MinValue;
    }
}
