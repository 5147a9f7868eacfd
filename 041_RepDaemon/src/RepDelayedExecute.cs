/*
 * Background service that replays deferred operations. Each run lists the keys of operations whose
 * flag has the DifferedOperations bit, reloads each from the database, clears that bit and
 * processes it through Operation.TraitementOperation. One context is opened per run and shared by
 * every operation. Operations are handled one at a time in ascending oa order, and a failure on
 * one is saved and logged before moving to the next.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using RepGestionBase;
using RepGestionBase.Replication;
using RepCommon;
using TemplateObjet;

namespace RepDaemon
{
    /// <summary>
    /// Thread du service traitant un opération
    /// </summary>
    public class RepDelayedExecute : Threads.BackgroundService
    {
        /// <summary>
        /// Registered with the parent service under the identifier "doe".
        /// </summary>
        public RepDelayedExecute(RepDaemon service) : base(service, "doe")
        {

        }

        public override string ToString()
        {
            return "Service d'exécution des opérations différées";
        }

        protected async override Task RunAsync(ProgressTraitment tt)
        {
            // Exécutions des opérations différées

            using (tt.Doing("Recherche opérations différées"))
            {
                using (ContexteReplicateur ctx = await Service.CreateContextAsync(tt, null).ConfigureAwait(false))
                {
                    // The flag value is written into the SQL text as a number and tested with a
                    // bitwise AND, so rows carrying other flag bits also match as long as this one
                    // is set.
                    List<ulong> opKeys = await ctx.SqlListAsync<ulong>(
                        string.Format("SELECT op_id FROM operations WHERE (flag&{0}) > 0 ORDER BY oa ASC",
                        Convert.ToInt16(OperationFlag.DifferedOperations)
                    )).ConfigureAwait(false);

                    foreach (ulong op_key in opKeys)
                    {
                        using (tt.Doing("Traitement opération différée {0}", op_key.ToString()))
                        {
                            // Awaited before the next key, so operations never overlap and the
                            // shared context is used by one thread at a time.
                            await Task.Run( () => // on passe dans un other thread  - car stack exception long
                            {
                                bool goAgain = false;
                                do
                                {
                                    goAgain = false;
                                    RepJob operation = RepJob.LoadFromBase(ctx.ProgressTraitment, ctx.SqlConnection, op_key);
                                    // A key whose row no longer loads yields null and is skipped
                                    // silently.
                                    if (operation != null)
                                    {
                                        try
                                        {
                                            // On décoche la différée
                                            operation.F &= (~OperationFlag.DifferedOperations);

                                            new Operation(operation)
                                                .TraitementOperation(ctx.ProgressTraitment, ctx.RepEnvironment, ctx.SqlConnection);
                                        }
                                        catch (Exception ex)
                                        {
                                            // The exception is caught inside the task, so the loop
                                            // over the remaining keys continues after a failed
                                            // operation.
                                            Service.SaveOperationErr(ctx.ProgressTraitment, operation, ctx.RepEnvironment, ctx.SqlConnection, ex);
                                            ctx.Logs.Error(ex);
                                        }
                                    }
                                } while (goAgain);

                            }).ConfigureAwait(false);
                        }
                    }
                }
            }

        }
    }
}
