using System;
using System.Collections.Generic;
using Listes;
using norteRo.Classes.ExportationEDI;

namespace Referencier.Utilitaires
{
    /// <summary>
    /// Liste des magasins de l'export EDI: the store (ticked when it is exported), then its
    /// supplier codes (code, API/ADJ, ZZZ, PQ, X47) in the designer's column order; what the user
    /// ticks or types goes into the store's settings (RefMagasins.Magasin).
    /// </summary>
    public class BMagasin : BrowseMem<RefMagasins>
    {
        public BMagasin()
        {
            AppelLigneParLigne += _AppelLigneParLigne;
            ValideEdit += _ValideEdit;
        }

        private void _AppelLigneParLigne(List<RefMagasins> Liste, RefMagasins DonneeDansListe, BListViewItem Ligne)
        {
            Ligne.Checked = DonneeDansListe.Magasin.Actif;
            Ligne.data[0].donnee = DonneeDansListe.Nom;
            Ligne.data[1].donnee = DonneeDansListe.Magasin.Code;
            Ligne.data[2].donnee = DonneeDansListe.Magasin.API;
            Ligne.data[3].donnee = DonneeDansListe.Magasin.ZZZ;
            Ligne.data[4].donnee = DonneeDansListe.Magasin.PQ;
            Ligne.data[5].donnee = DonneeDansListe.Magasin.X47;
        }

        private void _ValideEdit(object sender, EventArgsEdit e)
        {
            RefMagasins magasin = (RefMagasins)Items[e.Ligne].ChampDeReference;
            string texte = Convert.ToString(e.Valeur);
            switch (e.Colonne)
            {
                case 0: magasin.Magasin.Actif = Convert.ToBoolean(e.Valeur); break;
                case 1: magasin.Magasin.Code = texte; break;
                case 2: magasin.Magasin.API = texte; break;
                case 3: magasin.Magasin.ZZZ = texte; break;
                case 4: magasin.Magasin.PQ = texte; break;
                case 5: magasin.Magasin.X47 = texte; break;
            }
        }
    }
}
