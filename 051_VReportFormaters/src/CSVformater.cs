/*
 * Exports a report data set as delimited text: one header row of titles, then one row for each
 * line at the deepest level and detail level. Output goes to a file named at construction, which
 * Render opens and closes, or to a stream or writer supplied by the caller. BeginPage writes the
 * header and RenderLine writes each row; both override the base formatter and return 0. ToCSV and
 * Filtre shape each field using the separator, quote, thousands mark and decimal mark that
 * SetParameters reads from the user parameters.
 */
using System;
using System.Text;
using System.IO;
using LoadResources;
using VReport.Configuration;
using VReport.Constantes;
using TemplateObjet.ParamsControl;



namespace VReport.Formaters
{
    public class CSVFormater : VReportFormater
    {
        /// <summary>
        /// Field delimiter placed before every field; the one at the start of each row is cut off
        /// when the row is written.
        /// </summary>
        public String Separator { get; set; } = ",";
        /// <summary>
        /// Quote around titles and text fields; when empty, text is written unquoted and Filtre
        /// leaves it as is.
        /// </summary>
        public String Cote { get; set; } = "\"";
        /// <summary>
        /// Thousands mark stripped from numeric values so their digits stay together.
        /// </summary>
        public String SpeMillier { get; set; } = " ";
        /// <summary>
        /// Replaces the invariant '.' in numeric values, e.g. "," turns 1234.50 into 1234,50.
        /// </summary>
        public String SpeDecimal { get; set; } = ".";
        /// <summary>
        /// Empty when built on a stream or writer; ToString then omits a file name.
        /// </summary>
        private String _Filename = "";
        /// <summary>
        /// Receives every row; stays null until Render opens the file when only a path was given.
        /// </summary>
        private StreamWriter _FileStream = null;
        /// <summary>
        /// Set only when Render created the writer itself, so only that writer gets closed.
        /// </summary>
        private Boolean _MustCloseStream = false;

        public void SetParameters(IParamsValues UserParams)
        {
            // An empty separator or decimal mark keeps the default, so fields stay apart and
            // decimals keep their mark.
            Separator = UserParams.GetString("SepOptionsListes") is string sep && sep != "" ? sep : Separator;
            // The quote is taken as given, so an empty value turns quoting off.
            Cote = UserParams.GetString("Paramscote");
            SpeMillier = UserParams.GetString("Paramsspemillier");
            // An empty mark falls back to a space, not to the previous value; String.Replace
            // throws on an empty search string, and ToCSV uses this value as one.
            if (SpeMillier == "")
                SpeMillier = " ";
            SpeDecimal = UserParams.GetString("Paramsspedecimal") is string dec && dec != "" ? dec : SpeDecimal;
        }

        /// <summary>
        /// Only records the path; Render later creates or overwrites the file in UTF-8.
        /// </summary>
        public CSVFormater(String Filename, IParamsValues UserParams)
        {
            _Filename = Filename;
            SetParameters(UserParams);
        }

        /// <summary>
        /// Wraps the caller's stream in a writer that flushes after every write.
        /// </summary>
        public CSVFormater(Stream Stream, IParamsValues UserParams)
        {
            _FileStream = new StreamWriter(Stream) { AutoFlush = true };
            SetParameters(UserParams);
        }

        public CSVFormater(StreamWriter Stream, IParamsValues UserParams)
        {
            _FileStream = Stream;
            SetParameters(UserParams);
        }

        /// <summary>
        /// Names only the file part of the path, and only when a path was given.
        /// </summary>
        public override String ToString()
        {
            if (_Filename != "")
                return LoadPack.StringFormat("Exportation CSV vers le fichier '{0}'",Path.GetFileName(_Filename));
            else
                return LoadPack.Translate("Exportation CSV"); 
        }

        /// <summary>
        /// Doubles each quote so a quoted field can hold it, e.g. with a quote of " the text a"b
        /// becomes a""b.
        /// </summary>
        internal String Filtre(string donnee ,string cote)
        {
            if (String.IsNullOrEmpty(cote))
                return donnee;
            return (donnee.Replace(cote,cote+cote));
        }


