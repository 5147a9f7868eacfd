/*
 * Serializes access to printers by key. Each key has a FIFO queue of tickets; its head is granted
 * exclusive access for a bounded TTL, and later tickets wait and report their position. Callers
 * enqueue, then poll while waiting, renew while holding, and release when done. Every public entry
 * point takes the single _Mutex and works on three structures kept in step: the per-key queues,
 * the by-number index and the per-session counters. Expired holders and waiters that stopped
 * polling are purged lazily, at most once per second. Every removal is followed by promotion of
 * the new queue head.
 */
using EmbeddedHttpServer.Exceptions;
using RepDaemon.WebService2;
using RepGestionBase;
using RepGestionBase.Utilitaire;
using System;
using System.Collections.Generic;
using System.Linq;
using WebServiceCore.RestApi;

namespace RepDaemon.Impression
{
    /// <summary>
    /// Snapshot handed to callers; DecrireSousVerrou and Inconnu always build a new instance, so
    /// callers never see the internal Ticket objects.
    /// </summary>
    public sealed class PrintTicketInfo
    {
        public long NoTicket { get; set; }
        public string Cle { get; set; }
        public string CleLibelle { get; set; }
        public string Porteur { get; set; }
        public string Titre { get; set; }
        public EtatTicketImpression Etat { get; set; }
        /// <summary>
        /// Number of tickets ahead in the same queue for a waiting ticket, e.g. 2 for the third in
        /// line; always 0 for a granted or unknown ticket.
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// Porteur of the queue head when that head is granted, otherwise empty.
        /// </summary>
        public string PorteurActuel { get; set; }
        /// <summary>
        /// Milliseconds left before a granted ticket expires, truncated and floored at 0; 0 for
        /// waiting or unknown tickets.
        /// </summary>
        public int ExpireDansMs { get; set; }
        /// <summary>
        /// Left at its default value in the unknown-ticket result.
        /// </summary>
        public DateTime Cree { get; set; }
    }

    /// <summary>
    /// Gestionnaire des files d'attente d'impression : une file par clé d'imprimante.
    /// L'accès à l'imprimante porteuse de la clé est attribué au premier ticket de la file (ordre de création).
    /// </summary>
    public sealed class PrintQueueManager
    {
        public const int TTL_DEFAUT_MS = 60000;
        public const int TTL_MIN_MS = 5000;
        public const int TTL_MAX_MS = 600000;
        /// <summary>
        /// Enqueue throws once a session has this many live tickets; the counter drops again as
        /// tickets are released or purged.
        /// </summary>
        public const int MAX_TICKETS_PAR_SESSION = 200;

        /// <summary>Durée d'inactivité (en multiple du TTL) d'un ticket en attente avant purge forcée.</summary>
        private const int FACTEUR_ABANDON_ATTENTE = 3;

        /// <summary>Intervalle mini entre deux passes de purge automatiques</summary>
        private const int INTERVALLE_PURGE_MS = 1000;

        /// <summary>Ticket interne à la file</summary>
        private sealed class Ticket
        {
            public long NoTicket;
            public string Cle;
            public string CleLibelle;
            /// <summary>
            /// Compared ordinally (case-sensitive) for ownership checks and for the per-session
            /// counter.
            /// </summary>
            public string SessionId;
            public string Porteur;
            public string Titre;
            /// <summary>Accordé = porteur effectif</summary>
            public bool Accorde;
            /// <summary>
            /// Already bounded by BorneTtl; serves both as the holding duration and, multiplied by
            /// FACTEUR_ABANDON_ATTENTE, as the inactivity limit for a waiting ticket.
            /// </summary>
            public int TtlMs;
            public DateTime Cree;
            /// <summary>Date d'expiration : uniquement renseigné pour un ticket accordé</summary>
            public DateTime Expire;
            /// <summary>Dernier sondage reçu, utilisé pour détecter l'abandon d'un ticket en attente</summary>
            public DateTime DerniereVue;
        }

