/*
 * Runs V4.V4_03.TicketService_4_03.sql, then calls ChangeRightsForEveryone with true for the
 * TICKETSERVICE and HISTORIQUETICKETSERVICE rights. Its cleanup drops ticketservice. The version
 * is 4.030002, the same value as Reglement_4_03, and DoTransaction is not overridden.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class TicketService_4_03 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "ticketservice";
			}
		}
		protected override decimal Version
		{
			get
			{
				return new decimal(4030002, 0, 0, false, 6);
			}
		}
		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			this.SQLExecuteCleanUp(CleanUpTraitment, "drop table ticketservice;");
		}
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.ExecuteSQLScript(ConversionTraitment, "V4.V4_03.TicketService_4_03.sql");
			this.ChangeRightsForEveryone(ConversionTraitment, true, CSTRights.TICKETSERVICE);
			this.ChangeRightsForEveryone(ConversionTraitment, true, CSTRights.HISTORIQUETICKETSERVICE);

			Progress.Done++;
		}
	}
}