        /// <summary>
        /// Builds the header in the same order that RenderLine fills rows: level titles, then
        /// detail titles, then each visible column title followed by one heading for each sorted
        /// key of its detail element. Nothing is written when Evaluate is true.
        /// </summary>
        protected override double BeginPage(bool Evaluate, ref double Position)
        {
            if (!Evaluate)
            {
                StringBuilder SB = new StringBuilder();
                foreach (LevelParameter Level in ReportDataSet._LevelsDef)
                {
                    SB.Append(Separator);
                    SB.Append(Cote);
                    // Line breaks become spaces so that one title cannot split the row.
                    SB.Append(Filtre(Level.Title.ToString().Replace('\n', ' ').Replace('\r', ' '),Cote));
                    SB.Append(Cote);
                }

                foreach (DetailParameter Detail in ReportDataSet._DetailsDef)
                {
                    SB.Append(Separator);
                    SB.Append(Cote);
                    SB.Append(Filtre(Detail.Title.ToString().Replace('\n', ' ').Replace('\r', ' '),Cote));
                    SB.Append(Cote);

                }

                foreach (ColumnParameter ColumnInfo in ReportDataSet._ColumnsDef)
                {
                    if (ColumnInfo.Visible)
                    {
                        SB.Append(Separator);
                        SB.Append(Cote);
                        SB.Append(Filtre(ColumnInfo.Title.ToString().Replace('\n', ' ').Replace('\r', ' '),Cote));
                        SB.Append(Cote);
                        // One extra heading per key, matching the extra values RenderLine writes
                        // for this column.
                        if (ColumnInfo.DetailsElement != null)
                            foreach (Object Key in ColumnInfo.ExDataInfosSortedKeys)
                            {
                                SB.Append(Separator);
                                SB.Append(Cote);
                                SB.Append(Filtre(ColumnInfo.DetailsElement.Format(Key).Text.Replace('\n', ' ').Replace('\r', ' '),Cote));
                                SB.Append(Cote);
                            }
                    }
                }
                // Every field starts with Separator, so the first character is dropped to avoid an
                // empty leading field.
                _FileStream.WriteLine(SB.ToString().Substring(1));
            }
            return 0;
        }

