using System;
using System.Linq;
using System.Threading;
using RepGestionBase.Utilitaire.TacheCron;
using TemplateObjet;
using Xunit;

namespace RepDaemon.Tests
{
    /// <summary>
    /// The scheduler of a running service (RepCronTab) over its crontab table, and the
    /// notifications that reload what the service keeps from its base.
    /// </summary>
    [Collection("RepDaemon service")]
    public class P041_CronTabTests : IClassFixture<P041_CommandsTests.Service>
    {
        private readonly P041_CommandsTests.Service _Service;

        public P041_CronTabTests(P041_CommandsTests.Service service)
        {
            _Service = service;
        }

        /// <summary>
        /// With the scheduler running and its (empty) plan loaded, writes a crontab row daily at
        /// midnight, last run two days ago, so due now: the crontab notification reloads the plan.
        /// </summary>
        internal static void WithDueRow(P041_CommandsTests.Service _Service, long no, string operation, string profil, string args, Action check)
        {
            var tt = new ProgressTraitment();
            _Service.Daemon.CronTabExe.Start(tt).Wait();
            try
            {
                Thread.Sleep(3000);
                _Service.Scalar("INSERT INTO crontab (no_crontab, no_rep_replicateur, no_profil, libelle, minutes, heures, operation, args, lastexecution) VALUES ("
                    + no + ", 16389, " + profil + ", 'Tâche', '0', '0', '" + operation + "', '" + args.Replace("'", "''") + "', now() - interval '2 days')");
                check();
            }
            finally
            {
                _Service.Daemon.CronTabExe.Stop(tt).Wait();
            }
        }

        /// <summary>
        /// A due general resync of a profile without the supervisor's rights (a salesman) runs
        /// with that profile's rights: it fails and asks for no resync.
        /// </summary>
        [Fact]
        public void ADueGeneralResyncOfAProfileWithoutTheRightAsksForNone()
        {
            WithDueRow(_Service, 81926, "RepDaemon|RepDaemon.TachesCron.GeneralResync", "2", "", () =>
            {
                Assert.True(SpinWait.SpinUntil(() => _Service.Scalar("SELECT nextexecution FROM crontab WHERE no_crontab = 81926") is DateTime, 30000));
                Assert.Equal(0L, Convert.ToInt64(_Service.Scalar("SELECT count(*) FROM rep_sync")));
            });
        }

        /// <summary>
        /// The remote configuration switch written to params_base reaches the master by its
        /// notification: the replication is paused and the service's parameters are reloaded.
        /// </summary>
        [Fact]
        public void AParameterWrittenToTheBaseIsReloadedByItsNotification()
        {
            var daemon = _Service.Daemon;
            var before = daemon.CurrentGlobalParams;
            _Service.Scalar("INSERT INTO params_base (no_params_base, params_key, params_value) VALUES (81927, 'remote_configuration', 'false')");
            Assert.True(SpinWait.SpinUntil(() => !ReferenceEquals(before, daemon.CurrentGlobalParams), 10000));
            Assert.True(SpinWait.SpinUntil(() => daemon.GetInternalValue(RepGestionBase.InternalDataTypes.PauseMins, "") == "-1", 10000));
        }

        /// <summary>
        /// A general resync asked on a master alone (its rep_sync row): the notification flags it
        /// and the periodic job of the service finishes it at its next beat, emptying the
        /// replication bookkeeping and recording the date.
        /// </summary>
        [Fact]
        public void AGeneralResyncAskedOnAMasterAloneIsFinishedByItsPeriodicJob()
        {
            _Service.Scalar("INSERT INTO rep_sync (no_rep_sync, no_rep_replicateur) VALUES (81928, 16389)");
            Assert.True(SpinWait.SpinUntil(() => Convert.ToInt64(_Service.Scalar("SELECT count(*) FROM rep_sync")) == 0, 90000));
            Assert.NotEqual("", _Service.Daemon.GetInternalValue(RepGestionBase.InternalDataTypes.DateDernierRepliement, ""));
        }
    }

    /// <summary>
    /// The scheduler's live message on a service of its own: the general resyncs of the tests
    /// above empty the bookkeeping that a login reads.
    /// </summary>
    [Collection("RepDaemon service")]
    public class P041_CronTabLiveMessageTests : IClassFixture<P041_CommandsTests.Service>
    {
        private readonly P041_CommandsTests.Service _Service;

        public P041_CronTabLiveMessageTests(P041_CommandsTests.Service service)
        {
            _Service = service;
        }

        /// <summary>
        /// A due live message reaches the workstations once, and the row records the run and
        /// plans the next midnight.
        /// </summary>
        [Fact]
        public void ADueRowRunsItsTaskOnceAndPlansItsNextRun()
        {
            using (var link = new P041_CommandsTests.Link(_Service).Admin())
                P041_CronTabTests.WithDueRow(_Service, 81925, "RepDaemon|RepDaemon.TachesCron.LiveMessage", "16384", new CronArgsMessage { Message = "Inventaire ce soir" }.ToXml(), () =>
                {
                    Func<int> sent = () => { lock (link.Notices) return link.Notices.Count(n => n == "FREEMSG Inventaire ce soir"); };
                    Assert.True(SpinWait.SpinUntil(() => sent() > 0, 30000));
                    _Service.Daemon.CronTabExe.SignalJob();
                    Thread.Sleep(2000);
                    Assert.Equal(1, sent());
                    Assert.Equal(DateTime.Today.AddDays(1).ToUniversalTime(), (DateTime)_Service.Scalar("SELECT nextexecution FROM crontab WHERE no_crontab = 81925"));
                    Assert.True((bool)_Service.Scalar("SELECT lastexecution > now() - interval '1 minute' FROM crontab WHERE no_crontab = 81925"));
                });
        }
    }
}
