/*
 * Removes obsolete database objects and reinstalls three PL/pgSQL trigger functions as the version
 * 6.0205 conversion. Five tables are dropped with CASCADE, and a foreign key is added from
 * mvtmagasin.no_magasinlien to magasin. The lastmodif columns of entmvt, entcde and entvte are
 * removed, along with the imentmvt and imentcde triggers and functions, and entar is dropped. The
 * statements run one after another through SQLExecuteNoError. impentmvt, iligmvt and pdatemodreg
 * are then redefined with CREATE OR REPLACE, which keeps any triggers already bound to them.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00 {
	class Tache_menagere_6_02 : ConversionTable {
		protected override string Table {
			get { return "tache_menagere"; }
		}

		protected override decimal Version {
			get { return 6.0205M; }
		}

		public override bool DoDelayed() {
			return false;
		}

		protected override bool DoTransaction() {
			return false;
		}

		protected override void CleanUp(ProgressTraitment CleanUpTraitment) {
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress) {
			Progress.Todo = 1;
			
			// CASCADE also drops views and foreign key constraints in other tables that depend on
			// the dropped table.
			SQLExecuteNoError("DROP TABLE climailing CASCADE");
			SQLExecuteNoError("DROP TABLE entmail CASCADE");
			SQLExecuteNoError("DROP TABLE codelocation CASCADE");
			SQLExecuteNoError("DROP TABLE critmodchauto CASCADE");
			SQLExecuteNoError("DROP TABLE critmodtypecarte CASCADE");
			
			// ON UPDATE CASCADE carries a changed no_magasin into mvtmagasin, while ON DELETE
			// RESTRICT blocks deleting a magasin that a store movement still references.
			SQLExecuteNoError("ALTER TABLE mvtmagasin\r\nADD CONSTRAINT mvtmagasin_no_magasinlien_fkey FOREIGN KEY (no_magasinlien)\r\nREFERENCES magasin(no_magasin) MATCH SIMPLE\r\nON UPDATE CASCADE ON DELETE RESTRICT;");

			SQLExecuteNoError("ALTER TABLE entmvt DROP COLUMN lastmodif;");
			// The trigger is dropped before its function because PostgreSQL refuses to drop a
			// function that a trigger still uses.
			SQLExecuteNoError("DROP TRIGGER imentmvt ON entmvt;");
			SQLExecuteNoError("DROP FUNCTION imentmvt();");
			SQLExecuteNoError("ALTER TABLE entcde DROP COLUMN lastmodif;");
			SQLExecuteNoError("DROP TRIGGER imentcde ON entcde;");
			SQLExecuteNoError("DROP FUNCTION imentcde();");
			SQLExecuteNoError("ALTER TABLE entvte DROP COLUMN lastmodif;");

			SQLExecuteNoError("DROP TABLE entar;");

			// Runs on an entmvt UPDATE. If date_ent changed and flag_type is below 127 and not 63,
			// each critmod used by the movement's lines has its first and last delivery dates
			// recomputed as MIN and MAX of date_ent over movements of those types. If flag_type
			// changed, the new value is copied to the detmvt rows of its lines.
			SQLExecuteNoError("CREATE OR REPLACE FUNCTION impentmvt()\r\n  RETURNS trigger AS\r\n$BODY$\r\nBEGIN\r\n    IF tg_op = upper('UPDATE') THEN\r\n\r\n        IF(new.date_ent <> old.date_ent) THEN\r\n\r\n            IF(new.flag_type < 127 AND new.flag_type <> 63) THEN\r\n                  UPDATE critmod SET derniere_date_liv = \r\n                        (SELECT MAX(e.date_ent) FROM ligmvt AS l LEFT JOIN entmvt AS e ON(l.no_entmvt = e.no_entmvt) WHERE l.no_critmod = critmod.no_critmod and e.flag_type < 127 AND e.flag_type <> 63),\r\n                                    premiere_date_liv = \r\n                        (SELECT MIN(e.date_ent) FROM ligmvt AS l LEFT JOIN entmvt AS e ON(l.no_entmvt = e.no_entmvt) WHERE l.no_critmod = critmod.no_critmod and e.flag_type < 127 AND e.flag_type <> 63) \r\n                        WHERE critmod.no_critmod IN(SELECT no_critmod FROM ligmvt WHERE no_entmvt = new.no_entmvt );\r\n            END IF;\r\n            END IF;\r\n            IF(new.flag_type <> old.flag_type) THEN\r\n               UPDATE detmvt SET  flag_type = new.flag_type WHERE no_ligmvt IN(SELECT no_ligmvt FROM ligmvt WHERE no_entmvt = new.no_entmvt);\r\n            END IF;\r\n            END IF;\r\n            RETURN new;\r\n            END\r\n$BODY$\r\n  LANGUAGE plpgsql");

			// Keeps entmvt totals equal to the sum of its lines. An insert adds qt_liv, pa, pv and
			// pvht; an update adds new minus old, so qt_liv going from 3 to 5 adds 2; a delete
			// subtracts the old values. After an insert or update, the critmod delivery dates are
			// updated through dateplus and date1 when the header flag_type is below 63 (which also
			// sets no_collection) or between 64 and 126; a flag_type of 63 changes nothing.
			SQLExecuteNoError("CREATE OR REPLACE FUNCTION iligmvt()\r\n  RETURNS trigger AS\r\n$BODY$declare\r\n    donnee smallint;\r\n            date_liv date;\r\n            collection bigint;\r\n            begin\r\n\r\n       if tg_op = upper('insert') then\r\n           update entmvt set qt_liv = qt_liv + new.qt_liv, pa = pa + new.pa, pv = pv + new.pv, pvht = pvht + new.pvht where no_entmvt = new.no_entmvt;\r\n            select e.flag_type, e.date_ent, e.no_collection into donnee, date_liv, collection from entmvt as e where e.no_entmvt = new.no_entmvt;\r\n           \r\n            if donnee < 63 then\r\n                update critmod set no_collection = collection, derniere_date_liv = dateplus(derniere_date_liv, date_liv), premiere_date_liv = date1(premiere_date_liv, date_liv) where no_critmod = new.no_critmod;\r\n            elseif donnee = 63 then\r\n               elseif donnee < 127 then\r\n                   update critmod set derniere_date_liv = dateplus(derniere_date_liv, date_liv), premiere_date_liv = date1(premiere_date_liv, date_liv) where no_critmod = new.no_critmod;\r\n            end if;\r\n            elseif tg_op = upper('update') then\r\n                update entmvt set qt_liv = qt_liv + new.qt_liv - old.qt_liv, pa = pa + new.pa - old.pa, pv = pv + new.pv - old.pv, pvht = pvht - old.pvht + new.pvht where no_entmvt = new.no_entmvt;\r\n            select e.flag_type, e.date_ent, e.no_collection into donnee, date_liv, collection from entmvt as e where e.no_entmvt = new.no_entmvt;\r\n            if donnee < 63 then\r\n                update critmod set no_collection = collection, derniere_date_liv = dateplus(derniere_date_liv, date_liv), premiere_date_liv = date1(premiere_date_liv, date_liv) where no_critmod = new.no_critmod;\r\n            elseif donnee = 63 then\r\n               elseif donnee < 127 then\r\n                   update critmod set derniere_date_liv = dateplus(derniere_date_liv, date_liv), premiere_date_liv = date1(premiere_date_liv, date_liv) where no_critmod = new.no_critmod;\r\n            end if;\r\n            elseif tg_op = upper('delete') then\r\n             update entmvt set qt_liv = qt_liv - old.qt_liv, pa = pa - old.pa, pv = pv - old.pv, pvht = pvht - old.pvht where no_entmvt = old.no_entmvt;\r\n            return old;\r\n            end if;\r\n            return new;\r\n            end\r\n$BODY$\r\n  LANGUAGE plpgsql");

			// Stamps now() into t_lastmodif on the entvte row that owns the ligvte that fired the
			// trigger.
			SQLExecuteNoError("CREATE OR REPLACE FUNCTION pdatemodreg()\r\n  RETURNS trigger AS\r\n$BODY$\r\nBEGIN\r\n    UPDATE entvte SET t_lastmodif = now() WHERE no_entvte = (SELECT no_entvte FROM ligvte WHERE no_ligvte = new.no_ligvte);\r\n            RETURN new;\r\n            END\r\n$BODY$\r\n  LANGUAGE plpgsql");
		}
	}
}
