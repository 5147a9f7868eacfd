/*
 * At version 4.041, runs the MvtDet_4_03 script on mvtdet. It then sets pvttc to 0 for three
 * t_typeent values and pvht to 0 for one other value.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class MvtDet_4_041 : ConversionTable
    {
        protected override string Table
        {
            get { return "mvtdet"; }
        }

        protected override decimal Version
        {
            get { return 4.041m; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V4.V4_03.MvtDet_4_03.sql");
            
            // The hex literals are cast to integer in SQL, so each test compares t_typeent with a
            // plain integer. Rows with any other t_typeent keep both prices.
            SQLExecute("UPDATE mvtdet SET pvttc = 0 WHERE t_typeent = x'40' :: integer or t_typeent = x'C0' :: integer or t_typeent = x'20' :: integer;");
            SQLExecute("UPDATE mvtdet SET pvht = 0 WHERE t_typeent = x'80' :: integer;");

            Progress.Done++;
        }
    }
}
