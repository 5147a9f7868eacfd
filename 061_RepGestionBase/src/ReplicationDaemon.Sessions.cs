using System;
using System.Linq;
using NetworkLayer.Comm;
using RepCommon.Utilitaires;
using TemplateObjet;

namespace RepGestionBase
{
    public partial class ReplicationDaemon
    {
        /// <summary>
        /// Genre de la session ouverte sur une liaison (drapeaux SessionType). Le service qui
        /// renseigne les données des liaisons (ContextData) le dit ; aucun genre par défaut, et
        /// alors aucune liaison n'est visée par Notify, HowManyOnline…
        /// </summary>
        protected virtual SessionType GetSessionType(VNWSlot slot)
        {
            return default(SessionType);
        }

        /// <summary>
        /// Nom de l'utilisateur, ou du service, connecté sur une liaison ; "" tant que personne ne
        /// l'est. Le service qui renseigne les données des liaisons le dit.
        /// </summary>
        protected virtual string GetSessionUser(VNWSlot slot)
        {
            return "";
        }

        /// <summary>
        /// Les liaisons en ligne dont la session est de l'un des genres donnés (toutes si null).
        /// </summary>
        VNWSlot[] OnlineSlots(SessionType? sessions)
        {
            return Slots.Where(s => s != null && s.Online && (sessions == null || (GetSessionType(s) & sessions.Value) != 0)).ToArray();
        }

        /// <summary>
        /// Envoie une notice (action, données) aux liaisons en ligne des genres de session donnés
        /// (toutes si null), sauf à la liaison except.
        /// </summary>
        public void Notify(ProgressTraitment tt, string action, object data, SessionType? sessions = null, VNWSlot except = null)
        {
            VNWPacket notice = VNWPacket.BuildNotice(action, Convert.ToString(data, System.Globalization.CultureInfo.InvariantCulture) ?? "");
            foreach (var slot in OnlineSlots(sessions))
            {
                if (slot == except)
                    continue;
                try
                {
                    slot.PlanPacket(tt, notice);
                }
                catch (Exception ex)
                {
                    tt.Logs.Warning(ex, "Notification {0} impossible vers {1}", action, slot);
                }
            }
        }

        public void Notify(ProgressTraitment tt, NotifyAction action, string data, SessionType? sessions = null, VNWSlot except = null)
        {
            Notify(tt, action.ToString(), data, sessions, except);
        }

        /// <summary>
        /// Fait afficher un message aux postes (sessions FrontEnd) connectés.
        /// </summary>
        public void AlertFrontEnds(ProgressTraitment tt, string message)
        {
            Notify(tt, "FREEMSG", message, SessionType.FrontEnd);
        }

        /// <summary>
        /// Déconnecte les sessions de cet utilisateur (ou de ce service), sauf la liaison except.
        /// </summary>
        public void KickUser(ProgressTraitment tt, Enum reason, string user, VNWSlot except = null)
        {
            if (string.IsNullOrEmpty(user))
                return;
            KickSlots(tt, reason, Slots.Where(s => s != null && s != except && GetSessionUser(s) == user));
        }

        /// <summary>
        /// Nombre de liaisons en ligne dont la session est de l'un de ces genres.
        /// </summary>
        public int HowManyOnline(SessionType sessions)
        {
            return OnlineSlots(sessions).Length;
        }
    }
}
