using System;
using System.Linq;
using System.Text;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_03
{
    /// <summary>
    /// Step for app_access at version 11.035. It adds test_mode and, on a TLR base, tells the shops
    /// to rename MetaCentral app ids to Meta.
    /// </summary>
    class appaccess_11_03 : ConversionTable
    {
        protected override string Table => "app_access";

        protected override decimal Version => (decimal)11.0350;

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

            // The column is created before any replication, so the shops receive rows in the new
            // format.
            this.SQLCreateColumn("app_access", "test_mode", "boolean", "false", true, true);
            RepGestionBase.ContexteReplicateur contexte = GetContexteMetier(ConversionTraitment);

            // en cas de TLR - on met à jour la table app_access si besoin pour les magasins
            // les accès sont centralisés au niveau de la maison mère
            if (contexte.IsTLR)
            {
                // Updates are collected first and sent in one batch after the read finishes.
                RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();
                contexte.SQLReader("select no_app_access, apps_id FROM app_access",
                    delegate (RepGestionSQL.SQLReaderResult data)
                    {
                        // Column 1 is apps_id, and column 0 is the record key used to target the
                        // update.
                        string values = data.DataReader.GetString(1);
                        // si c'es metacentral on le remplace par meta on envoi la mise a jour au niveau des magasins
                        if (values.ToLower().Contains("metacentral"))
                        {
                            instructions.Add(new RepGestionBase.Replication.InsUpdateMagic("app_access",
                                new RepGestionBase.Replication.Field[]
                                {
                                    new RepGestionBase.Replication.Field("apps_id", values.Replace("MetaCentral", "Meta"))
                                },
                                // id unique par enregistrement
                                data.DataReader.GetString(0)));
                        }
                    });

                // Nothing is sent to the replicator when no row needed rewriting.
                if (instructions.Count > 0)
                {
                    contexte.SendToReplicateur(instructions);
                }
            }
        }


    }
}
