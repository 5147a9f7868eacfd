/*
 * Upgrades the order and movement detail, line and header tables (detcde, detmvt, ligcde, ligmvt,
 * entcde, entmvt, mvtmagasin) at version 7.0149. Conversion first adds and renames columns and
 * runs an embedded SQL script. It then rebuilds the row triggers that call database functions.
 * Next it reads the ids of headers whose low bits match ct.NUR and maj is not 2, and rewrites
 * every header with datevaleur and maj = 2 while user triggers are off. Finally it queues matching
 * maj = 2 updates for those ids to the replicator in one immediate batch. The order matters:
 * renames come before taxe1/taxe2 are recreated, and the id reads come before the bulk update.
 */
using System;
using System.Collections.Generic;
using TemplateObjet;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using Constantes = RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
  internal class DetEntrer_7_01 : ConversionTable
  {
    protected override string Table
    {
      get { return "detentrer"; }
    }

    protected override decimal Version
    {
      // The numerator is cast to decimal first, so 701490 / 100000 gives 7.0149 rather than the
      // integer quotient 7.
      get { return (decimal)701490 / 100000; }
    }

    protected override bool DoTransaction()
    {
      return false;
    }

    protected override void CleanUp(ProgressTraitment CleanUpTraitment)
    {
    }

    protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
    {
      Progress.Todo = 1;

      // t_maj is created on detmvt and detcde with '2' passed as the fourth argument; the ALTERs
      // further down then set the column default to 0, so rows inserted later default to 0.
      SQLCreateColumn("detmvt", "t_maj", "integer", "2", false, true);
      SQLCreateColumn("detcde", "t_maj", "integer", "2", false, true);

      // t_tva is created here as integer and widened to numeric(12,4) a few steps later, so it
      // ends up numeric either way.
      SQLCreateColumn("detmvt", "t_code_tva", "integer", null, false, true);
      SQLCreateColumn("detcde", "t_code_tva", "integer", null, false, true);
      SQLCreateColumn("detmvt", "t_tva", "integer", null, false, true);
      SQLCreateColumn("detcde", "t_tva", "integer", null, false, true);
      SQLCreateColumn("detmvt", "t_datevaleur", "date", null, false, true);
      SQLCreateColumn("detcde", "t_datevaleur", "date", null, false, true);
      SQLCreateColumn("detmvt", "pvht", "numeric(12,4)", null, false, true);
      SQLCreateColumn("detcde", "pvht", "numeric(12,4)", null, false, true);
      SQLCreateColumn("detmvt", "pvht2", "numeric(12,4)", null, false, true);
      SQLCreateColumn("detcde", "pvht2", "numeric(12,4)", null, false, true);

      SQLExecute("ALTER TABLE detcde ALTER COLUMN t_maj SET DEFAULT 0;");
      SQLExecute("ALTER TABLE detmvt ALTER COLUMN t_maj SET DEFAULT 0;");

      // Renaming taxe1 and taxe2 to t_taxe1/t_taxe2 must stay before the taxe1/taxe2 creations at
      // the end of Conversion, which reuse these names; in PostgreSQL a RENAME fails once the
      // source column is gone, and these go through SQLExecuteNoError.
      SQLExecuteNoError("ALTER TABLE detmvt RENAME taxe1 TO t_taxe1;");
      SQLExecuteNoError("ALTER TABLE detcde RENAME taxe1 TO t_taxe1;");

      SQLExecuteNoError("ALTER TABLE detmvt RENAME taxe2 TO t_taxe2;");
      SQLExecuteNoError("ALTER TABLE detcde RENAME taxe2 TO t_taxe2;");

      // Widens t_tva, created as integer just above, to numeric(12,4).
      SQLExecuteNoError("ALTER TABLE detcde  ALTER COLUMN t_tva TYPE numeric(12, 4);");
      SQLExecuteNoError("ALTER TABLE detmvt  ALTER COLUMN t_tva TYPE numeric(12, 4);");

      // On detmvt the existing flag_type column is renamed, while detcde gets t_flag_type as a new
      // column instead.
      SQLExecuteNoError("ALTER TABLE detmvt RENAME flag_type TO t_flag_type;");
      SQLCreateColumn("detcde", "t_flag_type", "integer", null, false, true);

      SQLCreateColumn("ligmvt", "t_maj", "integer", "2", false, true);
      SQLCreateColumn("ligcde", "t_maj", "integer", "2", false, true);
      // The line tables also get t_n_detail and t_n_maj, with '0' passed where t_maj gets '2'.
      SQLCreateColumn("ligmvt", "t_n_detail", "integer", "0", false, true);
      SQLCreateColumn("ligcde", "t_n_detail", "integer", "0", false, true);
      SQLCreateColumn("ligmvt", "t_n_maj", "integer", "0", false, true);
      SQLCreateColumn("ligcde", "t_n_maj", "integer", "0", false, true);

      SQLExecute("ALTER TABLE ligcde ALTER COLUMN t_maj SET DEFAULT 0;");
      SQLExecute("ALTER TABLE ligmvt ALTER COLUMN t_maj SET DEFAULT 0;");

      // datevaleur is added here, filled from date_ent in the try block below, and only then made
      // NOT NULL.
      SQLCreateColumn("entmvt", "datevaleur", "date", null, false, true);
      SQLCreateColumn("entcde", "datevaleur", "date", null, false, true);
      // t_datecreate is created with now() as its fourth argument, and existing rows are later
      // overwritten from t_lastmodif.
      SQLCreateColumn("entmvt", "t_datecreate", "timestamp without time zone", "now()", false, true);
      SQLCreateColumn("entcde", "t_datecreate", "timestamp without time zone", "now()", false, true);
      SQLCreateColumn("mvtmagasin", "t_datecreate", "timestamp without time zone", "now()", false, true);

      // Old triggers are dropped before the script runs; IF EXISTS keeps each DROP from failing on
      // databases that never had them.
      SQLExecute("DROP TRIGGER IF EXISTS suppdetmvt ON detmvt;");
      SQLExecute("DROP TRIGGER IF EXISTS idetmvt ON detmvt;");
      SQLExecute("DROP TRIGGER IF EXISTS idetcde ON public.detcde;");
      SQLExecute("DROP TRIGGER IF EXISTS impentcde ON entcde");

      SQLCreateColumn("ligmvt", "reliquat", "boolean", null, false, true);
      SQLCreateColumn("detmvt", "qt_reliquat", "integer", null, false, true);
      SQLCreateColumn("detmvt", "no_detcde", "bigint", null, false, true);
      // Links each detail movement to an optional order detail: changes to detcde.no_detcde
      // cascade, and deleting that order detail sets detmvt.no_detcde to null.
      SQLExecuteNoError(@"ALTER TABLE detmvt
                ADD CONSTRAINT detmvt_no_detcde_fkey FOREIGN KEY(no_detcde)
                REFERENCES detcde(no_detcde) MATCH SIMPLE
                ON UPDATE CASCADE
                ON DELETE SET NULL");
      SQLCreateColumn("ligcde", "annulation", "boolean", "false", true, true);
      SQLCreateColumn("ligmvt", "annulation", "boolean", "false", true, true);

      // The script runs before the CREATE TRIGGER statements below, which name functions such as
      // idetmvt() and iadetcde(); PostgreSQL rejects CREATE TRIGGER when the named function does
      // not exist.
      ExecuteSQLScript(ConversionTraitment, "V7.V7_01.DetEntrer_7_01.sql");

      // Each trigger is dropped by name before it is created, because CREATE TRIGGER fails when a
      // trigger of that name already exists on the table.
      SQLExecute("DROP TRIGGER IF EXISTS idetmvt ON detmvt");
      SQLExecute(@"CREATE TRIGGER idetmvt
                BEFORE INSERT OR UPDATE OR DELETE
                ON detmvt
                FOR EACH ROW
                EXECUTE PROCEDURE idetmvt();");
      SQLExecute("DROP TRIGGER IF EXISTS idetcde ON detcde");
      SQLExecute(@"CREATE TRIGGER idetcde
                BEFORE INSERT OR DELETE OR UPDATE 
                ON detcde
                FOR EACH ROW
                EXECUTE PROCEDURE idetcde();");
      SQLExecute("DROP TRIGGER IF EXISTS iadetcde ON detcde");
      SQLExecute("DROP TRIGGER IF EXISTS izdetcde ON detcde");
      // The AFTER trigger is named izdetcde although it runs iadetcde(); PostgreSQL fires triggers
      // of the same kind in name order, and the older iadetcde trigger is dropped just above so
      // only one copy remains.
      SQLExecute(@"CREATE TRIGGER izdetcde
                AFTER INSERT OR UPDATE 
                ON detcde
                FOR EACH ROW
                EXECUTE PROCEDURE iadetcde();");
      SQLExecute("DROP TRIGGER IF EXISTS iadetmvt ON detmvt");
      SQLExecute("DROP TRIGGER IF EXISTS izdetmvt ON detmvt");
      SQLExecute(@"CREATE TRIGGER izdetmvt
                AFTER INSERT OR UPDATE 
                ON detmvt
                FOR EACH ROW
                EXECUTE PROCEDURE iadetmvt();");
      // ialigcde is dropped from both detcde and ligcde, so it is removed whichever table carries
      // it.
      SQLExecute("DROP TRIGGER IF EXISTS ialigcde ON detcde");
      SQLExecute("DROP TRIGGER IF EXISTS ialigcde ON ligcde");
      SQLExecute("DROP TRIGGER IF EXISTS izligcde ON ligcde");
      SQLExecute(@"CREATE TRIGGER izligcde
                AFTER UPDATE 
                ON ligcde
                FOR EACH ROW
                EXECUTE PROCEDURE ialigcde();");
      SQLExecute("DROP TRIGGER IF EXISTS ialigmvt ON detmvt");
      SQLExecute("DROP TRIGGER IF EXISTS ialigmvt ON ligmvt");
      SQLExecute("DROP TRIGGER IF EXISTS izligmvt ON ligmvt");
      SQLExecute(@"CREATE TRIGGER izligmvt
                AFTER  UPDATE 
                ON ligmvt
                FOR EACH ROW
                EXECUTE PROCEDURE ialigmvt();");
      SQLExecute("DROP TRIGGER IF EXISTS impmvtmagasin ON mvtmagasin");
      SQLExecute("DROP TRIGGER IF EXISTS impmvtmagasinb ON mvtmagasin");
      // mvtmagasin's previous triggers are replaced by impmvtmagasinb, which fires BEFORE UPDATE
      // only.
      SQLExecute(
        "CREATE TRIGGER impmvtmagasinb BEFORE UPDATE ON mvtmagasin FOR EACH ROW EXECUTE PROCEDURE impmvtmagasinb();");

      List<long> lstEntcde = null;
      List<long> lstEntmvt = null;
      var ct = GetContexteMetier(ConversionTraitment);
      // User triggers are disabled on the three header tables so the bulk UPDATEs below do not
      // fire them row by row; DISABLE TRIGGER USER leaves internal constraint triggers such as
      // foreign keys active.
      SQLExecute("ALTER TABLE entmvt DISABLE TRIGGER USER");
      SQLExecute("ALTER TABLE entcde DISABLE TRIGGER USER");
      SQLExecute("ALTER TABLE mvtmagasin DISABLE TRIGGER USER");
      try
      {
        // Ids are read before the UPDATEs below set maj = 2 everywhere, after which maj != 2 would
        // match nothing. The mask keeps ids whose low 14 bits equal ct.NUR: with NUR = 3, id 49155
        // (3 × 16384 + 3) matches and 49156 does not.
        lstEntcde = ct.SqlList<long>(string.Format("SELECT no_entcde FROM entcde WHERE maj != 2 and no_entcde & 16383 = {0};", ct.NUR));
        lstEntmvt = ct.SqlList<long>(string.Format("SELECT no_entmvt FROM entmvt WHERE maj != 2 and no_entmvt & 16383 = {0};", ct.NUR));
        // Every header row, not only the listed ones, gets datevaleur copied from date_ent and maj
        // set to 2.
        SQLExecute("UPDATE entmvt set datevaleur = date_ent, maj = 2;");
        SQLExecute("UPDATE entcde set datevaleur = date_ent, maj = 2;");
        // Existing rows take t_datecreate from t_lastmodif, replacing the value given when the
        // column was created.
        SQLExecuteNoError("UPDATE entmvt set t_datecreate = t_lastmodif;");
        SQLExecuteNoError("UPDATE entcde set t_datecreate = t_lastmodif;");
        SQLExecuteNoError("UPDATE mvtmagasin set t_datecreate = t_lastmodif;");
      }
      finally
      {
        // The finally block re-enables user triggers even when an UPDATE throws, so an exception
        // does not leave the tables with triggers off.
        SQLExecute("ALTER TABLE entmvt ENABLE TRIGGER USER");
        SQLExecute("ALTER TABLE entcde ENABLE TRIGGER USER");
        SQLExecute("ALTER TABLE mvtmagasin ENABLE TRIGGER USER");
      }

      // Runs after datevaleur has been filled; any row whose date_ent was null would make this
      // ALTER fail.
      SQLExecuteNoError("ALTER TABLE entmvt ALTER COLUMN datevaleur SET NOT NULL;");
      SQLExecuteNoError("ALTER TABLE entcde ALTER COLUMN datevaleur SET NOT NULL;");
      SQLExecuteNoError("DROP TABLE ticket");

      // One Instructions batch collects an InsUpdateMagic per saved id, each setting maj = 2 on
      // that entcde or entmvt row; empty lists add nothing.
      var itl = new Instructions();
      if ((lstEntcde != null) && (lstEntcde.Count > 0))
      {
        foreach (var no_entcde in lstEntcde)
        {
          itl.Add(new InsUpdateMagic("entcde", new[] { new Field("maj", 2) }, no_entcde));
        }
      }
      if ((lstEntmvt != null) && (lstEntmvt.Count > 0))
      {
        foreach (var no_entmvt in lstEntmvt)
        {
          itl.Add(new InsUpdateMagic("entmvt", new[] { new Field("maj", 2) }, no_entmvt));
        }
      }

      // Recreates taxe1 and taxe2 as numeric(8,5) under the names freed by the renames above.
      SQLCreateColumn("detmvt", "taxe1", "numeric(8,5)", null, false, true);
      SQLCreateColumn("detcde", "taxe1", "numeric(8,5)", null, false, true);
      SQLCreateColumn("detmvt", "taxe2", "numeric(8,5)", null, false, true);
      SQLCreateColumn("detcde", "taxe2", "numeric(8,5)", null, false, true);

      // The whole batch goes to the replicator at once with IMMEDIATE priority, even when both
      // lists are empty.
      ct.SendToReplicateur(100, itl, Constantes.RepPriorities.IMMEDIATE);
    }
  }
}
