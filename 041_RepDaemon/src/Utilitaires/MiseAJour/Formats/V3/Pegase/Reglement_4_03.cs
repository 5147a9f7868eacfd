/*
 * Sets extra bits in reglement.flag for rows matching three exact patterns under one mask, then
 * lowercases type_reg. The version is 4.030002 (4030002 at scale 6).
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class Reglement_4_03 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "Reglement";
			}
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(4030002, 0, 0, false, 6);
			}
		}
		
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// The match is exact on the masked bits: flag 524289 masks to 524288, so it matches
			// and becomes 528385. 4096 and 2048 lie outside the mask, so no update can make a row
			// match a later pattern.
			this.SQLExecute(string.Format("UPDATE reglement SET flag = flag | {0} WHERE (flag & {1}) = {2}", 4096, 133693440, 524288));
			this.SQLExecute(string.Format("UPDATE reglement SET flag = flag | {0} | {3} WHERE (flag & {1}) = {2}", 4096, 133693440, 7864320, 2048));
			this.SQLExecute(string.Format("UPDATE reglement SET flag = flag | {0} | {3} WHERE (flag & {1}) = {2}", 4096, 133693440, 6815744, 2048));
			this.SQLExecute("update reglement set type_reg = lower(type_reg)");

			++Progress.Done;

		}

	}
}
