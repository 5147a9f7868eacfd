using System;
using System.Collections.Generic;
using RepGestionBase.Replication;
using RepGestionSQL;

namespace RepMetier
{
	/// <summary>
	/// Summary description for InstructionsEventArgs.
	/// </summary>
	public class InstructionsEventArgs : EventArgs
	{
		#region Fields
		/// <summary>
		/// Instructions sous la formes de listes. Si Instructions != null, BlockInstructions == null
		/// </summary>
		public readonly List<Instruction> Instructions;
		/// <summary>
		/// Instructions sous la formes de blocks. Si BlockInstructions != null, Instructions == null
		/// </summary>
		public readonly BlockInstructions BlockInstructions;
		#endregion

		#region Constructors
		/// <summary>
		/// Nothing here enforces that only one of the two is set; callers have to pass null for the
		/// form they do not use.
		/// </summary>
		public InstructionsEventArgs(BlockInstructions BlockInstructions, List<Instruction> Instructions)
		{
			this.Instructions = Instructions;
			this.BlockInstructions = BlockInstructions;
		}
		#endregion

	}
}
