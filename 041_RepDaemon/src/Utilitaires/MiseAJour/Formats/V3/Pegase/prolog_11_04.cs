/*
 * Creates calcodage and getparam in PostgreSQL; the cleanup step drops the calprolog(character
 * varying) function.
 */
using RepGestionBase;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
	class prolog_11_04 : ConversionTable
	{
		protected override string Table
		{
			get { return "prolog"; }
		}

		protected override decimal Version
		{
			get { return 11.0401m; }
		}

		protected override bool DoTransaction()
		{
			return false;
		}
		public override bool DoDelayed()
		{
			return false;
		}
		protected override void CleanUp(ProgressTraitment CleanUpTraitment)
		{
			SQLExecuteCleanUp(CleanUpTraitment, "DROP FUNCTION IF EXISTS calprolog(character varying);");
		}

		protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
		{
			Progress.Todo = 1;
			// After trimming, input must be 6 to 12 characters and pass IsNumeric or '' is
			// returned; the last five characters become '9999' and a CalCulKey key is appended.
			// Example: '123456789012' gives '1234567' || '9999' = '12345679999', then its key.
			SQLExecute(@"
CREATE OR REPLACE FUNCTION calcodage(
	eancodage character varying)
    RETURNS character varying
AS $BODY$
DECLARE
	buffcall character varying;
BEGIN	
	buffcall := BTRIM(eancodage);	
	IF length(buffcall) < 6 OR length(buffcall)> 12 OR IsNumeric(buffcall) = false THEN
		return '';
	END IF;
    buffcall := substring(buffcall, 1, length(buffcall) - 5) || '9999';
    return buffcall || CalCulKey(buffcall);
END
$BODY$  LANGUAGE plpgsql STABLE;");

			// Returns NULL when no params_base row has the key; with several matches SELECT INTO
			// keeps the first.
			SQLExecute(@"
CREATE OR REPLACE FUNCTION getparam(
	paramskey character varying)
    RETURNS character varying
AS $BODY$
DECLARE
	buffcall character varying;
BEGIN	
	SELECT params_value into buffcall FROM params_base where params_key = paramskey;
    return buffcall;
END
$BODY$  LANGUAGE plpgsql STABLE;");
		}
	}
}
