/*
 * Creates a profile group at version 4.03 outside any transaction, since DoTransaction returns
 * false. Conversion builds a ContexteReplicateur from the traitment, a new daemon environment and
 * the shared SQL connection. It then fills a MetierGroupeProfils and saves it through that
 * context.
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
using ManagedReports;

using norroZo;
using IMail = norroZo.IMail;

using norteRo.Metier;
using norteRo.Metier.BaseSetup;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class GroupeProfils_4_03 : ConversionTable
	{
		protected override string Table
		{
			get { return "groupe_profils"; }
		}

		protected override decimal Version
		{
			get { return 4.03000000M; }
		}

		protected override bool DoTransaction()
		{
			return false;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// The business object saves through this context rather than through raw SQL, so it
			// needs the same connection the conversion uses.
			RepGestionBase.ContexteReplicateur contexte = new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);

			MetierGroupeProfils groupe = new MetierGroupeProfils();
			// The group name is the text of the Support value of the IMail.TypeInfoSyst enum, and
			// its rights are the literal "*".
			groupe.SetGroupeProfilsGroupName(IMail.TypeInfoSyst.Support.ToString());
			groupe.SetGroupeProfilsRights("*");
			groupe.AddProfil(16384L);
			groupe.Sauvegarde(contexte, false);

			Progress.Done++;
		}
	}
}
