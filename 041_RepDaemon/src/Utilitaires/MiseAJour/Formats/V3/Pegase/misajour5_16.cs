using IOLicence;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class GrandTotal2_5_16 : ConversionTable
	{
        protected override string Table => "grandtotal";

	    protected override decimal Version => 5.16105m;

	    protected override bool DoTransaction()
	    {
		    return false;
	    }

	    protected override void CleanUp(ProgressTraitment CleanUpTraitment)
	    {
		    // CASCADE also removes objects that depend on grandtotal, such as views or foreign
		    // keys. The next statements drop the entvte columns gt, gtp, signature and
		    // montantpartaux one by one.
		    SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE grandtotal CASCADE;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE entvte DROP COLUMN gt;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE entvte DROP COLUMN gtp;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE entvte DROP COLUMN signature;");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE entvte DROP COLUMN montantpartaux;");
		}

	    protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
	    {
		    Progress.Todo = 1;
		    // The script name follows a folder.version.file pattern, here V5, V5_16,
		    // grandtotale_5_16.sql.
		    ExecuteSQLScript(ConversionTraitment, "V5.V5_16.grandtotale_5_16.sql");
	    }
	}

	class GrandTicket_5_16 : ConversionTable
	{
		protected override string Table => "grandticket";

	    protected override decimal Version => 5.16106m;

	    protected override bool DoTransaction()
	    {
		    return false;
	    }

	    protected override void CleanUp(ProgressTraitment CleanUpTraitment)
	    {
		    // CASCADE drops objects depending on grandticket along with the table.
		    SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE grandticket CASCADE;");
	    }

	    protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
	    {
		    Progress.Todo = 1;
		    ExecuteSQLScript(ConversionTraitment, "V5.V5_16.grandticket_5_16.sql");
	    }
	}

	class rep_replicateur_5_16 : ConversionTable
	{
		protected override string Table => "rep_replicateur";

	    protected override decimal Version => 5.16m;

	    protected override bool DoTransaction()
	    {
		    return false;
	    }

	    protected override void CleanUp(ProgressTraitment CleanUpTraitment)
	    {
	    }

	    protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
	    {
		    Progress.Todo = 1;
		    // Only a column is added here, which is why the empty CleanUp above leaves nothing
		    // behind.
		    SQLCreateColumn("rep_replicateur", "bddnur", "integer");
	    }
    }

}
