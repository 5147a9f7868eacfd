// Stand-in for the label-sheet engine's data (VReport.Etiquette): the labels of a sheet, one line
// each holding the label, and the sheet's label format.
using System.Collections.Generic;
using ImpressionDirect.Eltron;

namespace VReport.Etiquette
{
    public class PlancheEtiquettesDataSet : DataSet
    {
        public PlancheEtiquettesDataSet(FormatEtiquette Etiquette, IEnumerable<InfoEtiquetteEltron> Etiquettes)
        {
            this.Etiquette = Etiquette;
            Title = Etiquette.Nom;
            foreach (InfoEtiquetteEltron info in Etiquettes)
                AddRow(new object[0], info);
        }

        public FormatEtiquette Etiquette { get; private set; }
    }
}
