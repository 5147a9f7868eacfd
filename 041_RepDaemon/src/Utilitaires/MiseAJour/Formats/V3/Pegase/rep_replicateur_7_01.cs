/*
 * Version 7.1 conversion that adds a bigint no_groupe_magasins_cli column to rep_replicateur. It
 * links the column by foreign key to groupe_magasins, so key updates cascade and the link becomes
 * null when the group is deleted.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
  internal class rep_replicateur_7_01 : ConversionTable
  {
    protected override string Table
    {
      get { return "rep_replicateur"; }
    }

    protected override decimal Version
    {
      get { return (decimal)710 / 100; }
    }

    protected override bool DoTransaction()
    {
      // The only conversion shown that returns true from DoTransaction.
      return true;
    }

    protected override void CleanUp(ProgressTraitment CleanUpTraitment)
    {
    }

    protected override void Conversion(ProgressTraitment ct, ProgressConversion Progress)
    {
      Progress.Todo = 1;
      SQLCreateColumn("rep_replicateur", "no_groupe_magasins_cli", "bigint", null, false, false);
      SQLExecuteNoError(
        "ALTER TABLE rep_replicateur ADD CONSTRAINT rep_replicateur_groupe_magasins_cli_fkey FOREIGN KEY (no_groupe_magasins_cli) REFERENCES groupe_magasins(no_groupe_magasins) MATCH SIMPLE ON UPDATE CASCADE ON DELETE SET NULL");
    }
  }
}
