/*
 * Reads a semicolon-separated counter export and turns each data row into at most two passage
 * records, an entry count and an exit count. The records are collected and saved with a single
 * call to the inherited Enregistre. Only rows with at least seven fields and a numeric first field
 * are kept, so heading or blank rows drop out without error. The store number comes from the
 * shared options and the machine number from field 2 of the row.
 */
using System;
using System.Collections.Generic;
using ralrifen_Referencier.Common;
using ralrifen_Referencier.EDI;
using TemplateObjet.API;
using melnoZo.TypeCompter;
using norteRo.Metier;
using RepGestionBase;
using logger;
using LoadResources;

namespace melnoZo.TypeCompter
{
    /// <summary>
    /// Décodage des fichier de type CSV
    /// </summary>
    public class FichierAES : ACompterFichier
    {

        public FichierAES(OptionCompter OptionCompter, ContexteReplicateur ContexteReplicateur) :
            base(OptionCompter, ContexteReplicateur)
        {

        }

        protected override void Lecture()
        {
            List<GestionCompter.DonneeCompter> L = new List<GestionCompter.DonneeCompter>();
            while (!_File.EndOfStream)
            {
                List<String> DataLigne = LecteurFile.AvSplit(_File.ReadLine(), TSeparateur.POINT_VIRGULE);

                // The numeric test on field 0 skips heading and text rows. The seven-field minimum
                // guarantees that indexes 2, 3, 5 and 6 exist.
                if ((DataLigne.Count >= 7) && (FormatString.IsNumeric(DataLigne[0])))
                {

                    string Date = DataLigne[3];
                    string Heure = DataLigne[5];
                    // Visits field 6 and, only when the row has an eighth field, field 7, so a
                    // seven-field row yields at most the entry record.
                    for (int Cpt = 6; (Cpt <= 7) && (Cpt < DataLigne.Count); Cpt++)
                    {
                        string C = DataLigne[Cpt];
                        if (C != "")
                        {
                            GestionCompter.DonneeCompter DonneCompter = new GestionCompter.DonneeCompter();
                            // The date is read by position: year from characters 0–3, month from
                            // 5–6 and day from 8–9, so separators are expected at 4 and 7. Shorter
                            // or non-numeric text throws here and ends Lecture before Enregistre
                            // is reached.
                            DonneCompter.Date = new DateTime(Convert.ToInt32(Date.Substring(0, 4)), Convert.ToInt32(Date.Substring(5, 2)), Convert.ToInt32(Date.Substring(8, 2)));
                            DonneCompter.Heure = new DateTime(DonneCompter.Date.Year, DonneCompter.Date.Month, DonneCompter.Date.Day, Convert.ToInt32(Heure.Substring(0, 2)), Convert.ToInt32(Heure.Substring(3, 2)), 0, 0);
                            // Field 6 becomes sensor 1 and field 7 becomes sensor 2.
                            DonneCompter.IdCapteur = Cpt - 5;
                            DonneCompter.IdMachine = Convert.ToInt32(DataLigne[2]);
                            DonneCompter.Mo_Magasin = Convert.ToInt64(_OptionCompter.No_Magasin);
                            DonneCompter.Passage = Convert.ToInt32(C);
                            // Even index 6 is the entry count and odd index 7 the exit count.
                            DonneCompter.Sens = (Cpt & 1) == 0 ? norteRo.Metier.MetierCompteurPassage.TSens.ENTREE : norteRo.Metier.MetierCompteurPassage.TSens.SORTIE;
                            //Correction grosse connerie à l'initialisation
                            if (DonneCompter.Passage != 0)
                                switch (DonneCompter.Sens)
                                {
                                    case norteRo.Metier.MetierCompteurPassage.TSens.ENTREE_SORTIE:
                                        DonneCompter.Passage = Math.Abs(DonneCompter.Passage / 2);
                                        if (DonneCompter.Passage == 0)
                                            DonneCompter.Passage++;
                                        break;
                                    // Entry counts are stored positive and exit counts negative,
                                    // so a raw 12 in field 7 is saved as -12. Zero counts skip
                                    // this switch and stay 0.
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
            }
            // When no row qualified, Enregistre is not called at all.
            if (L.Count > 0)
            {
                Enregistre(L);
            }
        }
    }
}
