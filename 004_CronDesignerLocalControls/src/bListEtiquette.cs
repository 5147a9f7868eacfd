using System.Collections.Generic;
using Listes;

namespace CronDesigner.LocalControls
{
    /// <summary>
    /// Liste de la file d'impression d'étiquettes: the job's name and its state; the extra cell
    /// (data[Columns.Count]) holds the job, by which ListEdition finds its row.
    /// </summary>
    public class bListEtiquette : BrowseMem<TypeEditionEtq>
    {
        public bListEtiquette()
        {
            Columns.Add(new BColumnHeader { Text = LoadResources.LoadPack.Translate("Edition"), Width = 400 });
            Columns.Add(new BColumnHeader { Text = LoadResources.LoadPack.Translate("Etat"), Width = 200 });
            AppelLigneParLigne += _AppelLigneParLigne;
        }

        private void _AppelLigneParLigne(List<TypeEditionEtq> Liste, TypeEditionEtq DonneeDansListe, BListViewItem Ligne)
        {
            Ligne.data[0].donnee = DonneeDansListe.Name;
            Ligne.data[1].donnee = DonneeDansListe.Etat;
            Ligne.data[Columns.Count].donnee = DonneeDansListe;
        }
    }
}
