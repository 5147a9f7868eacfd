/*
 * Runs the "regressiontests" daemon command. ValidateQuery lets it run only for a logged-in
 * session that has admin rights (unless in client mode) and only when the daemon configuration
 * allows it. Each execution first registers the tests in a table keyed by name. It then lists them
 * (empty data), runs all of them ("all"), or runs a comma-, space- or semicolon-separated list.
 * Every test gets a fresh argument bundle; RunTest borrows a pooled SQL connection for it, times
 * its hook and returns the connection afterwards. The tests build fake replication jobs from
 * random rows, push empty operations at each priority, measure bandwidth with the parent service,
 * or post internal messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RepDaemon;
using NetworkLayer.Comm;
using TemplateObjet;
using RepCommon.Constantes;
using LoadResources;
using RepGestionBase.Utilitaire;
using RepGestionBase;
using RepCommon;
using System.Data;
using RepGestionSQL;
using NetworkLayer.Utilitaires;
using IOLicence;
using RepClient;
using RepClient.RepMessaging;

namespace RepDaemon.Cmds
{
    using Replication = RepGestionBase.Replication;

    class CmdREGRESSIONTESTS : CmdGeneric
    {
        #region Subtypage

        /// <summary>
        /// Bundle passed to every test hook. The readonly fields come from the command call, while
        /// SqlConnection and CurrentTest are reset and filled by RunTest before each hook runs, so
        /// Send and Op are meant to be called from inside a running test.
        /// </summary>
        private class RegressionTestHandlerArgs
        {
            public readonly RepDaemon Daemon;
            public readonly VNWSlot Slot;
            public readonly VNWPacket ReceivedPacket;
            public readonly ProgressTraitment Traitment;
            public System.Data.Common.DbConnection SqlConnection;
            public RegressionTest CurrentTest;

            public RegressionTestHandlerArgs(ProgressTraitment Traitment, VNWSlot Slot, VNWPacket ReceivedPacket)
            {
                // The slot's parent daemon is cast to RepDaemon, so building the bundle throws
                // InvalidCastException for a slot owned by another daemon type.
                Daemon = (RepDaemon)Slot.ParentDaemon;
                this.Slot = Slot;
                this.Traitment = Traitment;
                this.ReceivedPacket = ReceivedPacket;
            }

            /// <summary>
            /// Logs the message prefixed with the current test name, then sends it as an
            /// intermediate Compliant response to the original packet, so the client sees progress
            /// before the final reply. Requires CurrentTest to be set, which RunTest does before
            /// its first Send.
            /// </summary>
            public void Send(string Msg)
            {
                Daemon.Logs.Info("Test «{0}» : {1}", CurrentTest.Name, Msg);
                Slot.SendPacket(VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.Compliant, Msg));
            }

            /// <summary>
            /// Wraps the job in an Operation and processes it on the connection RunTest borrowed.
            /// The environment is created without the slot, unlike the TestOp methods, which pass
            /// it.
            /// </summary>
            public void Op(RepGestionBase.Replication.RepJob Job)
            {
                RepGestionBase.Replication.Operation Op = new RepGestionBase.Replication.Operation(Job);
                Op.TraitementOperation(Traitment, Daemon.CreateEnvironment(), SqlConnection);
            }
        }

        /// <summary>
        /// Signature every test routine must match to be registered in InstallTests.
        /// </summary>
        private delegate void RegressionTestHandler(RegressionTestHandlerArgs Args);

        /// <summary>
        /// Registry entry holding the display name, hook and description shown in the listing; the
        /// short code typed by the user is kept only as the dictionary key.
        /// </summary>
        private class RegressionTest
        {
            public string Name;
            public RegressionTestHandler Hook;
            public string Description;
        }

        #endregion

        /// <summary>
        /// Keyed by short lowercase codes such as "rep1" or "gc" and filled by InstallTests on
        /// every execution. Because AddAvailableTests skips existing keys, the first registration
        /// of a code is kept for the life of this command object.
        /// </summary>
        private Dictionary<string, RegressionTest> _AvailableTests = new Dictionary<string, RegressionTest>();

        #region Membres de CmdGeneric

        public override bool Cancelable
        {
            get { return true; }
        }

        public override NetworkLayer.Comm.VNWPacket ExecuteQuery(VNWSlot slot, TemplateObjet.ProgressTraitment OperationTraitment, RepSessionData SessionData,
            NetworkLayer.Comm.VNWPacket ReceivedPacket, object[] args)
        {
            // Registration must happen before any lookup; calling it again on later executions
            // changes nothing because existing keys are kept.
            InstallTests();

            // Empty data means listing only: a translated header, then one line per test as "KEY :
            // Name - Description" with the key uppercased.
            if (ReceivedPacket.Data == "")
            {
                // Donner liste des tests
                slot.SendPacket(VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.Compliant, LoadPack.Translate(slot.SlotCulture,
                    "Liste des tests de régressions supportés par ce système : ")));
                foreach (KeyValuePair<string, RegressionTest> kvp in _AvailableTests)
                    slot.SendPacket(VNWPacket.BuildResponse(ReceivedPacket, (int)RepProtocol.Compliant, kvp.Key.ToUpper() + " : " +
                        kvp.Value.Name + " - " + kvp.Value.Description));
            }
            else 
                if (ReceivedPacket.Data.ToLower() == "all")
                {
                    // "all", in any letter case, runs every registered test in dictionary order,
                    // each with a fresh args object; the first test that throws stops the rest and
                    // the final OK packet is never returned.
                    foreach (KeyValuePair<string, RegressionTest> kvp in _AvailableTests)
                    {
                        RegressionTestHandlerArgs Args = new RegressionTestHandlerArgs(OperationTraitment, slot, ReceivedPacket);
                        RunTest(Args, kvp.Key);
                    }
                }
                else
                {
                    // Names are lowercased to match the lowercase keys, and separators may be
                    // mixed or repeated; for example "GC, bp;;rep1" gives gc, bp, rep1. An unknown
                    // name makes RunTest throw NotSupportedException, which aborts the names after
                    // it.
                    string[] tests = ReceivedPacket.Data.ToLower().Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);

                    for (int t = 0; t < tests.Length; t++)
                    {
                        string testName = tests[t];
                        RegressionTestHandlerArgs Args = new RegressionTestHandlerArgs(OperationTraitment, slot, ReceivedPacket);
                        RunTest(Args, testName);
                    }
                }

                // Reached only when every requested test finished without throwing; this
                // CmdTerminatedOK follows the intermediate Compliant lines.
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdTerminatedOK);
        }

        public override string GetQueryCmd()
        {
            return "regressiontests";
        }

        /// <summary>
        /// Returns null to accept the command, or a refusal packet. Unauthenticated sessions get
        /// CmdRefused. Non-client sessions also need all Admin rights. Finally the daemon
        /// configuration must have AllowRegressionsTests set, else a translated code 500 response
        /// is returned.
        /// </summary>
        public override NetworkLayer.Comm.VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket, out object[] args)
        {
            args = null;
            if (!SessionData.bIsLoggued)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdRefused);
            // The admin check applies only when the Client flag is absent from the session mode;
            // client-mode sessions pass with any rights.
            if ((SessionData.SessionMode & RepSessionModes.Client) == 0)
                if (!SessionData.UserRights.ContainsAll(CSTRights.Admin))
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdRefused);
            RepDaemon Daemon = (RepDaemon)slot.ParentDaemon;
            if (!Daemon.Config.AllowRegressionsTests)
                return VNWPacket.BuildResponse(ReceivedPacket, 500, LoadPack.Translate(slot.SlotCulture,
                    "Le module de tests de regression n'est pas activé dans le repdconf !"));
            return null;
        }

        #endregion

        /// <summary>
        /// CallerName is the lookup key the user types and TestName the display name. The entry is
        /// built first and silently dropped if the key is already registered.
        /// </summary>
        private void AddAvailableTests(string CallerName, string TestName, RegressionTestHandler Hook, string Description)
        {
            RegressionTest Test = new RegressionTest();
            Test.Name = TestName;
            Test.Hook = Hook;
            Test.Description = Description;

            if (!_AvailableTests.ContainsKey(CallerName))
                _AvailableTests.Add(CallerName, Test);
        }

        /// <summary>
        /// Resolves the test, sends a start line, borrows a pooled SQL connection under a progress
        /// step, then runs the hook under a stopwatch. The elapsed time is always reported, even
        /// when the hook throws. The outer finally returns the connection to the pool and closes
        /// the logged step, and exceptions still propagate to ExecuteQuery.
        /// </summary>
        private void RunTest(RegressionTestHandlerArgs Args, string Testname)
        {
            // Cleared first so a previous test's entry is never reused when this lookup fails.
            Args.CurrentTest = null;

            if (_AvailableTests.ContainsKey(Testname))
                Args.CurrentTest = _AvailableTests[Testname];

            if (Args.CurrentTest == null)
                throw new NotSupportedException(LoadPack.StringFormat("Le test de regression «{0}» est inconnu !", Testname));

            // Reset so the finally block delocks only a connection that this call actually
            // obtained; if GetConnection throws, nothing is released.
            Args.SqlConnection = null;

            var testDoing = Args.Traitment.LogDoing("Exécution du test «{0}»", Args.CurrentTest.Name);
            try
            {
                Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Exécution du test «{0}»...", Args.CurrentTest.Name));

                var connectionDoing = Args.Traitment.Doing("Obtention d'une connexion SQL");
                try
                {
                    // The connection stays locked for the whole test and is shared by every SQL
                    // read and operation the hook performs.
                    Args.SqlConnection = Args.Daemon.SqlPool.GetConnection(Args.Traitment);
                }
                finally
                {
                    connectionDoing.Dispose();
                }

                VNWChrono chrono = new VNWChrono();
                chrono.Start();
                try
                {
                    Args.CurrentTest.Hook(Args);
                }
                finally
                {
                    // Because stopping and reporting happen in finally, a failing test also gets
                    // its duration line before the exception continues upward.
                    chrono.Stop();
                    Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Test «{0}» effectué en {1} !", Args.CurrentTest.Name,
                        LoadPack.FormatDuration(chrono.ElapsedTime)));
                }
            }
            catch (Exception Ex)
            {
                throw;
            }
            finally
            {
                // Delock hands the connection back to the pool; it is skipped when acquisition
                // failed.
                if (Args.SqlConnection != null)
                    Args.Daemon.SqlPool.Delock(Args.SqlConnection);
                testDoing.Dispose();
            }
        }

        /// <summary>
        /// Registers nine tests. The first argument is the code typed by the user; names and
        /// descriptions are translated here without the slot's culture, unlike the progress
        /// messages.
        /// </summary>
        private void InstallTests()
        {
            AddAvailableTests("rep1", LoadPack.Translate("Test de réplication"), new RegressionTestHandler(TestReplication1), LoadPack.Translate("Effectue 1000 livraisons factices pour vérifier le système de réplication"));
            AddAvailableTests("msg1", LoadPack.Translate("Test de messagerie"), new RegressionTestHandler(TestMSG1), LoadPack.Translate("Poste un message de chaque priorité à l'administrateur pour vérifier le système de réplication de messagerie"));
            AddAvailableTests("gc", LoadPack.Translate("Pack du GC"), new RegressionTestHandler(TestGC), LoadPack.Translate("Force le Garbage Collector à purger la mémoire"));
            AddAvailableTests("bp", LoadPack.Translate("Test de la bande passante"), new RegressionTestHandler(TestBP), LoadPack.Translate("Test la bande passante"));
            AddAvailableTests("genops", LoadPack.Translate("Génération d'opérations factices"), new RegressionTestHandler(TestOps), LoadPack.Translate("Tests opérations"));
            AddAvailableTests("go-ur", LoadPack.Translate("Génération d'opération factice UR"), new RegressionTestHandler(TestOpUR), LoadPack.Translate("Tests opérations"));
            AddAvailableTests("go-mo", LoadPack.Translate("Génération d'opération factice MO"), new RegressionTestHandler(TestOpMO), LoadPack.Translate("Tests opérations"));
            AddAvailableTests("go-ha", LoadPack.Translate("Génération d'opération factice HA"), new RegressionTestHandler(TestOpHA), LoadPack.Translate("Tests opérations"));
            AddAvailableTests("go-ba", LoadPack.Translate("Génération d'opération factice BA"), new RegressionTestHandler(TestOpBA), LoadPack.Translate("Tests opérations"));
        }

        /// <summary>
        /// Appends an ORDER BY random() LIMIT clause to the query, so the query passed in must not
        /// already order or limit. Column 0 of each row is read as a string. The buffer has Nb
        /// slots, which the LIMIT keeps from overflowing, and the result is trimmed to the rows
        /// read; Nb=10 with 3 matching rows yields 3 values.
        /// </summary>
        string[] Pickup(RegressionTestHandlerArgs Args, string Query, int Nb)
        {
            string[] pickedUp = new string[Nb];
            int index = 0;

            SQLDirectReader d = new SQLDirectReader(Args.SqlConnection, Query + " ORDER BY random() LIMIT " + Nb.ToString());
            // The handler runs during Execute and fills the captured array and index.
            d.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                while (SqlDataResult.DataReader.Read())
                    pickedUp[index++] = SqlDataResult.DataReader.GetString(0);
            };

            d.Execute(Args.Traitment);

            string[] returned = new string[index];

            for (int i = 0; i < index; i++)
                returned[i] = pickedUp[i];

            return returned;
        }

        /// <summary>
        /// Single-value form: returns one random value, or an empty string when the query matched
        /// no rows; callers insert that value unchanged.
        /// </summary>
        string Pickup(RegressionTestHandlerArgs Args, string Query)
        {
            string[] r = Pickup(Args, Query, 1);
            if (r.Length > 0)
                return r[0];
            return "";
        }

        /// <summary>
        /// Builds one fake delivery as a nested insert tree. An entmvt header holds a random shop,
        /// a supplier linked to a random brand and a random collection. Under it go up to NbModele
        /// ligmvt lines for that brand's criteria rows, each with up to 10 detmvt rows for articles
        /// of that shop. The whole tree goes out as one job through Args.Op.
        /// </summary>
        void TestLivraison(RegressionTestHandlerArgs Args, int NbModele)
        {
            string sCollection = Pickup(Args, "SELECT no_collection FROM collection");
            
            // With Nb=1 at most one brand comes back, so the body runs once at most and does
            // nothing when the brand table is empty.
            foreach (string nm in Pickup(Args, "SELECT no_marque FROM marque", 1))
            {
                // Single quotes are doubled before values go into the SQL text; for example O'Neil
                // becomes O''Neil.
                string sFournisseur = Pickup(Args, string.Format("SELECT f.no_fournisseur FROM lienfourmarque AS f WHERE f.no_marque = '{0}'", nm.Replace("'", "''")));
                string sMagasin = Pickup(Args, "SELECT no_magasin FROM magasin");

                RepGestionBase.Replication.InstructionInsert Mvt = new RepGestionBase.Replication.InstructionInsert("entmvt",
                    new Replication.Field("no_magasin", sMagasin),
                    new Replication.Field("no_fournisseur", sFournisseur),
                    new Replication.Field("no_collection", sCollection),
                    new Replication.Field("libelle", "Tests de regression"),
                    new Replication.Field("date_ent", DateTime.Now),
                    new Replication.Field("flag_type", 1),
                    new Replication.Field("frais", 0),
                    new Replication.Field("multi", false),
                    new Replication.Field("coef_pa", 2.5)
                    );

                int code_ligne = 0;
                foreach (string mc in Pickup(Args, string.Format("SELECT no_critmod FROM critmod AS c LEFT JOIN modele AS m ON (m.no_modele = c.no_modele) WHERE m.no_marque = '{0}'", nm.Replace("'", "''")), NbModele))
                {
                    RepGestionBase.Replication.InstructionInsert Lmvt = new RepGestionBase.Replication.InstructionInsert("ligmvt",
                        new Replication.Field("no_critmod", mc),
                        new Replication.Field("code_ligne", code_ligne++)
                        );

                    foreach (string art in Pickup(Args, 
                        string.Format("SELECT no_article FROM article WHERE no_magasin = '{0}' AND no_critmod = '{1}'", sMagasin.Replace("'", "''"), mc.Replace("'", "''")), 10))
                    {
                        Lmvt.Instructions.Add(new RepGestionBase.Replication.InstructionInsert("detmvt",
                            new Replication.Field("no_article", art),
                            new Replication.Field("qt_liv", 1),
                            new Replication.Field("pa", 45),
                            new Replication.Field("pv", 90),
                            new Replication.Field("taxe1", 1.196),
                            new Replication.Field("pa_hc", 45))
                            );
                    }

                    Mvt.Instructions.Add(Lmvt);
                }

                // Only the header becomes the job; the line and detail inserts travel as its
                // nested Instructions.
                Args.Op(new Replication.RepJob(Mvt));
            }
        }

        /// <summary>
        /// 1000 deliveries, each with up to 100 lines of up to 10 details, so at most 1,000,000
        /// detail inserts plus one progress message per delivery.
        /// </summary>
        private void TestReplication1(RegressionTestHandlerArgs Args)
        {
            for (int i = 0; i < 1000; i++)
            {
                Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Création livraison factice n°{0}", i + 1));
                TestLivraison(Args, 100);
            }
        }

        /// <summary>
        /// Forces a collection, then reports GetTotalMemory(true), which waits for collection to
        /// finish before measuring.
        /// </summary>
        private void TestGC(RegressionTestHandlerArgs Args)
        {
            GC.Collect();
            Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Mémoire GC : {0}", LoadPack.FormatSize(Args.Slot.SlotCulture, false, GC.GetTotalMemory(true))));
        }

        /// <summary>
        /// 100 × 5 iterations of four calls give 2000 empty operations, cycling UR, HA, MO, BA.
        /// </summary>
        private void TestOps(RegressionTestHandlerArgs Args)
        {
            for (int i = 0; i < 100; i++)
                for (int j = 0; j < 5; j++)
                {
                TestOpUR(Args); TestOpHA(Args); TestOpMO(Args); TestOpBA(Args);
                }
        }

        /// <summary>
        /// Processes a job with no instructions at Urgent priority. TestOpBA, TestOpMO and TestOpHA
        /// do the same at Low, Medium and High.
        /// </summary>
        private void TestOpUR(RegressionTestHandlerArgs Args)
        {
            Replication.RepJob nullJob = new RepGestionBase.Replication.RepJob(new Replication.Instructions());

            RepGestionBase.Replication.Operation urOp = new RepGestionBase.Replication.Operation(nullJob);
            urOp.Priority = RepPriorities.Urgent;
            urOp.TraitementOperation(Args.Traitment, Args.Daemon.CreateEnvironment(Args.Slot), Args.SqlConnection);
        }

        private void TestOpBA(RegressionTestHandlerArgs Args)
        {
            Replication.RepJob nullJob = new RepGestionBase.Replication.RepJob(new Replication.Instructions());

            RepGestionBase.Replication.Operation urOp = new RepGestionBase.Replication.Operation(nullJob);
            urOp.Priority = RepPriorities.Low;
            urOp.TraitementOperation(Args.Traitment, Args.Daemon.CreateEnvironment(Args.Slot), Args.SqlConnection);
        }

        private void TestOpMO(RegressionTestHandlerArgs Args)
        {
            Replication.RepJob nullJob = new RepGestionBase.Replication.RepJob(new Replication.Instructions());

            RepGestionBase.Replication.Operation urOp = new RepGestionBase.Replication.Operation(nullJob);
            urOp.Priority = RepPriorities.Medium;
            urOp.TraitementOperation(Args.Traitment, Args.Daemon.CreateEnvironment(Args.Slot), Args.SqlConnection);
        }

        private void TestOpHA(RegressionTestHandlerArgs Args)
        {
            Replication.RepJob nullJob = new RepGestionBase.Replication.RepJob(new Replication.Instructions());

            RepGestionBase.Replication.Operation urOp = new RepGestionBase.Replication.Operation(nullJob);
            urOp.Priority = RepPriorities.High;
            urOp.TraitementOperation(Args.Traitment, Args.Daemon.CreateEnvironment(Args.Slot), Args.SqlConnection);
        }

        /// <summary>
        /// Needs Synchronoton and returns after a message when it is null. Runs six send phases,
        /// then six receive phases, reporting per-phase and overall rates. It then checks integrity
        /// with a 400000-character payload whose MD5 hex the parent returns in StrErr.
        /// </summary>
        private void TestBP(RegressionTestHandlerArgs Args)
        {
            if (Args.Daemon.Synchronoton == null)
            {
                Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Ce test nécessite la présence d'un service de réplication maître !"));
                return;
            }

            // ENVOI

            int[] bufferSizes = new int[] { 100, 1000, 10000, 100000, 1000000, 10000000 };
            // Paired by index with bufferSizes: phase k sends packets[k] packets of bufferSizes[k]
            // bytes, from 10000 × 100 bytes down to 2 × 10000000. Both arrays must keep the same
            // length.
            int[] packets = new int[] { 10000, 1000, 200, 40, 4, 2 };
            VNWChrono testLocal = new VNWChrono();
            // The byte counters accumulate across all phases and are never reset, so each
            // per-phase rate divides the running total by that phase's time alone.
            long bytesReceived = 0;

            VNWChrono globalSendTest = new VNWChrono();
            
            long BytesSent = 0;
            globalSendTest.Start();

            int phasesIndex = 0;

            var sendDoing = Args.Traitment.LogDoing("Test de débit (envoi)");
            try
            {
                foreach (int bufferLenght in bufferSizes)
                {
                    // Nb em fonction de longueur... Mais véloce en débit élevé !

                    int nbEm = packets[phasesIndex++];
                    VNWChrono testDistant = new VNWChrono();

                    Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Test de débit en envoi ({0} paquets de {1} octets chacun...",
                        nbEm, LoadPack.FormatSize(false, bufferLenght)));
                    testDistant.Start();
                    for (int i = 0; i < nbEm; i++)
                    {
                        BytesSent += bufferLenght;
                        // The payload is the command text followed by bufferLenght asterisks;
                        // PadLeft on a one-character string yields exactly bufferLenght
                        // characters.
                        VNWPacket p = VNWPacket.BuildQuery("BANDWIDTHTEST receive " + "*".PadLeft(bufferLenght, '*'));
                        p.SetZipping(VNWZipping.ClearOnly);
                        p.SetEncryption(VNWCrypting.ClearOnly);
                        // Each send returns a reply message. Null is treated as a disconnected
                        // parent and any code other than CmdTerminatedOK as a failure; either one
                        // aborts the whole test.
                        RepMessage r = Args.Daemon.Synchronoton.Send(Args.Traitment, p);
                        if (r == null)
                            throw new Exception("Le service superviseur est déconnecté !");
                        if (r.AnswerCode != RepProtocol.CmdTerminatedOK)
                            throw new Exception("Erreur de tests de débit en envoi : " + r.StrErr);
                    }
                    testDistant.Stop();

                    // Rate is bytes × 8 / seconds / 1024; for example, 1000000 bytes in 2 seconds
                    // gives 3906.25 kbits.
                    Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Le test de débit en envoi ({0} paquets de {1} octets donne {2:F2} kbits",
                        nbEm, LoadPack.FormatSize(false, bufferLenght), BytesSent * 8 / testDistant.ElapsedTime.TotalSeconds / 1024));
                }
                globalSendTest.Stop();
            }
            catch (Exception Ex)
            {
                throw;
            }
            finally
            {
                sendDoing.Dispose();
            }
            var receiveDoing = Args.Traitment.LogDoing("Test de débit (réception)");
            try
            {
                phasesIndex = 0;

                testLocal.Start();
                foreach (int bufferSize in bufferSizes)
                {
                    int nbEm = packets[phasesIndex++];
                    VNWChrono testDistant = new VNWChrono();

                    Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Test de débit en réception ({0} paquets de {1} octets chacun...",
                        nbEm, LoadPack.FormatSize(false, bufferSize)));
                    testDistant.Start();
                    for (int i = 0; i < nbEm; i++)
                    {
                        bytesReceived += bufferSize;
                        // Here the parent is asked to send bufferSize bytes back; the counter adds
                        // the requested size, not the length actually received.
                        RepMessage r = Args.Daemon.Synchronoton.Send(Args.Traitment,
                            VNWPacket.BuildQuery("BANDWIDTHTEST send " + bufferSize.ToString()));
                        if (r == null)
                            throw new Exception("Le service superviseur est déconnecté !");
                        if (r.AnswerCode != RepProtocol.CmdTerminatedOK)
                            throw new Exception("Erreur de tests de débit en réception : " + r.StrErr);
                    }
                    testDistant.Stop();

                    Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Le test de débit en réception ({0} paquets de {1} octets donne {2:F2} kbits",
                        nbEm, LoadPack.FormatSize(false, bufferSize), bytesReceived * 8 / testDistant.ElapsedTime.TotalSeconds / 1024));
                }
                testLocal.Stop();
            }
            catch (Exception Ex)
            {
                throw;
            }
            finally
            {
                receiveDoing.Dispose();
            }

            // The overall figures divide each total by the stopwatch that spans all send or all
            // receive phases.
            Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Résultats du test de débit avec le service de réplication parent (Sens : Ce service -> Service Parent) : "));
            Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Envoi : {0:F0} kbits", BytesSent*8/globalSendTest.ElapsedTime.TotalSeconds/1024));
            Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Réception : {0:F0} kbits", bytesReceived * 8 / testLocal.ElapsedTime.TotalSeconds / 1024));

            // Test intégrité
            // On envoie une trame de 400 ko en ASCII
            // Le superviseur nous renvoie la somme HEXA en MD5

            StringBuilder controlBuffer = new StringBuilder();
            // The digits 0 to 9 repeat to 400000 ASCII characters, so the byte count hashed below
            // equals the string length.
            for (int i = 0; i < 400000; i++)
                controlBuffer.Append((i % 10).ToString());

            VNWPacket pakcontrol = VNWPacket.BuildQuery("BANDWIDTHTEST receivecontrol " + controlBuffer);
            pakcontrol.SetEncryption(VNWCrypting.ClearOnly);
            pakcontrol.SetZipping(VNWZipping.ClearOnly);

            RepMessage retcontrol = Args.Daemon.Synchronoton.Send(Args.Traitment, pakcontrol);

            if (retcontrol == null)
                throw new Exception("Le service superviseur est déconnecté !");
            if (retcontrol.AnswerCode != RepProtocol.CmdTerminatedOK)
                throw new Exception("Erreur de tests d'intégrité en envoi : " + retcontrol.StrErr);
            // The parent's hash arrives in StrErr and is compared as a string with the local MD5
            // hex of the same bytes; a mismatch only reports KO and does not throw.
            if (retcontrol.StrErr == Md5Hash.HexaHash(Encoding.ASCII.GetBytes(controlBuffer.ToString())))
                Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Intégrité envoi : OK !"));
            else
                Args.Send(LoadPack.StringLangFormat(Args.Slot.SlotCulture, "Intégrité envoi : KO !"));
        }
        /// <summary>
        /// Sends one internal message per value of IMailPriorities, with that priority's
        /// description in the body, to recipient number "16384", through a replication context
        /// built on the borrowed connection.
        /// </summary>
        private void TestMSG1(RegressionTestHandlerArgs Args)
        {
            foreach (RepGestionBase.Utilitaire.IMessage.IMailPriorities prio in Enum.GetValues(typeof(RepGestionBase.Utilitaire.IMessage.IMailPriorities)))
            {
                var Msg = new norroZo.IMail.MetierMsg(
                    LoadPack.Translate("Robot de tests de regression"), "Test de regression de messagerie interne");

                Msg.Priority = prio;
                Msg.AppendSalutation("Bonjour, ");
                Msg.AppendLine(string.Format("Vous recevez ce message car vous ou quelqu'un a commandé un message de test de priorité {0}.", TemplateObjet.EnumDescription.ReturnDescription(prio)));
                Msg.AppendLine("Si vous recevez ce message, alors le système marche correctement.");
                Msg.AppendSignature("Le système de regression.");
                Msg.AddDestinataireNos(new string[] { "16384" });
                Msg.Send(new ContexteReplicateur(Args.Traitment, Args.Daemon.CreateEnvironment(), Args.SqlConnection));
            }
        }
    }
}
