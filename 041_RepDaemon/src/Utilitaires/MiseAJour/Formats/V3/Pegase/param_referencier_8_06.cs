/*
 * Adds mapping data for the param_referencier table, as conversion step 9.014. Conversion runs an
 * SQL script that creates the mapping structure. Then, only for a TLR context, it copies the rows
 * of each existing ref_ table into mapping records. CleanUp drops ref_fournisseur,
 * ref_grille_taille and ref_mapping, with CASCADE removing dependent objects of the first two.
 */
using norteRo.Metier.Import;
using RepGestionSQL;
using System;
using System.Text;
using static norteRo.Metier.Import.MetierRefMapping;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class param_referencier_8_06 : ConversionTable
    {
        #region Etat
        protected override string Table
        { get { return "param_referencier"; } }
        protected override decimal Version
        { get { return 9.014m; } }
        protected override bool DoTransaction()
        { return false; }
        #endregion

        #region CleanUp
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteNoError("DROP TABLE ref_fournisseur CASCADE");
            SQLExecuteNoError("DROP TABLE ref_grille_taille CASCADE");
            SQLExecuteNoError("DROP TABLE ref_mapping;");

        }
        #endregion

        #region Conversion
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
        {
            // The whole conversion counts as one unit of progress.
            Progress.Todo = 1;

            // Génère la structure de données
            ExecuteSQLScript(ConversionTraitment, "V8.V8_06.ref_mapping_8_06.sql", true);

            // Intègre les données dans les tables _mapping
            RepGestionBase.ContexteReplicateur ContexteMetier = GetContexteMetier(ConversionTraitment);
            if (ContexteMetier.IsTLR)
            {
                // The table name comes from the enum name, so a value named X is read from ref_X;
                // types whose table is missing from the schema are skipped.
                foreach (TypeRefMapping Type in Enum.GetValues(typeof(TypeRefMapping)))
                {
                    if (ContexteMetier.Pool.BaseSchema.ReturnObjectIfExists("ref_" + Type.ToString()) != null)
                    {
                        table(ContexteMetier, Type);
                    }
                }
            }
        }

        private void table(RepGestionBase.ContexteMetier ContexteMetier, norteRo.Metier.Import.MetierRefMapping.TypeRefMapping TypeMapping)
        {
            // Columns follow the code_X/no_X pattern, and rows with a nonzero quarantaine are left
            // out.
            string SQL = string.Format("SELECT no_param_referencier, code_{0}, no_{0} FROM ref_{0} WHERE quarantaine = 0", TypeMapping.ToString());
            // An exception stops the remaining rows of this type, and Conversion moves on to the
            // next type.
            try
            {
                // Each row becomes one record: column 0 is the parameter number, column 1 the
                // code, and column 2 the linked number.
                ContexteMetier.SQLReader(SQL, data =>
                {
                    new MetierRefMapping(TypeMapping)
                    {
                        NoParamReferencier = data.DataReader.GetInt64(0),
                        CodeMapping = data.DataReader.GetString(1),
                        NoLien = data.DataReader.GetInt64(2)
                    }.Sauvegarde(ContexteMetier, false);
                });

            }
            catch
            {
            }
        }
        #endregion
    }
}
