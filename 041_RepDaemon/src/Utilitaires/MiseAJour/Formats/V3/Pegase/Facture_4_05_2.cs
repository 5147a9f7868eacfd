/*
 * At version 4.0503, resizes the six vd_ and ac_ address columns of facture to 38 through
 * ResizeTextColumn, with DoTransaction returning false.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using norteRo.Metier.BaseSetup;
using norteRo.Metier;
using torbeZo;
using RepGestionBase.Replication;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Facture_4_05_2 : ConversionTable
    {
        protected override string Table
        {
            get { return "facture"; }
        }

        protected override decimal Version
        {
			get { return 4.0503m; }
        }

        protected override bool DoTransaction()
        {
			return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
			Progress.Todo = 1;

			// These are the address columns filled by Facture_4_05 at version 4.0502, so this step
			// comes after that one in version order.
			ResizeTextColumn("facture", "ac_adresse1", 38);
			ResizeTextColumn("facture", "ac_adresse2", 38);
			ResizeTextColumn("facture", "ac_adresse3", 38);
			ResizeTextColumn("facture", "vd_adresse1", 38);
			ResizeTextColumn("facture", "vd_adresse2", 38);
			ResizeTextColumn("facture", "vd_adresse3", 38);

			Progress.Done++;
		}
    }
}
