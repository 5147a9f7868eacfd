using System;
using System.Collections.Generic;
using Listes;
using piu_Referencier2020.Utilitaire;

namespace Referencier2020.Objects
{
    /// <summary>
    /// Liste des champs d'un type d'importation: the field's name, then its place on a line of
    /// the supplier's file (column, first and last character kept), in the designer's column
    /// order; a place the user types goes into the field (InfoChamp).
    /// </summary>
    public class BInfoChamp : BrowseMem<InfoChamp>
    {
        public BInfoChamp()
        {
            AppelLigneParLigne += _AppelLigneParLigne;
            ValideEdit += _ValideEdit;
        }

        /// <summary>
        /// True when the list shows quarantined rows too; the fields have none.
        /// </summary>
        public bool Quarantaine { get; set; }

        private void _AppelLigneParLigne(List<InfoChamp> Liste, InfoChamp DonneeDansListe, BListViewItem Ligne)
        {
            Ligne.data[0].donnee = DonneeDansListe.Nom;
            Ligne.data[1].donnee = DonneeDansListe.Colonne;
            Ligne.data[2].donnee = DonneeDansListe.Debut;
            Ligne.data[3].donnee = DonneeDansListe.Fin;
        }

        private void _ValideEdit(object sender, EventArgsEdit e)
        {
            InfoChamp champ = (InfoChamp)Items[e.Ligne].ChampDeReference;
            switch (e.Colonne)
            {
                case 1: champ.Colonne = Convert.ToInt32(e.Valeur); break;
                case 2: champ.Debut = Convert.ToInt32(e.Valeur); break;
                case 3: champ.Fin = Convert.ToInt32(e.Valeur); break;
            }
            // The row shows the field again, so a name typed over is not kept.
            OnAppelLigneParLigne(Liste, champ, Items[e.Ligne]);
        }
    }
}
