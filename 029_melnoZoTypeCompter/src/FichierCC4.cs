/*
 * Checks that the stream starts with the "#TCC4" marker line, then skips the preamble up to and
 * including the line after the one starting with "magasin". Every tab-separated data line after
 * that becomes four records, one per counter column. Records keep the raw count with the combined
 * entry-exit direction and are saved together by Enregistre.
 */
using System;
using System.Collections.Generic;
using RepGestionBase;
using logger;
using LoadResources;
using ralrifen_Referencier.Common;

namespace melnoZo.TypeCompter
{
    /// <summary>
    /// Décodage des fichier CC4
    /// </summary>
    public class FichierCC4 : ACompterFichier
    {
        public FichierCC4(OptionCompter OptionCompter, ContexteReplicateur ContexteReplicateur) :
            base(OptionCompter, ContexteReplicateur)
        {
        }

        protected override void Lecture()
        {
            List<GestionCompter.DonneeCompter> L = new List<GestionCompter.DonneeCompter>();
            // Counts lines only so that the marker test applies to the first line alone.
            int Cpt = 0;
            while (!_File.EndOfStream)
            {
                string Data = _File.ReadLine();
                if ((Cpt == 0) && (Data != "#TCC4"))
                {
                    // A wrong first line is logged with the file name and the method returns, so
                    // nothing from this file is saved.
                    _ULog.Error(LoadPack.StringFormat("Le fichier {0} n'est pas une fichier de comptage pour les CC4", _FileName));
                    return;
                }
                Cpt++;
                // The test ignores case and matches only when "magasin" starts the line. The line
                // right after it is read and dropped before data parsing begins. If no such line
                // exists, this loop consumes the whole file and no record is produced.
                if (Data.ToLower().IndexOf("magasin") == 0)
                {
                    Data = _File.ReadLine();
                    break;
                }
            }

            while (!_File.EndOfStream)
            {
                string Line = _File.ReadLine();

                // Lines under 23 characters are ignored. Longer ones must still split into at
                // least seven tab fields, or the indexing below throws.
                if (Line.Length >= 23)
                {
                    List<String> DataLigne = ralrifen_Referencier.EDI.LecteurFile.AvSplit(Line, TSeparateur.TABULATION);
                    string Code = DataLigne[0].Trim();
                    string Date = DataLigne[1].Trim();
                    string Heure = DataLigne[2].Trim();
                    string[] Compter = new[] { DataLigne[3].Trim(), DataLigne[4].Trim(), DataLigne[5].Trim(), DataLigne[6].Trim() };
                    for (int i = 0; i < 4; i++)
                    {
                        GestionCompter.DonneeCompter DonneCompter = new GestionCompter.DonneeCompter();
                        // The date is day-first: day from characters 0–1, month from 3–4 and year
                        // from 6–9.
                        DonneCompter.Date = new DateTime(Convert.ToInt32(Date.Substring(6, 4)), Convert.ToInt32(Date.Substring(3, 2)), Convert.ToInt32(Date.Substring(0, 2)));
                        DonneCompter.Heure = new DateTime(DonneCompter.Date.Year, DonneCompter.Date.Month, DonneCompter.Date.Day, Convert.ToInt32(Heure.Substring(0, 2)), Convert.ToInt32(Heure.Substring(3, 2)), 0, 0);
                        DonneCompter.IdCapteur = i;
                        // The configured sensor count, not a value from the line, is stored as the
                        // machine number.
                        DonneCompter.IdMachine = _OptionCompter.NbCapteur;
                        DonneCompter.Mo_Magasin = Convert.ToInt64(_OptionCompter.No_Magasin);
                        DonneCompter.Passage = Convert.ToInt32(Compter[i]);
                        DonneCompter.Sens = norteRo.Metier.MetierCompteurPassage.TSens.ENTREE_SORTIE;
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
