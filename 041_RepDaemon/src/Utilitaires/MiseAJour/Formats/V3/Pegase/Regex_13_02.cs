/*
 * Redefines two phone-checking functions and one trigger function; the phone functions return a
 * cleaned number only when it fully matches a per-country pattern.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class Regex_13_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "regex"; }
        }

        protected override decimal Version
        {
            get { return 13.029m; }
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
			// Strips spaces and dots, rejects results of six characters or fewer, fetches a
			// pattern by the first four characters and nopaysdefaut, and returns the number only
			// if replacing the match with 'true' yields exactly 'true', so the match spans it all.
			// Example: '01 23.45 67 89' becomes '0123456789', prefix '0123'.
			SQLExecute(@"CREATE OR REPLACE FUNCTION getvalidtelforfixe(tel character, nopaysdefaut bigint)
  RETURNS character AS
$BODY$
declare
	cleanTel varchar;
	regextelmobile varchar;
begin
	IF (tel is null or tel = '') THEN
		RETURN NULL;
    END IF;
	cleanTel = replace(tel, ' ', '');
	cleanTel = replace(cleanTel, '.', '');
	IF char_length(cleanTel) > 6   THEN	
	    regextelmobile = getRegextelfixe(substr(cleanTel, 1 , 4), nopaysdefaut);		
		IF char_length(regextelmobile) > 0 THEN
			IF regexp_replace(cleanTel, regextelmobile, 'true') = 'true' THEN
				return cleanTel;
			END IF;
		END IF;
	END IF;
	RETURN NULL;
end
$BODY$
  LANGUAGE plpgsql STABLE;");

			// Same steps as getvalidtelforfixe but its pattern comes from getRegextelmobile; null,
			// empty, short or unmatched input returns NULL.
			SQLExecute(@"CREATE OR REPLACE FUNCTION getvalidtelforsms(tel character, nopaysdefaut bigint)
  RETURNS character AS
$BODY$
declare
	cleanTel varchar;
	regextelmobile varchar;
begin
	IF (tel is null or tel = '') THEN
		RETURN NULL;
    END IF;
	cleanTel = replace(tel, ' ', '');	
	cleanTel = replace(cleanTel, '.', '');
	IF char_length(cleanTel) > 6   THEN	
	    regextelmobile = getRegextelmobile(substr(cleanTel, 1 , 4), nopaysdefaut);		
		IF char_length(regextelmobile) > 0 THEN
			IF regexp_replace(cleanTel, regextelmobile, 'true') = 'true' THEN
				return cleanTel;
			END IF;
		END IF;
	END IF;
	RETURN NULL;
end
$BODY$
  LANGUAGE plpgsql STABLE;");

// On UPDATE only, resets t_datecreate to now() when maj changes to 2 for a typeent other than
// x'80', or when an x'80' row moves from maj at most 0 to at least 1 with an old t_datecreate
// before the cutoff; INSERT rows pass unchanged.
SQLExecute(@"
 CREATE OR REPLACE FUNCTION impmvtmagasinb()
  RETURNS trigger AS
$BODY$
begin
    IF tg_op = upper('UPDATE') THEN
		IF (new.maj = 2 and new.typeent != x'80'::integer  and new.maj <> old.maj) or (new.maj >= 1 and new.typeent = x'80'::integer and old.maj <= 0 and old.t_datecreate < '2020-01-01')  THEN
			new.t_datecreate = now();				
		END IF;
    END IF;
    RETURN new;
end
$BODY$
  LANGUAGE 'plpgsql' VOLATILE;");
        }
    }
}
