/*
 * Sets up the sale price import as an ExtracteurTable that names the import type and the
 * prix_solde table. It does not override Cles, so the key columns are left to the base class.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des soldes (prix_solde): a sale price (pvs) an article of a sale (no_entsol).
    /// </summary>
    public class ISolde : ExtracteurTable
    {
        public ISolde(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier, string NoMarque, List<long> Magasins, DateTime DateDebut, DateTime DateFin, bool Monnaies, string NoMonnaie, bool Promo, bool Magasin, bool Internet, string Code)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.SOLDE; }
        }

        protected override string Table
        {
            get { return "prix_solde"; }
        }
    }
}
