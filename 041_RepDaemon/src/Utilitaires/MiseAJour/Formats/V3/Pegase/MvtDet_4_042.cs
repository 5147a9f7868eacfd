/*
 * At version 4.04403, runs the same MvtDet_4_03 script used at 4.041. It then remaps five sub-type
 * codes to new values, applying the same five pairs to mvtdet.t_soustype and to
 * mvtmagasin.soustype.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class MvtDet_4_042 : ConversionTable
    {
        protected override string Table
        {
            get { return "mvtdet"; }
        }

        protected override decimal Version
        {
            get { return 4.04403m; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
			// The script runs before the remaps in this same step.
			ExecuteSQLScript(ConversionTraitment, "V4.V4_03.MvtDet_4_03.sql");

			// No new value in these pairs is also an old value, so the order of the updates does
			// not matter. Running them a second time changes nothing.
			SQLExecute("UPDATE mvtdet SET t_soustype = x'40FF01' :: integer WHERE t_soustype= x'400001' :: integer;");
			SQLExecute("UPDATE mvtdet SET t_soustype = x'80FF01' :: integer WHERE t_soustype= x'800001' :: integer;");

			SQLExecute("UPDATE mvtdet SET t_soustype = x'A01000' :: integer WHERE t_soustype= x'A00000' :: integer;");
			SQLExecute("UPDATE mvtdet SET t_soustype = x'B01000' :: integer WHERE t_soustype= x'B00000' :: integer;");
			SQLExecute("UPDATE mvtdet SET t_soustype = x'C01000' :: integer WHERE t_soustype= x'C00000' :: integer;");
			// mvtmagasin gets the identical mapping through its soustype column.
			SQLExecute("UPDATE mvtmagasin SET soustype = x'40FF01' :: integer WHERE soustype= x'400001' :: integer;");
			SQLExecute("UPDATE mvtmagasin SET soustype = x'80FF01' :: integer WHERE soustype= x'800001' :: integer;");

			SQLExecute("UPDATE mvtmagasin SET soustype = x'A01000' :: integer WHERE soustype= x'A00000' :: integer;");
			SQLExecute("UPDATE mvtmagasin SET soustype = x'B01000' :: integer WHERE soustype= x'B00000' :: integer;");
			SQLExecute("UPDATE mvtmagasin SET soustype = x'C01000' :: integer WHERE soustype= x'C00000' :: integer;");

			Progress.Done++;
		}

	}
}
