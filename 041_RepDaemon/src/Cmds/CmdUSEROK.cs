/*
 * Checks a user's password and, optionally, a right. ValidateQuery requires a hello and data of
 * the form "profile password" or "profile password right". ExecuteQuery does nothing unless bit 1
 * of the packet Properties is set. It then reads the profile's stored password and MD5-hashes it
 * unless it already starts with "_", and compares the result with "_" plus the sent password. A
 * match gives OK, or with a third argument OK or NOTPERMISSION depending on the user's cached
 * rights. Every other outcome, including logged errors, ends in INVALIDVALUE.
 */
using System;
using System.Data;
using System.Data.Common;

using NetworkLayer.Comm;
using TemplateObjet;
using logger;
using IOLicence;
using RepKeys;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using RepClient.RepMessaging;
using norroZo.Right;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// Vérifie le mot de passe et, si demandé, les droits d'un utilisateur
    /// </summary>
    class CmdUSEROK : CmdGeneric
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

            // Without bit 1 no query runs, and the reply is always INVALIDVALUE.
            if (((int)ReceivedPacket.Properties & 1) > 0)
            {
                // Staying empty means either no row or an empty stored password, and both fail the
                // check.
                string PasswordToHave = "";

                DbConnection dbc;
                try
                {
                    dbc = ld.SqlPool.GetConnection(OperationTraitment);
                }
                catch
                {
                    return (GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_SERVICEINDISPOSITIVE));
                }
                try
                {
                    // Single quotes in the profile id are doubled before it is placed inside the
                    // quoted literal.
                    SQLDirectReader sdr = new SQLDirectReader(
                        dbc,
                        string.Format(
                            "SELECT p.password FROM profil AS p WHERE p.no_profil = '{0}'",
                            ((string)args[0]).Replace("'", "''")
                        )
                    );

                    sdr.DatasTraitment +=
                        delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                        {
                            // If several rows come back, the last one read wins; the value is
                            // trimmed either way.
                            while (SqlDataResult.DataReader.Read())
                            {
                                PasswordToHave = SqlDataResult.DataReader.GetString(0).Trim();
                            }
                        };

                    sdr.Execute(OperationTraitment);

                    if (PasswordToHave != null && PasswordToHave != "")
                    {
                        // A stored value starting with "_" counts as already hashed. Otherwise
                        // "abc" becomes "_" plus the MD5 hex of the UTF-8 bytes of "abc", so the
                        // client must send that hex digest, not the clear text.
                        if (PasswordToHave[0] != '_')
                        {
                            PasswordToHave = "_" + IOLicence.Md5Hash.HexaHash(
                                System.Text.Encoding.UTF8.GetBytes(PasswordToHave)
                            );

                        }

                        if (PasswordToHave == "_" + (string)args[1])
                        {
                            // Two arguments mean no right was requested, so a matching password is
                            // enough.
                            if (args.Length == 2)
                            {
                                return (GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_OK));
                            }
                            else  // un IDRight est dispo, on vÃ©rifie qu'il intÃ¨gre les droits demandÃ©
                            {
                                IOLicence.Rights UserRights;

                                // The context wraps the same borrowed connection and is disposed
                                // right after the rights are read.
                                using (ContexteReplicateur cg_db = new ContexteReplicateur(OperationTraitment, ld.CreateEnvironment(), dbc))
                                {
                                    // on rÃ©cupÃ¨re le droit pour l'utilisateur en cours
                                    UserRights = norroZo.Right.MetierParametreRight.GetCacheRights(cg_db, (string)args[0]);
                                }

                                // The third argument is a number cast to CSTRights; ContainsAll
                                // requires every flag it contains.
                                IOLicence.CSTRights NecessaryRight = (IOLicence.CSTRights)Convert.ToInt32(args[2]);
                                if (UserRights.ContainsAll(NecessaryRight))
                                {
                                    return (GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_OK));
                                }
                                else
                                {
                                    return (GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_NOTPERMISSION));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // The error is wrapped with a fixed id and logged, and control then falls
                    // through to the INVALIDVALUE reply.
                    OperationTraitment.Logs.Error(new UEG_Exception(ex, 33554544));
                }
                finally
                {
                    // The connection returns to the pool on every path, including the early OK and
                    // NOTPERMISSION returns.
                    ld.SqlPool.Delock(dbc);
                }
            }
            return (GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_INVALIDVALUE));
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
            VNWPacket retour = null;
            args = null;

            if (!SessionData.bHaveHellowed)
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_NOTSUPPORTED);
            }

            // Empty data is refused with 405 before any split takes place.
            if (ReceivedPacket.Data.Length == 0)
            {
                retour = VNWPacket.BuildResponse(ReceivedPacket, 405, LoadPack.Translate(slot.SlotCulture, "Missing challenge!"));
            }
            else
            {
                // The split yields at most three pieces, and the third keeps any further spaces:
                // "u1 pw 4" gives {"u1","pw","4"}, while "u1" gives one piece and is refused
                // below.
                args = ReceivedPacket.Data.Split(new char[] { ' ' }, 3);
            }

            // When refused here, args keeps the split pieces, but the non-null reply stops
            // execution.
            if (args != null && (args.Length > 3 || args.Length < 2))
            {
                retour = VNWPacket.BuildResponse(ReceivedPacket, 405, LoadPack.Translate(slot.SlotCulture, "Missing challenge!"));
            }

            return (retour);
        }
        #endregion

        #region GetQueryCmd
        public override string GetQueryCmd()
        {
            return ("userok");
        }
        #endregion
    }
}
