using PlugIns;
using RepDaemon;
using NetworkLayer;
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

using TemplateObjet;

using RepCommon;
using RepClient.RepMessaging;
using NetworkLayer.Comm;

namespace RepDaemon.Cmds
{
    /// <summary>
    /// Classe de base pour les cmds
    /// </summary>
    abstract class CmdGeneric : IVNWQuery
    {
        public static readonly char[] QueryStdSep = { ' ' };

        /// <summary>
        /// Shared by every slot and thread; always lock it before use.
        /// </summary>
        public static readonly Dictionary<string, CancelableTraitment> CancelableTraitments = new Dictionary<string, CancelableTraitment>();
        static int _CancelableTraitmentUniqueID = 0;

        /// <summary>
        /// Exécution de la requête
        /// </summary>
        /// <param name="OperationTraitment">Suivi de l'opération</param>
        /// <param name="SessionData">les données de session d'origine du paquet</param>
        /// <param name="ReceivedPacket">le paquet reçu</param>
        /// <param name="args">Arguments passés par la fonction de validation</param>
        /// <returns>La réponse à retourner au client et ayant provoqué l'appel de cette requête</returns>
        public abstract VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args);

        public abstract VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args);

        public abstract string GetQueryCmd();
        public virtual bool Cancelable { get => true; }

        /// <summary>
        /// Exécution de la requête
        /// </summary>
        /// <param name="operationTraitment">Suivi de l'opération</param>
        /// <param name="SessionData">Les données de session d'origine du paquet</param>
        /// <param name="ReceivedPacket">Le paquet reçu</param>
        /// <param name="args">Arguments passés par la fonction de validation</param>
        /// <returns>La réponse à retourner au client et ayant provoqué l'appel de cette requête</returns>
        public virtual VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment operationTraitment, VNWPacket ReceivedPacket, object[] args)
        {
            if (slot.ContextData is RepSessionData)
            {
                var SessionData = (RepSessionData)slot.ContextData;
                string id;
                // For cancelable commands, ID registration and sending happen before the work
                // starts so the client can cancel while it is still running.
                if (Cancelable)
                    id = AllowCancel(slot, operationTraitment, ReceivedPacket, operationTraitment);
                else
                    id = "";
                // Clients with protocol version 2 or higher receive ACK_RECEIVED before execution,
                // so the sequence they see is ACK_DESC (when cancelable), ACK_RECEIVED, then the
                // final response.
                if (slot.EndPointCaps.ProtocolVersion > 1)
                    slot.SendPacket(operationTraitment, VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.ACK_RECEIVED, "ACK!"));
                try
                {
                    return ExecuteQuery(slot, operationTraitment, SessionData, ReceivedPacket, args);
                }
                catch (CancelException)
                {
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.ERR_INTERRUPTED);
                }
                finally
                {
                    // The registration is always removed, even on failure or cancellation, so the
                    // dictionary does not keep finished tasks.
                    if (id != "")
                    {
                        lock (CancelableTraitments)
                        {
                            if (CancelableTraitments.ContainsKey(id))
                                CancelableTraitments.Remove(id);
                        }
                    }
                }
            }
            throw new ArgumentException("RepSessionData");
        }

        public string AllowCancel(VNWSlot slot, ProgressTraitment operationTraitment, VNWPacket ReceivedPacket, ProgressTraitment OperationTraitment)
        {
            string ID;
            // Protocol version 1 clients cannot cancel; an empty ID tells the caller that nothing
            // was registered.
            if (slot.EndPointCaps.ProtocolVersion > 1)
            {
                var rnd = new byte[128];
                new RNGCryptoServiceProvider().GetBytes(rnd);

                lock (CancelableTraitments)
                {
                    // The counter makes the ID unique; the 128 random bytes make it hard to guess,
                    // so a client can only cancel a task whose ID it was sent. The counter is read
                    // inside the lock so two threads never get the same number.
                    ID = (_CancelableTraitmentUniqueID++).ToString() + "-" + Convert.ToBase64String(rnd);
                    if (!CancelableTraitments.ContainsKey(ID))
                        CancelableTraitments.Add(ID, new CancelableTraitment(OperationTraitment));
                }
                slot.SendPacket(
                            operationTraitment,
                            VNWPacket.BuildResponse(ReceivedPacket,
                            (int)RepProtocol.ACK_DESC,
                            ID
                            ));
            }
            else ID = "";

            return ID;
        }

        public virtual VNWPacket ValidateQuery(VNWSlot slot, ProgressTraitment operationTraitment, VNWPacket ReceivedPacket, out object[] args)
        {
            if (slot.ContextData is RepSessionData)
                return ValidateQuery(slot, (RepSessionData)slot.ContextData, ReceivedPacket, out args);
            throw new ArgumentException("RepSessionData");
        }

        public string SecureGetString(System.Data.IDataReader Reader, int index)
        {
            if (Reader == null)
                return "";
            // GetString throws on DBNull, not returns null; the null check only covers providers
            // that return null.
            object s = Reader.GetString(index);
            if (s == null) return "";
            return (s as string).Trim();
        }

        /// <summary>
        /// Retourne un paquet de réponse
        /// </summary>
        /// <param name="ReceivedPacket">Le paquet reçu à l'origine de cette réponse</param>
        /// <param name="ErrCode">Le code de réponse</param>
        /// <returns>Le paquet construit</returns>
        public static VNWPacket GetResponsePacket(VNWSlot slot,
                VNWPacket ReceivedPacket, RepClient.RepMessaging.ExtendedRepProtocol ErrCode)
        {
            // A Percent outside 0 to 100 means there is no progress value, so the description is
            // sent alone. Otherwise it is appended, for example "description,45".
            if (ErrCode.Percent < 0 || ErrCode.Percent > 100)
            {
                VNWPacket packResp = VNWPacket.BuildResponse(ReceivedPacket,
                    (int)ErrCode.Response,
                    EnumDescription.ReturnDescription(ErrCode.Response));
                // Status responses are always sent unencrypted.
                packResp.SetEncryption(VNWCrypting.ForceNone);
                return packResp;
            }

            VNWPacket packResp2 = VNWPacket.BuildResponse(ReceivedPacket,
                    (int)ErrCode.Response,
                    EnumDescription.ReturnDescription(ErrCode.Response) + "," + ErrCode.Percent.ToString());
            packResp2.SetEncryption(VNWCrypting.ForceNone);
            return packResp2;
        }

        /// <summary>
        /// Retourne un paquet de réponse
        /// </summary>
        /// <param name="ReceivedPacket">Le paquet reçu à l'origine de cette réponse</param>
        /// <param name="ErrCode">Le code de réponse</param>
        /// <returns>Le paquet construit</returns>
        public static VNWPacket GetResponsePacket(VNWSlot slot, VNWPacket ReceivedPacket, RepClient.RepMessaging.RepProtocol ErrCode)
        {
            VNWPacket packResp = VNWPacket.BuildResponse(ReceivedPacket,
                    (int)ErrCode,
                    EnumDescription.ReturnDescription(ErrCode)
                );
            packResp.SetEncryption(VNWCrypting.ForceNone);
            return packResp;
        }

        public class CancelableTraitment
        {
            public ProgressTraitment Traitment;
            public CancelableTraitment(ProgressTraitment Traitment)
            {
                this.Traitment = Traitment;
            }
        }
    }
}
