/*
 * Version 6.0703 conversion that adds the date column datecomptedepart and the numeric(14,4)
 * column comptedepart to membre, moving no data.
 */
using System;
using System.Data.Common;
using RepGestionBase.Replication;
using TemplateObjet;


namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
  internal class membre_6_07 : ConversionTable
  {
    protected override string Table
    {
      get { return "membre"; }
    }

    protected override decimal Version
    {
      // Because of the cast, 60703 / 10000 is a decimal division giving 6.0703.
      get { return (decimal)60703 / 10000; }
    }

    /// <summary>
    /// Returns false, unlike piece_jointe_data_7_01, which returns true.
    /// </summary>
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
      SQLCreateColumn("membre", "datecomptedepart", "date", null, false, true);

      SQLCreateColumn("membre", "comptedepart", "numeric(14,4)", null, false, true);
    }

  }
}
