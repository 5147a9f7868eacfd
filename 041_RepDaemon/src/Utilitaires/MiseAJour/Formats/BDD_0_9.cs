/*
 * Upgrades a PostgreSQL base by one ConversionTable step, version 0.90019. It widens the version
 * column, then rebuilds a set of PL/pgSQL trigger functions and their triggers, adds columns,
 * tables, indexes and foreign keys, and rewrites some stored values. Most triggers are handled in
 * the same order: create or replace the function, drop the trigger, create it again. The triggers
 * form chains: a write on a detail row updates its line totals, the line's trigger updates its
 * header or article, and the article trigger then recomputes stock. Statements whose outcome
 * depends on what the base already holds mostly go through SQLExecuteNoError rather than
 * SQLExecute.
 */
#region Using Directives

using System.Linq;
using System.Text;
using System.Windows.Forms;
using Npgsql;
using RepDaemon.Utilitaires;
using TemplateObjet;

#endregion

namespace RepDaemon.Utilitaires.MiseAJour.Formats{
	/// <summary>
	/// All the work happens in Conversion, which sends SQL through the SQLExecute,
	/// SQLExecuteNoError and SQLCreateColumn helpers that this class inherits, since it does not
	/// define them itself.
	/// </summary>
	internal class BDD_0_9 : ConversionTable{
		protected override string Table{
			get { return "Alpha"; }
		}

		protected override decimal Version{
			// Six decimal places, matching the NUMERIC(30,6) version column set below.
			get { return 0.90019M; }
		}

