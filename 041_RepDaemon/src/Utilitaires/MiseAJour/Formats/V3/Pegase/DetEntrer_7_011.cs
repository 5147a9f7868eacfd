/*
 * Version 7.01499 follow-up for detentrer that repeats two steps of the 7.0149 conversion:
 * creating the annulation columns on ligcde and ligmvt and running the same DetEntrer_7_01.sql
 * script, without the schema, trigger or data steps.
 */
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
  internal class DetEntrer_7_011 : ConversionTable
  {
    protected override string Table
    {
      get { return "detentrer"; }
    }

    protected override decimal Version
    {
      // Decimal division gives 7.01499, just above 7.0149.
      get { return (decimal)701499 / 100000; }
    }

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

      SQLCreateColumn("ligcde", "annulation", "boolean", "false", true, true);
      SQLCreateColumn("ligmvt", "annulation", "boolean", "false", true, true);

      ExecuteSQLScript(ConversionTraitment, "V7.V7_01.DetEntrer_7_01.sql");
    }
  }
}
