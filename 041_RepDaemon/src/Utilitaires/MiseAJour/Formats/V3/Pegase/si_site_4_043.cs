/*
 * Repairs si_critmod at version 4.04310. It finds critmod rows published on a site whose modele
 * has no si_modele row for that site, and republishes each one with published = 1. The pairs are
 * gathered first and then turned into InstPublishCritmod instructions, all run in one Operation
 * inside a ContexteReplicateur that is disposed at the end.
 */
using System;
using System.Collections.Generic;
using TemplateObjet;
using RepGestionBase;
using RepGestionSQL;
using RepGestionBase.Replication;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class si_site_4_043 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }

        protected override decimal Version
        {
            get { return 4.04310m; }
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

            List<KeyValuePair<long, long>> critmodsToRepair = new List<KeyValuePair<long, long>>();

            using (ContexteReplicateur Save = new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection))
            {
                // The LEFT JOIN keeps si_critmod rows that have no matching si_modele, and
                // sim.no_si_modele IS NULL selects only those; published > 0 limits the result to
                // rows already published. Example: critmod 8 published on site 3, whose modele has
                // no si_modele for site 3, is collected as (8, 3).
                Save.SQLReader(
@"SELECT 
	sic.no_critmod, sic.no_si_site
FROM si_critmod AS sic 
LEFT JOIN critmod AS c ON (c.no_critmod = sic.no_critmod)
LEFT JOIN si_modele AS sim ON (sim.no_modele = c.no_modele AND sim.no_si_site = sic.no_si_site) 
WHERE 
	sic.published > 0 AND sim.no_si_modele IS NULL",
					result =>
					{
						// Each call of this callback adds one (no_critmod, no_si_site) pair from
						// the current row.
						critmodsToRepair.Add(new KeyValuePair<long, long>(result.DataReader.GetInt64(0), result.DataReader.GetInt64(1)));
					});

				
				Instructions i = new Instructions();

				foreach(KeyValuePair<long, long> pair in critmodsToRepair)
				{
					i.Add(new InstPublishCritmod("si_critmod", new Field("no_critmod", pair.Key), new Field("no_si_site", pair.Value), new Field("published", 1)));
				}
				
				// The Operation is built and run even when no pair was found, with an empty
				// instruction list.
				Operation o = new Operation(new RepJob(i));
				o.TraitementOperation(Save);					
			}

			Progress.Done++;
		}
	}
}
