/*
 * Runs a plugin command named by the client. Validation splits the packet at the first space and
 * resolves the first word, ignoring case, to a type implementing ICmdPlugin. It then creates an
 * instance, checks the user's rights against the ones the instance needs, and stores the instance
 * in place of the name. Execution passes the remaining text as string parameters to the plugin's
 * Run, on a pooled connection and with the slot's culture. It answers ACK_CMD, with an XML payload
 * when the plugin returns data.
 */
using RepDaemon;
using NetworkLayer;
using System;
using System.Collections.Generic;
using System.Data.Common;

using IOLicence;

using TemplateObjet;

using RepCommon;
using RepClient.RepMessaging;
using RepGestionBase;
using RepGestionBase.Replication;

using NetworkLayer.Comm;

namespace RepDaemon.Cmds
{
    class CmdPlugin : CmdGeneric
    {
        public override string GetQueryCmd()
        {
            return "PLUGIN";
        }

        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (!SessionData.bIsLoggued)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);

            try
            {
                // The split keeps at most two parts. For example, "My.Type a b c" gives
                // ["My.Type", "a b c"], so the plugin receives one parameter string holding the
                // rest, or none when there is no space.
                object[] cl = new List<object>(ReceivedPacket.Data.Split(QueryStdSep, 2)).ToArray();

                // Does not throw when the type is missing and ignores case; a null result or a
                // type that does not implement ICmdPlugin gives ERR_BAD_PARAMETERS.
                Type T = Type.GetType((string)cl[0], false, true);
                if (T == null || !typeof(ICmdPlugin).IsAssignableFrom(T))
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_BAD_PARAMETERS);

                ICmdPlugin Tr = (ICmdPlugin)Activator.CreateInstance(T);

                // Missing rights are answered as ERR_LOGON rather than as a parameter error.
                if (!SessionData.UserRights.ContainsAll(Tr.NeedRights()))
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_LOGON);

                // ExecuteQuery casts args[0] back to ICmdPlugin, so the instance must stay at
                // index 0.
                cl[0] = Tr;
                args = cl;
            }
            catch
            {
                // Any exception during parsing, type loading, instantiation or the rights check
                // ends as ERR_BAD_PARAMETERS.
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_BAD_PARAMETERS);
            }
            return null;
        }

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            VNWPacket returnPacket = null;
            NoReturns rep;
            ICmdPlugin Tr = (ICmdPlugin)args[0];
            RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;
            System.Collections.Generic.List<string> pl = new System.Collections.Generic.List<string>();
            // Starts at index 1 to skip the plugin instance.
            for (int i = 1; i < args.Length; i++)
                pl.Add((string)args[i]);


            using (var op = OperationTraitment.Doing("Exécution traitement {0}", Tr.GetTraitmentName()))
            {
                try
                {

                    DbConnection Connection;
                    try { Connection = Daemon.SqlPool.GetConnection(OperationTraitment); }
                    catch (Exception err)
                    {
                        // On a connection failure the plugin is not run.
                        return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_DATABASE);
                    }
                    try
                    {
                        rep = Tr.Run(OperationTraitment, Daemon.CreateEnvironment(slot), Connection, slot.SlotCulture, pl.ToArray());
                    }
                    finally
                    {
                        Daemon.SqlPool.Delock(Connection);
                    }

                    // A non-null result is sent as XML and invalidates the daemon queue; a null
                    // result gets a plain ACK_CMD and leaves the queue untouched.
                    if (rep != null)
                    //On retourne des informations supplémentaires
                    {
                        returnPacket = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ACK_CMD, rep.ToXml());
                        //Pour le replicateur
                        ((RepDaemon)(slot.ParentDaemon)).InvalidateQueue();
                    }
                    else return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ACK_CMD);
                }
                catch (CancelException ce)
                {
                    // Rethrown so the base class answers ERR_INTERRUPTED instead of this method
                    // answering ERR_INTERNAL.
                    throw ce;
                }
                catch (Exception err)
                {
                    // Every other failure, including one from Run, is logged and answered as
                    // ERR_INTERNAL with the error XML.
                    OperationTraitment.Logs.Error(err);
                    returnPacket = VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ERR_INTERNAL, new RepError(err).ToXml());
                }

            }
            return returnPacket;
        }
    }

}
