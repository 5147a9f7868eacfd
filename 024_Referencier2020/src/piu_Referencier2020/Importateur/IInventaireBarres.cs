/*
 * Sets up the inventory import as an ExtracteurTable on invcode with a two-column key. The
 * constructor passes its arguments to the base and does nothing else.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation d'inventaires (invcode): a counted quantity (qte_d) a barcode of an inventory entry (no_entinvbar).
    /// </summary>
    public class IInventaireBarres : ExtracteurTable
    {
        public IInventaireBarres(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.INVENTAIRE; }
        }

        protected override string Table
        {
            get { return "invcode"; }
        }

        protected override string[] Cles
        {
            // The key is the pair no_entinvbar, code, in that order, so one barcode can have a row
            // under each inventory entry.
            get { return new[] { "no_entinvbar", "code" }; }
        }
    }
}
