/*
 * Splits each line on the POINT separator and makes two records from it. Sensor 1 is the entry
 * from field 3 and sensor 2 the exit from field 4, both under the machine number in field 2 and
 * the store number from the options. Counts are stored exactly as parsed, with no sign change or
 * halving, and all records are saved together through Enregistre.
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
    public class FichierShoppertrack : ACompterFichier
    {

        public FichierShoppertrack(OptionCompter OptionCompter, ContexteReplicateur ContexteReplicateur)
            : base(OptionCompter, ContexteReplicateur)
        {

        }

        protected override void Lecture()
        {
            List<GestionCompter.DonneeCompter> L = new List<GestionCompter.DonneeCompter>();
            while (!_File.EndOfStream)
            {
                // No header check is made; lines with fewer than five fields in this layout are
                // skipped.
                List<String> DataLigne = LecteurFile.AvSplit(_File.ReadLine(), TSeparateur.POINT);
                if (DataLigne.Count < 5)
                {
                    continue;
                }

                string Date = DataLigne[0];
                string Heure = DataLigne[1];
                GestionCompter.DonneeCompter DonneCompter = new GestionCompter.DonneeCompter();
                // Field 0 is read as eight compact day-first characters: day from 0–1, month from
                // 2–3 and year from 4–7. The time takes hours from 0–1 and minutes from 3–4 of
                // field 1, with seconds zeroed.
                DonneCompter.Date = new DateTime(Convert.ToInt32(Date.Substring(4, 4)), Convert.ToInt32(Date.Substring(2, 2)), Convert.ToInt32(Date.Substring(0, 2)));
                DonneCompter.Heure = new DateTime(DonneCompter.Date.Year, DonneCompter.Date.Month, DonneCompter.Date.Day, Convert.ToInt32(Heure.Substring(0, 2)), Convert.ToInt32(Heure.Substring(3, 2)), 0, 0);
                // Sensor numbers are fixed at 1 and 2 rather than derived from the field index.
                DonneCompter.IdCapteur = 1;
                DonneCompter.IdMachine = Convert.ToInt32(DataLigne[2]);
                DonneCompter.Mo_Magasin = Convert.ToInt64(_OptionCompter.No_Magasin);
                // Count fields are parsed without an empty check. Blank or non-numeric text in
                // fields 2 to 4 makes Convert throw, which ends the read before Enregistre.
                DonneCompter.Passage = Convert.ToInt32(DataLigne[3]);
                DonneCompter.Sens = norteRo.Metier.MetierCompteurPassage.TSens.ENTREE;
                L.Add(DonneCompter);
                // A fresh object is built for the exit record, so the entry record already added
                // to L keeps its values.
                DonneCompter = new GestionCompter.DonneeCompter();
                DonneCompter.Date = new DateTime(Convert.ToInt32(Date.Substring(4, 4)), Convert.ToInt32(Date.Substring(2, 2)), Convert.ToInt32(Date.Substring(0, 2)));
                DonneCompter.Heure = new DateTime(DonneCompter.Date.Year, DonneCompter.Date.Month, DonneCompter.Date.Day, Convert.ToInt32(Heure.Substring(0, 2)), Convert.ToInt32(Heure.Substring(3, 2)), 0, 0);
                DonneCompter.IdCapteur = 2;
                DonneCompter.IdMachine = Convert.ToInt32(DataLigne[2]);
                DonneCompter.Mo_Magasin = Convert.ToInt64(_OptionCompter.No_Magasin);
                DonneCompter.Passage = Convert.ToInt32(DataLigne[4]);
                // The exit count keeps the sign it was parsed with.
                DonneCompter.Sens = norteRo.Metier.MetierCompteurPassage.TSens.SORTIE;
                L.Add(DonneCompter);
            }
            // An empty or fully skipped file leads to no save.
            if (L.Count > 0)
            {
                Enregistre(L);
            }
        }
    }
}
