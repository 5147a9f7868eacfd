/*
 * Validates the "#TCC4" first line and skips the preamble through the line after the "magasin"
 * line. Each remaining data line is then split on tabs into a date, a time and four counter
 * columns. Each column yields one record whose direction comes from the matching configured sensor
 * option, or combined entry-exit when none is configured. The count is then adjusted to that
 * direction, and all records are saved by one Enregistre call.
 */
using System;
using System.Collections.Generic;
using RepGestionBase;
using logger;
using LoadResources;
using TemplateObjet.API;

namespace melnoZo.TypeCompter
{
    /// <summary>
    /// Décodage des fichier CC4 V2
    /// </summary>
    public class FichierCC4V2 : ACompterFichier
    {
        public FichierCC4V2(OptionCompter OptionCompter, ContexteReplicateur ContexteReplicateur) :
            base(OptionCompter, ContexteReplicateur)
        {
        }

        protected override void Lecture()
        {
            List<GestionCompter.DonneeCompter> L = new List<GestionCompter.DonneeCompter>();
            int Cpt = 0;
            while (!_File.EndOfStream)
            {
                string Data = _File.ReadLine();
                // Only the first line is checked. A mismatch logs an error naming the file and
                // ends the read with nothing saved.
                if ((Cpt == 0) && (Data != "#TCC4"))
                {
                    _ULog.Error(LoadPack.StringFormat("Le fichier {0} n'est pas une fichier de comptage pour les CC4", _FileName));
                    return;
                }
                Cpt++;
                // Matching ignores case and is anchored at the start of the line. The line right
                // after it is consumed and skipped. Without such a line the first loop reaches the
                // end of the file and no record is made.
                if (Data.ToLower().IndexOf("magasin") == 0)
                {
                    Data = _File.ReadLine();
                    break;
                }
            }

            while (!_File.EndOfStream)
            {
                string Line = _File.ReadLine();

                // Lines of 23 characters or more are kept, and each kept line still needs seven
                // tab fields.
                if (Line.Length >= 23)
                {
                    List<String> DataLigne = ralrifen_Referencier.EDI.LecteurFile.AvSplit(Line, ralrifen_Referencier.Common.TSeparateur.TABULATION);
                    string Code = DataLigne[0].Trim();
                    string Date = DataLigne[1].Trim();
                    string Heure = DataLigne[2].Trim();
					string[] Compter = new[] {DataLigne[3].Trim(), DataLigne[4].Trim(), DataLigne[5].Trim(), DataLigne[6].Trim()};
                    for (int i = 0; i < 4; i++)
                    {
                        GestionCompter.DonneeCompter DonneCompter = new GestionCompter.DonneeCompter();
                        // The date is day-first: day from characters 0–1, month from 3–4 and year
                        // from 6–9. The time gives hours from 0–1 and minutes from 3–4.
                        DonneCompter.Date = new DateTime(Convert.ToInt32(Date.Substring(6, 4)), Convert.ToInt32(Date.Substring(3, 2)), Convert.ToInt32(Date.Substring(0, 2)));
                        DonneCompter.Heure = new DateTime(DonneCompter.Date.Year, DonneCompter.Date.Month, DonneCompter.Date.Day, Convert.ToInt32(Heure.Substring(0, 2)), Convert.ToInt32(Heure.Substring(3, 2)), 0, 0);
                        DonneCompter.IdCapteur = i;
                        DonneCompter.IdMachine = _OptionCompter.NbCapteur;
                        DonneCompter.Mo_Magasin = Convert.ToInt64(_OptionCompter.No_Magasin);
                        DonneCompter.Passage = Convert.ToInt32(Compter[i]);
                        // Column i uses the i-th sensor option. With only two options configured,
                        // columns 2 and 3 fall back to combined entry-exit.
                        if (_OptionCompter.OptionsCapteurs.Count > i)
                        {
                            DonneCompter.Sens = _OptionCompter.OptionsCapteurs[i].Sens;
                        }
                        else
                        {
                            DonneCompter.Sens = norteRo.Metier.MetierCompteurPassage.TSens.ENTREE_SORTIE;
                        }
                        if (DonneCompter.Passage != 0)
                            switch (DonneCompter.Sens)
                            {
                            // Combined counts are halved with integer division and made positive,
                            // but a nonzero count never drops below 1. For example, 7 gives 3, -4
                            // gives 2, and 1 gives 0, which is raised to 1. Zero counts skip the
                            // switch and stay 0.
                            case norteRo.Metier.MetierCompteurPassage.TSens.ENTREE_SORTIE:
                                DonneCompter.Passage = Math.Abs(DonneCompter.Passage / 2);
                                if (DonneCompter.Passage == 0)
                                    DonneCompter.Passage++;
                                break;
                            // Entry counts become positive and exit counts negative, so a raw 5 on
                            // an exit sensor is saved as -5.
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
            }
            if (L.Count > 0)
            {
                Enregistre(L);
            }
        }
    }
}