        /// <summary>
        /// Adds one field, at the front when first is true. A null parameter adds nothing. Numeric
        /// types are written unquoted from invariant formatting, then adjusted to the chosen marks;
        /// other types use the formatted text, quoted and escaped.
        /// </summary>
        private void ToCSV(StringBuilder Builder, Boolean first, VisualElementParameter Parameter,
                            String Formated, Object Data)
        {
            if (Parameter == null)
            {
                return;
            }

            String str = Separator;
            switch (Parameter.Type)
            {
                case ElementFieldType.Image:
                case ElementFieldType.RefPhoto:
                    // Pictures become an empty quoted field, which keeps the column in place.
                    str = str + Cote + Cote;
                    break;
                case ElementFieldType.Money:
                case ElementFieldType.UnitPrice:
                case ElementFieldType.Quantity:

                    // Invariant formatting yields '.' as the decimal mark; narrow no-break spaces
                    // and SpeMillier are removed, then '.' becomes SpeDecimal. Null is written as
                    // 0.
                    if (Data != null)
                        str += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}",Data).Replace('\n', ' ').Replace('\r', ' ').Replace("\u202F", "").Replace(SpeMillier, "").Replace(".", SpeDecimal);
                    else
                        str += "0";
                    break;
                case ElementFieldType.Multiplic:
                    // Four decimals, e.g. 2 gives 2.0000, then 2,0000 when SpeDecimal is a comma.
                    if (Data != null)
                        str += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F4}",
                                    Convert.ToDecimal(Data)).Replace('\n', ' ').Replace('\r', ' ').Replace("\u202F", "").Replace(SpeMillier, "").Replace(".", SpeDecimal);
                    else
                        str += "0";
                    break;
                case ElementFieldType.Decimal:
                    if (Data != null)
                        str += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}",
                                    Convert.ToDecimal(Data)).Replace('\n', ' ').Replace('\r', ' ').Replace("\u202F", "").Replace(SpeMillier, "").Replace(".", SpeDecimal);
                    else
                        str += "0";
                    break;
                case ElementFieldType.Percentage:
                    // A fraction scaled by 100, e.g. 0.125 gives 12.50.
                    if (Data != null)
                        str += string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}",
                                    (Convert.ToDecimal(Data) * 100)).Replace('\n', ' ').Replace('\r', ' ').Replace("\u202F", "").Replace(SpeMillier, "").Replace(".", SpeDecimal);
                    else
                        str += "0";
                    break;
                case ElementFieldType.Reference:
                case ElementFieldType.Date:
                case ElementFieldType.Bool:
                case ElementFieldType.Enum:
                case ElementFieldType.Semaine:
                case ElementFieldType.Quinzaine:
                case ElementFieldType.Mois:
                case ElementFieldType.Trimestre:
                case ElementFieldType.Heure:
                default:
                    str += Cote;
                    str += Filtre(Formated.Replace('\n', ' ').Replace('\r', ' '),Cote);
                    str += Cote;
                    break;
            }
            // Prepending lets RenderLine climb from a line to its ancestors and still end with the
            // outermost level first.
            if (first)
                Builder.Insert(0,str);
            else
                Builder.Append(str);
        }


        /// <summary>
        /// Writes a row only for lines at the deepest level and deepest detail level; lines above
        /// them return 0 with no output.
        /// </summary>
        protected override double RenderLine(double Position, DataSetLine Datas, bool Evaluate)
        {
            if (Datas.Level != _nbLevels)
                return 0;
            if (Datas.DetailLevel != _nbDetails)
                return 0;
            if (!Evaluate)
            {
                StringBuilder SB = new StringBuilder();

                // Climbs the parents until level 0, prepending each key. For a row with level-1
                // key A and level-2 key B, B is inserted first and then A before it, giving A then
                // B. Detail keys are met before level keys on the way up, so they end up after
                // them.
                for (DataSetLine LineReformated = Datas; LineReformated != null && LineReformated.Level != 0; LineReformated = LineReformated.Parent)
                {
                    if (LineReformated.DetailLevel > 0)
                    {
                        // Both levels are 1-based, hence the -1 when indexing the definitions.
                        ToCSV(SB, true, ReportDataSet._DetailsDef[LineReformated.DetailLevel - 1],
                                        ReportDataSet._DetailsDef[LineReformated.DetailLevel - 1].Format(LineReformated.Key).Text, LineReformated.Key);
                    }
                    else
                    {
                        ToCSV(SB, true, ReportDataSet._LevelsDef[LineReformated.Level - 1],
                                        ReportDataSet._LevelsDef[LineReformated.Level - 1].Format(LineReformated.Key).Text, LineReformated.Key);
                    }
                }


                foreach (ColumnParameter ColumnInfo in ReportDataSet._ColumnsDef)
                {
                    if (ColumnInfo.Visible)
                    {
                        Object Data = Datas.ColumnsDatas[ColumnInfo.DataStockIndex];
                        ToCSV(SB, false, ColumnInfo, ColumnInfo.Format(Data).Text, Data);

                        if (ColumnInfo.DetailsElement != null)
                            foreach (Object Key in ColumnInfo.ExDataInfosSortedKeys)
                            {
                                Int32 Index = ColumnInfo.ExDataInfos[Key].DataIndex;
                                // An index outside the line's data gives null, which is written as
                                // 0 for numeric types and as DetailedFormat's text for null
                                // otherwise.
                                if (Index >= 0 && Index < Datas.ColumnsDatas.Count)
                                    Data = Datas.ColumnsDatas[Index];
                                else
                                    Data = null;
                                ToCSV(SB, false, ColumnInfo, ColumnInfo.DetailedFormat(Data).Text, Data);
                            }
                    }
                }
                _FileStream.WriteLine(SB.ToString().Substring(1));
            }
            return 0;
        }

        /// <summary>
        /// Writes the data set that a printable formater was given.
        /// </summary>
        public void Render(PrintableFormater Formater)
        {
            Render(Formater.ReportDataSet);
        }

        public override void Render(DataSet DataSet)
        {
            // The writer is prepared and rendering starts only after this base call.
            base.Render(DataSet);

            try
            {
                // Only a file opened here is closed here; a caller-supplied stream stays open: the
                // writer made here on it flushes each row, and a writer the caller gave is flushed
                // by the caller.
                if (_FileStream == null)
                {
                    _MustCloseStream = true;
                    // Creates or overwrites the file. The flag is set first; if this constructor
                    // throws, _FileStream stays null and nothing is closed.
                    _FileStream = new StreamWriter(_Filename, false, Encoding.UTF8);
                }

                // RenderPage is called until it returns true, and EndRender runs even if a page
                // throws.
                BeginRender();
                try
                {
                    while (!RenderPage(false)) ;
                }
                finally
                {
                    EndRender();
                }
            }
            finally
            {
                if ((_FileStream != null) && (_MustCloseStream))
                    _FileStream.Close();
            }
        }

    }
}
