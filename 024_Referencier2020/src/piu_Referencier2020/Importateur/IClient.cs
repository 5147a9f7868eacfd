/*
 * Sets up the client import as an ExtracteurTable on membre, keyed by ident. It hands the store
 * chosen by the caller to the base through Fixe.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des clients (membre), by their identifier, for the store of the screen.
    /// </summary>
    public class IClient : ExtracteurTable
    {
        public IClient(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier, string NoMagasin)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
            // Runs after the base constructor; NoMagasin goes to Fixe for no_magasin exactly as
            // received.
            Fixe("no_magasin", NoMagasin);
        }

        public override TImp TypeImport
        {
            get { return TImp.CLIENT; }
        }

        protected override string Table
        {
            get { return "membre"; }
        }

        protected override string[] Cles
        {
            get { return new[] { "ident" }; }
        }
    }
}