        /// <summary>Fonction d'horloge injectable (tests) — UTC par défaut</summary>
        private readonly Func<DateTime> _Horloge;

        /// <summary>Verrou d'exclusion mutuelle global sur l'ensemble des structures de la file</summary>
        private readonly object _Mutex = new object();
        /// <summary>
        /// Only ever incremented, starting at 1, so numbers are never reused and a released number
        /// can only resolve to the unknown state.
        /// </summary>
        private long _ProchainNo = 1;

        /// <summary>Files d'attente par clé, dans l'ordre de création des tickets</summary>
        private readonly Dictionary<string, LinkedList<Ticket>> _Files = new Dictionary<string, LinkedList<Ticket>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Index rapide des tickets par identifiant</summary>
        private readonly Dictionary<long, Ticket> _ParNo = new Dictionary<long, Ticket>();
        /// <summary>Nombre de tickets vivants par session (anti-abus)</summary>
        private readonly Dictionary<string, int> _ParSession = new Dictionary<string, int>(StringComparer.Ordinal);

        /// <summary>Dernière passe de purge effectuée — limite la fréquence des purges automatiques</summary>
        private DateTime _DernierePurge = DateTime.MinValue;

        /// <summary>
        /// Uses the default UTC clock.
        /// </summary>
        public PrintQueueManager() : this(null)
        {
        }

        /// <param name="horloge">Fonction d'horloge (pour les tests) ; UTC si null</param>
        public PrintQueueManager(Func<DateTime> horloge)
        {
            // Every timestamp and expiry is compared against this clock, so a test clock must move
            // forward consistently.
            _Horloge = horloge ?? (() => DateTime.UtcNow);
        }

        /// <summary>Dépose un nouveau ticket en queue de la file de la clé. Le ticket peut déjà être <see cref="PrintTicketInfo.Etat">Accordé</see>.</summary>
        /// <param name="cle">Clé d'imprimante visée — obligatoire</param>
        /// <param name="sessionId">Session à l'origine de la demande — obligatoire ; sert à purger les tickets de la session</param>
        /// <param name="titre">Titre du porteur</param>
        /// <param name="ttlMs">TTL souhaité en millisecondes ; borné à [<see cref="TTL_MIN_MS"/>, <see cref="TTL_MAX_MS"/>], <see cref="TTL_DEFAUT_MS"/> si non fourni/invalide</param>
        /// <exception cref="System.ArgumentException">Clé ou session absente</exception>
        /// <exception cref="System.InvalidOperationException">La session a déjà trop de tickets vivants</exception>
        public PrintTicketInfo Enqueue(string cle, string cleLibelle, string sessionId, string porteur, string titre, int ttlMs = TTL_DEFAUT_MS)
        {
            // Validation happens before locking, so invalid input throws without touching any
            // state.
            if (string.IsNullOrEmpty(cle))
            {
                throw new ArgumentException("La clé d'imprimante est obligatoire", "cle");
            }
            if (string.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentException("L'identifiant de session est obligatoire", "sessionId");
            }

            // Bounded before locking: for example 0 becomes 60000, 1000 becomes 5000 and 900000
            // becomes 600000.
            ttlMs = BorneTtl(ttlMs);

            lock (_Mutex)
            {
                // Purging first keeps expired tickets of this session from counting toward the
                // cap, and frees a key whose holder has expired.
                PurgeExpiresSousVerrou(false);

                int nbSession;
                if (!_ParSession.TryGetValue(sessionId, out nbSession))
                {
                    nbSession = 0;
                }
                if (nbSession >= MAX_TICKETS_PAR_SESSION)
                {
                    throw new InvalidOperationException(string.Format("Trop de travaux d'impression en attente pour cette session ({0})", nbSession));
                }

                // Cree and DerniereVue share one instant, so the abandon window of a waiting
                // ticket starts at creation.
                var maintenant = _Horloge();
                var ticket = new Ticket
                {
                    NoTicket = _ProchainNo++,
                    Cle = cle,
                    CleLibelle = cleLibelle ?? "",
                    SessionId = sessionId,
                    Porteur = porteur ?? "",
                    Titre = titre ?? "",
                    Accorde = false,
                    TtlMs = ttlMs,
                    Cree = maintenant,
                    DerniereVue = maintenant
                };

                LinkedList<Ticket> file;
                // Queues are created on demand and dropped when emptied, so an entry in _Files
                // always holds at least one ticket.
                if (!_Files.TryGetValue(cle, out file))
                {
                    file = new LinkedList<Ticket>();
                    _Files.Add(cle, file);
                }
                // Appending at the tail makes creation order the grant order.
                file.AddLast(ticket);
                _ParNo.Add(ticket.NoTicket, ticket);
                // Stores the count read before the cap check, plus one.
                _ParSession[sessionId] = nbSession + 1;

                // If the queue was empty, the new ticket is the head and is granted here, so the
                // result can already be Accorde.
                PromouvoirSousVerrou(cle);
                return DecrireSousVerrou(ticket);
            }
        }

