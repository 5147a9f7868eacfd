using System.Collections.Generic;
using Listes;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;

namespace Referencier2020.Objects
{
    /// <summary>
    /// Liste des options d'un type d'importation: the option's name, then its value, whose cell
    /// holds the option itself (Donnees[0]) for the column's formatting procedure. A value is
    /// edited with the editor of its genre (ReturnSaisisseur): text, number, yes/no, or the
    /// button editor (ControlSaisies[5]) for the genres picked from a list.
    /// </summary>
    public class BInfoParam : BrowseMem<InfoParam>
    {
        public BInfoParam()
        {
            ControlSaisies[2] = new ControlSaisie(typeof(bool));
            ControlSaisies[5] = new SBouton();
            AppelLigneParLigne += _AppelLigneParLigne;
        }

        private void _AppelLigneParLigne(List<InfoParam> Liste, InfoParam DonneeDansListe, BListViewItem Ligne)
        {
            Ligne.data[0].donnee = DonneeDansListe.OptionImportion;
            Ligne.data[1].donnee = DonneeDansListe.Donnee;
            Ligne.data[1].Donnees = new object[] { DonneeDansListe };
        }

        /// <summary>
        /// Place in ControlSaisies of the editor of a genre of value.
        /// </summary>
        public int ReturnSaisisseur(TypeParam TypeParam)
        {
            switch (TypeParam)
            {
                case TypeParam.SBB:
                    return 0;
                case TypeParam.Numeric:
                    return 1;
                case TypeParam.Boolean:
                    return 2;
                default:
                    return 5;
            }
        }
    }
}
