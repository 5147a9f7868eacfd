// Stand-in for the label-sheet engine's sheets (ImpressionDirect.PlanchesEtiquettes), of which the
// print queue uses only PlancheResult: the labels laid on one sheet, as a report for the sheet
// printers and as label data for the thermal printer.
using System.Collections.Generic;
using ImpressionDirect.Eltron;
using VReport.Etiquette;

namespace ImpressionDirect
{
    public class PlanchesEtiquettes
    {
        public class PlancheResult
        {
            public PlancheResult(string TypeEtiquette, List<InfoEtiquetteEltron> Etiquettes, int Colonnes, int Lignes)
            {
                this.TypeEtiquette = TypeEtiquette;
                this.Etiquettes = Etiquettes;
                PlancheEtiquette = new PlancheEtiquette(TypeEtiquette, Etiquettes, Colonnes, Lignes);
            }

            /// <summary>
            /// Label type of the sheet (etiquette.libelle, lowercased)
            /// </summary>
            public string TypeEtiquette { get; private set; }

            /// <summary>
            /// One entry a label, in the order they are laid out
            /// </summary>
            public List<InfoEtiquetteEltron> Etiquettes { get; private set; }

            public PlancheEtiquette PlancheEtiquette { get; private set; }

            /// <summary>
            /// Options for the thermal printer: those given, with the sheet's labels, one copy each.
            /// </summary>
            public OptionBons MakeEltronArgs(OptionBons Args)
            {
                OptionBons options = PlancheGenerator.Copie(Args ?? new OptionBons());
                options.EtiquetteDataLoaded = new List<InfoEtiquetteEltron>();
                // Copies of one label next to each other become one entry with their number.
                InfoEtiquetteEltron precedente = null;
                foreach (InfoEtiquetteEltron info in Etiquettes)
                {
                    if (info == precedente)
                    {
                        options.EtiquetteDataLoaded[options.EtiquetteDataLoaded.Count - 1].Qte++;
                        continue;
                    }
                    var copie = new InfoEtiquetteEltron();
                    foreach (System.Reflection.FieldInfo champ in typeof(InfoEtiquetteEltron).GetFields())
                        champ.SetValue(copie, champ.GetValue(info));
                    copie.Qte = 1;
                    options.EtiquetteDataLoaded.Add(copie);
                    precedente = info;
                }
                return options;
            }
        }
    }
}
