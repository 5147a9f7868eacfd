/*
 * Resizes text columns at version 4.0462 through the base class's ResizeTextColumn. In membre, nom
 * and prenom go to 64 and mail to 255; in adresses, the company name and the three address lines
 * go to 38.
 */
using System;
using RepCommon;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class si_site_4_046 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "si_site";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 4.04620M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            this.ResizeTextColumn("membre", "nom", 64);
            this.ResizeTextColumn("membre", "prenom", 64);
            this.ResizeTextColumn("membre", "mail", 255);

            // How longer existing values are handled is up to ResizeTextColumn; this step only
            // chooses the table, column and length.
            this.ResizeTextColumn("adresses", "raisonsociale", 38);
            this.ResizeTextColumn("adresses", "adresse1", 38);
            this.ResizeTextColumn("adresses", "adresse2", 38);
            this.ResizeTextColumn("adresses", "adresse3", 38);

            Progress.Done++;
        }
    }
}
