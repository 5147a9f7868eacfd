/*
 * Installs the plpgsql trigger function ilastmodif() at version 4.00 and counts one unit of
 * progress.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using Npgsql;
using Filters;

using norroZo;

using norteRo.Metier;
using norteRo.Metier.BaseSetup;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class LastModif_4_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "lastmodif"; }
		}

		protected override decimal Version
		{
			get { return 4.00M; }
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// The function stamps t_lastmodif on the row being written with the current time
			// converted to UTC and returns that row. CREATE OR REPLACE means a rerun just
			// overwrites the function.
			SQLExecuteNoError("CREATE OR REPLACE FUNCTION ilastmodif() RETURNS trigger AS $BODY$ BEGIN new.t_lastmodif = current_timestamp at time zone 'utc'; RETURN new; END $BODY$ LANGUAGE plpgsql VOLATILE;");

			Progress.Done++;
		}
	}
}
