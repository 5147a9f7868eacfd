using IOLicence;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class Droit_6_00 : ConversionTable
	{
		protected override string Table => "droit";

	    protected override decimal Version => 6.0000m;

	    /// <summary>
	    /// Returns false here, unlike the delayed steps Log_6_00 and DebitAttente_6_00 further
	    /// down.
	    /// </summary>
	    public override bool DoDelayed() => false;

	    protected override bool DoTransaction() => false;

	    protected override void CleanUp(ProgressTraitment CleanUpTraitment)
	    {
	    }

	    protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
	    {
		    Progress.Todo = 1;
            ChangeRightsForEveryone(ConversionTraitment, true, CSTRights.Edt_Affichage_Repartition);
        }
    }

	class si_lienvte_6_00 : ConversionTable
	{
	    protected override string Table => "si_lienvte";

	    protected override decimal Version => 6.0m;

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
		    ExecuteSQLScript(ConversionTraitment, "V6.V6_00.si_lienvte_6.00.sql");
        }
    }

    [Obsolete]
    class Log_6_00 : ConversionTable
    {
        protected override string Table => "diff.log";
        protected override decimal Version => 6.0004m;

        public override bool DoDelayed() => true;
        protected override bool DoTransaction() => false;

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            var ctx = GetContexteMetier(ConversionTraitment);

            if (ctx.IsTLR)
            {
            }
        }
    }

	class Modele_5_15 : ConversionTable
	{
		protected override string Table => "imodelerfs";

	    protected override decimal Version => 5.1502m;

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
		    // The script runs first, and then the trigger is dropped before its function, since
		    // PostgreSQL will not drop a function a trigger still uses.
		    ExecuteSQLScript(ConversionTraitment, "V5.V5_15.modele_5_15.sql");
		    SQLExecuteNoError("DROP TRIGGER ilibtaille ON libtaille;");
		    SQLExecuteNoError("DROP FUNCTION ilibtaille();");
	    }
	}

	class DebitAttente_6_00 : ConversionTable
	{
		protected override string Table => "diff.nf525";

	    protected override decimal Version => 6.000m;

		protected override bool DoTransaction()
	    {
		    return false;
	    }

	    public override bool DoDelayed() => true;

	    protected override void CleanUp(ProgressTraitment CleanUpTraitment)
	    {
	    }

	    protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
	    {
		    Progress.Todo = 1;
		    var ctx = GetContexteMetier(ConversionTraitment);

		    if (ctx.IsTLR)
		    {
					// flag & 1 = 1 keeps lines whose lowest flag bit is set. Example: flag 3
					// (binary 11) qualifies, while flag 2 (binary 10) does not.
					foreach (long no_ligvte in ctx.SqlList<long>("SELECT no_ligvte FROM ligvte WHERE flag & 1 = 1"))
					{
						// A new batch is built for each line, so that line's deletions and flag
						// reset are sent together.
						var v = new Instructions();
						// The {0} in the condition is filled from the no_ligvte Field, so only
						// this line's detvte rows are targeted; the next instruction does the same
						// for modreg.
						v.Add(new InstructionDeleteWithCondition("detvte", "no_ligvte = {0}", new Field("no_ligvte", no_ligvte)));
						v.Add(new InstructionDeleteWithCondition("modreg", "no_ligvte = {0}", new Field("no_ligvte", no_ligvte)));
						// Setting flag to 0 on this ligvte row means the line no longer matches
						// the selection above.
						v.Add(new InsUpdateMagic("ligvte", new Field("flag", 0), no_ligvte));
						ctx.SendToReplicateur(v, RepPriorities.daemon, JobTypes.RDM);
						ctx.SendToReplicateur(v, RepPriorities.daemon, JobTypes.RDM);
					}
		    }
	    }
    }

	class InfoVte_6_00 : ConversionTable
	{
	    protected override string Table => "infovte";

	    protected override decimal Version => 6.0001m;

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
		    // Each column is added by its own statement: infovte text on detvte, modreg and
		    // ligvte, then no_ligvteann bigint on ligvte.
		    SQLExecuteNoError("ALTER TABLE detvte ADD COLUMN infovte text;");
		    SQLExecuteNoError("ALTER TABLE modreg ADD COLUMN infovte text;");
            SQLExecuteNoError("ALTER TABLE ligvte ADD COLUMN infovte text;");
            SQLExecuteNoError("ALTER TABLE ligvte ADD COLUMN no_ligvteann bigint;");
        }
    }
}