        /// <summary>Sondage : principal point d'entrée appelé périodiquement par le client en attente.</summary>
        /// <param name="noTicket">Ticket obtenu à la création</param>
        /// <param name="sessionId">Session propriétaire du ticket — doit correspondre</param>
        /// <returns>L'état courant du ticket, ou un état <see cref="EtatTicketImpression.Inconnu"/> si le ticket a disparu</returns>
        public PrintTicketInfo Poll(long noTicket, string sessionId)
        {
            lock (_Mutex)
            {
                PurgeExpiresSousVerrou(false);

                // A null sessionId skips the ownership check; otherwise the session must match
                // exactly.
                var ticket = TrouverSousVerrou(noTicket, sessionId);
                if (ticket == null)
                {
                    // Covers tickets that were released or purged, and tickets owned by another
                    // session.
                    return Inconnu(noTicket);
                }

                // Polling restarts the abandon window of a waiting ticket but never extends a
                // granted ticket's Expire; only Renew does that.
                ticket.DerniereVue = _Horloge();
                // Makes sure the queue head is granted before the state is described.
                PromouvoirSousVerrou(ticket.Cle);
                return DecrireSousVerrou(ticket);
            }
        }

        /// <summary>Renouvelle le TTL d'un ticket détenu (appelé periodiquement par un client actif pour ne pas perdre sa clé).</summary>
        /// <param name="ttlMs">Nouveau TTL souhaité ; 0/omis = conserver le TTL actuel. Borné.</param>
        public PrintTicketInfo Renew(long noTicket, string sessionId, int ttlMs = 0)
        {
            lock (_Mutex)
            {
                PurgeExpiresSousVerrou(false);

                var ticket = TrouverSousVerrou(noTicket, sessionId);
                if (ticket == null)
                {
                    return Inconnu(noTicket);
                }

                var maintenant = _Horloge();
                ticket.DerniereVue = maintenant;
                // A waiting ticket only gets its DerniereVue refreshed; its TTL is left unchanged.
                if (ticket.Accorde)
                {
                    // A zero or negative ttlMs keeps the current TTL; a positive one is bounded
                    // first.
                    if (ttlMs > 0)
                    {
                        ticket.TtlMs = BorneTtl(ttlMs);
                    }
                    // The expiry restarts from now rather than extending the old one: a ticket
                    // renewed 50 s into a 60 s TTL gets 60 s from now.
                    ticket.Expire = maintenant.AddMilliseconds(ticket.TtlMs);
                }

                return DecrireSousVerrou(ticket);
            }
        }

