using System;
using TemplateObjet;
using RepGestionBase;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
  internal class taxe_7_04 : ConversionTable
  {
    protected override string Table
    {
      // Schema-qualified name: supptaxe in the diff schema.
      get { return "diff.supptaxe"; }
    }

    protected override decimal Version
    {
      get { return (decimal)704 / 100; }
    }

    protected override bool DoTransaction()
    {
      return false;
    }

    public override bool DoDelayed()
    {
      return false;
    }

    protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
    {
      Progress.Todo = 1;
    }
  }
}
