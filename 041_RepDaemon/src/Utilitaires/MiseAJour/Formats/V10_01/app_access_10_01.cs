/*
 * Replaces the numeric app_id column of app_access with a text apps_id column, in a single
 * conversion step with no cleanup work. Each integer code is mapped to the name of the matching
 * AppTypeObsolete member.
 */
using RepGestionBase;
using RepMetier;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class app_access_10_01 : ConversionTable
    {
        protected override string Table => "app_access";

        protected override decimal Version => (decimal)1.0100;

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.SQLCreateColumn("app_access", "apps_id", "text", "", true, true);
            this.SQLCreateColumn("app_access", "launcher_mode", "boolean", "0", true, true);
            foreach (norroZo.Core.AppTypeObsolete value in System.Enum.GetValues(typeof(norroZo.Core.AppTypeObsolete)))
            {
                // This loop runs one UPDATE per enum member. For example, a member whose integer
                // value is 3 gives "UPDATE app_access SET apps_id = '<member name>' WHERE app_id =
                // 3". Rows whose app_id matches no member are not touched.
                this.SQLExecute($"UPDATE app_access SET apps_id = '{value.ToString()}' WHERE app_id = {(int)value}");
            }
            // The drop comes after the loop because the updates read app_id.
            this.SQLExecute("ALTER TABLE app_access DROP COLUMN app_id");
        }
    }
}