        /// <summary>Abandon explicite : retire le ticket et transfère l'accès au suivant. Sans effet si session ou ticket inconnu → faux.</summary>
        public bool Release(long noTicket, string sessionId)
        {
            // Unlike the other entry points, this method triggers no purge.
            lock (_Mutex)
            {
                var ticket = TrouverSousVerrou(noTicket, sessionId);
                if (ticket == null)
                {
                    return false;
                }
                var cle = ticket.Cle;
                RetirerSousVerrou(ticket);
                // The next ticket, if any, becomes head and is granted with a fresh expiry.
                PromouvoirSousVerrou(cle);
                return true;
            }
        }

        /// <summary>Abandonne tous les tickets d'une session.</summary>
        /// <returns>Le nombre de tickets purgés</returns>
        public int PurgeSession(string sessionId)
        {
            // Returns 0 without taking the lock.
            if (string.IsNullOrEmpty(sessionId))
            {
                return 0;
            }
            lock (_Mutex)
            {
                // Matches are collected first because removal changes _ParNo, which cannot be
                // modified while it is being enumerated.
                var aRetirer = new List<Ticket>();
                foreach (var ticket in _ParNo.Values)
                {
                    if (string.Equals(ticket.SessionId, sessionId, StringComparison.Ordinal))
                    {
                        aRetirer.Add(ticket);
                    }
                }
                return RetirerEtPromouvoirSousVerrou(aRetirer);
            }
        }

        /// <summary>Purge forcée des tickets expirés ; les opérations normales la déclenchent au plus tous les <see cref="INTERVALLE_PURGE_MS"/>.</summary>
        /// <returns>Le nombre de tickets retirés</returns>
        public int PurgeExpires()
        {
            lock (_Mutex)
            {
                // Forcing bypasses the one-second interval and also resets the time of the last
                // purge.
                return PurgeExpiresSousVerrou(true);
            }
        }

        /// <summary>
        /// Instantané de toutes les files (ou d'une clé donnée) : tickets accordés et tickets en attente.
        /// </summary>
        /// <param name="cle">Si renseigné, restreint à une seule clé ; sinon toutes les clés sont listées.</param>
        /// <returns>Les tickets décrits, premier de chaque file d'attente (dans l'ordre) en tête</returns>
        public PrintTicketInfo[] Snapshot(string cle = null)
        {
            lock (_Mutex)
            {
                PurgeExpiresSousVerrou(false);

                var resultat = new List<PrintTicketInfo>();
                // The key lookup is case-insensitive through the dictionary comparer; an unknown
                // key yields an empty array.
                if (cle != null)
                {
                    LinkedList<Ticket> file;
                    if (_Files.TryGetValue(cle, out file))
                    {
                        DecrireFileSousVerrou(file, resultat);
                    }
                }
                else
                {
                    // Keys are copied and sorted case-insensitively for a stable order; within
                    // each key, tickets are listed head first.
                    var cles = new List<string>(_Files.Keys);
                    cles.Sort(StringComparer.OrdinalIgnoreCase);
                    foreach (var c in cles)
                    {
                        DecrireFileSousVerrou(_Files[c], resultat);
                    }
                }
                return resultat.ToArray();
            }
        }

        /// <summary>Nombre total de tickets dans toutes les files</summary>
        public int NbTickets
        {
            get
            {
                lock (_Mutex)
                {
                    // Counts granted and waiting tickets together.
                    return _ParNo.Count;
                }
            }
        }

        /// <summary>
        /// Non-positive input means "use the default"; other values are clamped to [TTL_MIN_MS,
        /// TTL_MAX_MS].
        /// </summary>
        private static int BorneTtl(int ttlMs)
        {
            if (ttlMs <= 0)
            {
                return TTL_DEFAUT_MS;
            }
            if (ttlMs < TTL_MIN_MS)
            {
                return TTL_MIN_MS;
            }
            if (ttlMs > TTL_MAX_MS)
            {
                return TTL_MAX_MS;
            }
            return ttlMs;
        }

