using System;
using System.Collections.Generic;
using Listes;
using norteRo.Classes.ExportationEDI;

namespace Referencier.Utilitaires
{
    /// <summary>
    /// Liste des marques du fournisseur de l'export EDI: the brand, then its supplier code, which
    /// the user types into the brand's settings (RefMarques.Marque).
    /// </summary>
    public class BMarque : BrowseMem<RefMarques>
    {
        public BMarque()
        {
            AppelLigneParLigne += _AppelLigneParLigne;
            ValideEdit += _ValideEdit;
        }

        private void _AppelLigneParLigne(List<RefMarques> Liste, RefMarques DonneeDansListe, BListViewItem Ligne)
        {
            Ligne.data[0].donnee = DonneeDansListe.Nom;
            Ligne.data[1].donnee = DonneeDansListe.Marque.Code;
        }

        private void _ValideEdit(object sender, EventArgsEdit e)
        {
            if (e.Colonne == 1)
                ((RefMarques)Items[e.Ligne].ChampDeReference).Marque.Code = Convert.ToString(e.Valeur);
        }
    }
}
