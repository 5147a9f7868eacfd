/*
 * Reads a fixed-width counter file in which each line of at least 23 characters yields one record.
 * The sensor id, date, time and count are cut from fixed character positions. The direction of
 * every record comes from the first configured sensor option, or is combined entry-exit if none is
 * configured. The count is adjusted to that direction, and the list is saved with Enregistre.
 */
using System;
using System.Collections.Generic;
using RepGestionBase;
using logger;
using LoadResources;

namespace melnoZo.TypeCompter
{
    /// <summary>
    /// Décodage des fichier de l'ICE
    /// </summary>
    public class FichierICEV2 : ACompterFichier
    {
        public FichierICEV2(OptionCompter OptionCompter, ContexteReplicateur ContexteReplicateur) :
            base(OptionCompter, ContexteReplicateur)
        {
        }

        protected override void Lecture()
        {
            List<GestionCompter.DonneeCompter> L = new List<GestionCompter.DonneeCompter>();

            while (!_File.EndOfStream)
            {
                string Line = _File.ReadLine();

                // Shorter lines are skipped, and characters beyond position 22 are ignored.
                if (Line.Length >= 23)
                {
                    List<String> DataLigne = new List<string>();

                    // The columns are characters 0–4 for the sensor id, 5–12 for the date, 13–17
                    // for the time and 18–22 for the count.
                    DataLigne.Add(Line.Substring(0, 5));
                    DataLigne.Add(Line.Substring(5, 8));
                    DataLigne.Add(Line.Substring(13, 5));
                    DataLigne.Add(Line.Substring(18, 5));

                    string Date = DataLigne[1];
                    string Heure = DataLigne[2];
                    string Compter = DataLigne[3];
                    GestionCompter.DonneeCompter DonneCompter = new GestionCompter.DonneeCompter();
                    // The eight date characters run day, month, year with no separators: day from
                    // 0–1, month from 2–3 and year from 4–7.
                    DonneCompter.Date = new DateTime(Convert.ToInt32(Date.Substring(4, 4)), Convert.ToInt32(Date.Substring(2, 2)), Convert.ToInt32(Date.Substring(0, 2)));
                    DonneCompter.Heure = new DateTime(DonneCompter.Date.Year, DonneCompter.Date.Month, DonneCompter.Date.Day, Convert.ToInt32(Heure.Substring(0, 2)), Convert.ToInt32(Heure.Substring(3, 2)), 0, 0);
                    // The sensor id is taken from the line itself rather than from a loop index.
                    DonneCompter.IdCapteur = Convert.ToInt32(DataLigne[0]);
                    DonneCompter.IdMachine = _OptionCompter.NbCapteur;
                    DonneCompter.Mo_Magasin = Convert.ToInt64(_OptionCompter.No_Magasin);
                    DonneCompter.Passage = Convert.ToInt32(Compter);
                    // Only OptionsCapteurs[0] is consulted, whatever sensor id the line carries.
                    if (_OptionCompter.OptionsCapteurs.Count > 0)
                    {
                        DonneCompter.Sens = _OptionCompter.OptionsCapteurs[0].Sens;
                    }
                    else
                    {
                        DonneCompter.Sens = norteRo.Metier.MetierCompteurPassage.TSens.ENTREE_SORTIE;
                    }
                    if (DonneCompter.Passage != 0)
                        switch (DonneCompter.Sens)
                        {
                        // A combined count is halved toward zero and made positive, with a floor
                        // of 1 for nonzero input: 9 becomes 4 and 1 becomes 1. Entry counts are
                        // made positive and exit counts negative.
                        case norteRo.Metier.MetierCompteurPassage.TSens.ENTREE_SORTIE:
                            DonneCompter.Passage = Math.Abs(DonneCompter.Passage / 2);
                            if (DonneCompter.Passage == 0)
                                DonneCompter.Passage++;
                            break;
                        case norteRo.Metier.MetierCompteurPassage.TSens.ENTREE:
                            DonneCompter.Passage = Math.Abs(DonneCompter.Passage);
                            break;
                        case norteRo.Metier.MetierCompteurPassage.TSens.SORTIE:
                            DonneCompter.Passage = -Math.Abs(DonneCompter.Passage);
                            break;
                        }

                    L.Add(DonneCompter);
                }
            }
            // When no line qualified, Enregistre is not called.
            if (L.Count > 0)
            {
                Enregistre(L);
            }
        }
    }
}
