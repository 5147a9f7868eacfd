/*
 * Shows photo records as rows through a per-row callback that clears the first cell's text and
 * styles it from DicStyle.
 */
namespace SqlPhotosCollection
{
    using System.Collections.Generic;

    internal class ListPhotos : Listes.BrowseMem<norroZo.Utilitaire.MetierSequencePhoto.Photo>
    {
        public Dictionary<long, int> DicStyle = new Dictionary<long, int>();
        public ListPhotos()
        {
            this.AppelLigneParLigne += (List<norroZo.Utilitaire.MetierSequencePhoto.Photo> Liste, norroZo.Utilitaire.MetierSequencePhoto.Photo DonneeDansListe, Listes.BListViewItem Ligne) =>
            {
                Ligne.data[0].donnee = "";
                // The indexer throws KeyNotFoundException when DicStyle lacks this photo's Magic
                // value, so every listed photo needs an entry first.
                Ligne.data[0].Apparence = this.DicStyle[DonneeDansListe.MagicRef.Magic];
            };
        }
    }
}
