/*
 * Runs a named update treatment for a logged-in session. Validation resolves the first word of the
 * packet to a type derived from MAJGeneric, creates it, checks the user's rights, and keeps the
 * optional second part as a culture string. Execution opens a context for the session's profile,
 * initialises the treatment with the slot culture and that string, and executes it. It answers
 * ACK_CMD, with an XML payload when information is returned. Cancellation goes back to the base
 * class; other errors become ERR_INTERNAL.
 */
using RepDaemon;
using NetworkLayer;
using System;
using System.Data.Common;

using TemplateObjet;
using TemplateObjet.API;
using PlugIns;

using RepCommon;
using RepClient.RepMessaging;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaire;

using NetworkLayer.Comm;

namespace RepDaemon.Cmds
{
    class CmdTRAITMENT : CmdGeneric
    {
        public override string GetQueryCmd()
        {
            return "TRAITMENT";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (!SessionData.bIsLoggued)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);

            try
            {
                // At most two parts are kept. For example, "MajX fr-FR" gives ["MajX", "fr-FR"].
                string[] cl = ReceivedPacket.Data.Split(QueryStdSep, 2);

                // Lookup order is: the name under the fixed namespace prefix, then the name as
                // given, then a plugin entry with that name. The first non-null type wins, and
                // both GetType calls ignore case and do not throw.
                Type T = Type.GetType("norteRo.Metier.Mouvement." + cl[0], false, true);
                if (T == null)
                    T = Type.GetType(cl[0], false, true);

                if ((T == null))
                {
                    var entry = PluginManager.DefaultManager.SearchMAJTraitmentByEntryName(cl[0]);
                         if (entry != null)
                        T = entry.CallEntry;
                }

                // IsSubclassOf is false for MAJGeneric itself, so only strictly derived types are
                // accepted.
                if (T == null || !T.IsSubclassOf(typeof(MAJGeneric)))
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_BAD_PARAMETERS);

                MAJGeneric Tr = (MAJGeneric)Activator.CreateInstance(T);

                // Missing rights are answered as ERR_LOGON, not as ERR_BAD_PARAMETERS.
                if (!SessionData.UserRights.ContainsAll(Tr.NeedRights()))
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);

                string Culture;
                // When no second word is given the culture string is empty.
                if (cl.Length > 1)
                    Culture = cl[1];
                else
                    Culture = "";

                // ExecuteQuery reads the instance at index 0 and the culture string at index 1.
                args = new object[] { Tr, Culture };
            }
            catch
            {
                // Any exception while parsing, resolving, instantiating or checking rights ends as
                // ERR_BAD_PARAMETERS.
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_BAD_PARAMETERS);
            }
            return null;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            VNWPacket returnPacket = null;
            MAJGeneric Tr = (MAJGeneric)args[0];
            RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;

            using (var op = OperationTraitment.Doing("Exécution du traitement {0}", Tr.GetTraitmentName()))
            {
                ULogInfo info;
                try
                {
                    // A new context is created for each run with the session TA's profile, or null
                    // when there is no TA. It is disposed before the response is built.
                    using (var BDD = Daemon.CreateContext(OperationTraitment, SessionData.TA?.NoProfil))
                    {
                        Tr.InitTraitment(BDD, slot.SlotCulture, (string)args[1]);
                        info = Tr.Execute();
                    }
                    // Non-null info is returned as XML and invalidates the daemon queue; null gets
                    // a plain ACK_CMD without invalidation.
                    if (info != null)
                    //On retourne des informations supplémentaires
                    {
                        returnPacket = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ACK_CMD, info.ToXml());
                        //Pour le replicateur
                        ((RepDaemon)(slot.ParentDaemon)).InvalidateQueue();
                    }
                    else return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ACK_CMD);
                }
                catch (CancelException ce)
                {
                    // Rethrown so the base class answers ERR_INTERRUPTED.
                    throw ce;
                }

                catch (Exception err)
                {
                    // Other failures are logged and answered as ERR_INTERNAL, unlike the commit,
                    // rollback and transaction commands, which use WAR_DESC.
                    OperationTraitment.Logs.Error(err);
                    returnPacket = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ERR_INTERNAL, new RepError(err).ToXml());
                }


            }

            return returnPacket;
        }
    }

}
