/*
 * Defines the version 7.00 conversion for Concat, whose only work is dropping the three-argument
 * character version of the concat database function through SQLExecuteNoError.
 */
using System;
using RepCommon;
using RepGestionBase.Replication;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
  internal class Concat_7_00 : ConversionTable
  {
    protected override string Table
    {
      get { return "Concat"; }
    }

    protected override decimal Version
    {
      // The cast applies to 700 before dividing, so the division is done in decimal and yields 7.
      get { return (decimal) 700/100; }
    }

    protected override bool DoTransaction()
    {
      return false;
    }

    protected override void CleanUp(ProgressTraitment CleanUpTraitment)
    {
    }

    protected override void Conversion(ProgressTraitment ct, ProgressConversion Progress)
    {
      Progress.Todo = 1;
      SQLExecuteNoError("DROP FUNCTION concat(character, character, character);");
    }

  }
}
