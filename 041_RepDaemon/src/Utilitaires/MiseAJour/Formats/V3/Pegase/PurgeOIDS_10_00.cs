/*
 * Removes the hidden oid system column from a fixed list of PostgreSQL tables, sending one ALTER
 * TABLE ... SET WITHOUT OIDS statement per table through SQLExecuteNoError. There is no cleanup
 * work, and the whole list counts as one unit of progress. The statements do not depend on each
 * other, so their order carries no meaning and a table is added or removed with a single line.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	/// <summary>
	/// Table returns "PurgeOIDS", and none of the statements in this class use that name as a
	/// table.
	/// </summary>
	class PurgeOIDS_10_00 : ConversionTable
	{
		protected override string Table
		{
			get { return "PurgeOIDS"; }
		}

		protected override decimal Version
		{
			get { return 10.00M; }
		}

		protected override bool DoTransaction()
		{
			// On modifie la récurrence d'un enregistrement déjà créé, pour ce faire on release la transaction
			return false;
		}

		/// <summary>
		/// This step creates nothing, so cleanup has nothing to undo and returns at once.
		/// </summary>
		protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
		{
			return;
		}

		/// <summary>
		/// The conversion only issues statements, with no reads and no data changes. Running it
		/// again on tables that already lack oids leaves them as they are.
		/// </summary>
		protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			// All sixty-eight ALTER statements together count as this one unit.
			Progress.Todo = 1;

			// SET WITHOUT OIDS drops the oid column that PostgreSQL keeps on tables created WITH
			// OIDS; on a table without that column it changes nothing. Each table has its own
			// call, so each one is altered separately from the others.
			SQLExecuteNoError("ALTER TABLE article SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE objectif SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE bon SET WITHOUT OIDS; ");
			SQLExecuteNoError("ALTER TABLE code SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE entvte SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE sous_famille SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE collection SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE entcde SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE contactmarque SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE lienfourmarque SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE operations SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE marque_gt SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE pays SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE groupetheme SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE invent SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE ligmvt SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE carte SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE entar SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE vendeur SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE modele SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE modreg SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE module SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE membre SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE historique SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE regech SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE reglement SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE liste_grille_qte SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE listesequencephoto SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE magasin SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE ligcde SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE mappage SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE thememodele SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE taxe SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE theme SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE soldeentete SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE sequencephoto SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE profil SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE critmod SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE nommodule SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE code_postal SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE maxtable SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE monnaies SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE etiquette SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE detvte SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE fournisseur SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE grille_qte SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE banque SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE dettar SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE detmvt SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE familleclient SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE grille_taille SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE grille_tarifaire SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE entech SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE entmvt SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE liste_gamme_prix SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE societe SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE soldeprix SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE ligech SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE parites SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE photo SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE detcde SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE gamme_prix SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE grille_prix SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE contactfournisseur SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE libtaille SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE groupe_taxe SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE marque SET WITHOUT OIDS;");
			SQLExecuteNoError("ALTER TABLE ligvte SET WITHOUT OIDS;");
		}
	}
}
