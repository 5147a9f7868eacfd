using System;
using Npgsql;
using IOLicence;
using TemplateObjet;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using System.Text;
using System.Data.Common;
using System.Collections.Generic;


namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
	/// <summary>
	/// Mise à niveau de la table entmvt
	/// </summary>
	class EntMvt_1_4 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "entmvt";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.04001m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Both columns are created with a default, so existing movements get 0 and false.
			SQLCreateColumn(Table, "flag2", "toption", "0", true, true);
			SQLCreateColumn(Table, "annulation", "boolean", "false", true, true);
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à niveau de la table entcde
	/// </summary>
	class EntCde_1_4 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "entcde";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.24001m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Same columns and defaults as for entmvt, applied to entcde.
			SQLCreateColumn(Table, "flag2", "toption", "0", true, true);
			SQLCreateColumn(Table, "annulation", "boolean", "false", true, true);
			Progress.Done++;
		}
	}

	/// <summary>
	/// Modele de Critere
	/// </summary>
	class ModCrit_1_4 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "modcrit";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.04001m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// The label triggers are dropped first so that the bulk UPDATE of modcrit runs without
			// them. SQLExecuteNoError lets a trigger that does not exist be skipped.
			SQLExecuteNoError("DROP TRIGGER icategorie1 ON categorie1;");
			SQLExecuteNoError("DROP TRIGGER icategorie2 ON categorie2;");
			SQLExecuteNoError("DROP TRIGGER icategorie3 ON categorie3;");
			SQLExecuteNoError("DROP TRIGGER icategorie4 ON categorie4;");

			SQLExecuteNoError("DROP TRIGGER iniveau1 ON niveau1;");
			SQLExecuteNoError("DROP TRIGGER iniveau2 ON niveau2;");
			SQLExecuteNoError("DROP TRIGGER iniveau3 ON niveau3;");
			SQLExecuteNoError("DROP TRIGGER iniveau4 ON niveau4;");

			SQLExecuteNoError("DROP TRIGGER icategorie1 ON modele;");
			SQLExecuteNoError("DROP TRIGGER icategorie2 ON modele;");
			SQLExecuteNoError("DROP TRIGGER icategorie3 ON modele;");
			SQLExecuteNoError("DROP TRIGGER icategorie4 ON modele;");

			SQLExecuteNoError("DROP TRIGGER iniveau1 ON critmod;");
			SQLExecuteNoError("DROP TRIGGER iniveau2 ON critmod;");
			SQLExecuteNoError("DROP TRIGGER iniveau3 ON critmod;");
			SQLExecuteNoError("DROP TRIGGER iniveau4 ON critmod;");

			StringBuilder requete = new StringBuilder();
			requete.Append("UPDATE modcrit SET ");
			requete.Append("libmod = (SELECT libelle FROM modele WHERE no_modele = modcrit.no_modele), ");
			requete.Append("libcrit = (SELECT libelle FROM critmod WHERE no_critmod = modcrit.no_critmod), ");
			// When the model has no category of that rank, the subquery finds no row and the
			// column is set to NULL.
			requete.Append("categorie1 = (SELECT ca.libelle FROM categorie1 AS ca LEFT JOIN modele AS m ON(m.no_categorie1 = ca.no_categorie1) WHERE m.no_modele = modcrit.no_modele), ");
			requete.Append("categorie2 = (SELECT ca.libelle FROM categorie2 AS ca LEFT JOIN modele AS m ON(m.no_categorie2 = ca.no_categorie2) WHERE m.no_modele = modcrit.no_modele), ");
			requete.Append("categorie3 = (SELECT ca.libelle FROM categorie3 AS ca LEFT JOIN modele AS m ON(m.no_categorie3 = ca.no_categorie3) WHERE m.no_modele = modcrit.no_modele), ");
			requete.Append("categorie4 = (SELECT ca.libelle FROM categorie4 AS ca LEFT JOIN modele AS m ON(m.no_categorie4 = ca.no_categorie4) WHERE m.no_modele = modcrit.no_modele), ");
			requete.Append("niveau1 = (SELECT n.libelle FROM niveau1 AS n LEFT JOIN critmod AS c ON(c.no_niveau1 = n.no_niveau1) WHERE c.no_critmod = modcrit.no_critmod), ");
			requete.Append("niveau2 = (SELECT n.libelle FROM niveau2 AS n LEFT JOIN critmod AS c ON(c.no_niveau2 = n.no_niveau2) WHERE c.no_critmod = modcrit.no_critmod), ");
			requete.Append("niveau3 = (SELECT n.libelle FROM niveau3 AS n LEFT JOIN critmod AS c ON(c.no_niveau3 = n.no_niveau3) WHERE c.no_critmod = modcrit.no_critmod), ");
			requete.Append("niveau4 = (SELECT n.libelle FROM niveau4 AS n LEFT JOIN critmod AS c ON(c.no_niveau4 = n.no_niveau4) WHERE c.no_critmod = modcrit.no_critmod) ");
			// Rows missing either the model or the criterion are left as they are.
			requete.Append("WHERE no_critmod is not null AND no_modele is not null ");
			SQLExecute(requete.ToString());

			// The triggers are recreated only after the labels have been rebuilt, so they keep the
			// copies in step from now on.
			ExecuteSQLScript(ConversionTraitment, "V1.V1_4.Trigger_ModCrit_1_4.sql", true);
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à niveau Entvte
	/// </summary>
	class Entvte_1_4 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "entvte";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.04000m;
			}
		}
		
		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// The trigger is dropped so that ca_reel can be rebuilt in one pass. It is recreated
			// just after.
			SQLExecuteNoError("DROP TRIGGER idetvte ON detvte;");
			
			// Mise à niveau
			SQLExecute("UPDATE entvte SET ca_reel = COALESCE((SELECT SUM(d.pvt - d.remise) FROM detvte AS d LEFT JOIN ligvte AS l ON(d.no_ligvte = l.no_ligvte) WHERE l.no_entvte = entvte.no_entvte), 0);");
			
			// Trigger
			ExecuteSQLScript(ConversionTraitment, "V1.V1_4.Trigger_IDetvte_1_4.sql", true);
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à niveau Membre
	/// </summary>
	class Membre_1_4 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "membre";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.04005m;
			}
		}
		
		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Both triggers are dropped before the new columns and the bulk UPDATE below.
			// Otherwise every row touched here would fire them. They are recreated by the scripts
			// further down.
			SQLExecuteNoError("DROP TRIGGER icompte ON compte;");
			SQLExecuteNoError("DROP TRIGGER pmembrecalcul ON membre;");

			// Ajout des nouvelles colonnes Membre
			SQLCreateColumn(Table, "totalavoir", "ttotal", "0", true, true);
			SQLCreateColumn(Table, "totalcredit", "ttotal", "0", true, true);
			SQLCreateColumn(Table, "totalarrhes", "ttotal", "0", true, true);
			SQLCreateColumn(Table, "totalacompte", "ttotal", "0", true, true);
			SQLCreateColumn(Table, "totalboncad", "ttotal", "0", true, true);
			SQLCreateColumn(Table, "totalchcad", "ttotal", "0", true, true);

			// Nouvelles colonnes Famille client
			SQLCreateColumn("familleclient", "totalavoir", "ttotal", "0", true, true);
			SQLCreateColumn("familleclient", "totalcredit", "ttotal", "0", true, true);
			SQLCreateColumn("familleclient", "totalarrhes", "ttotal", "0", true, true);
			SQLCreateColumn("familleclient", "totalacompte", "ttotal", "0", true, true);
			SQLCreateColumn("familleclient", "totalboncad", "ttotal", "0", true, true);
			SQLCreateColumn("familleclient", "totalchcad", "ttotal", "0", true, true);

			// Re-création du trigger sur le membre
			ExecuteSQLScript(ConversionTraitment, "V1.V1_4.Trigger_sur_membre_1_4.sql", true);

			// Mise à niveau données
			StringBuilder requete = new StringBuilder();
			requete.Append("UPDATE membre SET ");

			requete.Append("totalavoir = ");
			// Each total sums compte.rg for the member over the payments whose reglement.flag,
			// masked by the first number, equals the second. Only that second number changes from
			// one total to the next.
			requete.AppendFormat("(SELECT COALESCE(SUM(c.rg), 0) FROM compte AS c LEFT JOIN reglement AS r ON(r.no_reglement = c.no_reglement) WHERE c.no_membre = membre.no_membre AND r.flag & {0} = {1})", 133693440, 3670016);
			requete.Append(", totalcredit = ");
			requete.AppendFormat("(SELECT COALESCE(SUM(c.rg), 0) FROM compte AS c LEFT JOIN reglement AS r ON(r.no_reglement = c.no_reglement) WHERE c.no_membre = membre.no_membre AND r.flag & {0} = {1})", 133693440, 4194304);
			requete.Append(", totalarrhes = ");
			requete.AppendFormat("(SELECT COALESCE(SUM(c.rg), 0) FROM compte AS c LEFT JOIN reglement AS r ON(r.no_reglement = c.no_reglement) WHERE c.no_membre = membre.no_membre AND r.flag & {0} = {1})", 133693440, 5242880);
			requete.Append(", totalacompte = ");
			requete.AppendFormat("(SELECT COALESCE(SUM(c.rg), 0) FROM compte AS c LEFT JOIN reglement AS r ON(r.no_reglement = c.no_reglement) WHERE c.no_membre = membre.no_membre AND r.flag & {0} = {1})", 133693440, 4718592);
			requete.Append(", totalboncad = ");
			requete.AppendFormat("(SELECT COALESCE(SUM(c.rg), 0) FROM compte AS c LEFT JOIN reglement AS r ON(r.no_reglement = c.no_reglement) WHERE c.no_membre = membre.no_membre AND r.flag & {0} = {1})", 133693440, 5767168);
			requete.Append(", totalchcad = ");
			requete.AppendFormat("(SELECT COALESCE(SUM(c.rg), 0) FROM compte AS c LEFT JOIN reglement AS r ON(r.no_reglement = c.no_reglement) WHERE c.no_membre = membre.no_membre AND r.flag & {0} = {1})", 133693440, 1572864);
			SQLExecute(requete.ToString());

			// Re création du trigger Icompte
			ExecuteSQLScript(ConversionTraitment, "V1.V1_4.Trigger_sur_compte_1_4.sql", true);
			Progress.Done++;
		}
	}
	
	/// <summary>
	/// Mise à niveau Referencier table param_referencier
	/// </summary>
	class param_referencier_1_4 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "param_referencier";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.64001m;
			}
		}
		
		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 10;
			// Each index on no_param_referencier is built before the foreign key on the same
			// column. ref_collection alone uses RESTRICT instead of CASCADE.
			SQLExecuteNoError("create index ix_param_referencier_ref_saison_ref_saison on ref_saison (no_param_referencier);");
			SQLExecuteNoError("alter table ref_saison add CONSTRAINT ref_saison_no_param_referencier_fkey foreign key (no_param_referencier) references param_referencier (no_param_referencier) on update cascade on delete cascade;");
			SQLExecuteNoError("create index ix_param_referencier_ref_sous_famille_ref_sous_famille on ref_sous_famille (no_param_referencier);");
			SQLExecuteNoError("alter table ref_sous_famille add CONSTRAINT ref_sous_famille_no_param_referencier_fkey foreign key (no_param_referencier) references param_referencier (no_param_referencier) on update cascade on delete cascade;");
			SQLExecuteNoError("create index ix_param_referencier_ref_marque_ref_marque on ref_marque (no_param_referencier);");
			SQLExecuteNoError("alter table ref_marque add CONSTRAINT ref_marque_no_param_referencier_fkey foreign key (no_param_referencier) references param_referencier (no_param_referencier) on update cascade on delete cascade;");
			SQLExecuteNoError("create index ix_param_referencier_ref_collection_ref_collection on ref_collection (no_param_referencier);");
			SQLExecuteNoError("alter table ref_collection add CONSTRAINT ref_collection_no_param_referencier_fkey foreign key (no_param_referencier) references param_referencier (no_param_referencier) on update restrict on delete restrict;");
			SQLExecuteNoError("create index ix_param_referencier_ref_magasin_ref_magasin on ref_magasin (no_param_referencier);");
			SQLExecuteNoError("alter table ref_magasin add CONSTRAINT ref_magasin_no_param_referencier_fkey foreign key (no_param_referencier) references param_referencier (no_param_referencier) on update cascade on delete cascade;");
			SQLExecuteNoError("create index ix_param_referencier_ref_categorie1_ref_categorie1 on ref_categorie1 (no_param_referencier);");
			SQLExecuteNoError("alter table ref_categorie1 add CONSTRAINT ref_categorie1_no_param_referencier_fkey foreign key (no_param_referencier) references param_referencier (no_param_referencier) on update cascade on delete cascade;");
			SQLExecuteNoError("create index ix_param_referencier_ref_categorie2_ref_categorie2 on ref_categorie2 (no_param_referencier);");
			SQLExecuteNoError("alter table ref_categorie2 add CONSTRAINT ref_categorie2_no_param_referencier_fkey foreign key (no_param_referencier) references param_referencier (no_param_referencier) on update cascade on delete cascade;");
			SQLExecuteNoError("create index ix_param_referencier_ref_categorie_ref_categorie3 on ref_categorie3 (no_param_referencier);");
			SQLExecuteNoError("alter table ref_categorie3 add CONSTRAINT ref_categorie3_no_param_referencier_fkey foreign key (no_param_referencier) references param_referencier (no_param_referencier) on update cascade on delete cascade;");
			SQLExecuteNoError("create index ix_param_referencier_ref_categorie4_ref_categorie4 on ref_categorie4 (no_param_referencier);");
			SQLExecuteNoError("alter table ref_categorie4 add CONSTRAINT ref_categorie4_no_param_referencier_fkey foreign key (no_param_referencier) references param_referencier (no_param_referencier) on update cascade on delete cascade;");
		}
	}

	/// <summary>
	/// Mise à jour de la vue des critères
	/// </summary>
	class _view_critere_1_7 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "_view_critere";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.0700m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// The column must exist before the view script runs.
			SQLCreateColumn("critmod", "internet_published", "bigint", "0", true, true);
			ExecuteSQLScript(ConversionTraitment, "V1.V1_7._view_critere_1_7.sql", false);
			Progress.Done++;
		}
	}
	
	
	/// <summary>
	/// Mise à jour des colonnes du tarif achat dans la table dettra
	/// </summary>
	class Transfert_1_4 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "CorrectionTRA-EC";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.04002m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Only prices still at 0 are filled, using the smallest non-zero pvd found for the
			// article. If none exists, the price stays 0.
			SQLExecuteNoError("UPDATE prix_tarification SET pv = (SELECT COALESCE(MIN(d.pvd), 0) FROM dettra AS d WHERE d.no_articlec = prix_tarification.no_article AND d.pvd != 0) WHERE prix_tarification.pv = 0;");
			SQLExecuteNoError("UPDATE article SET pa = (SELECT COALESCE(MIN(d.pad), 0) FROM dettra AS d WHERE d.no_articlec = article.no_article AND d.pad != 0) WHERE article.pa = 0;"); 
		
			// mise à jour des anciennes données
			SQLExecuteNoError("UPDATE dettra SET taxec1 = taxed1 WHERE taxec1 = 1");
			// If either pac or pvc is 0, both are overwritten from pad and pvd.
			SQLExecuteNoError("UPDATE dettra SET pac = pad, pvc = pvd WHERE pac = 0 OR pvc = 0");
			Progress.Done++;
		}
	}
	
	
	/// <summary>
	/// Mise à jour de la table invent
	/// </summary>
	class Invent_1_4 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "invent";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.4003m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 3;
			// Optimisation inventaires pour le complément
			SQLCreateColumn("invent", "date_derniere_prepa", "timestamp", StringSQL.FormatSQLDateTime(new DateTime(2000, 1, 1)), true, true);
			SQLCreateColumn("invent", "percentprepa", "integer", "0", true, true);
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise a jour des criteres de la tailles
	/// </summary>
	class Modele_1_4 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "modele";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.04005m;
			}
		}
		
		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
        
			// The function reacts only when the size grid changes. If the old and new grids share
			// a size group, the article and critcode sizes are remapped to the label with the same
			// ordre in the new grid. Otherwise the grid change is undone.
			SQLExecuteNoError("CREATE OR REPLACE FUNCTION imModeles()\nRETURNS trigger\nAS '\nDECLARE\n\ttest boolean;\nBEGIN\n\tIF new.no_grille_taille <> old.no_grille_taille THEN\n\t\tSELECT (g1.no_groupe_taille = g2.no_groupe_taille) INTO test FROM grille_taille AS g1 LEFT JOIN grille_taille AS g2 ON(old.no_grille_taille = g2.no_grille_taille) WHERE g1.no_grille_taille = new.no_grille_taille;\n\t\tIF test THEN\n\t\t\tUPDATE article SET no_libtaille = (SELECT lt.no_libtaille FROM libtaille AS lt WHERE lt.no_grille_taille = new.no_grille_taille AND lt.ordre = (SELECT lt2.ordre FROM libtaille AS lt2 WHERE lt2.no_libtaille = article.no_libtaille)) WHERE no_article IN (SELECT a.no_article FROM article AS a LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) WHERE c.no_modele = old.no_modele);\n           UPDATE critcode SET no_libtaille = (SELECT lt.no_libtaille FROM libtaille AS lt WHERE lt.no_grille_taille = new.no_grille_taille AND lt.ordre = (SELECT lt2.ordre FROM libtaille AS lt2 WHERE lt2.no_libtaille = critcode.no_libtaille)) WHERE no_critmod IN (SELECT c.no_critmod FROM critmod AS c WHERE c.no_modele = old.no_modele);\n\t\tELSE\n\t\t\tnew.no_grille_taille = old.no_grille_taille;\n\t\tEND IF;\n\tEND IF;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			// The old trigger is dropped first so that CREATE TRIGGER does not fail because the
			// name already exists.
			SQLExecuteNoError("DROP TRIGGER imModeles ON modele;");
			SQLExecuteNoError("CREATE TRIGGER imModeles BEFORE UPDATE ON modele FOR EACH ROW EXECUTE PROCEDURE imModeles();");
			Progress.Done++;
		}
	}
	
	/// <summary>
	/// Mise à niveau des monnaies de PA et PV
	/// </summary>
	class PaPvMonnaies_1_5 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "pamonnaies";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.05007m;
			}
		}
		
		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// The conversion of purchase and sale price currencies lives entirely in the script.
			ExecuteSQLScript(ConversionTraitment, "V1.V1_5.PMonnais_1_5.sql", false);
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à jour des internaldatas
	/// </summary>
	class internaldatas_1_4 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "internaldatas";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.14000m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// The context is disposed as soon as the store value has been saved.
			using (ContexteReplicateur Contexte = GetContexteMetier(ConversionTraitment))
			{
				// The store NUR from the running environment is stored as text in the internal
				// data.
				_RepDaemon.SetInternalValue(Contexte, InternalDataTypes.MagasinNUR, _RepDaemon.Environment.NUR.ToString());
			}
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à jour du profil option outside allowed
	/// </summary>
	class Profil_1_3 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "profil";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.13001m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			DbCommand command = _SqlConnection.CreateCommand();

			// Every profile is read, with no filter.
			command.CommandText = String.Format("SELECT rights, no_profil FROM profil");
			List<string> requetesUpdate = new List<string>();

			DataVega dataVega = new DataVega(command.ExecuteReader());
			try
			{
				while (dataVega.Read())
				{
					// fabrication du masque autorisations
					string newRights = dataVega.GetString(0);
					// The mask is padded with '-' to 255 characters so that the fixed positions
					// written below fall inside the array. For example, "YY" becomes "YY" followed
					// by 253 '-'.
					if (newRights.Length < 255)
					{
						newRights = newRights.PadRight(255, '-');
					}
					char[] temp = newRights.ToCharArray();
					temp[(int)CSTRights.Puku_OutsideAllowed] = 'Y';
					temp[(int)CSTRights.Save_OperationsDiverses] = 'Y';
					temp[(int)CSTRights.Save_Preferences] = 'Y';
					temp[(int)CSTRights.Save_Regdtvte] = 'Y';
					temp[(int)CSTRights.Save_Statregvte] = 'Y';
					temp[(int)CSTRights.Save_Zvte] = 'Y';
					temp[(int)CSTRights.Pujou_AfficherPA] = 'Y'; //directe en decimal 244
					// Every right whose name starts with "Question_" and whose position is below
					// 256 is inverted: 'Y' becomes '-' and anything else becomes 'Y'. A second run
					// inverts them back.
					foreach (CSTRights p in System.Enum.GetValues(typeof(CSTRights)))
					{
						if ((int)p < 256 && p.ToString().IndexOf("Question_") == 0)
						{
							if (temp[(int)p] == 'Y')
							{
								temp[(int)p] = '-';
							}
							else
							{
								temp[(int)p] = 'Y';
							}
						}
					}

					newRights = "";
					foreach (char c in temp)
					{
						newRights = newRights + c.ToString();
					}

					// ajout des requêtes à effectuer sur la sortie du dataVega
					requetesUpdate.Add(String.Format("UPDATE profil SET rights = '{0}' WHERE no_profil = '{1}'", newRights.Replace("'", "''"), dataVega.GetString(1).Replace("'", "''")));

				}
			}
			finally
			{
				// puis on ferme le datavega !
				dataVega.Close();
			}

			// on execute les requêtes !
			foreach (string requete in requetesUpdate)
			{
				SQLExecute(requete);
			}
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à niveau de la table entinvbar
	/// </summary>
	class EntInvBar_1_4 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "entinvbar";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.4m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 3;

			// modif de la constraint de la table prixcode
			SQLExecuteNoError("ALTER TABLE prixcode DROP CONSTRAINT prixcode_no_entprixbar_fkey;");
			SQLExecute("ALTER TABLE prixcode ADD CONSTRAINT prixcode_no_entprixbar_fkey FOREIGN KEY (no_entprixbar) REFERENCES entprixbar (no_entprixbar) MATCH SIMPLE ON UPDATE CASCADE ON DELETE CASCADE;");

			// Le no magasin peut être null maintenant pour les EntPrixbar et EntRecBar
			SQLExecuteNoError("ALTER TABLE entprixbar ALTER COLUMN no_magasin DROP not null;");
			SQLExecuteNoError("ALTER TABLE entrecbar ALTER COLUMN no_magasin DROP not null;");

			ExecuteSQLScript(ConversionTraitment, "V1.V1_3.triggers_codes_files_1_3.sql", false);
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à jour de la table parites
	/// </summary>
	class Parites_1_2 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "parites";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.1200m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Both date bounds default to '0001-01-01'.
			SQLExecuteNoError("ALTER TABLE parites ALTER COLUMN date_debut SET DEFAULT '0001-01-01'::date;");
			SQLExecuteNoError("ALTER TABLE parites ALTER COLUMN date_fin SET DEFAULT '0001-01-01'::date;");
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à jour de la table photo
	/// </summary>
	class Photo_1_1 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "photo";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.1000m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Existing photos get the time this step runs as their last modification date.
			SQLCreateColumn("photo", "last_modified", "timestamp", StringSQL.FormatSQLDateTime(DateTime.Now), true, false);
			// The index supports lookups and sorting on last_modified.
			SQLExecute("create index ix_photo_last_modified on photo using btree (last_modified);");
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à jour des Crons
	/// </summary>
	class CronTab_1_1 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "crontab";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.102m;
			}
		}
		
		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// The column is widened before the updates, because the full type names are far longer
			// than the old numeric codes.
			SQLExecuteNoError("ALTER TABLE crontab ALTER COLUMN operation TYPE varchar(255);");
			// Each old numeric code is replaced by the assembly name and type name of its task,
			// separated by '|'. Codes not listed here stay unchanged.
			SQLExecuteNoError("UPDATE crontab SET operation = 'RepDaemon|RepDaemon.TachesCron.RepostOperations' WHERE operation = '0'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'RepDaemon|RepDaemon.TachesCron.SearchUpdate' WHERE operation = '1'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'RepDaemon|RepDaemon.TachesCron.PurgeTempFiles' WHERE operation = '2'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'RepDaemon|RepDaemon.TachesCron.LiveMessage' WHERE operation = '3'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'RepDaemon|RepDaemon.TachesCron.SaveBDD' WHERE operation = '4'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'RepDaemon|RepDaemon.TachesCron.MReport' WHERE operation = '5'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'EditionsSpec|EditionsSpec.Cron.EditBon' WHERE operation = '6'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'EditionsSpec|EditionsSpec.Cron.EditBrouillard' WHERE operation = '7'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'RepDaemon|RepDaemon.TachesCron.BDDMaintenance' WHERE operation = '8'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'RepDaemon|RepDaemon.TachesCron.GeneralResync' WHERE operation = '9'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'RepDaemon|RepDaemon.TachesCron.RepCtrl' WHERE operation = '10'");
			SQLExecuteNoError("UPDATE crontab SET operation = 'Referencier|Referencier.Utilitaires.ArgsImportations' WHERE operation = '11'");
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à jour de la table entcde
	/// </summary>
	class EntCde_1_2 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "entcde";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.20000m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Existing orders get an empty tag, so the NOT NULL constraint holds.
			SQLExecuteNoError("ALTER TABLE entcde ADD COLUMN tag character varying(50) DEFAULT '' NOT NULL;");
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à jour de la table filecontrol
	/// </summary>
	class FileControl_1_2 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "filecontrol";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.20000m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;

			// The table is created with SQLExecuteNoError, so an error from CREATE TABLE is
			// ignored.
			SQLExecuteNoError("create table filecontrol\n(\n\tno_filecontrol bigint not null,\n\tmd5 char(32) not null,\n\tsize bigint not null,\n\ttype integer not null default 0,\n primary key (no_filecontrol)\n);");
			// At most one file may share the same md5, size and type.
			SQLExecuteNoError("create unique index k_md5_size_type on filecontrol using btree (md5,size,type);");
			Progress.Done++;
		}
	}

	/// <summary>
	/// Mise à jour de la table vendeur en 1.00
	/// </summary>
	class Vendeur_1_0 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "vendeur";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.100m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// The index is dropped and rebuilt on (no_magasin, code_vendeur) without UNIQUE.
			SQLExecuteNoError("DROP INDEX k_mag_vend");
			SQLExecuteNoError("CREATE INDEX k_mag_vend ON vendeur USING btree (no_magasin, code_vendeur);");
		}
	}



	/// <summary>
	/// Mise à jour de la table profil en 1.1
	/// </summary>
	class Profil_1_1 : ConversionTable
	{
		/// <summary>
		/// Table concernée
		/// </summary>
		protected override string Table
		{
			get
			{
				return "profil";
			}
		}

		/// <summary>
		/// Version concernée
		/// </summary>
		protected override decimal Version
		{
			get
			{
				return 1.1000m;
			}
		}

		/// <summary>
		/// Conversion
		/// </summary>
		/// <param name="ConversionTraitment">Procedure de traitement à prevenir</param>
		/// <param name="Progress">Progression à publier</param>
		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// Ajout de la colonne permettant la connexion des profils ne s'occupant pas de la matrice
			SQLCreateColumn(Table, "outside_allowed", "integer", "0", true, false);
			Progress.Done++;
		}
	}
}
