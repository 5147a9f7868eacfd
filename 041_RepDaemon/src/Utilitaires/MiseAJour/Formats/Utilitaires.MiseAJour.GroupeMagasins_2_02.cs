/*
 * Links rep_replicateur to store groups at version 2.0201 by adding a nullable no_groupe_magasins
 * column with a foreign key to groupe_magasins.
 */
using System;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepClient;
using RepGestionBase;

using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class RepReplicateur_2_02 : ConversionTable
	{
		protected override string Table { get { return "rep_replicateur"; } }
		protected override decimal Version { get { return (decimal)2.0201; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// groupe_magasins must already exist. ON DELETE SET NULL detaches a group's
			// replicators when the group is deleted, instead of deleting them.
			SQLExecuteNoError("ALTER TABLE rep_replicateur ADD COLUMN no_groupe_magasins bigint null default null, ADD CONSTRAINT rep_replicateur_groupe_magasins_fkey FOREIGN KEY (no_groupe_magasins) REFERENCES groupe_magasins(no_groupe_magasins) MATCH SIMPLE ON UPDATE CASCADE ON DELETE SET NULL ");

			Progress.Done++;
		}
	}
}
