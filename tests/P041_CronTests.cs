using System;
using System.Threading;
using System.Threading.Tasks;
using norroZo.Utilitaire;
using RepDaemon.Threads;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The execution plans of the crontab (minutes heures jom mois annee jos) that the
    /// scheduler schedules its tasks by.
    /// </summary>
    public class P041_CronTests
    {
        [Fact]
        public void TheWeeklyMaintenancePlanRunsOnSundayMidnightStrictlyAfterTheLastRun()
        {
            // the plan the service gives its database maintenance task (RepDaemon.DatabaseControl.cs)
            var plan = new CronTache.Plan("0 0 * * * 0");
            Assert.Equal(new DateTime(2024, 5, 19, 0, 0, 0), plan.GetNextExecution(new DateTime(2024, 5, 15, 10, 30, 12)));
            Assert.Equal(new DateTime(2024, 5, 26, 0, 0, 0), plan.GetNextExecution(new DateTime(2024, 5, 19, 0, 0, 0)));
        }

        [Fact]
        public void StepsRangesAndYearAreHonouredAcrossTheEndOfTheYear()
        {
            var plan = new CronTache.Plan("*/20 8-9 * * 2025 *");
            Assert.Equal(new DateTime(2025, 1, 1, 8, 0, 0), plan.GetNextExecution(new DateTime(2024, 12, 31, 8, 40, 0)));
            Assert.Equal(new DateTime(2025, 1, 2, 8, 0, 0), plan.GetNextExecution(new DateTime(2025, 1, 1, 9, 40, 0)));
            // no date matches any more: the scheduler drops such a task
            Assert.Equal(DateTime.MinValue, plan.GetNextExecution(new DateTime(2026, 1, 1)));
        }

        /// <summary>The scheduler of the service, one pass of its loop at a time.</summary>
        class Scheduler : RepHeartBeat
        {
            public Scheduler() : base(null, "p041-cron") { }

            public Task Pass(ProgressTraitment tt) => RunAsync(tt);
        }

        [Fact]
        public void AnAsyncJobStillRunningAtTheNextBeatIsNotLaunchedAgain()
        {
            var scheduler = new Scheduler();
            var release = new TaskCompletionSource<bool>();
            int runs = 0;
            scheduler.AddCheck(0, "long job", async h =>
            {
                Interlocked.Increment(ref runs);
                await release.Task.ConfigureAwait(false);
            }).ExecuteAt(DateTime.UtcNow.AddSeconds(-1));
            var tt = new ProgressTraitment();
            scheduler.Pass(tt).Wait();
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref runs) == 1, 10000));
            Thread.Sleep(50);
            scheduler.Pass(tt).Wait();
            Thread.Sleep(200);
            Assert.Equal(1, Volatile.Read(ref runs));
            release.SetResult(true);
        }
    }
}
