/*
 * Sets up the price import as an ExtracteurTable on the prixcode table. Each row is identified by
 * its code column alone.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des prix (prixcode): a sale price (pv) a barcode (code).
    /// </summary>
    public class IPrix : ExtracteurTable
    {
        public IPrix(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier, string NoCollection, string NoMarque, List<long> Magasins, DateTime Date, bool Monnaies, string NoMonnaie)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.PRIX; }
        }

        protected override string Table
        {
            get { return "prixcode"; }
        }

        protected override string[] Cles
        {
            // Each read builds a new one-element array, so changing the returned array has no
            // effect on later reads.
            get { return new[] { "code" }; }
        }
    }
}
