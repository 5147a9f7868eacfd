/*
 * Reads a semicolon-separated export and ignores every line until one whose first field is "date"
 * in any case. Each later line of at least four fields is read as a date, a time with seconds and
 * any number of count columns. The columns alternate entry and exit, and each non-empty one
 * becomes a record numbered from sensor 0. All records are saved with Enregistre.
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
	public class FichieriComptipix : ACompterFichier
	{

		public FichieriComptipix(OptionCompter OptionCompter, ContexteReplicateur ContexteReplicateur) :
			base(OptionCompter, ContexteReplicateur)
		{

		}

		protected override void Lecture()
		{
			List<GestionCompter.DonneeCompter> L = new List<GestionCompter.DonneeCompter>();
			// Stays false until the heading line is seen, and lines before it are discarded. A
			// later "date" line is skipped and simply leaves the flag set.
			bool Header = false;
			while (!_File.EndOfStream)
			{
				List<String> DataLigne = LecteurFile.AvSplit(_File.ReadLine(), TSeparateur.POINT_VIRGULE);
				if (DataLigne[0].ToLower() == "date")
				{
					Header = true;
				}
				else if (Header && (DataLigne.Count >= 4))
				{

					string Date = DataLigne[0];
					string Heure = DataLigne[1];
					// Every field from index 2 onward is a count, so a six-field line gives
					// sensors 0 to 3.
					for (int Cpt = 2; Cpt < DataLigne.Count; Cpt++)
					{
						string C = DataLigne[Cpt];
						if (C != "")
						{
							GestionCompter.DonneeCompter DonneCompter = new GestionCompter.DonneeCompter();
							DonneCompter.Date = new DateTime(Convert.ToInt32(Date.Substring(6, 4)), Convert.ToInt32(Date.Substring(3, 2)), Convert.ToInt32(Date.Substring(0, 2)));
							// The time includes seconds: hours from characters 0–1, minutes from
							// 3–4 and seconds from 6–7. Shorter time text throws.
							DonneCompter.Heure = new DateTime(DonneCompter.Date.Year, DonneCompter.Date.Month, DonneCompter.Date.Day, Convert.ToInt32(Heure.Substring(0, 2)), Convert.ToInt32(Heure.Substring(3, 2)), Convert.ToInt32(Heure.Substring(6, 2)), 0);
							DonneCompter.IdCapteur = Convert.ToInt32(Cpt - 2);
							DonneCompter.IdMachine = _OptionCompter.NbCapteur;
							DonneCompter.Mo_Magasin = Convert.ToInt64(_OptionCompter.No_Magasin);
							DonneCompter.Passage = Convert.ToInt32(C);
							// Indexes 2, 4 and so on are entries, while 3, 5 and so on are exits.
							// Sensors 0 and 2 therefore count entries, and sensors 1 and 3 count
							// exits.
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
			// Nothing is saved when no line followed the heading.
			if (L.Count > 0)
			{
				Enregistre(L);
			}
		}
	}
}
