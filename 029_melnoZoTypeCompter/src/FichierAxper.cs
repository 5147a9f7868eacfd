/*
 * Reads a counter export whose first line is dropped as a heading, splitting each later line on
 * the POINT separator. Each line yields an entry record from field 4 and an exit record from field
 * 5. Every record gets the store number from the options and machine number 0, and the whole list
 * is saved with one Enregistre call at the end of the stream. Rows with fewer than six fields are
 * dropped.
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
    public class FichierAxper : ACompterFichier
    {

        public FichierAxper(OptionCompter OptionCompter, ContexteReplicateur ContexteReplicateur) :
            base(OptionCompter, ContexteReplicateur)
        {

        }

        protected override void Lecture()
        {
            // Stays true only until the first line has been read. That line is discarded whatever
            // it holds, so a file without a heading loses its first data row.
            bool PPremPasser = true;
            List<GestionCompter.DonneeCompter> L = new List<GestionCompter.DonneeCompter>();
            while (!_File.EndOfStream)
            {
                string Ligne = _File.ReadLine();
                if (PPremPasser)
                {
                    PPremPasser = false;
                    continue;
                }
                List<String> DataLigne = LecteurFile.AvSplit(Ligne, TSeparateur.POINT);

                // Six fields guarantee that indexes 2 to 5 exist. Shorter rows are ignored without
                // any log entry.
                if (DataLigne.Count >= 6)
                {

                    string Date = DataLigne[2];
                    string Heure = DataLigne[3];
                    // Field 4 and field 5 always exist once the six-field test has passed. An
                    // empty one is skipped rather than stored as zero.
                    for (int Cpt = 4; Cpt <= 5; Cpt++)
                    {
                        string C = DataLigne[Cpt];
                        if (C != "")
                        {
                            GestionCompter.DonneeCompter DonneCompter = new GestionCompter.DonneeCompter();
                            // Year comes from characters 0–3, month from 5–6 and day from 8–9 of
                            // the date field. The time takes hours from 0–1 and minutes from 3–4,
                            // and seconds are set to zero.
                            DonneCompter.Date = new DateTime(Convert.ToInt32(Date.Substring(0, 4)), Convert.ToInt32(Date.Substring(5, 2)), Convert.ToInt32(Date.Substring(8, 2)));
                            DonneCompter.Heure = new DateTime(DonneCompter.Date.Year, DonneCompter.Date.Month, DonneCompter.Date.Day, Convert.ToInt32(Heure.Substring(0, 2)), Convert.ToInt32(Heure.Substring(3, 2)), 0, 0);
                            // Field 4 becomes sensor 0 (entry) and field 5 becomes sensor 1
                            // (exit).
                            DonneCompter.IdCapteur = Cpt - 4;
                            // Every record is filed under machine 0, whatever the row holds.
                            DonneCompter.IdMachine = 0;
                            DonneCompter.Mo_Magasin = Convert.ToInt64(_OptionCompter.No_Magasin);
                            DonneCompter.Passage = Convert.ToInt32(C);
                            DonneCompter.Sens = (Cpt == 4) ? norteRo.Metier.MetierCompteurPassage.TSens.ENTREE : norteRo.Metier.MetierCompteurPassage.TSens.SORTIE;
                            //Correction grosse connerie à l'initialisation
                            switch (DonneCompter.Sens)
                            {
                            case norteRo.Metier.MetierCompteurPassage.TSens.ENTREE_SORTIE:
                                DonneCompter.Passage = Math.Abs(DonneCompter.Passage / 2);
                                if (DonneCompter.Passage == 0)
                                    DonneCompter.Passage++;
                                break;
                            // There is no zero guard here, but a zero count stays zero in either
                            // branch. A raw 8 in the exit field is saved as -8.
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
            // Nothing is saved when no record was built.
            if (L.Count > 0)
            {
                Enregistre(L);
            }
        }
    }
}
