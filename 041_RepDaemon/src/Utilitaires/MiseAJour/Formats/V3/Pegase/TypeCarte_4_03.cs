/*
 * Adds a text column print_def to typecarte inside a transaction at version 4.0301 (4030100 at
 * scale 6). It passes false as the last flag, where the other column-creating steps here pass
 * true.
 */
using System;
using System.Data.SqlClient;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	internal class TypeCarte_4_03 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "typecarte";
			}
		}

		protected override decimal Version
		{
			get
			{
				return new decimal(4030100, 0, 0, false, 6);
			}
		}

		protected override bool DoTransaction()
		{
			return true;
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			base.SQLCreateColumn("typecarte", "print_def", "text", "", true, false);

			++Progress.Done;
		}
	}
}
