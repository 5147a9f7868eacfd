/*
 * Sets up the import of transfers into table enttra for the extractor base: the constructor passes
 * the sending store, the receiving store and the date to Fixe, and the overrides give the import
 * type and the table.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des transferts (enttra), from the sending store to the receiving store of the screen, at its date.
    /// </summary>
    public class ITransfert : ExtracteurTable
    {
        public ITransfert(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier, string NoCollection, string NoMarque, string NoMagasinEmetteur, string NoMagasinRecepteur, DateTime Date, decimal CoefPa, norteRo.Metier.Mouvement.MetierMvt.TypeUniversalMvt Type)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
            // The sending store goes in no_magasin, the same field IReception fixes for its store;
            // the receiving store goes in no_magasinc.
            Fixe("no_magasin", NoMagasinEmetteur);
            Fixe("no_magasinc", NoMagasinRecepteur);
            Fixe("date_ent", Date);
        }

        public override TImp TypeImport
        {
            // OptionImp's indexer keeps one settings entry per TImp value and creates it empty
            // when it is missing.
            get { return TImp.TRANSFERT; }
        }

        protected override string Table
        {
            get { return "enttra"; }
        }
    }
}
