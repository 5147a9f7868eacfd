/*
 * Version 8.10100 of "detentrer" sets t_maj to 2 on detcde and detmvt rows whose header has maj =
 * 2, then recomputes each article's cde from the aligned detcde rows. User triggers on the six
 * header, line and detail tables are off only during the two bulk updates, and DoTransaction asks
 * for the run to be wrapped in a transaction.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class DetEntrer_8_01 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "detentrer";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 8.10100M;
            }
        }

        protected override bool DoTransaction()
        {
            //Transaction requise pour qu'elle soit d'_coup effectué en cas d'erreur
            return true;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // USER triggers on entmvt, entcde, ligmvt, ligcde, detmvt and detcde are disabled so
            // the bulk t_maj updates below do not fire them; internal constraint triggers stay
            // active.
            SQLExecute("ALTER TABLE entmvt DISABLE TRIGGER USER");
            SQLExecute("ALTER TABLE entcde DISABLE TRIGGER USER");
            SQLExecute("ALTER TABLE ligmvt DISABLE TRIGGER USER");
            SQLExecute("ALTER TABLE ligcde DISABLE TRIGGER USER");
            SQLExecute("ALTER TABLE detmvt DISABLE TRIGGER USER");
            SQLExecute("ALTER TABLE detcde DISABLE TRIGGER USER");
            // A detcde row is set to t_maj = 2 when its ligcde line belongs to an entcde header
            // with maj = 2; the l.no_ligcde = d.no_ligcde test in WHERE drops unmatched LEFT JOIN
            // rows, so only details with a matching line change.
            SQLExecute(
@"UPDATE detcde as d SET t_maj = 2 FROM entcde as e LEFT JOIN ligcde as l USING(no_entcde)
WHERE e.maj = 2 and d.t_maj <> 2 and l.no_ligcde = d.no_ligcde");
            SQLExecute(
@"UPDATE detmvt as d SET t_maj = 2 FROM entmvt as e LEFT JOIN ligmvt as l USING(no_entmvt)
WHERE e.maj = 2 and d.t_maj <> 2 and l.no_ligmvt = d.no_ligmvt");
            // Triggers come back on before the article update, which reads detcde and runs with
            // them active.
            SQLExecute("ALTER TABLE entmvt ENABLE TRIGGER USER");
            SQLExecute("ALTER TABLE entcde ENABLE TRIGGER USER");
            SQLExecute("ALTER TABLE ligmvt ENABLE TRIGGER USER");
            SQLExecute("ALTER TABLE ligcde ENABLE TRIGGER USER");
            SQLExecute("ALTER TABLE detmvt ENABLE TRIGGER USER");
            SQLExecute("ALTER TABLE detcde ENABLE TRIGGER USER");

            // cde becomes the sum of qt_cde - qt_liv - qt_ann over t_maj = 2 details, e.g. 10 - 3
            // - 1 = 6; an article with no such details gets a NULL sum, the <> test is not true
            // and the row keeps its value.
            SQLExecute(@"UPDATE article as a SET cde = (SELECT SUM(d.qt_cde - d.qt_liv - d.qt_ann) FROM detcde as d 
where t_maj = 2 and a.no_article = d.no_article) 
 WHERE cde <>  (SELECT SUM(d.qt_cde - d.qt_liv - d.qt_ann) FROM detcde as d where t_maj = 2 and a.no_article = d.no_article)");
        }
    }
}
