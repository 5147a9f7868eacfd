using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Names that other versions of the callers give to operation flags.
    /// </summary>
    public static class RepJobFlags
    {
        public const OperationFlag WaitingSent = OperationFlag.WaitingSent;
    }
}
