/*
 * Version 6.08 conversion that adds the same two columns, generic_name as character varying(256)
 * and code_couleur as character varying(20), to each of si_niveau1 through si_niveau4, moving no
 * data.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
  internal class si_site_6_08 : ConversionTable
  {
    protected override string Table
    {
      get { return "si_site"; }
    }

    protected override decimal Version
    {
      // Decimal division of 60800 by 10000 gives 6.08.
      get { return (decimal)60800 / 10000; }
    }

    public override bool DoDelayed()
    {
      return false;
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
      // Table returns si_site, but every column created here goes onto the si_niveau tables. Each
      // level gets identical definitions, so adding a level table means adding both calls for it.
      SQLCreateColumn("si_niveau1", "generic_name", "character varying(256)", null, false, true);
      SQLCreateColumn("si_niveau2", "generic_name", "character varying(256)", null, false, true);
      SQLCreateColumn("si_niveau3", "generic_name", "character varying(256)", null, false, true);
      SQLCreateColumn("si_niveau4", "generic_name", "character varying(256)", null, false, true);
      SQLCreateColumn("si_niveau1", "code_couleur", "character varying(20)", null, false, true);
      SQLCreateColumn("si_niveau2", "code_couleur", "character varying(20)", null, false, true);
      SQLCreateColumn("si_niveau3", "code_couleur", "character varying(20)", null, false, true);
      SQLCreateColumn("si_niveau4", "code_couleur", "character varying(20)", null, false, true);
    }

  }
}
