/*
 * Upgrades tmpmodele to 13.0309, just above the 13.0301 of tmpmodele_13_03. It ensures columns
 * etat, datemodele and auto_importation, runs a script, attaches trigger ptmajetat, then rewrites
 * every stored modele JSON. Each row's JSON is loaded into StructureModele, recomputed by
 * CalculCde, serialised again and queued as an update keyed on no_tmpmodele. The whole batch goes
 * out in one SendToReplicateur call once reading ends, even when no row was read. CleanUp drops
 * columns qtecde, patheocde and pacde and the trigger ptmajetat.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class tmpmodele3_13_03 : ConversionTable
    {
        protected override string Table
        {
            get { return "tmpmodele3"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(13.0309);
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE IF EXISTS tmpmodele DROP COLUMN IF EXISTS qtecde");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE IF EXISTS tmpmodele DROP COLUMN IF EXISTS patheocde");
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE IF EXISTS tmpmodele DROP COLUMN IF EXISTS pacde");
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TRIGGER IF EXISTS ptmajetat  ON tmpmodele");
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;

            // On vérifie les colonnes nécessaires
            SQLCreateColumn("tmpmodele", "etat", "integer", "0", false, false);
            SQLCreateColumn("tmpmodele", "datemodele", "TIMESTAMP", null, false, false);
            SQLCreateColumn("tmpmodele", "auto_importation", "boolean", "false", true, false);

            ExecuteSQLScript(ConversionTraitment, "V13.V13_03.tmpmodele3_13_03.sql");

            // PostgreSQL refuses CREATE TRIGGER on a function that does not exist, so this step
            // stays after the script.
            SQLExecuteNoError("CREATE TRIGGER ptmajetat BEFORE INSERT or UPDATE ON tmpmodele FOR EACH ROW EXECUTE PROCEDURE pmajetat();");

            var contexte = GetContexteMetier(ConversionTraitment);
            RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();
            ((RepGestionBase.ContexteMetier)contexte).SQLReader("SELECT modele, no_tmpmodele FROM tmpmodele", data =>
            {
                // The callback does not call Read itself; it works on the row SQLReader has
                // positioned. A NULL or unparsable modele throws into the catch, which logs a
                // warning and queues nothing. That row keeps its old JSON while the other rows are
                // still updated.
                try
                {
                    var structure = TemplateObjet.SerializableJSON<piu_Referencier.Importateur.IModeleNew.StructureModele>.LoadFromJSON(data.DataReader.GetString(0));
                    structure.CalculCde();

                    instructions.Add(new RepGestionBase.Replication.InsUpdateMagic("tmpmodele", new RepGestionBase.Replication.Field[] { new RepGestionBase.Replication.Field("modele", structure.ToJSON()) }, data.DataReader.GetInt64(1)));
                }
                catch (Exception ex)
                {
                    ((RepGestionBase.ContexteMetier)contexte).Logs.Warning("Erreur lors de la conversion des modèles : " + ex.Message);
                }
            });
            ((RepGestionBase.ContexteMetier)contexte).SendToReplicateur(10, instructions, RepCommon.Constantes.RepPriorities.delayed);
        }
    }
}
