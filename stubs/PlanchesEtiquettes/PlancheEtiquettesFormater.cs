// Stand-in for the label-sheet engine's formater (VReport.Etiquette.PlancheEtiquettesFormater):
// lays the labels of a sheet out on pages in a grid of Colonnes x Lignes cells, left to right
// then top to bottom, each cell holding the model code and name, the colour and size, the price
// and the barcode.
using System.Drawing;
using System.Globalization;
using ImpressionDirect.Eltron;
using VReport.Formaters;
using VReport.Formaters.Layout;

namespace VReport.Etiquette
{
    public class PlancheEtiquettesFormater : PrintableFormater
    {
        private readonly int _Colonnes;
        private readonly int _Lignes;
        private readonly CultureInfo _Culture;
        private int _Place;

        public PlancheEtiquettesFormater(int Colonnes, int Lignes, CultureInfo Culture)
        {
            _Colonnes = System.Math.Max(1, Colonnes);
            _Lignes = System.Math.Max(1, Lignes);
            _Culture = Culture ?? CultureInfo.CurrentCulture;
            Margin = 0;
        }

        public PlancheEtiquettesDataSet ResultDataSet
        {
            get { return ReportDataSet as PlancheEtiquettesDataSet; }
        }

        private float LargeurEtiquette
        {
            get { return PageSize.Width / _Colonnes; }
        }

        private float HauteurEtiquette
        {
            get { return PageSize.Height / _Lignes; }
        }

        protected override double PageHeight
        {
            get { return HauteurEtiquette * _Lignes; }
        }

        protected override double BeginPage(bool Evaluate, ref double Position)
        {
            if (!Evaluate)
                _Place = 0;
            return 0;
        }

        /// <summary>
        /// A label takes the height of its row when it starts the row, nothing otherwise, so that
        /// a page takes Lignes rows.
        /// </summary>
        protected override double RenderLine(double Position, DataSetLine Datas, bool Evaluate)
        {
            double hauteur = _Place % _Colonnes == 0 ? HauteurEtiquette : 0;
            if (Evaluate)
                return hauteur;
            var info = Datas.ColumnsDatas.Count > 0 ? Datas.ColumnsDatas[0] as InfoEtiquetteEltron : null;
            float x = (_Place % _Colonnes) * LargeurEtiquette;
            float y = (_Place / _Colonnes) * HauteurEtiquette;
            _Place++;
            if (info == null)
                return hauteur;
            PrintablePage page = GetPage(PageCount - 1);
            float ligne = HauteurEtiquette / 5;
            float marge = 10;
            page.Texts.Add(new PrintableText(info.Code_Modele + " " + info.LibelleModele, new RectangleF(x + marge, y + marge, LargeurEtiquette - 2 * marge, ligne), 8, true, StringAlignment.Near));
            page.Texts.Add(new PrintableText((info.LibelleCritere + " " + info.Taille).Trim(), new RectangleF(x + marge, y + marge + ligne, LargeurEtiquette - 2 * marge, ligne), 8, false, StringAlignment.Near));
            page.Texts.Add(new PrintableText(info.Pv.ToString("C", _Culture), new RectangleF(x + marge, y + marge + 2 * ligne, LargeurEtiquette - 2 * marge, ligne), 10, true, StringAlignment.Far));
            page.Texts.Add(new PrintableText(info.Code_Barre, new RectangleF(x + marge, y + marge + 3 * ligne, LargeurEtiquette - 2 * marge, ligne), 8, false, StringAlignment.Center));
            return hauteur;
        }
    }
}
