/*
 * Adds a libellecourt column of up to 50 characters to classification, then creates or replaces
 * two PL/pgSQL functions that follow the no_classificationlien chain from a given row. Both
 * functions read t_coderef and a label from each visited row, and return them as a varchar array.
 * The label is libellecourt, or libelle when libellecourt is null or empty. The functions read
 * libellecourt each time they run, so the column is created before either of them can be called.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class Classification_13_03 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "Classification";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0302m;
            }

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
            SQLCreateColumn("classification", "libellecourt", "varchar(50)", null, false, false);

            // Returns a single code and label pair. It recurses while the current row has a link
            // and its t_niveau is above the requested niveau, and the recursive result replaces
            // the pair built so far. For niveau 1 and a chain A(level 3) → B(level 2) → C(level
            // 1), A recurses to B, B recurses to C, and since 1 > 1 is false the result is [codeC,
            // libC].
            SQLExecute(@"CREATE OR REPLACE FUNCTION public.getclassificationcourt(
	    niveau integer,
	noclassification bigint)
    RETURNS character varying[]
    LANGUAGE 'plpgsql'
    COST 100
    STABLE PARALLEL UNSAFE
AS $BODY$
DECLARE
    code character varying;
	lib character varying;
	nolien bigint;
    chaines character varying[];	
	tniveau int;
BEGIN
    chaines :=  ARRAY[]::character varying[];
	select t_coderef, COALESCE(NULLIF(libellecourt, ''), libelle), no_classificationlien, t_niveau into code, lib, nolien, tniveau from classification where no_classification = noclassification;
	select array_append(chaines, code) into chaines;
	select array_append(chaines, lib) into chaines;
	IF nolien is not null and tniveau > niveau THEN

	select getclassificationcourt(niveau, nolien) into chaines;
	END IF;
	RETURN chaines;
	END;
$BODY$
;");

            // Unlike getclassificationcourt, this function concatenates with array_cat and ignores
            // levels, so the whole chain is flattened. A → B → C gives [codeA, libA, codeB, libB,
            // codeC, libC], and the recursion ends at the first row whose no_classificationlien is
            // null.
            SQLExecute(@"CREATE OR REPLACE FUNCTION public.getsclassificationcourt(
	noclassification bigint)
    RETURNS character varying[]
    LANGUAGE 'plpgsql'
    COST 100
    STABLE PARALLEL UNSAFE
AS $BODY$
DECLARE
    code character varying;
	lib character varying;
	nolien bigint;
    chaines character varying[];	
BEGIN
    chaines :=  ARRAY[]::character varying[];
	select t_coderef,  COALESCE(NULLIF(libellecourt, ''), libelle), no_classificationlien into code, lib, nolien from classification where no_classification = noclassification;
	select array_append(chaines, code) into chaines;
	select array_append(chaines, lib) into chaines;
	IF nolien is not null THEN
		select array_cat(chaines, getsclassificationcourt(nolien)) into chaines;
	END IF;
	RETURN chaines;
	END;
$BODY$
;");

        }
    }
}
