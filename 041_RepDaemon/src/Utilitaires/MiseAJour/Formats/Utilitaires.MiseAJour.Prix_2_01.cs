/*
 * Extends every profil.rights string at version 2.010005. rpad makes each value exactly 304
 * characters, padding with N or cutting longer ones, and YYYY is then appended, for 308
 * characters.
 */
using System;
using RepClient;
using RepCommon;
using RepDaemon.Utilitaires.MiseAJour.Formats;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	class Profil_2_01 : ConversionTable
	{
		protected override string Table { get { return "profil"; } }
		protected override decimal Version { get { return (decimal)2.010005; } }

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			SQLExecuteNoError("UPDATE profil SET rights = CONCAT(rpad(rights, 304 ,'N'), 'YYYY' :: varchar)");
			Progress.Done++;
		}
	}
}