        /// <summary>
        /// All strings are empty rather than null, with Etat set to Inconnu.
        /// </summary>
        private static PrintTicketInfo Inconnu(long noTicket)
        {
            return new PrintTicketInfo
            {
                NoTicket = noTicket,
                Cle = "",
                CleLibelle = "",
                Porteur = "",
                Titre = "",
                Etat = EtatTicketImpression.Inconnu,
                Position = 0,
                PorteurActuel = "",
                ExpireDansMs = 0
            };
        }

        /// <summary>
        /// Shared by Poll, Renew and Release: returns null for an unknown number or for an
        /// ownership mismatch.
        /// </summary>
        private Ticket TrouverSousVerrou(long noTicket, string sessionId)
        {
            Ticket ticket;
            if (!_ParNo.TryGetValue(noTicket, out ticket))
            {
                return null;
            }
            if (sessionId != null && !string.Equals(ticket.SessionId, sessionId, StringComparison.Ordinal))
            {
                return null;
            }
            return ticket;
        }

        /// <summary>
        /// Keeps the three structures consistent but does not promote; the caller must call
        /// PromouvoirSousVerrou for the ticket's key afterwards.
        /// </summary>
        private void RetirerSousVerrou(Ticket ticket)
        {
            _ParNo.Remove(ticket.NoTicket);
            int nb;
            if (_ParSession.TryGetValue(ticket.SessionId, out nb))
            {
                // The entry is removed instead of being set to 0, so _ParSession only holds
                // sessions that have live tickets.
                if (nb <= 1)
                {
                    _ParSession.Remove(ticket.SessionId);
                }
                else
                {
                    _ParSession[ticket.SessionId] = nb - 1;
                }
            }
            LinkedList<Ticket> file;
            if (_Files.TryGetValue(ticket.Cle, out file))
            {
                // LinkedList.Remove searches linearly for the value; Ticket uses reference
                // equality.
                file.Remove(ticket);
                // Dropping an emptied queue maintains the rule that every entry in _Files is
                // non-empty.
                if (file.Count == 0)
                {
                    _Files.Remove(ticket.Cle);
                }
            }
        }

        /// <summary>Retire un lot de tickets puis promeut les nouveaux chefs de toutes les files touchées.</summary>
        private int RetirerEtPromouvoirSousVerrou(List<Ticket> aRetirer)
        {
            if (aRetirer.Count == 0)
            {
                return 0;
            }

            // Keys are gathered so each affected queue is promoted once, after all removals;
            // promoting mid-loop could grant a ticket that is about to be removed.
            var clesTouchees = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var ticket in aRetirer)
            {
                clesTouchees.Add(ticket.Cle);
                RetirerSousVerrou(ticket);
            }
            foreach (var cle in clesTouchees)
            {
                PromouvoirSousVerrou(cle);
            }
            return aRetirer.Count;
        }

        /// <summary>Si le chef de la file n'est pas déjà accordé, lui donne l'accès et démarre son TTL.</summary>
        private void PromouvoirSousVerrou(string cle)
        {
            LinkedList<Ticket> file;
            if (!_Files.TryGetValue(cle, out file) || file.Count == 0)
            {
                return;
            }

            // Only the head is ever granted, and the head changes only through removal, so each
            // key has at most one granted ticket.
            var chef = file.First.Value;
            if (chef.Accorde)
            {
                return;
            }

            var maintenant = _Horloge();
            chef.Accorde = true;
            chef.DerniereVue = maintenant;
            // The expiry runs from grant time, so time spent waiting does not consume the TTL.
            chef.Expire = maintenant.AddMilliseconds(chef.TtlMs);
        }

