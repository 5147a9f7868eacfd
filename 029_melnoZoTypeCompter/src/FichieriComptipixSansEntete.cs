/*
 * Reads a semicolon-separated export that has no heading. Every line of at least four fields is
 * read as a day-first date, a time with seconds and count columns from index 2 onward. The columns
 * alternate entry and exit, and each non-empty one gives a record numbered from sensor 0 with the
 * store number and sensor count from the options. The list is saved through Enregistre.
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
    public class FichieriComptipixSansEntete : ACompterFichier
    {

        public FichieriComptipixSansEntete(OptionCompter OptionCompter, ContexteReplicateur ContexteReplicateur) :
            base(OptionCompter, ContexteReplicateur)
        {

        }

        protected override void Lecture()
        {
            List<GestionCompter.DonneeCompter> L = new List<GestionCompter.DonneeCompter>();
            while (!_File.EndOfStream)
            {
                List<String> DataLigne = LecteurFile.AvSplit(_File.ReadLine(), TSeparateur.POINT_VIRGULE);

                // There is no heading check, so a heading line of four or more fields is parsed
                // like data, and non-numeric text in it throws.
                if (DataLigne.Count >= 4)
                {

                    string Date = DataLigne[0];
                    string Heure = DataLigne[1];
					// Any number of count columns is accepted, so five count fields give sensors 0
					// to 4.
					for (int Cpt = 2; Cpt < DataLigne.Count; Cpt++)
                    {
                        string C = DataLigne[Cpt];
                        if (C != "")
                        {
                            GestionCompter.DonneeCompter DonneCompter = new GestionCompter.DonneeCompter();
                            // The date gives day from characters 0–1, month from 3–4 and year from
                            // 6–9.
                            DonneCompter.Date = new DateTime(Convert.ToInt32(Date.Substring(6, 4)), Convert.ToInt32(Date.Substring(3, 2)), Convert.ToInt32(Date.Substring(0, 2)));
                            // The seconds are read from characters 6–7, so the time must be at
                            // least eight characters long.
                            DonneCompter.Heure = new DateTime(DonneCompter.Date.Year, DonneCompter.Date.Month, DonneCompter.Date.Day, Convert.ToInt32(Heure.Substring(0, 2)), Convert.ToInt32(Heure.Substring(3, 2)), Convert.ToInt32(Heure.Substring(6, 2)), 0);
                            DonneCompter.IdCapteur = Convert.ToInt32(Cpt-2);
							// The configured sensor count, not a column value, is stored as the
							// machine number.
							DonneCompter.IdMachine = _OptionCompter.NbCapteur;
                            DonneCompter.Mo_Magasin = Convert.ToInt64(_OptionCompter.No_Magasin);
                            DonneCompter.Passage = Convert.ToInt32(C);
							// Even indexes are entries and odd indexes exits, so sensor 0 is an
							// entry and sensor 1 an exit.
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
								case norteRo.Metier.MetierCompteurPassage.TSens.ENTREE:
									// Entries become positive and exits negative, so a raw 3 on
									// sensor 1 is saved as -3.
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
            // Enregistre is called only with a non-empty list.
            if (L.Count > 0)
            {
                Enregistre(L);
            }
        }
    }
}
