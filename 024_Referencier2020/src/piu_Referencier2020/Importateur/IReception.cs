using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des réceptions fournisseur (entmvt): one receipt a line, by its code (code_ent), for the store, collection and date of the screen.
    /// </summary>
    public class IReception : ExtracteurTable
    {
        public IReception(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier, string NoCollection, string NoMarque, string NoMagasin, DateTime DateRec, decimal CoefPa, decimal Frais, bool Monnaies, string NoMonnaie)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
            Fixe("no_collection", NoCollection);
            Fixe("no_magasin", NoMagasin);
            Fixe("date_ent", DateRec);
        }

        public override TImp TypeImport
        {
            get { return TImp.RECEPTION_FR; }
        }

        protected override string Table
        {
            get { return "entmvt"; }
        }

        protected override string[] Cles
        {
            get { return new[] { "code_ent" }; }
        }
    }
}
