/*
 * Reports token counts as a small XML document. ValidateQuery requires a completed hello and
 * accepts free, busy, all or licence, case-insensitively. ExecuteQuery either lists the licence's
 * original counts per TokenKind or asks LTokens for the counts in the matching TokenState. It
 * sends the XML in a 200 packet before returning the OK reply.
 */
using System;
using System.Collections.Generic;

using NetworkLayer.Comm;
using logger;
using IOLicence;
using LoadResources;
using RepClient.RepMessaging;
using TemplateObjet;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// Demande un token !
    /// </summary>
    class CmdTOKENS : CmdGeneric
    {
        #region "not cancelable"
        /// <summary>
        /// specifique a cette commande.
        /// NE PAS INTERROMPRE
        /// </summary>
        public override bool Cancelable
        {
            get
            {
                // Returning false marks the command as one that must not be interrupted once it
                // has started.
                return false;
            }
        }
        #endregion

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
            // Ne pas utiliser BuildResponse pour Ã©viter la rÃ©ponse immediate
            VNWPacket rslt = GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_OK);

            // The value was already lowercased by ValidateQuery, so the comparisons below are
            // exact.
            string WhoAsk = (args[0] as string);
            string rsp = "";
            if(WhoAsk == "licence")
            {
                // Each kind becomes an element named after TokenKind.ToString(): a kind K with
                // count 3 produces "<tokens><licence><K>3</K></licence></tokens>".
                rsp = "<tokens><licence>";
                foreach(KeyValuePair<TokenKind, int> idx in (slot.ParentDaemon as RepDaemon).Licence.NbOriginalTokens())
                {
                    rsp += "<"+idx.Key.ToString()+">"+Convert.ToString(idx.Value)+"</"+idx.Key.ToString()+">";
                }
                rsp += "</licence></tokens>";
            }
            else
            {
                // Null survives only if WhoAsk matches no case, which validation rules out.
                TokenState IdTokenState = TokenState.Null;

                switch (WhoAsk)
                {
                    case "free":
                        IdTokenState = TokenState.Free;
                        break;
                    case "busy":
                        IdTokenState = TokenState.Busy;
                        break;
                    case "all":
                        // "all" maps to TokenState.Complete.
                        IdTokenState = TokenState.Complete;
                        break;
                }

                Dictionary<TokenKind, int> nbtokens = (slot.ParentDaemon as RepDaemon).LTokens.NbTokens(IdTokenState);

                // The inner element repeats the requested word, for example
                // "<tokens><busy>...</busy></tokens>".
                rsp = "<tokens><"+WhoAsk+">";
                foreach (KeyValuePair<TokenKind, int> idx in nbtokens)
                {
                    rsp += "<" + idx.Key.ToString() + ">" + Convert.ToString(idx.Value) + "</" + idx.Key.ToString() + ">";
                }
                rsp += "</"+WhoAsk+"></tokens>";
            }

            // The XML goes out as its own 200 packet before the OK reply that this method returns.
            slot.SendPacket(OperationTraitment, VNWPacket.BuildResponse(ReceivedPacket, 200, rsp));
            
            return (rslt);
        }
        #endregion

        #region GetQueryCmd
        public override string GetQueryCmd()
        {
            return ("tokens");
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
            // args is preset to {0}, so even a refused request leaves a non-null array; a valid
            // request overwrites the element.
            args = new object[] { 0 };

            if (!SessionData.bHaveHellowed)
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_NOTSUPPORTED);
            }
            
            // "FREE" and "free" are both accepted, and the lowercase form is what ExecuteQuery
            // receives.
            string rqst = ReceivedPacket.Data.ToLower();
            if (rqst == "free" || rqst == "busy" || rqst == "all" || rqst == "licence")
            {
                args[0] = ReceivedPacket.Data.ToLower();
            }
            else
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CST_REP_BADINPUT);
            }

            return null;
        }
        #endregion
    }
}
