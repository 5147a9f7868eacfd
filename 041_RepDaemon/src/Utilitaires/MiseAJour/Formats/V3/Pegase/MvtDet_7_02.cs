/*
 * Version 7.02002 conversion for mvtdet. It adds the numeric(8,5) columns t_taxe1_1 and t_taxe1_2
 * and the numeric(12,4) columns t_valeur_taxe1_1 and t_valeur_taxe1_2, then runs the embedded
 * MvtDet_7_02.sql script.
 */
using System;
using RepCommon;
using RepGestionBase.Replication;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
  internal class MvtDet_7_02 : ConversionTable
  {
    protected override string Table
    {
      get { return "mvtdet"; }
    }

    protected override decimal Version
    {
      // The cast makes 702002 / 100000 a decimal division giving 7.02002.
      get { return (decimal)702002 / 100000; }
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

      SQLCreateColumn("mvtdet", "t_taxe1_1", "numeric(8,5)", null, false, true);
      SQLCreateColumn("mvtdet", "t_taxe1_2", "numeric(8,5)", null, false, true);
      SQLCreateColumn("mvtdet", "t_valeur_taxe1_1", "numeric(12,4)", null, false, true);
      SQLCreateColumn("mvtdet", "t_valeur_taxe1_2", "numeric(12,4)", null, false, true);

      // The script runs after the four columns are created, so statements in it that use them find
      // them present.
      ExecuteSQLScript(ConversionTraitment, "V7.V7_02.MvtDet_7_02.sql");
    }
  }
}
