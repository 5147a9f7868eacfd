// Stand-in for the label-sheet engine's sheet report (VReport.Etiquette.PlancheEtiquette): a
// sheet of labels that builds into a printable page where each label is a cell of a grid.
using System.Collections.Generic;
using System.Globalization;
using ImpressionDirect.Eltron;
using RepGestionBase;
using VReport.Formaters;

namespace VReport.Etiquette
{
    public class PlancheEtiquette : VReport
    {
        private readonly List<InfoEtiquetteEltron> _Etiquettes;
        private readonly int _Colonnes;
        private readonly int _Lignes;

        public PlancheEtiquette(string TypeEtiquette, List<InfoEtiquetteEltron> Etiquettes, int Colonnes, int Lignes)
        {
            Format = new FormatEtiquette { Nom = TypeEtiquette ?? "" };
            _Etiquettes = Etiquettes;
            _Colonnes = Colonnes;
            _Lignes = Lignes;
        }

        public FormatEtiquette Format { get; private set; }

        public override VReportFormater Build(ContexteMetier Contexte, CultureInfo RenderCulture)
        {
            var formater = new PlancheEtiquettesFormater(_Colonnes, _Lignes, RenderCulture);
            formater.Render(new PlancheEtiquettesDataSet(Format, _Etiquettes));
            return formater;
        }
    }
}
