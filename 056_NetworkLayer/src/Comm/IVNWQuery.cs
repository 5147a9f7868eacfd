using TemplateObjet;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Une commande du protocole binaire, enregistrée dans VNWDaemon.Queries. Each query received
    /// on a slot runs on its own thread: ValidateQuery, then, if it returned null, ExecuteQuery. A
    /// packet returned by either is sent as the answer; null means the command has already sent its
    /// final line itself.
    /// </summary>
    public interface IVNWQuery
    {
        /// <summary>
        /// The command word; looked up without regard to case.
        /// </summary>
        string GetQueryCmd();

        /// <summary>
        /// The command may be cancelled by the client while it runs.
        /// </summary>
        bool Cancelable { get; }

        /// <summary>
        /// Checks the query; returns the refusal to send, or null with args for ExecuteQuery.
        /// </summary>
        VNWPacket ValidateQuery(VNWSlot slot, ProgressTraitment OperationTraitment, VNWPacket ReceivedPacket, out object[] args);

        VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment, VNWPacket ReceivedPacket, object[] args);
    }
}
