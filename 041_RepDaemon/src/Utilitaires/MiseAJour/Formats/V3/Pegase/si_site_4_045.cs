/*
 * On a TLR daemon, fills members' empty tel1 and tel2 from the first phone of their family-client
 * address, sorting each number as mobile or not. Updates are not written directly: UpdateTel
 * queues member ids with cleaned numbers while reading, then sends them to the replicator as
 * membre updates in high-priority batches. The tel1 pass takes mobiles and the tel2 pass takes the
 * rest, so one address number fills at most one field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepCommon;
using Constantes = RepCommon.Constantes;
using RepGestionBase;
using Npgsql;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    using Replication = RepGestionBase.Replication;
    class si_site_4_045 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "si_site";
            }
        }

        // Conversion
        protected override decimal Version
        {

            get
            {
                return 4.04520M;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        private void UpdateTel(ContexteReplicateur ctx, string sqlField, bool portable)
        {
            Queue<KeyValuePair<long,string>> updateJob = new Queue<KeyValuePair<long,string>>();
            // Only family heads with a mail and a password are selected, and only when their
            // target field is NULL or empty and the address tel1 is set; sqlField is both the
            // filtered and the updated column.
            ctx.SQLReader(String.Format(@"SELECT m.no_membre, a.tel1
                    FROM membre AS m 
                    LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient)
                    LEFT JOIN adresses AS a ON (a.no_adresses = fc.no_adresses) 
                    WHERE 
                        m.chef = TRUE AND m.mail <> '' AND motdepasse <> ''
                        AND (m.{0} IS NULL OR m.{0} = '')
                        AND a.tel1 IS NOT NULL 
                        AND a.tel1 <> ''", sqlField),
            (result) =>
            {
                bool clean = false;

                string tel = result.DataReader.GetString(1);

                if (tel != null)
                {
                    // Strips spaces, '+' and '.'; for example, '06.12.34.56.78' becomes
                    // '0612345678'.
                    tel = tel.Trim().Replace(" ", "").Replace("+", "").Replace(".", "");
                    // A mobile is 12 characters starting 0336 or 0337, or 10 characters starting
                    // 06 or 07. '0123456789' is 10 characters but starts with 01, so it is not a
                    // mobile.
                    if (tel.Length == 12)
                    {
                        if (tel.StartsWith("0336") || tel.StartsWith("0337")) clean = true;
                    }
                    else if (tel.Length == 10)
                    {
                        if (tel.StartsWith("06") || tel.StartsWith("07")) clean = true;
                    }

                    // Keeps the number when its class matches the pass: mobiles for tel1,
                    // everything else for tel2.
                    if (clean == portable)
                    {
                        // Only collected here; sending happens once the read has finished.
                        updateJob.Enqueue(new KeyValuePair<long, string>(result.DataReader.GetInt64(0), tel));
                    }
                }
            });

            Replication.Instructions ins = new Replication.Instructions();

            while (updateJob.Count > 0)
            {
                var a = updateJob.Dequeue();
                ins.Add(new Replication.InstructionUpdate("membre", new Replication.Field[] { new Replication.Field(sqlField, a.Value) }, a.Key.ToString()));

                // A batch is sent once it passes 50, so each full batch holds 51; 120 updates go
                // out as 51, 51 and 18.
                if (ins.Count > 50)
                {
                    ctx.SendToReplicateur(ins, Constantes.RepPriorities.HAUTE, Constantes.JobTypes.REQ_REPLIC);
                    ins = new Replication.Instructions();
                }
            }

            // Sends the remainder that never reached the threshold.
            if (ins.Count > 0)
            {
                ctx.SendToReplicateur(ins, Constantes.RepPriorities.HAUTE, Constantes.JobTypes.REQ_REPLIC);
                ins = new Replication.Instructions();
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Other daemons skip the work but still mark the step done.
            if (_RepDaemon.IsTLR)
            {
                using (ContexteReplicateur ctx = new ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection))
                {
                    // tel1 goes first. Each pass filters on its own field, so swapping the order
                    // would not change which members each pass picks.
                    UpdateTel(ctx, "tel1", true);
                    UpdateTel(ctx, "tel2", false);
                }
            }

            Progress.Done++;
        }
    }
}
