namespace RepCommon
{
	/// <summary>
	/// Names that other versions of the callers give to operation flags.
	/// </summary>
	public static class JobFlags
	{
		public const OperationFlag Delayable = OperationFlag.DifferedOperations;
	}
}
