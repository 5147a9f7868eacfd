/*
 * Conversion step for the cartemagasin table (version 9.001) that does work only when the business
 * context reports IsTLR. It first makes sure a cartemagasin row exists for card type 16384, then
 * finds every non-quarantined si_site whose (no_magasin, no_typecarte) pair has no cartemagasin
 * row. It sends the inserts for those pairs to the replicator at high priority instead of running
 * them locally.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepGestionBase.Replication;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class cartemagasin_8_06 : ConversionTable
    {
        protected override string Table => "cartemagasin";

	    protected override decimal Version => 9.001m;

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

            ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);

            if (ctx.IsTLR)
            {
                // MAX over the left join is null when no cartemagasin row carries no_typecarte
                // 16384 (also when typecarte has no such row), and only then is the 16384/16384
                // pair queued.
                if (ctx.SQLReader("SELECT MAX(no_magasin) FROM typecarte LEFT JOIN cartemagasin USING(no_typecarte) WHERE no_typecarte = 16384") == null)
                {
                    ctx.SendToReplicateur(new InstSQL("INSERT INTO cartemagasin (no_typecarte, no_magasin) VALUES(16384, 16384)"), RepPriorities.high, JobTypes.RDM);
                }

                var ins = new Instructions();

                // The left join keeps every site with quarantaine = 0; column 0 (cc.no_magasin) is
                // null exactly when that site's pair is missing from cartemagasin. Example: a site
                // with magasin 7 and typecarte 3 but no matching row yields an insert of (3, 7).
                ctx.SQLReader("SELECT cc.no_magasin, ss.no_magasin, ss.no_typecarte  FROM si_site as ss LEFT JOIN cartemagasin as cc ON(cc.no_magasin = ss.no_magasin and cc.no_typecarte = ss.no_typecarte) WHERE quarantaine = 0", data =>
                {
                    if (data.DataReader.IsDBNull(0))
                    {
                        // Column 2 is the card type and column 1 the store, matching the insert's
                        // column order; ON CONFLICT DO NOTHING makes PostgreSQL skip a row that
                        // already exists instead of failing.
                        ins.Add(new InstSQL($"INSERT INTO cartemagasin (no_typecarte, no_magasin) VALUES({data.DataReader.GetInt64(2)}, {data.DataReader.GetInt64(1)}) ON CONFLICT DO NOTHING"));
                    }
                });

                // All missing pairs travel as one batch, separate from the 16384 insert sent
                // earlier.
                ctx.SendToReplicateur(ins, RepPriorities.high, JobTypes.RDM, allowRedundancy: false);
            }
        }
    }
}
