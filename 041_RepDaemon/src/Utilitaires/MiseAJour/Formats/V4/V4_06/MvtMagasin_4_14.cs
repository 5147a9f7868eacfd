using System;
using TemplateObjet;
using RepGestionBase;
using RepCommon;
using RepCommon.Constantes;
using RepGestionSQL;
using RepGestionBase.Replication;
using IOLicence;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_06
{
    /// <summary>
    /// Mise à jour des mouvements en magasin pour inventaires.
    /// </summary>
    public class MvtMagasin_4_14 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "mvtmagasin";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 4.14M;
            }
        }

        /// <summary>
        /// Utilisation d'une transaction.
        /// </summary>
        /// <returns>true si utilisation d'une transaction.</returns>
        protected override bool DoTransaction()
        {
            return true;
        }

        /// <summary>
        /// Conversion des tables.
        /// </summary>
        /// <param name="ConversionTraitment"></param>
        /// <param name="Progress"></param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // All changes come from the embedded script, run inside the transaction requested
            // below.
            ExecuteSQLScript(ConversionTraitment, "V4.V4_14.MvtMagasin_4_14.sql");

            Progress.Done++;
        }

    }
}