        private int PurgeExpiresSousVerrou(bool force)
        {
            var maintenant = _Horloge();

            // Une purge par sondage complète serait exagérée : on amortit automatiquement dès qu'on a déjà
            // purgé il y a peu (la clé reste libérée au plus dans ce délai, ce qui est sans conséquence pratique).
            if (!force && (maintenant - _DernierePurge).TotalMilliseconds < INTERVALLE_PURGE_MS)
            {
                // Throttled: after a purge at t, a non-forced call at t+400 ms does nothing, while
                // one at t+1000 ms runs.
                return 0;
            }
            // The timestamp is updated before the empty check, so even an empty pass restarts the
            // interval.
            _DernierePurge = maintenant;

            if (_ParNo.Count == 0)
            {
                return 0;
            }

            var aRetirer = new List<Ticket>();
            // Tickets are collected before removal because removal mutates _ParNo.
            foreach (var ticket in _ParNo.Values)
            {
                if (ticket.Accorde)
                {
                    // Porteur expiré sans renouvellement : on libère la clé pour les suivants
                    if (maintenant >= ticket.Expire)
                    {
                        // Inclusive comparison: a ticket is removed at the exact instant of its
                        // expiry.
                        aRetirer.Add(ticket);
                    }
                }
                else
                {
                    // Ticket jamais accordé : client indisponible (crash, déconnexion...) — plus tolérant que la durée de vie pour ne pas abandonner les positions en file
                    var abandon = ticket.DerniereVue.AddMilliseconds(ticket.TtlMs * FACTEUR_ABANDON_ATTENTE);
                    // With the default 60000 ms TTL, a waiting ticket that has not been polled for
                    // 180000 ms is removed, freeing its place in the queue.
                    if (maintenant >= abandon)
                    {
                        aRetirer.Add(ticket);
                    }
                }
            }
            return RetirerEtPromouvoirSousVerrou(aRetirer);
        }

        /// <summary>
        /// Must be called under the lock; it reads the queue to compute the holder and the
        /// position.
        /// </summary>
        private PrintTicketInfo DecrireSousVerrou(Ticket ticket)
        {
            var maintenant = _Horloge();

            LinkedList<Ticket> file;
            // The result is not checked here; a missing queue leaves file null, which the guards
            // below handle.
            _Files.TryGetValue(ticket.Cle, out file);

            // Titulaire du verrou : le porteur du ticket de tête s'il est accordé
            var porteurActuel = "";
            if (file != null && file.Count > 0 && file.First.Value.Accorde)
            {
                porteurActuel = file.First.Value.Porteur;
            }

            var position = 0;
            // Walks the queue from the head, stopping at this ticket: in [A granted, B, C], C gets
            // 2.
            if (!ticket.Accorde && file != null)
            {
                foreach (var t in file)
                {
                    if (ReferenceEquals(t, ticket))
                    {
                        break;
                    }
                    position++;
                }
            }

            var expireDansMs = 0;
            if (ticket.Accorde)
            {
                var dt = (ticket.Expire - maintenant).TotalMilliseconds;
                // Negative remaining time, for an expired ticket not yet purged, is reported as 0;
                // the cast fits because the TTL is at most 600000.
                expireDansMs = dt > 0 ? (int)dt : 0;
            }

            return new PrintTicketInfo
            {
                NoTicket = ticket.NoTicket,
                Cle = ticket.Cle,
                CleLibelle = ticket.CleLibelle,
                Porteur = ticket.Porteur,
                Titre = ticket.Titre,
                Etat = ticket.Accorde ? EtatTicketImpression.Accorde : EtatTicketImpression.EnAttente,
                Position = position,
                PorteurActuel = porteurActuel,
                ExpireDansMs = expireDansMs,
                Cree = ticket.Cree
            };
        }

        /// <summary>
        /// Appends the queue's tickets in queue order, head first.
        /// </summary>
        private void DecrireFileSousVerrou(LinkedList<Ticket> file, List<PrintTicketInfo> resultat)
        {
            foreach (var ticket in file)
            {
                resultat.Add(DecrireSousVerrou(ticket));
            }
        }
    }
}
