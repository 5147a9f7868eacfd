/*
 * Sets up the reservation import as an ExtracteurTable that supplies only the import type and the
 * table name. The constructor passes its arguments straight to the base.
 */
using System;
using System.Collections.Generic;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des réservations (si_entcdecli).
    /// </summary>
    public class IReservation : ExtracteurTable
    {
        public IReservation(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {

        }

        public override TImp TypeImport
        {
            get { return TImp.RESERVATION; }
        }

        /// <summary>
        /// With no Cles override, the key columns are the ones ExtracteurTable defines.
        /// </summary>
        protected override string Table
        {
            get { return "si_entcdecli"; }
        }
    }
}
