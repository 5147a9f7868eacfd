/*
 * Runs a service that hosts a replication daemon loaded by reflection. Main picks a configuration
 * file, first from the only matching file in a fixed folder and then from any conf= argument, and
 * hands control to ServiceBase.Run. OnStart writes to the event log, then loads and starts the
 * daemon on a background thread so the start callback returns at once, and OnStop stops it.
 * _ServiceLock and _StopRequested order the two, so a stop that arrives before the thread stores
 * the daemon makes the thread return without starting it.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

namespace AlleTra
{
	public class MyService : System.ServiceProcess.ServiceBase
	{
        public System.ServiceProcess.ServiceController serviceController;
        /// <summary>
        /// Static so that Main can set it before any service instance exists. It keeps its initial
        /// value when neither the folder search nor an argument supplies a path.
        /// </summary>
        private static string _ConfigurationFile = "";
        
        private IDaemon.IServiceDaemon _Service;
        private readonly object _ServiceLock = new object();
        /// <summary>
        /// OnStop sets this under _ServiceLock and OnStart clears it. The start thread checks it
        /// under the same lock before it stores and starts the daemon.
        /// </summary>
        private bool _StopRequested;

		private static void Main(string[] args)
		{
            try
            {
                string[] f = Directory.GetFiles("c:\\etc\\Rensaren\\", "repdconf*.xml");

                // Zero or several matches leave the path unset. Any exception while listing the
                // folder, such as a missing folder, is swallowed.
                if (f.Length == 1)
                    _ConfigurationFile = f[0];
            }
            catch { }

            if (args != null)
            {
                // Arguments are read in order, so the last conf= argument wins over earlier ones
                // and over the folder search. The prefix test ignores case, so CONF=a.xml gives
                // a.xml.
                foreach (string sArg in args)
                {
                    if (sArg.ToLower().StartsWith("conf="))
                        _ConfigurationFile = sArg.Substring("conf=".Length);
                }
            }
			System.ServiceProcess.ServiceBase.Run(new MyService());
		}

		public MyService()
		{
			// Fonction requise par le Concepteur de composants
			InitializeComponent();

		    this.CanStop = true;
			this.AutoLog = true;
			this.CanPauseAndContinue = false;
		}

		~MyService()
		{
		}

		/// <summary> 
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private void InitializeComponent()
		{
			this.serviceController = new System.ServiceProcess.ServiceController();
			// 
			// serviceController
			// 
			// Mono's service controller has no Close, which setting the name calls.
			if (Environment.OSVersion.Platform != PlatformID.Unix)
				this.serviceController.ServiceName = "PeltaVo";
			// 
			// MyService
			// 
			this.CanShutdown = true;
			this.ServiceName = "Service de réplication Rensaren";
		}

		/// <summary> 
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
       
		protected override void OnStart(string[] args)
		{
            // Request 10 minutes to complete the load
            if (Environment.OSVersion.Platform != PlatformID.Unix)
                this.RequestAdditionalTime(600000);

            string configFileName = _ConfigurationFile;
            lock (_ServiceLock)
                _StopRequested = false;

            // Vérifie que la source d'événements existe
            if (!EventLog.SourceExists("Rensaren"))
                EventLog.CreateEventSource("Rensaren", "RensarenService");

            EventLog log = new EventLog("RensarenService", ".", "Rensaren");

            log.WriteEntry("Lancement de Rensaren : " + configFileName);

            // Loading and starting run off the service thread. Any exception, including one from a
            // type that cannot be found or does not implement the factory interface, is written to
            // the event log as an error, and the service then stops itself.
            Thread serviceThread = new Thread(delegate()
            {
                try
                {
                    IDaemon.IServiceCreateRepDaemon csr = Activator.CreateInstance(Type.GetType("RepDaemon.ServiceCreateRepDaemon, RepDaemon")) as IDaemon.IServiceCreateRepDaemon;
                    IDaemon.IServiceDaemon service = csr.CreateServiceDaemon(configFileName);
                    bool started;
                    lock (_ServiceLock)
                    {
                        // OnStop ran first, so the new daemon is dropped without being started.
                        if (_StopRequested)
                            return;
                        _Service = service;
                        started = _Service.Start();
                    }

                    // If the daemon reports a failed start, the service stops itself without
                    // writing an error entry.
                    if (!started)
                        this.Stop();
                }
                catch (Exception generic)
                {
                    log.WriteEntry(generic.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    this.Stop();
                }
            });
            serviceThread.Start();
		}


		protected override void OnStop()
		{
            lock (_ServiceLock)
            {
            _StopRequested = true;
            if (_Service != null)
            {
                // The lock is held across the daemon's Stop so the start thread cannot store or
                // start a daemon in the meantime. Any exception from asking for extra time is
                // ignored.
                int TIMEOUT_MILLISECONDS = 60000;
                try { RequestAdditionalTime(TIMEOUT_MILLISECONDS); }
                catch { }

                _Service.Stop();
                // Cleared so that a later stop finds nothing left to stop.
                _Service = null;
            }
            }
		}
	}
}
