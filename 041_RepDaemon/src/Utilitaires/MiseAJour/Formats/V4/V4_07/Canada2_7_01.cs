using RepCommon;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_07
{
	/// <summary>
	/// Adds columns for prices entered before tax and for detail lines that carry two separate
	/// taxes.
	/// </summary>
	public class Canada2_7_01 : ConversionTable
	{
		protected override string Table
		{
			get
			{
				return "canada2";
			}
		}

		protected override decimal Version
		{
			get
			{
				return (decimal)7.0102m;
			}
		}

		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
		}

		protected override bool DoTransaction()
		{
			return false; //Pour ne pas commencer de transaction (par défaut, true)
		}

		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ConversionTable.ProgressConversion Progress)
		{
			Progress.Todo = 1;

			//Permet de savoir - à l'affichage d'un prix - dire si ce prix saisi est en ht
			this.SQLCreateColumn("magasin", "enpvht", "boolean", "false", true, true);
			// Nullable with no default, so existing articles keep null until a price before tax is
			// set.
			this.SQLCreateColumn("article", "pvaht", "numeric(12,4)", null, false, true);

			//Canada: detvte: 2 taxes différentes
			this.SQLCreateColumn("detvte", "taxe1_1", "numeric(8,5)", null, false, true);
			this.SQLCreateColumn("detvte", "taxe1_2", "numeric(8,5)", null, false, true);
			this.SQLCreateColumn("detvte", "valeur_taxe1_1", "numeric(12,4)", null, false, true);
			this.SQLCreateColumn("detvte", "valeur_taxe1_2", "numeric(12,4)", null, false, true);

			this.SQLCreateColumn("modreg", "rght", "numeric(12,4)", null, false, true);

			RepGestionBase.ContexteReplicateur lContexteMetier = this.GetContexteMetier(ConversionTraitment);
			// Reloads the schema so that code run after this step sees the new columns.
			this._RepDaemon.SqlPool.ReloadSchema(lContexteMetier.SqlConnection); //Recharger le schéma, car on vient de rajouter des colonnes
			if (lContexteMetier.IsTLR) {
			}

			Progress.Done++;
		}
	}
}
