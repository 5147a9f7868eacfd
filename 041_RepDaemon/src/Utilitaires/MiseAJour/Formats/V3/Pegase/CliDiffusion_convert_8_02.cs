/*
 * Delayed migration step keyed "diff.clidiffusion" that creates clidiffusionlien rows for members
 * who have none, but only when the context's IsTLR is set. The rows are built in batches of at
 * most 100 and sent to the replicateur. Conversion lets _Convert loop until a read comes back
 * empty, then reads the clidiffusion entry in tableversion. It throws PlusTard while that table
 * was modified within the last 60 days.
 */
using System;
using TemplateObjet;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepGestionBase;
using RepCommon;
using System.Threading;
using Constantes = RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    internal class CliDiffusion_convert_8_02 : ConversionTable
    {
        protected override string Table =>
            "diff.clidiffusion";

        protected override decimal Version =>
            8.0200m;

        protected override bool DoTransaction()
        {
            return false;
        }

        public override bool DoDelayed()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            var ctxReplicateur = GetContexteMetier(ConversionTraitment);
            if (ctxReplicateur.IsTLR)
            {
                // The WHERE clause keeps only members with flag bit 0 clear or okmail set, so
                // every returned row yields at least one insert and an empty batch means no such
                // member is left.
                _Convert(ctxReplicateur, "SELECT distinct no_membre, flag & 1 = 0, okmail, membre.t_lastmodif FROM membre LEFT JOIN clidiffusionlien USING(no_membre)\r\nWHERE no_clidiffusionlien is null and  (flag & 1 = 0 or okmail) LIMIT 100", "critcode", "no_critmod = {0} and no_libtaille = {1}", "article");

                // MaxValue stays when tableversion has no clidiffusion row; Now minus MaxValue is
                // then negative, which is at most 60, so PlusTard is thrown in that case too.
                // Example: a modification 10 days ago throws, one 61 days ago lets the step
                // finish.
                var modif = DateTime.MaxValue;
                GetContexteMetier(ConversionTraitment).SQLReader("SELECT t_lastmodif FROM tableversion where nomtable = 'clidiffusion'", data => { modif = data.DataReader.GetDateTime(0); });
                if ((DateTime.Now - modif).TotalDays <= 60)
                    throw new PlusTard();
            }
        }

        private void _Convert(ContexteMetier contextemetier, string Query, string table1, string condition, string table2 = null)
        {
            Instructions ins;
            do
            {
                ins = new Instructions();
                contextemetier.SQLReader(Query, (SQLReaderResult data) =>
                {
                    var no_membre = data.DataReader.GetInt64(0);
                    var courier = data.DataReader.GetBoolean(1);
                    var email = data.DataReader.GetBoolean(2);
                    var dateentrer = data.DataReader.GetDateTime(3).Date;

                    // A clear flag bit 0 gives three links (ids 1 << 14, 2 << 14, 3 << 14) and
                    // okmail adds the 4 << 14 link. dateentrer is the member's t_lastmodif with
                    // the time cut off.
                    if (courier)
                    {
                        ins.Add(new InsInsertMagic("clidiffusionlien", new Field[] { new Field("no_membre", no_membre), new Field("dateentrer", dateentrer), new Field("no_clidiffusion", 1L << 14) }));
                        ins.Add(new InsInsertMagic("clidiffusionlien", new Field[] { new Field("no_membre", no_membre), new Field("dateentrer", dateentrer), new Field("no_clidiffusion", 2L << 14) }));
                        ins.Add(new InsInsertMagic("clidiffusionlien", new Field[] { new Field("no_membre", no_membre), new Field("dateentrer", dateentrer), new Field("no_clidiffusion", 3L << 14) }));
                    }
                    if (email)
                    {
                        ins.Add(new InsInsertMagic("clidiffusionlien", new Field[] { new Field("no_membre", no_membre), new Field("dateentrer", dateentrer), new Field("no_clidiffusion", 4L << 14) }));
                    }
                }); if (ins.Count > 0)
                    contextemetier.SendToReplicateur(ins, Constantes.RepPriorities.PRIO_BASICSILENT, Constantes.JobTypes.JOB_UPDATEDB, null, false);
                // After each batch the loop pauses 100 ms and reads again. It ends only when a
                // read yields no instructions, so it relies on the sent rows appearing in
                // clidiffusionlien and dropping out of the query's null filter.
                Thread.Sleep(100);
            } while (ins.Count > 0);
        }
    }
}
