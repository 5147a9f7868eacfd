using System.Collections.Generic;
using Listes;
using piu_Referencier2020.Common;
using TemplateObjet;

namespace Referencier.Utilitaires
{
    /// <summary>
    /// Liste de types d'importation: one row per type, showing its description.
    /// </summary>
    public class BrowseTImp : BrowseMem<TImp>
    {
        public BrowseTImp()
        {
            AppelLigneParLigne += (List<TImp> Liste, TImp DonneeDansListe, BListViewItem Ligne) =>
            {
                if (Columns.Count > 0)
                    Ligne.data[0].donnee = EnumDescription.ReturnDescription(DonneeDansListe);
            };
        }
    }
}
