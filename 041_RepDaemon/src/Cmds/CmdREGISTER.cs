/*
 * Registers a till number (caisse) for the store number in the daemon's remote configuration.
 * ValidateQuery requires a password in the session and reads the till number plus an optional
 * "force" word. ExecuteQuery borrows a pooled connection and, unless forced, refuses a number
 * already present in caisses_log below 100. It then runs an Operation that deletes any row for
 * that store and till and inserts a new one with the session's macHash. Every path after the
 * connection is acquired gives it back in finally.
 */
using System;

using NetworkLayer.Comm;
using logger;
using RepKeys;
using LoadResources;
using RepGestionSQL;
using RepGestionBase.Replication;
using RepClient.RepMessaging;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// Enregistre une caisse
    /// </summary>
    class CmdREGISTER : CmdGeneric
    {
        #region ExecuteQuery
        /// <summary>
        /// ExÃ©cution de la demande
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="SessionData"></param>
        /// <param name="ReceivedPacket"></param>
        /// <param name="args"></param>
        /// <returns>RÃ©ponse correspondant Ã  la commande</returns>
        public override VNWPacket ExecuteQuery(
            VNWSlot slot,
            ProgressTraitment OperationTraitment,
            RepSessionData SessionData,
            VNWPacket ReceivedPacket,
            params object[] args
            )
        {
            RepDaemon ld = slot.ParentDaemon as RepDaemon;

            // The Doing scope labels the progress tracker for as long as the registration runs.
            using (OperationTraitment.Doing("Enregistrement caisse"))
            {

                System.Data.Common.DbConnection dbc;

                try
                {
                    // If no connection can be obtained, the command answers SERVICEINDISPOSITIVE
                    // before doing anything else.
                    dbc = ld.SqlPool.GetConnection(OperationTraitment);
                }
                catch (Exception)
                {
                    return (GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_SERVICEINDISPOSITIVE));
                }

                try
                {
                    string MagId = (slot.ParentDaemon as RepDaemon).Config.RemoteConfiguration.NoMagasin;

                    // Without "force", an existing row blocks the registration. With it, the check
                    // is skipped and the delete and insert below replace the other machine's row.
                    if (!(bool)args[1])
                    {
                        bool haveResult = false;
                        // Because of the "caisse < 100" filter, till numbers of 100 and above are
                        // never found here and are never refused, even without "force".
                        SQLDirectReader sdr = new SQLDirectReader(dbc, string.Format("SELECT caisse FROM caisses_log WHERE no_magasin = '{0}' AND caisse = '{1}' and caisse < 100", MagId, args[0]));
                        sdr.DatasTraitment += (reader, result) =>
                        {
                            // The callback returns at the first row, since one match is enough to
                            // refuse.
                            while (result.DataReader.Read())
                            {
                                haveResult = true;
                                return;
                            }
                        };

                        sdr.Execute(OperationTraitment);

                        if (haveResult)
                        {
                            // This 509 refusal still goes through finally, which returns the
                            // connection to the pool.
                            return VNWPacket.BuildResponse(ReceivedPacket, 509, LoadPack.Translate(slot.SlotCulture, "Ce numéro de caisse a déjà été attribué à une autre machine !"));
                        }
                    }

                    // Both instructions belong to operation 0 and run in list order: first the
                    // delete, whose condition gets the store from a field filling {0} and the till
                    // number concatenated directly, then the insert of the new row.
                    Operation Ope0 = new Operation(0);

                    //Operation 0 pour les invalidations
                    Ope0.Instructions.Add(new InstructionDeleteWithCondition("caisses_log", "no_magasin = '{0}' AND caisse = '" + args[0]?.ToString() + "'", new Field[] { new Field("no_magasin", MagId) }, false));
                    Ope0.Instructions.Add(new InstructionInsert("caisses_log",
                        new Field("no_magasin", MagId),
                        new Field("caisse", args[0].ToString()),
                        new Field("machash", SessionData.macHash)
                        ));

                    try
                    {
                        // The environment comes from the requesting slot, and the operation runs
                        // on the borrowed connection.
                        Ope0.TraitementOperation(OperationTraitment, ld.CreateEnvironment(slot), dbc);
                    }
                    catch (UEG_Exception uex)
                    {
                        // One specific error id is answered as a 500 "NUR changed" reply. Any
                        // other UEG_Exception propagates out of ExecuteQuery after finally has
                        // run.
                        if (uex.UError.IdErr == 16777218)
                        {
                            return VNWPacket.BuildResponse(ReceivedPacket, 500, LoadPack.Translate(slot.SlotCulture, "Le NUR de votre réplicateur a changé !"));
                        }
                        else
                        {
                            throw uex;
                        }
                    }
                }
                finally
                {
                    ld.SqlPool.Delock(dbc);
                }
            }

            return VNWPacket.BuildResponse(ReceivedPacket, 250, LoadPack.Translate(slot.SlotCulture, "Registered!"));
        }
        #endregion

        #region GetQueryCmd
        public override string GetQueryCmd()
        {
            return ("register");
        }
        #endregion

        #region ValidateQuery
        public override VNWPacket ValidateQuery(
            VNWSlot slot, 
            RepSessionData SessionData, 
            VNWPacket ReceivedPacket, 
            out object[] args
            )
        {
            args = null;

            // A null Password means the session never identified itself, and the command is
            // refused.
            if (SessionData.Password == null)
            {
                return VNWPacket.BuildResponse(ReceivedPacket, 500, LoadPack.Translate(slot.SlotCulture, "Vous ne vous êtes pas identifié"));
            }

            string[] convtab = ReceivedPacket.Data.Split(" ".ToCharArray());
            if (convtab.Length >= 1)
            {
                args = new object[2];
                // The first token is the till number: "12 force" gives {12, true} and "12" gives
                // {12, false}.
                args[0] = Convert.ToInt32(convtab[0]); // Numero caisse

                // Only an exact lowercase "force" as the second token sets the flag; any other
                // second word is ignored.
                if (convtab.Length > 1 && convtab[1] == "force")
                {
                    args[1] = true;
                }
                else
                {
                    args[1] = false;
                }
            }
            else
            {
                return VNWPacket.BuildResponse(ReceivedPacket, 405, LoadPack.Translate(slot.SlotCulture, "Please register using [macHash/auto] [caisse] {force}"));

            }


            return null;
        }
        #endregion
    }
}