		/// <summary>
		/// Every function body is written inside a single-quoted string, so each quote within a
		/// body is doubled, as in ''INSERT''. A single quote added to a body by mistake ends the
		/// string early. Each trigger is created after the function it calls, because CREATE
		/// TRIGGER needs that function to exist already.
		/// </summary>
		protected override void Conversion(
			ProgressTraitment ConversionTraitment,
			ProgressConversion Progress
			){
			// Sets how many steps the progress report expects. The blocks below add one to Done as
			// they finish, though not every block does so.
			Progress.Todo = 35;

			// The version column takes six decimal places. The versions already recorded are kept:
			// the operations steps sort first and have run before this one.
			SQLExecute("ALTER TABLE tableversion ALTER COLUMN version TYPE NUMERIC(30,6)");
			Progress.Done++;
			#region Suppression des triggers existant
			// DROP TRIGGER without IF EXISTS raises an error when the trigger is absent, and which
			// triggers are present differs from base to base. These drops therefore go through
			// SQLExecuteNoError, and each trigger is built again further down.
			SQLExecuteNoError("DROP TRIGGER imMvtCode ON mvtcode;");
			SQLExecuteNoError("DROP TRIGGER imRecCode ON reccode;");
			SQLExecuteNoError("DROP TRIGGER imTraCode ON tracode;");
			SQLExecuteNoError("DROP TRIGGER imCode ON code;");
			SQLExecuteNoError("DROP TRIGGER imInvCode ON InvCode;");
			SQLExecuteNoError("DROP TRIGGER imdetvte ON detvte;");

			SQLExecuteNoError("DROP TRIGGER imArticle ON article;");
			SQLExecuteNoError("DROP TRIGGER pDateTaxeUpdate ON tauxtaxe;");

			// These AFTER triggers keep running totals on parent rows in step with their detail
			// rows. The bodies created below replace the previous ones.
			SQLExecuteNoError("DROP TRIGGER idettra ON dettra;");
			SQLExecuteNoError("DROP TRIGGER idetcde ON detcde;");
			SQLExecuteNoError("DROP TRIGGER idetmvt ON detmvt;");
			SQLExecuteNoError("DROP TRIGGER iligmvt ON ligmvt;");
			SQLExecuteNoError("DROP TRIGGER iInvCode ON invcode;");
			Progress.Done++;
			#endregion
			#region Création des triggers sur ligmvt
			// Keeps the movement header's qt_liv, pa and pv equal to the sum over its lines. On
			// UPDATE it adds the new value and subtracts the old one, and on DELETE it subtracts
			// the old value. The header's flag_type then selects what happens to the line's
			// critmod. Below 63, the collection and both delivery dates are updated. At exactly 63
			// nothing happens. From 64 to 126 only the dates are updated, and from 127 up nothing
			// is touched. Example: inserting a line with qt_liv 5 and pa 40 raises the header's
			// qt_liv by 5 and its pa by 40.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION iligmvt()\nRETURNS trigger\nAS '\nDECLARE\ndonnee smallint;\ndate_liv date;\ncollection bigint;\nBEGIN\nIF tg_op = upper(''INSERT'') THEN\nUPDATE entmvt SET qt_liv = qt_liv + new.qt_liv, pa = pa + new.pa, pv = pv + new.pv WHERE no_entmvt = new.no_entmvt;\nSELECT e.flag_type, e.date_ent, e.no_collection INTO donnee, date_liv, collection FROM entmvt AS e WHERE e.no_entmvt = new.no_entmvt;\nIF donnee < 63 THEN\nUPDATE critmod SET no_collection = collection, derniere_date_liv = dateplus(derniere_date_liv,date_liv), premiere_date_liv = date1(premiere_date_liv,date_liv) WHERE no_critmod = new.no_critmod;\nELSEIF donnee = 63 THEN\nELSEIF donnee < 127 THEN\nUPDATE critmod SET derniere_date_liv = dateplus(derniere_date_liv,date_liv), premiere_date_liv = date1(premiere_date_liv,date_liv) WHERE no_critmod = new.no_critmod;\nEND IF;\nELSEIF tg_op = upper(''UPDATE'') THEN\nUPDATE entmvt SET qt_liv = qt_liv + new.qt_liv - old.qt_liv, pa = pa + new.pa - old.pa, pv = pv + new.pv - old.pv WHERE no_entmvt = new.no_entmvt;\nSELECT e.flag_type, e.date_ent, e.no_collection INTO donnee, date_liv, collection FROM entmvt AS e WHERE e.no_entmvt = new.no_entmvt;\nIF donnee < 63 THEN\nUPDATE critmod SET no_collection = collection, derniere_date_liv = dateplus(derniere_date_liv,date_liv), premiere_date_liv = date1(premiere_date_liv,date_liv) WHERE no_critmod = new.no_critmod;\nELSEIF donnee = 63 THEN\nELSEIF donnee < 127 THEN\nUPDATE critmod SET derniere_date_liv = dateplus(derniere_date_liv,date_liv), premiere_date_liv = date1(premiere_date_liv,date_liv) WHERE no_critmod = new.no_critmod;\nEND IF;\nELSEIF tg_op = upper(''DELETE'') THEN\nUPDATE entmvt SET qt_liv = qt_liv - old.qt_liv, pa = pa - old.pa, pv = pv - old.pv WHERE no_entmvt = old.no_entmvt;\nRETURN old;\nEND IF;\nRETURN new;\nEND\n' LANGUAGE plpgsql;\n");
			// CREATE TRIGGER fails when a trigger with the same name already exists on the table,
			// so the name is dropped again right before the trigger is recreated.
			SQLExecuteNoError("DROP TRIGGER iligmvt ON ligmvt;");
			// Because the trigger runs AFTER the row is written, its return value is not stored.
			// The DELETE branch returns old and the other branches return new.
			SQLExecute("CREATE TRIGGER iligmvt AFTER INSERT OR DELETE OR UPDATE ON ligmvt FOR EACH ROW EXECUTE PROCEDURE iligmvt();");
			Progress.Done++;
			#endregion
			#region Création des triggers sur detmvt
			// Adds each detail row into its ligmvt line, with pa and pv multiplied by the
			// quantity. Example: a detail with qt_liv 3 and pa 10 adds 3 to the line's qt_liv and
			// 30 to its pa. That line update then fires iligmvt, which adds the same amounts to
			// the header. The header's flag_type decides what the article receives. Below 63 it
			// gets qlv plus pa and pa_hc. From 63 to 255 it gets qlv only. At 256 or 257 it gets
			// only the prices. Above 257 the article is left as it is.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION idetmvt()\nRETURNS trigger\nAS '\nDECLARE\n\tdonnee smallint;\nBEGIN\n   \tIF tg_op = upper(''INSERT'') THEN\n       \tUPDATE ligmvt set qt_liv = qt_liv + new.qt_liv, pa = pa + new.qt_liv*new.pa, pv = pv + new.qt_liv*new.pv WHERE no_ligmvt = new.no_ligmvt;\n       \tSELECT e.flag_type INTO donnee FROM ligmvt AS l LEFT JOIN entmvt AS e ON(l.no_entmvt = e.no_entmvt) WHERE l.no_ligmvt = new.no_ligmvt;\n       \tIF donnee < 63 THEN\n       \t\tUPDATE article SET qlv = qlv + new.qt_liv, pa = new.pa, pa_hc = new.pa_hc WHERE no_article = new.no_article;\n       \tELSEIF donnee < 256 THEN\n\t   \t   \t    UPDATE article SET qlv = qlv + new.qt_liv WHERE no_article = new.no_article;\n\t   \t    ELSEIF donnee = 256 or donnee = 257 THEN\n       \t\tUPDATE article SET pa = new.pa, pa_hc = new.pa_hc WHERE no_article = new.no_article;\n   \t   \tEND IF;\n   \tELSEIF tg_op = upper(''UPDATE'') THEN\n   \t   \tUPDATE ligmvt set qt_liv = qt_liv + new.qt_liv - old.qt_liv, pa = pa + new.qt_liv*new.pa - old.qt_liv*old.pa, pv = pv + new.qt_liv*new.pv - old.qt_liv*old.pv WHERE no_ligmvt = new.no_ligmvt;\n   \t   \tSELECT e.flag_type INTO donnee FROM ligmvt AS l LEFT JOIN entmvt AS e ON(l.no_entmvt = e.no_entmvt) WHERE l.no_ligmvt = new.no_ligmvt;\n       \tIF donnee < 63 THEN\n       \t\tUPDATE article SET qlv = qlv + new.qt_liv - old.qt_liv, pa = new.pa, pa_hc = new.pa_hc WHERE no_article = new.no_article;\n       \tELSEIF donnee < 256 THEN\n\t   \t   \t    UPDATE article SET qlv = qlv + new.qt_liv - old.qt_liv WHERE no_article = new.no_article;\n\t   \t    ELSEIF donnee = 256 or donnee = 257 THEN /*CT et CP */\n       \t\tUPDATE article SET pa = new.pa, pa_hc = new.pa_hc WHERE no_article = new.no_article;\n\t   \t    END IF;\n   \tEND IF;\n   \tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER idetmvt ON detmvt;");
			// The article update made here fires imArticle, so the article's stock is recomputed
			// in the same statement.
			SQLExecute("CREATE TRIGGER idetmvt AFTER INSERT OR UPDATE ON detmvt FOR EACH ROW EXECUTE PROCEDURE idetmvt();");
			Progress.Done++;
			#endregion

			#region Création des triggers sur detcde
			// Keeps ligcde totals in step with detcde, and adjusts the article's cde by the
			// quantity still open, which is qt_cde minus qt_liv minus qt_ann. Example: a detail
			// with qt_cde 10, qt_liv 4 and qt_ann 1 adds 5 to cde. If that detail is then updated
			// to qt_liv 6, cde changes by (10-6-1)-(10-4-1), which is -2.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION idetcde()\nRETURNS trigger\nAS '\nBEGIN\n   IF tg_op = upper(''INSERT'') THEN\n       UPDATE ligcde SET qt_cde = qt_cde + new.qt_cde, qt_liv = qt_liv + new.qt_liv, qt_ann = qt_ann + new.qt_ann, pa = pa + new.qt_cde*new.pa, pv = pv + new.qt_cde*new.pv, patheo_liv = patheo_liv + new.qt_liv*new.pa, patheo_ann = patheo_ann + new.qt_ann*new.pa WHERE no_ligcde = new.no_ligcde;\n       UPDATE article SET cde = cde + (new.qt_cde - new.qt_liv - new.qt_ann) WHERE no_article = new.no_article;\n   ELSEIF tg_op = upper(''UPDATE'') THEN\n       UPDATE ligcde SET qt_cde = qt_cde + new.qt_cde - old.qt_cde, qt_liv = qt_liv + new.qt_liv - old.qt_liv, qt_ann = qt_ann + new.qt_ann - old.qt_ann, pa = pa + new.qt_cde*new.pa - old.qt_cde*old.pa, pv = pv + new.qt_cde*new.pv - old.qt_cde*old.pv, patheo_liv = patheo_liv + new.qt_liv*new.pa - old.qt_liv*old.pa, patheo_ann = patheo_ann + new.qt_ann*new.pa - old.qt_ann*old.pa WHERE no_ligcde = new.no_ligcde;\n       UPDATE article SET cde = cde + (new.qt_cde - new.qt_liv - new.qt_ann) - (old.qt_cde - old.qt_liv - old.qt_ann) WHERE no_article = new.no_article; \n   ELSEIF tg_op = upper(''DELETE'') THEN\n       UPDATE ligcde SET qt_cde = qt_cde - old.qt_cde, qt_liv = qt_liv - old.qt_liv, qt_ann = qt_ann - old.qt_ann, pa = pa - old.qt_cde*old.pa, pv = pv - old.qt_cde*old.pv, patheo_liv = patheo_liv - old.qt_liv*old.pa, patheo_ann = patheo_ann - old.qt_ann*old.pa WHERE no_ligcde = old.no_ligcde;\n       UPDATE article SET cde = cde - (old.qt_cde - old.qt_liv - old.qt_ann) WHERE no_article = old.no_article;\n\t   RETURN old;\n   END IF;\n   RETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER idetcde ON detcde;");
			SQLExecute("CREATE TRIGGER idetcde AFTER INSERT OR DELETE OR UPDATE ON detcde FOR EACH ROW EXECUTE PROCEDURE idetcde();");
			Progress.Done++;
			#endregion

			#region Création des triggers sur dettra
			// Each transfer detail has two articles. The no_articlec article gets qrc raised by
			// qt_t and takes pac as its pa and pa_hc. The no_articled article gets qrd raised by
			// qt_t. Since imArticle counts qrc as plus and qrd as minus, a transfer of 2 raises
			// the first article's stock by 2 and lowers the second one's by 2.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION idettra()\nRETURNS trigger\nAS '\nBEGIN\n   IF tg_op = upper(''INSERT'') THEN\n       UPDATE ligtra SET qt_t = qt_t + new.qt_t, qt_d = qt_d + new.qt_d, qt_a = qt_a + new.qt_a, pad = pad + new.qt_t*new.pad, pvd = pvd + new.qt_t*new.pvd, pac = pac + new.qt_t*new.pac, pvc = pvc + new.qt_t*new.pvc WHERE no_ligtra = new.no_ligtra;\n       UPDATE article SET qrc = qrc + new.qt_t, pa = new.pac, pa_hc = new.pac, premier_pa = PA1(premier_pa, new.pac) WHERE no_article = new.no_articlec;\n       UPDATE article SET qrd = qrd + new.qt_t WHERE no_article = new.no_articled;\n   ELSEIF tg_op = upper(''UPDATE'') THEN\n       UPDATE ligtra SET qt_t = qt_t - old.qt_t + new.qt_t, qt_d = qt_d - old.qt_d + new.qt_d, qt_a = qt_a - old.qt_a + new.qt_a, pad = pad - old.qt_t*old.pad + new.qt_t*new.pad, pvd = pvd - old.qt_t*old.pvd + new.qt_t*new.pvd, pac = pac - old.qt_t*old.pac + new.qt_t*new.pac, pvc = pvc - old.qt_t*old.pvc + new.qt_t*new.pvc WHERE no_ligtra = old.no_ligtra;\n       UPDATE article SET qrc = qrc + new.qt_t - old.qt_t, pa = new.pac, pa_hc = new.pac, premier_pa = PA1(premier_pa, new.pac) WHERE no_article = new.no_articlec;\n       UPDATE article SET qrd = qrd + new.qt_t - old.qt_t WHERE no_article = new.no_articled;\n   END IF;\n   RETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER idettra ON dettra;");
			SQLExecute("CREATE TRIGGER idettra AFTER INSERT OR UPDATE ON dettra FOR EACH ROW EXECUTE PROCEDURE idettra();");
			Progress.Done++;
			#endregion

			#region Création du trigger pour mettre à jour la date et d'avoir un point de retour au taux de taxe
			// Sets the row's date_debut and date_fin from the other non-quarantined rates of the
			// same tax. date_debut becomes '0000-01-01' when no earlier rate exists, and the row's
			// own date otherwise. date_fin becomes the earliest later date, or '9999-01-01' when
			// there is none. Example: for rates dated in January and July, updating the January
			// row gives date_debut '0000-01-01' and date_fin the July date. ptr is reset to 0
			// whenever either bound moves.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION pDateTaxeUpdate()\nRETURNS trigger\nAS '\nDECLARE\n\tordre bigint;\n\tno_pays bigint;\nBEGIN\n\tSELECT CASE WHEN count(*) = 0 THEN ''0000-01-01'' ELSE new.date END INTO new.date_debut FROM tauxtaxe AS p WHERE p.no_taxe = new.no_taxe AND p.date < new.date AND p.quarantaine = 0;\n\tSELECT CASE WHEN count(*) = 0 THEN ''9999-01-01'' ELSE MIN(p.date) END INTO new.date_fin FROM tauxtaxe AS p WHERE p.no_taxe = new.no_taxe AND p.date > new.date AND p.quarantaine = 0;\n\tIF new.date_debut <> old.date_debut OR new.date_fin <> old.date_fin THEN\n\t\tnew.ptr = 0;\n\tEND IF;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER pDateTaxeUpdate ON tauxtaxe;");
			// This is a BEFORE UPDATE trigger, so the values assigned to new are the ones stored.
			// Inserted rows are not processed until they are first updated.
			SQLExecute("CREATE TRIGGER pDateTaxeUpdate BEFORE UPDATE ON tauxtaxe FOR EACH ROW EXECUTE PROCEDURE pDateTaxeUpdate();");
			Progress.Done++;
			#endregion

			#region Création du trigger Article
			// Recomputes stock as std + qlv + qrc - qrd - qvt. Example: std 10, qlv 5, qrc 2, qrd
			// 1 and qvt 4 give a stock of 12. It also sets pamp and premier_pa to pa while they
			// are still 0.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imArticle()\nRETURNS trigger\nAS '\nBEGIN\n\tnew.stock = new.std + new.qlv + new.qrc - new.qrd - new.qvt;\n\tIF new.pamp = 0 THEN\n\t\tnew.pamp = new.pa;\n\tEND IF;\n\tIF new.premier_pa = 0 THEN\n\t\tnew.premier_pa = new.pa;\n\tEND IF;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imArticle ON article;");
			// Because the trigger runs BEFORE every insert and update, it also applies to the
			// article updates issued by the idetmvt, idetcde and idettra triggers.
			SQLExecute("CREATE TRIGGER imArticle BEFORE INSERT OR UPDATE ON article FOR EACH ROW EXECUTE PROCEDURE imArticle();");
			Progress.Done++;
			#endregion

			#region Création detvte
			// On insert, the trigger copies the sous-famille of the critmod's modele into the row.
			// On update it does so only when no_critmod changes, and clears the field when
			// no_critmod becomes null. The code is then stripped of leading spaces first and
			// leading zeros second, so ' 00123' becomes '123'. This definition is replaced further
			// down by one with an extra rule.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imdetvte()\nRETURNS trigger\nAS '\nBEGIN\n\tIF tg_op = upper(''INSERT'') THEN\n\t\tIF new.no_critmod is not null THEN\n\t\t\tSELECT m.no_sous_famille INTO new.no_sous_famille FROM modele AS m LEFT JOIN critmod AS c ON (c.no_modele = m.no_modele) WHERE c.no_critmod = new.no_critmod;\n\t\tEND IF;\n\tELSEIF tg_op = upper(''UPDATE'') THEN\n\t\tIF new.no_critmod IS DISTINCT FROM old.no_critmod  THEN\n\t\t\tIF new.no_critmod is null THEN\n\t\t\t\tnew.no_sous_famille = null;\n\t\t\tELSE\n\t\t\t\tSELECT m.no_sous_famille INTO new.no_sous_famille FROM modele AS m LEFT JOIN critmod AS c ON (c.no_modele = m.no_modele) WHERE c.no_critmod = new.no_critmod;\n\t\t\tEND IF;\n\t\tEND IF;\n\tEND IF;\n\tSELECT trim(leading ''0'' from trim(leading '' '' from new.code)) INTO new.code;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imdetvte ON detvte;");
			SQLExecute("CREATE TRIGGER imdetvte BEFORE INSERT OR UPDATE ON detvte FOR EACH ROW EXECUTE PROCEDURE imdetvte();");
			Progress.Done++;
			#endregion

			#region Création du trigger InvCode
			// Sets maj from the two quantities. When qte_d and qte_m differ, maj is 1. When they
			// are equal, maj is 0 if qte_m is 0 and 2 otherwise. Examples: 3 and 2 give 1, 3 and 3
			// give 2, and 0 and 0 give 0.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imInvCode()\nRETURNS trigger\nAS '\nBEGIN\n   IF (new.qte_d <> new.qte_m) THEN\n       new.maj = 1;\n   ELSE\n\t   IF (new.qte_m = 0) THEN\n\t       new.maj = 0;\n\t   ELSE\n\t       new.maj = 2;\n\t   END IF;\n  END IF;\n   SELECT trim(leading ''0'' from trim(leading '' '' from new.code)) INTO new.code;\n   RETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imInvCode ON InvCode;");
			// The trigger fires only on UPDATE, so an inserted invcode row keeps whatever maj it
			// was given.
			SQLExecute("CREATE TRIGGER imInvCode BEFORE UPDATE ON InvCode FOR EACH ROW EXECUTE PROCEDURE imInvCode();");
			Progress.Done++;
			#endregion

			#region Création du trigger Code
			// The same body, which strips leading spaces and then leading zeros, serves the code,
			// tracode, reccode, mvtcode and prixcode tables through functions with separate names.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imCode()\nRETURNS trigger\nAS '\nBEGIN\n\tSELECT trim(leading ''0'' from trim(leading '' '' from new.code)) INTO new.code;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imCode ON code;");
			SQLExecute("CREATE TRIGGER imCode BEFORE INSERT OR UPDATE ON code FOR EACH ROW EXECUTE PROCEDURE imCode();");
			Progress.Done++;
			#endregion

			#region Création du trigger TraCode
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imTraCode()\nRETURNS trigger\nAS '\nBEGIN\n\tSELECT trim(leading ''0'' from trim(leading '' '' from new.code)) INTO new.code;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imTraCode ON tracode;");
			SQLExecute("CREATE TRIGGER imTraCode BEFORE INSERT OR UPDATE ON tracode FOR EACH ROW EXECUTE PROCEDURE imTraCode();");
			Progress.Done++;
			#endregion

			#region Création du trigger RecCode
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imRecCode()\nRETURNS trigger\nAS '\nBEGIN\n\tSELECT trim(leading ''0'' from trim(leading '' '' from new.code)) INTO new.code;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imRecCode ON reccode;");
			SQLExecute("CREATE TRIGGER imRecCode BEFORE INSERT OR UPDATE ON reccode FOR EACH ROW EXECUTE PROCEDURE imRecCode();");
			Progress.Done++;
			#endregion

			#region Création du trigger MvtCode
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imMvtCode()\nRETURNS trigger\nAS '\nBEGIN\n\tSELECT trim(leading ''0'' from trim(leading '' '' from new.code)) INTO new.code;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imMvtCode ON mvtcode;");
			SQLExecute("CREATE TRIGGER imMvtCode BEFORE INSERT OR UPDATE ON mvtcode FOR EACH ROW EXECUTE PROCEDURE imMvtCode();");
			Progress.Done++;
			#endregion

			#region Création du trigger PrixCode
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imPrixCode()\nRETURNS trigger\nAS '\nBEGIN\n\tSELECT trim(leading ''0'' from trim(leading '' '' from new.code)) INTO new.code;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imPrixCode ON prixcode;");
			SQLExecute("CREATE TRIGGER imPrixCode BEFORE INSERT OR UPDATE ON prixcode FOR EACH ROW EXECUTE PROCEDURE imPrixCode();");
			Progress.Done++;
			#endregion

			#region Création du trigger sur Params_Base
			// Applies only to the param_taillegt key. The stored value becomes the largest of
			// three figures: the value given, the highest count of libtaille rows in any one
			// grille_taille, and 20. Example: a value of 12 with a biggest grid of 25 sizes is
			// stored as 25. A value that is not integer text makes the cast fail, and with it the
			// insert or update.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imParams_Base()\nRETURNS trigger\nAS '\nBEGIN\n\tIF ( new.params_key\t= ''param_taillegt'' ) THEN\n\t\tSELECT UPPER(GREATEST(CAST(new.params_value AS integer),MAX(t), 20)) INTO new.params_value from (SELECT count(*) AS t FROM libtaille AS lt LEFT JOIN grille_taille AS gt ON(lt.no_grille_taille = gt.no_grille_taille) GROUP BY gt.no_grille_taille) AS vuetemp;\n\tEND IF;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imParams_Base ON params_base;");
			SQLExecute("CREATE TRIGGER imParams_Base BEFORE INSERT OR UPDATE ON params_base FOR EACH ROW EXECUTE PROCEDURE imParams_Base();");
			Progress.Done++;
			#endregion

			#region Création d'un trigger sur entmvt
			// Stamps lastmodif with the current time on every insert and update of a movement
			// header, including the updates made by iligmvt.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imEntmvt()\nRETURNS trigger\nAS '\nBEGIN\n\tnew.lastmodif = now();\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imEntmvt ON entmvt;");
			SQLExecute("CREATE TRIGGER imEntmvt BEFORE INSERT OR UPDATE ON entmvt FOR EACH ROW EXECUTE PROCEDURE imEntmvt();");
			// When a movement header's date changes, the first and last delivery dates of every
			// critmod on its lines are recomputed from all the movements of that critmod. The flag
			// range matches the one iligmvt uses to touch dates: below 127 and not 63.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION impEntmvt()\nRETURNS trigger\nAS '\nBEGIN\n\tIF tg_op = upper(''UPDATE'') THEN\n\t\tIF (new.date_ent <> old.date_ent) THEN\n\t\t\tIF (new.flag_type < 127 AND new.flag_type <> 63) THEN\n      \t\t\tUPDATE critmod SET derniere_date_liv = (SELECT MAX(e.date_ent) FROM ligmvt AS l LEFT JOIN entmvt AS e  ON(l.no_entmvt = e.no_entmvt) WHERE l.no_critmod = critmod.no_critmod), premiere_date_liv = (SELECT MIN(e.date_ent) FROM ligmvt AS l LEFT JOIN entmvt AS e  ON(l.no_entmvt = e.no_entmvt) WHERE l.no_critmod = critmod.no_critmod) WHERE no_critmod IN(SELECT no_critmod FROM ligmvt WHERE no_entmvt = new.no_entmvt);\n       \t\tEND IF;\n\t\tEND IF;\n\tEND IF;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER impEntmvt ON entmvt;");
			// The trigger runs AFTER the update because its MIN and MAX subqueries read entmvt, so
			// the header's new date_ent must already be stored when they run.
			SQLExecute("CREATE TRIGGER impEntmvt AFTER UPDATE ON entmvt FOR EACH ROW EXECUTE PROCEDURE impEntmvt();");
			Progress.Done++;
			#endregion

			#region Création du trigger detvte
			// This replaces the imdetvte body created earlier under the same name. It keeps the
			// sous-famille and code rules and adds one more: a row with qt_vte 0 gets maj 2.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imdetvte()\nRETURNS trigger\nAS '\nBEGIN\n\tIF tg_op = upper(''INSERT'') THEN\n\t\tIF new.no_critmod is not null THEN\n\t\t\tSELECT m.no_sous_famille INTO new.no_sous_famille FROM modele AS m LEFT JOIN critmod AS c ON (c.no_modele = m.no_modele) WHERE c.no_critmod = new.no_critmod;\n\t\tEND IF;\n\tELSEIF tg_op = upper(''UPDATE'') THEN\n\t\tIF new.no_critmod IS DISTINCT FROM old.no_critmod  THEN\n\t\t\tIF new.no_critmod is null THEN\n\t\t\t\tnew.no_sous_famille = null;\n\t\t\tELSE\n\t\t\t\tSELECT m.no_sous_famille INTO new.no_sous_famille FROM modele AS m LEFT JOIN critmod AS c ON (c.no_modele = m.no_modele) WHERE c.no_critmod = new.no_critmod;\n\t\t\tEND IF;\n\t\tEND IF;\n\tEND IF;\n\tSELECT trim(leading ''0'' from trim(leading '' '' from new.code)) INTO new.code;\n\tIF new.qt_vte = 0 THEN\n\t\tnew.maj = 2;\n\tEND IF;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imdetvte ON detvte;");
			SQLExecute("CREATE TRIGGER imdetvte BEFORE INSERT OR UPDATE ON detvte FOR EACH ROW EXECUTE PROCEDURE imdetvte();");
			Progress.Done++;
			#endregion

			#region Création du trigger sur entvte
			// When a sale header's date_vte changes, the new date is copied to the linked achats,
			// compte and bon rows. Then, for each article sold in this sale, the first and last
			// sale dates are recomputed from all of that article's sales. Likewise, each card used
			// in the sale gets date_passage set to its latest sale date. Nothing happens when the
			// date is unchanged.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION iEntvte()\nRETURNS trigger\nAS '\nBEGIN\n\tIF old.date_vte <> new.date_vte THEN\n\t\tUPDATE achats SET date_vte = new.date_vte WHERE no_detvte IN(SELECT d.no_detvte FROM ligvte AS l LEFT JOIN detvte AS d ON(d.no_ligvte = l.no_ligvte) WHERE l.no_entvte = new.no_entvte);\n\t\tUPDATE compte SET date_vte = new.date_vte WHERE no_modreg IN(SELECT m.no_modreg FROM ligvte AS l LEFT JOIN modreg AS m ON(m.no_ligvte = l.no_ligvte) WHERE l.no_entvte = new.no_entvte);\n\t\tUPDATE bon SET date_emis = new.date_vte WHERE no_ligvte IN(SELECT l.no_ligvte FROM ligvte AS l WHERE l.no_entvte = new.no_entvte) OR no_modreg IN(SELECT m.no_modreg FROM ligvte AS l LEFT JOIN modreg AS m ON(m.no_ligvte = l.no_ligvte) WHERE l.no_entvte = new.no_entvte);\n\t\tUPDATE article SET premiere_date_vte = (\n\t\t\t\t\t\t\t\t\tSELECT MIN(e.date_vte)\n\t\t\t\t\t\t\t\t\tFROM entvte AS e\n\t\t\t\t\t\t\t\t\tLEFT JOIN ligvte AS l ON(l.no_entvte = e.no_entvte)\n\t\t\t\t\t\t\t\t\tLEFT JOIN detvte AS d ON(d.no_ligvte = l.no_ligvte)\n\t\t\t\t\t\t\t\t\tWHERE d.no_article = article.no_article)\n\t\t\t\t\t\t\t, derniere_date_vte = (\n\t\t\t\t\t\t\t\t\tSELECT MAX(e.date_vte)\n\t\t\t\t\t\t\t\t\tFROM entvte AS e\n\t\t\t\t\t\t\t\t\tLEFT JOIN ligvte AS l ON(l.no_entvte = e.no_entvte)\n\t\t\t\t\t\t\t\t\tLEFT JOIN detvte AS d ON(d.no_ligvte = l.no_ligvte)\n\t\t\t\t\t\t\t\t\tWHERE d.no_article = article.no_article)\n\t\tWHERE no_article IN(SELECT DISTINCT d.no_article\n\t\t\t\t\t\t\t FROM detvte As d\n\t\t\t\t\t\t\t LEFT JOIN ligvte AS l ON(d.no_ligvte = l.no_ligvte)\n\t\t\t\t\t\t\t WHERE l.no_entvte = new.no_entvte AND d.no_article is not null);\n\t\tUPDATE carte SET date_passage = (\n\t\t\t\t\t\t\t\t\tSELECT MAX(e.date_vte)\n\t\t\t\t\t\t\t\t\tFROM entvte AS e\n\t\t\t\t\t\t\t\t\tLEFT JOIN ligvte AS l ON(l.no_entvte = e.no_entvte)\n\t\t\t\t\t\t\t\t\tLEFT JOIN detvte AS d ON(d.no_ligvte = l.no_ligvte)\n\t\t\t\t\t\t\t\t\tWHERE l.no_carte = carte.no_carte)\n\t\tWHERE no_carte IN(SELECT DISTINCT l.no_carte\n\t\t\t\t\t\t   FROM ligvte AS l\n\t\t\t\t\t\t   WHERE l.no_entvte = new.no_entvte AND l.no_carte is not null);\n\tEND IF;\n\tRETURN new; \nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER iEntvte ON entvte;");
			// The trigger runs AFTER the update so that the MIN and MAX subqueries already see the
			// new date. The carte update it makes fires imCarte in turn.
			SQLExecute("CREATE TRIGGER iEntvte AFTER UPDATE ON entvte FOR EACH ROW EXECUTE PROCEDURE iEntvte();");
			Progress.Done++;
			#endregion

			#region Création du trigger sur Carte
			// Keeps date_emit no later than date_passage. Example: a card issued in March whose
			// date_passage is set to February gets February as its date_emit as well.
			SQLExecute(
				"CREATE OR REPLACE FUNCTION imCarte()\nRETURNS trigger\nAS '\nBEGIN\n\tIF ( new.date_emit > new.date_passage) THEN\n\t\tnew.date_emit = new.date_passage;\n\tEND IF;\n\tRETURN new;\nEND\n' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imCarte ON carte;");
			SQLExecute("CREATE TRIGGER imCarte BEFORE INSERT OR UPDATE ON carte FOR EACH ROW EXECUTE PROCEDURE imCarte();");
			Progress.Done++;
			#endregion

			#region Concat pour simuler la function Concat de MYSQL
			// Adds three-argument and two-argument overloads that join their char arguments with
			// ||. With ||, a null argument makes the whole result null.
			SQLExecute("CREATE OR REPLACE FUNCTION CONCAT(char, char, char) RETURNS char AS 'SELECT $1||$2||$3 AS RESULT;' LANGUAGE SQL;");
			SQLExecute("CREATE OR REPLACE FUNCTION CONCAT(char, char) RETURNS char AS 'SELECT $1||$2 AS RESULT;' LANGUAGE SQL;");
			Progress.Done++;
			#endregion

			#region Création des colonnes sur ligvte et detvte
			SQLCreateColumn("ligvte", "majcarte", "boolean", "false", true, true);
			SQLCreateColumn("ligvte", "n_point", "integer", "0", true, true);
			SQLCreateColumn("ligvte", "n_passage", "integer", "0", true, true);
			SQLCreateColumn("ligvte", "n_article", "integer", "0", true, true);
			SQLCreateColumn("ligvte", "vente", "numeric(14,2)", "0", true, true);
			SQLCreateColumn("ligvte", "montantcadeaux", "numeric(14,2)", "0", true, true);
			SQLCreateColumn("detvte", "pointcadeaux", "integer", "0", true, true);
			Progress.Done++;
			#endregion

			#region Création d'une colonne sur Invent et InvArticle
// ReSharper disable StringLiteralTypo
			SQLExecuteNoError("alter table invent drop column no_entmvt");
			// no_entmvt was dropped just before this line, so the column is rebuilt from nothing
			// with these arguments, and any values it held are lost.
			SQLCreateColumn("invent", "no_entmvt", "bigint", "0", false, true);
			SQLCreateColumn("invent", "state", "integer", "0", true, true);
			SQLCreateColumn("invent", "tqsr", "integer", "0", true, true);
			SQLCreateColumn("invent", "tqsi", "integer", "0", true, true);
			SQLCreateColumn("invent", "tpqsr", "numeric(10,2)", "0", true, true);
			SQLCreateColumn("invent", "tpqsi", "numeric(10,2)", "0", true, true);
			SQLCreateColumn("invarticle", "qsb", "integer", "0", true, true);
			SQLCreateColumn("invarticle", "decote", "numeric(30,6)", "0", true, true);
			SQLCreateColumn("invent", "no_monnaies", "bigint", "0", true, true);
			// These index creations, and the foreign key after them, are sent through
			// SQLExecuteNoError. Running them on a base that already has them raises a
			// duplicate-name error.
			SQLExecuteNoError("create index ix_monnaie_d_inventaire_invent on invent (no_monnaies)");
			SQLExecuteNoError("create index ix_entmvt_invent on invent (no_entmvt)");
			SQLExecuteNoError("alter table invent add CONSTRAINT invent_no_monnaies_fkey foreign key (no_monnaies) references monnaies (no_monnaies) on update restrict on delete restrict");
// ReSharper restore StringLiteralTypo
			#endregion

			#region Suppression des contraintes inutiles sur les inventaires
			SQLExecuteNoError("CREATE OR REPLACE FUNCTION imEntInvBar() RETURNS trigger AS 'BEGIN   IF (tg_op = upper(''UPDATE'')) AND (new.no_invent <> old.no_invent) THEN\tnew.maj = 0; END IF; RETURN new; END' LANGUAGE plpgsql");
			// imEntInvBar, defined on the line above, resets an inventory header's maj to 0 when
			// the header moves to another invent. The trigger is dropped and recreated here.
			SQLExecuteNoError("DROP TRIGGER imEntInvBar ON EntInvBar");
			SQLExecuteNoError("CREATE TRIGGER imEntInvBar BEFORE UPDATE ON EntInvBar FOR EACH ROW EXECUTE PROCEDURE imEntInvBar()");

			// This replaces the imInvCode body created earlier. The new body keeps the same maj
			// rules but has no step that trims the code.
			SQLExecuteNoError("CREATE OR REPLACE FUNCTION imInvCode() RETURNS trigger AS 'BEGIN IF (new.qte_d <> new.qte_m) THEN\t    new.maj = 1;        ELSE IF (new.qte_m = 0) THEN new.maj = 0;ELSE new.maj = 2; END IF;\t\tEND IF;   RETURN new; END' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER imInvCode ON InvCode;");
			SQLExecuteNoError("CREATE TRIGGER imInvCode BEFORE UPDATE ON InvCode FOR EACH ROW EXECUTE PROCEDURE imInvCode();");

			SQLExecuteNoError("ALTER TABLE invcode DROP CONSTRAINT invcode_qte_m_check;");
			SQLExecuteNoError("ALTER TABLE invcode DROP CONSTRAINT invcode_qte_d_check;");

			// Drops any constraints named invent_no_monnaies_fkey followed by a number from 0 to
			// 49. The unsuffixed constraint added above is left in place. Each name that does not
			// exist simply fails on its own.
			for (int i = 0; i < 50; i++){
				SQLExecuteNoError($"ALTER TABLE invent DROP CONSTRAINT invent_no_monnaies_fkey{i};");
			}
			#endregion

			#region Création d'une table de liaison entre les critères de modèle et les invcode
			// The table is dropped before it is created, so each run of this step leaves
			// invcritmod empty.
			SQLExecuteNoError("drop table invcritmod");
			SQLExecuteNoError("create table invcritmod( no_invcritmod bigint not null, no_critmod bigint not null, no_invent bigint not null, primary key (no_invcritmod) );");
			SQLExecuteNoError("alter table invcritmod add unique (no_invcritmod)");

			// This key cascades on update and restricts on delete, so an entmvt row that an
			// inventory points to cannot be deleted.
			SQLExecuteNoError("alter table invent add  foreign key (no_entmvt) references entmvt (no_entmvt) on update cascade on delete restrict;");
			SQLExecuteNoError("create index ix_critmod_invcritmod_invcritmod on invcritmod (no_critmod);");
			SQLExecuteNoError("create index ix_invent_invcritmod_invcritmod on invcritmod (no_invent);");
			// Both keys cascade on delete, so deleting a critmod or an invent also removes its
			// invcritmod links.
			SQLExecuteNoError("alter table invcritmod add  foreign key (no_critmod) references critmod (no_critmod) on update cascade on delete cascade;");
			SQLExecuteNoError("alter table invcritmod add  foreign key (no_invent) references invent (no_invent) on update cascade on delete cascade;");
			#endregion

			#region Variables pour les triggers des inventaires
			// iInvCode rolls the maj values of all the invcode rows under one entinvbar up into
			// that header's maj. The header gets 0 when no row has maj 1 or 2, gets 2 when every
			// row has 2, and gets 1 otherwise. Example: with 4 rows of which 4 have maj 2, the
			// header gets 2. With 2 rows at maj 2 and 2 rows at 0, it gets 1.
			StringBuilder SB = new StringBuilder();
			SB.AppendLine("CREATE OR REPLACE FUNCTION iInvCode() ");
			SB.AppendLine("RETURNS trigger ");
			SB.AppendLine("AS '");
			SB.AppendLine("DECLARE");
			SB.AppendLine("nbFull INTEGER;");
			SB.AppendLine("nbPartiel INTEGER;");
			SB.AppendLine("nbTotal INTEGER;");
			SB.AppendLine("BEGIN");
			SB.AppendLine("IF tg_op = upper(''INSERT'') or tg_op = upper(''UPDATE'') THEN");
			SB.AppendLine("SELECT COUNT(c.no_invcode) INTO nbTotal FROM invcode AS c WHERE c.no_entinvbar = new.no_entinvbar;");
			SB.AppendLine("SELECT SUM(CASE WHEN (c.maj = 2) THEN 1 ELSE 0 END) INTO nbFull FROM invcode AS c WHERE c.no_entinvbar = new.no_entinvbar;");
			SB.AppendLine("SELECT SUM(CASE WHEN (c.maj = 1) THEN 1 ELSE 0 END) INTO nbPartiel FROM invcode AS c WHERE c.no_entinvbar = new.no_entinvbar;");
			SB.AppendLine("IF nbFull = 0 AND nbPartiel = 0 THEN");
			SB.AppendLine("UPDATE entinvbar SET maj = 0 WHERE no_entinvbar = new.no_entinvbar;");
			SB.AppendLine("ELSE");
			SB.AppendLine("IF (nbFull = nbTotal) THEN ");
			SB.AppendLine("UPDATE entinvbar SET maj = 2 WHERE no_entinvbar = new.no_entinvbar;");
			SB.AppendLine("ELSE");
			SB.AppendLine("UPDATE entinvbar SET maj = 1 WHERE no_entinvbar = new.no_entinvbar;");
			SB.AppendLine("END IF;");
			SB.AppendLine("END IF;");
			SB.AppendLine("ELSEIF tg_op = upper(''DELETE'') THEN");
			SB.AppendLine("SELECT COUNT(c.no_invcode) INTO nbTotal FROM invcode AS c WHERE c.no_entinvbar = old.no_entinvbar;");
			// After the last code under a header is deleted, SUM over no rows is null. COALESCE
			// turns it into 0, so the header falls back to maj 0 instead of skipping both
			// comparisons.
			SB.AppendLine("SELECT COALESCE(SUM(CASE WHEN (c.maj = 2) THEN 1 ELSE 0 END), 0) INTO nbFull FROM invcode AS c WHERE c.no_entinvbar = old.no_entinvbar;");
			SB.AppendLine("SELECT COALESCE(SUM(CASE WHEN (c.maj = 1) THEN 1 ELSE 0 END), 0) INTO nbPartiel FROM invcode AS c WHERE c.no_entinvbar = old.no_entinvbar;");
			SB.AppendLine("\t    IF nbFull = 0 AND nbPartiel = 0 THEN");
			SB.AppendLine("UPDATE entinvbar SET maj = 0 WHERE no_entinvbar = old.no_entinvbar;");
			SB.AppendLine("ELSE");
			SB.AppendLine("IF (nbFull = nbTotal) THEN ");
			SB.AppendLine("UPDATE entinvbar SET maj = 2 WHERE no_entinvbar = old.no_entinvbar;");
			SB.AppendLine("ELSE");
			SB.AppendLine("UPDATE entinvbar SET maj = 1 WHERE no_entinvbar = old.no_entinvbar;");
			SB.AppendLine("END IF;");
			SB.AppendLine("END IF;");
			SB.AppendLine("\t\tRETURN old;");
			SB.AppendLine("END IF;   ");
			SB.AppendLine("RETURN new; ");
			SB.AppendLine("END");
			SB.AppendLine("' LANGUAGE plpgsql;");
			SQLExecuteNoError(SB.ToString());
			SQLExecuteNoError("DROP TRIGGER iInvCode ON invcode;");
			// Because this trigger runs AFTER the write, the counts include the row just written.
			// imInvCode runs BEFORE each update, so the row's own maj is already settled by the
			// time it is counted here.
			SQLExecuteNoError("CREATE TRIGGER iInvCode AFTER INSERT OR DELETE OR UPDATE ON invcode FOR EACH ROW EXECUTE PROCEDURE iInvCode();");
			#endregion

			#region Création d'un trigger pour mettre à jour les totaux de l'inventaire à chaque saisie ou modification dans invarticle
			// Adds each invarticle row into its inventory's totals. Quantities go into tqsr and
			// tqsi, and quantities times pamp go into tpqsr and tpqsi. Example: qsr 4 with pamp
			// 2.50 adds 4 to tqsr and 10.00 to tpqsr. On update, the old row is first subtracted
			// from the old invent and the new row is then added to the new one, so moving a row to
			// another inventory corrects both totals.
			SQLExecuteNoError("CREATE OR REPLACE FUNCTION iinvarticle() RETURNS trigger AS ' BEGIN    IF tg_op = upper(''INSERT'') THEN\t       UPDATE invent SET tqsr = tqsr + new.qsr, tqsi = tqsi + new.qsi, tpqsr = tpqsr + (new.qsr * new.pamp), tpqsi = tpqsi + (new.qsi * new.pamp) WHERE no_invent = new.no_invent;    ELSEIF tg_op = upper(''UPDATE'') THEN\t       UPDATE invent SET tqsr = tqsr - old.qsr, tqsi = tqsi - old.qsi, tpqsr = tpqsr - (old.qsr * old.pamp), tpqsi = tpqsi - (old.qsi * old.pamp) WHERE no_invent = old.no_invent;        UPDATE invent SET tqsr = tqsr + new.qsr, tqsi = tqsi + new.qsi, tpqsr = tpqsr + (new.qsr * new.pamp), tpqsi = tpqsi + (new.qsi * new.pamp) WHERE no_invent = new.no_invent;      ELSEIF tg_op = upper(''DELETE'') THEN\t        UPDATE invent SET tqsr = tqsr - old.qsr, tqsi = tqsi - old.qsi, tpqsr = tpqsr - (old.qsr * old.pamp), tpqsi = tpqsi - (old.qsi * old.pamp) WHERE no_invent = old.no_invent; \t   RETURN old;    END IF;      RETURN new; END ' LANGUAGE plpgsql;");
			SQLExecuteNoError("DROP TRIGGER iinvarticle ON invarticle;");
			SQLExecuteNoError("CREATE TRIGGER iinvarticle AFTER INSERT OR DELETE OR UPDATE ON invarticle FOR EACH ROW EXECUTE PROCEDURE iinvarticle();");
			Progress.Done++;
			#endregion

			#region Création de la table Rep_sync
			// The table is dropped first and rebuilt empty. New rows get the current time for both
			// dates and 0 for state unless the insert supplies them.
			SQLExecuteNoError("drop table rep_sync");
			SQLExecuteNoError("create table rep_sync(no_rep_sync bigint not null,\tno_rep_replicateur bigint not null,\tdate_request timestamp not null default now(),\tdate_modif timestamp not null default now(),\tstate integer not null default 0, primary key (no_rep_sync));");
			SQLExecuteNoError("create index ix_rep_repsync_rep_sync on rep_sync (no_rep_replicateur);");
			// The key restricts both update and delete, so a replicator that a rep_sync row refers
			// to cannot be deleted or renumbered.
			SQLExecuteNoError("alter table rep_sync add  foreign key (no_rep_replicateur) references rep_replicateur (no_rep_replicateur) on update restrict on delete restrict;");
			Progress.Done++;
			#endregion

			#region Retire les 0 des codes
			// This UPDATE fires the imCode trigger created above, so besides the leading zeros
			// removed here, leading spaces are stripped from existing codes as well.
			SQLExecute("UPDATE code SET code = TRIM(LEADING '0' FROM code);");
			Progress.Done++;
			#endregion

			#region création des indexs manquant sur les bases pgsql
			// These are B-tree indexes on the date columns used for range searches, one per table
			// and column pair. Each one fails when its name is already taken.
			SQLExecuteNoError("create index ix_date_ent_entcde on entcde using btree (date_ent);");
			SQLExecuteNoError("create index ix_date_ent_entmvt on entmvt using btree (date_ent);");
			SQLExecuteNoError("create index ix_date_ent_enttra on enttra using btree (date_ent);");

			SQLExecuteNoError("create index ix_date_dif on modreg using btree (date_dif);");

			SQLExecuteNoError("create index ix_date_vte on entvte using btree (date_vte);");

			SQLExecuteNoError("create index ix_date_vte_objectif on objectif using btree (date_vte);");

			SQLExecuteNoError("create index ix_date_debut_entsol on entsol using btree (date_debut);");
			SQLExecuteNoError("create index ix_date_fin_entsol on entsol using btree (date_fin);");

			SQLExecuteNoError("create index ix_date_debut on tarification using btree (date_debut);");
			SQLExecuteNoError("create index ix_date_fin on tarification using btree (date_fin);");

			SQLExecuteNoError("create index ix_date_debut_tauxtaxe on tauxtaxe using btree (date_debut);");
			SQLExecuteNoError("create index ix_date_fin_tauxtaxe on tauxtaxe using btree (date_fin);");
			Progress.Done++;
			#endregion

			#region Ajout de la valeur supplémentaire maj sur les ligne de transfert pour imprimer le bon de transfert
			// Because of NOT NULL with DEFAULT 0, every transfer line already present gets maj 0
			// when the column is added.
			SQLExecuteNoError("ALTER TABLE ligtra ADD COLUMN maj INTEGER NOT NULL DEFAULT(0);");
			Progress.Done++;
			#endregion

			#region Passe les valeurs par défaut des dates dans la table parité
			// The defaults only apply to rows inserted after this point. Rows already in parites
			// keep their dates.
			SQLExecuteNoError("ALTER TABLE parites ALTER COLUMN date_debut SET DEFAULT '0001-01-01';");
			SQLExecuteNoError("ALTER TABLE parites ALTER COLUMN date_fin SET DEFAULT '0001-01-01';");
			#endregion

			#region Actualisation des flags de l'objet Reglement
			// The flag of each of the three type_reg values is overwritten with a fixed value.
			// Payment types not listed here keep their flag.
			SQLExecute("UPDATE reglement SET flag = '2623040' WHERE type_reg = 'cd';");
			SQLExecute("UPDATE reglement SET flag = '2622464' WHERE type_reg = 'ch';");
			SQLExecute("UPDATE reglement SET flag = '26216209' WHERE type_reg = 'he';");
			#endregion

			#region Actualisation des fichiers d'inventaires
			// Removes the recorded version for invent, so its steps run again.
			SQLExecuteNoError("DELETE FROM tableversion WHERE nomtable = 'invent';");
			// Rows with a null code are deleted before the index on the cast code is rebuilt.
			SQLExecuteNoError("DELETE FROM code WHERE code is null;");
			SQLExecuteNoError("drop index k_ean_type_num;");
			// The index is dropped and rebuilt as a partial index on code cast to numeric, limited
			// to rows whose type is not 2. Building it casts every such code, so a non-numeric
			// code among them makes the creation fail.
			SQLExecuteNoError("create index k_ean_type_num on code using btree (cast(code as numeric), type) where type <>2;");

			#region Passage en minuscule des code famille et rayon  (ticket #3589)
			// Lowercases the stored codes of rayon, famille and sous_famille, covering both code
			// columns on the last two tables.
			SQLExecuteNoError("UPDATE rayon SET code_rayon = lower(code_rayon)");
			SQLExecuteNoError("UPDATE famille SET code_rf = lower(code_rf), code_famille = lower(code_famille)");
			SQLExecuteNoError("UPDATE sous_famille SET code_rfs = lower(code_rfs), code_sous_famille = lower(code_sous_famille)");
            Progress.Done++;
            #endregion


            #region Sur entmail : ajout du champ filtre et suppression de date_old_mail
            // Because of NOT NULL with a default, every existing entmail row gets the default
            // filtre when the column is added.
            SQLExecuteNoError("ALTER TABLE entmail ADD COLUMN filtre TEXT NOT NULL DEFAULT '';");
            // Dropping the column discards the values it held.
            SQLExecuteNoError("ALTER TABLE entmail DROP COLUMN date_old_mail;");
            Progress.Done++;

            #endregion

            
            #region Création de la grille de niveaux 4
            // This block adds one to Done before its statements run rather than after.
            Progress.Done++;
            // Creates four grid tables with the same layout: a bigint key, a required libelle of
            // up to 50 characters and a quarantaine flag that defaults to 0.
            SQLExecuteNoError("create table grilleniveau1\n(\n\tno_grilleniveau1 bigint not null,\n\tlibelle varchar(50) not null,\n\tquarantaine integer not null default 0,\n primary key (no_grilleniveau1)\n);");
            SQLExecuteNoError("create table grilleniveau3\n(\n\tno_grilleniveau3 bigint not null,\n\tlibelle varchar(50) not null,\n\tquarantaine integer not null default 0,\n primary key (no_grilleniveau3)\n);");
            SQLExecuteNoError("create table grilleniveau2\n(\n\tno_grilleniveau2 bigint not null,\n\tlibelle varchar(50) not null,\n\tquarantaine integer not null default 0,\n primary key (no_grilleniveau2)\n);");
            SQLExecuteNoError("create table grilleniveau4\n(\n\tno_grilleniveau4 bigint not null,\n\tlibelle varchar(50) not null,\n\tquarantaine integer not null default 0,\n primary key (no_grilleniveau4)\n);");

            // Each link table ties one niveauN row to one grilleniveauN row. ordre defaults to 0
            // and quarantaine to 0.
            SQLExecuteNoError("create table liengrilleniveau1\n(\n\tno_liengrilleniveau1 bigint not null,\n\tno_niveau1 bigint not null,\n\tno_grilleniveau1 bigint not null,\n\tordre integer default 0,\n\tquarantaine integer not null default 0,\n primary key (no_liengrilleniveau1)\n);");
            SQLExecuteNoError("create table liengrilleniveau2\n(\n\tno_liengrilleniveau2 bigint not null,\n\tno_niveau2 bigint not null,\n\tno_grilleniveau2 bigint not null,\n\tordre integer default 0,\n\tquarantaine integer not null default 0,\n primary key (no_liengrilleniveau2)\n);");
            SQLExecuteNoError("create table liengrilleniveau3\n(\n\tno_liengrilleniveau3 bigint not null,\n\tno_niveau3 bigint not null,\n\tno_grilleniveau3 bigint not null,\n\tordre integer default 0,\n\tquarantaine integer not null default 0,\n primary key (no_liengrilleniveau3)\n);");
            SQLExecuteNoError("create table liengrilleniveau4\n(\n\tno_liengrilleniveau4 bigint not null,\n\tno_niveau4 bigint not null,\n\tno_grilleniveau4 bigint not null,\n\tordre integer default 0,\n\tquarantaine integer not null default 0,\n primary key (no_liengrilleniveau4)\n);");

            // Deleting or renumbering a niveauN row cascades to its link rows, for all four
            // levels.
            SQLExecuteNoError("create index ix_niveau1_liengrilleniveau1_liengrilleniveau1 on liengrilleniveau1 (no_niveau1);");
            SQLExecuteNoError("alter table liengrilleniveau1 add CONSTRAINT liengrilleniveau1_no_niveau1_fkey foreign key (no_niveau1) references niveau1 (no_niveau1) on update cascade on delete cascade;");

            SQLExecuteNoError("create index ix_niveau2_liengrilleniveau2_liengrilleniveau2 on liengrilleniveau2 (no_niveau2);");
            SQLExecuteNoError("alter table liengrilleniveau2 add CONSTRAINT liengrilleniveau2_no_niveau2_fkey foreign key (no_niveau2) references niveau2 (no_niveau2) on update cascade on delete cascade;");

            SQLExecuteNoError("create index ix_niveau3_liengrilleniveau3_liengrilleniveau3 on liengrilleniveau3 (no_niveau3);");
            SQLExecuteNoError("alter table liengrilleniveau3 add CONSTRAINT liengrilleniveau3_no_niveau3_fkey foreign key (no_niveau3) references niveau3 (no_niveau3) on update cascade on delete cascade;");

            SQLExecuteNoError("create index ix_niveau4_liengrilleniveau4_liengrilleniveau4 on liengrilleniveau4 (no_niveau4);");
            SQLExecuteNoError("alter table liengrilleniveau4 add CONSTRAINT liengrilleniveau4_no_niveau4_fkey foreign key (no_niveau4) references niveau4 (no_niveau4) on update cascade on delete cascade;");

            // The delete rules on the grid keys differ by level. Deleting grilleniveau1 or
            // grilleniveau2 removes its links. A grilleniveau3 still linked cannot be deleted.
            // grilleniveau4 restricts both update and delete.
            SQLExecuteNoError("create index ix_grilleniveau1_liengrilleniveau1_liengrilleniveau1 on liengrilleniveau1 (no_grilleniveau1);");
            SQLExecuteNoError("alter table liengrilleniveau1 add CONSTRAINT liengrilleniveau1_no_grilleniveau1_fkey foreign key (no_grilleniveau1) references grilleniveau1 (no_grilleniveau1) on update cascade on delete cascade;");

            SQLExecuteNoError("create index ix_grilleniveau3_liengrilleniveau3_liengrilleniveau3 on liengrilleniveau3 (no_grilleniveau3);");
            SQLExecuteNoError("alter table liengrilleniveau3 add CONSTRAINT liengrilleniveau3_no_grilleniveau3_fkey foreign key (no_grilleniveau3) references grilleniveau3 (no_grilleniveau3) on update cascade on delete restrict;");

            SQLExecuteNoError("create index ix_grilleniveau2_liengrilleniveau2_liengrilleniveau2 on liengrilleniveau2 (no_grilleniveau2);");
            SQLExecuteNoError("alter table liengrilleniveau2 add CONSTRAINT liengrilleniveau2_no_grilleniveau2_fkey  foreign key (no_grilleniveau2) references grilleniveau2 (no_grilleniveau2) on update cascade on delete cascade;");

            SQLExecuteNoError("create index ix_grilleniveau4_liengrilleniveau4_liengrilleniveau4 on liengrilleniveau4 (no_grilleniveau4);");
            SQLExecuteNoError("alter table liengrilleniveau4 add CONSTRAINT liengrilleniveau4_no_grilleniveau4_fkey foreign key (no_grilleniveau4) references grilleniveau4 (no_grilleniveau4) on update restrict on delete restrict;");

            // These unique indexes allow at most one link per pair of niveau and grid, so linking
            // the same pair twice fails.
            SQLExecuteNoError("create unique index k_niveau_grille1 on liengrilleniveau1 using btree (no_niveau1,no_grilleniveau1);");
            SQLExecuteNoError("create unique index k_niveau_grille2 on liengrilleniveau2 using btree (no_niveau2,no_grilleniveau2);");
            SQLExecuteNoError("create unique index k_niveau_grille3 on liengrilleniveau3 using btree (no_niveau3,no_grilleniveau3);");
            SQLExecuteNoError("create unique index k_niveau_grille4 on liengrilleniveau4 using btree (no_niveau4,no_grilleniveau4);");

            // Within each grid table no two rows may share a libelle.
            SQLExecuteNoError("ALTER TABLE grilleniveau1 ADD CONSTRAINT grilleniveau1_libelle_key UNIQUE (libelle);");
            SQLExecuteNoError("ALTER TABLE grilleniveau2 ADD CONSTRAINT grilleniveau2_libelle_key UNIQUE (libelle);");
            SQLExecuteNoError("ALTER TABLE grilleniveau3 ADD CONSTRAINT grilleniveau3_libelle_key UNIQUE (libelle);");
            SQLExecuteNoError("ALTER TABLE grilleniveau4 ADD CONSTRAINT grilleniveau4_libelle_key UNIQUE (libelle);");
            // Marks the grid block as finished. Together with the earlier increment, Done advances
            // twice for this block.
            Progress.Done++;
            #endregion
			#endregion

        }

	}

}
