/*
 * Adds a boolean isdernier column, defaulting to false, to promogroup at version 4.03, with
 * DoTransaction returning true, and marks its single progress unit done.
 */
using System;
using TemplateObjet;
using TemplateObjet.API;
using LoadResources;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;

using norteRo.Metier;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class PromoGroup_4_03 : ConversionTable
	{
		protected override string Table
		{
			get { return "promogroup"; }
		}

		protected override decimal Version
		{
			get { return 4.03000000M; }
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			this.SQLCreateColumn("promogroup", "isdernier", "boolean", "false", true, true);

			Progress.Done++;
		}
	}
}
