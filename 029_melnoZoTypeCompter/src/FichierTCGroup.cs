/*
 * Reads lines split on the POINT separator that carry a machine number, a day-first date, a time
 * and one count. It makes one entry record per line that has a non-empty count. Records are filed
 * under sensor 0 with the store number from the options, and the collected list is saved by
 * Enregistre once the stream ends.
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
    public class FichierTCGroup : ACompterFichier
    {

        public FichierTCGroup(OptionCompter OptionCompter, ContexteReplicateur ContexteReplicateur) :
            base(OptionCompter, ContexteReplicateur)
        {

        }

        protected override void Lecture()
        {
            List<GestionCompter.DonneeCompter> L = new List<GestionCompter.DonneeCompter>();
            while (!_File.EndOfStream)
            {
                List<String> DataLigne = LecteurFile.AvSplit(_File.ReadLine(), TSeparateur.POINT);

                // Four fields are enough because only index 3 is read as a count. Any further
                // fields are ignored.
                if (DataLigne.Count >= 4)
                {

                    string Date = DataLigne[1];
                    string Heure = DataLigne[2];
                    // The loop runs exactly once, with Cpt equal to 3.
                    for (int Cpt = 3; Cpt <= 3; Cpt++)
                    {
                        string C = DataLigne[Cpt];
                        if (C != "")
                        {
                            GestionCompter.DonneeCompter DonneCompter = new GestionCompter.DonneeCompter();
                            // The date gives day from characters 0–1, month from 3–4 and year from
                            // 6–9. The time gives hours from 0–1 and minutes from 3–4.
                            DonneCompter.Date = new DateTime(Convert.ToInt32(Date.Substring(6, 4)), Convert.ToInt32(Date.Substring(3, 2)), Convert.ToInt32(Date.Substring(0, 2)));
                            DonneCompter.Heure = new DateTime(DonneCompter.Date.Year, DonneCompter.Date.Month, DonneCompter.Date.Day, Convert.ToInt32(Heure.Substring(0, 2)), Convert.ToInt32(Heure.Substring(3, 2)), 0, 0);
                            // 3 minus 3 gives sensor 0 for every record.
                            DonneCompter.IdCapteur = Cpt - 3;
                            DonneCompter.IdMachine = Convert.ToInt32(DataLigne[0]);
                            DonneCompter.Mo_Magasin = Convert.ToInt64(_OptionCompter.No_Magasin);
                            DonneCompter.Passage = Convert.ToInt32(C);
                            // Index 3 is odd, so every record from this reader is an entry.
                            DonneCompter.Sens = (Cpt & 1) == 1 ? norteRo.Metier.MetierCompteurPassage.TSens.ENTREE : norteRo.Metier.MetierCompteurPassage.TSens.SORTIE;
                            //Correction grosse connerie à l'initialisation
                            if (DonneCompter.Passage != 0)
                                switch (DonneCompter.Sens)
                                {
                                case norteRo.Metier.MetierCompteurPassage.TSens.ENTREE_SORTIE:
                                    DonneCompter.Passage = Math.Abs(DonneCompter.Passage / 2);
                                    if (DonneCompter.Passage == 0)
                                        DonneCompter.Passage++;
                                    break;
                                // Entry counts are forced positive, so a raw -4 becomes 4. Zero
                                // counts skip the switch.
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
            // No line with a count means no call to Enregistre.
            if (L.Count > 0)
            {
                Enregistre(L);
            }
        }
    }
}
