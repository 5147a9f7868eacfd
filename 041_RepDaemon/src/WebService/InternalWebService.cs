/*
 * Hosts the daemon's embedded web service and the connector through which that service reaches the
 * daemon. InternalWebService wraps start and stop in the daemon's log scopes and builds each
 * connector over the daemon's shared web connection catalog. The connector keeps a connected flag
 * and maps profile connects and disconnects to catalog entries that hold tokens. It also routes
 * transactions and job saves to the Operation layer, borrowing pooled SQL connections and
 * returning them in finally blocks.
 */
using System;

using RepInterconnection = WebServiceCore.RepInterconnection;
using WeSC = WebServiceCore;
using TemplateObjet;
using RepGestionBase;
using IOLicence;
using RepInterface;
using NetworkLayer.Comm;
using System.Data;

using logger;
using RepGestionBase.Replication;

namespace RepDaemon.WebService
{
	class InternalWebService : web_ui.WebServiceUI
	{
		readonly RepDaemon _LocalRepDaemon;

		public InternalWebService(RepDaemon parentService, string configFile)
			: base(configFile, true)
		{
			this._LocalRepDaemon = parentService;
		}


		protected override RepInterconnection.RepServiceConnector OnNewRepServiceConnector()
		{
			return new InternalWebServiceConnector(this, _LocalRepDaemon.WebServiceConnections);
		}


		public override void Start()
		{
			// Failures of base.Start are logged, not rethrown. Exit sits in finally so the log
			// scope is closed whatever happens.
			_LocalRepDaemon.ALogs.Enter(true, "Démarrage de l'interface WEB");
			try
			{
				base.Start();
			}
			catch(Exception E)
			{
				_LocalRepDaemon.AddLogError(_LocalRepDaemon.ALogs.Encapsulate(E));
			}
			finally
			{
				_LocalRepDaemon.ALogs.Exit();
			}
		}
		public override void Stop(bool waitForTermination, int timeout)
		{
			_LocalRepDaemon.ALogs.Enter(true, "Arrêt de l'interface WEB");
			try
			{
				// Unlike Start, exceptions here propagate once the log scope is closed.
				base.Stop(waitForTermination, timeout);
			}
			finally
			{
				_LocalRepDaemon.ALogs.Exit();
			}
		}
	}
	class InternalWebServiceConnector : RepInterconnection.RepServiceConnector
	{
		readonly WebServiceConnectionsCatalog _WebConnectionsCatalog;
		bool _Connected;
		public override bool Connected
		{
			get { return _Connected; }
		}

		public InternalWebServiceConnector(WeSC.PolarisWebService parentWebService, WebServiceConnectionsCatalog webConnectionsCatalog)
			: base(parentWebService)
		{
			this._WebConnectionsCatalog = webConnectionsCatalog;
		}

		protected override void OnConnect(ProgressTraitment workTraitment)
		{
			// Connecting only sets the flag; profiles are added one at a time through
			// OnProfilConnect.
			_Connected = true;
		}
		protected override void OnDisconnect(ProgressTraitment workTraitment)
		{
			_Connected = false;
			// Disconnecting also drops every catalog connection that belongs to this connector.
			OnDisconnectAllProfiles(workTraitment);
		}


		protected override RepInterconnection.RepServiceConnectInfos OnGetRepServiceInformation(TemplateObjet.ProgressTraitment workTraitment)
		{
			return _WebConnectionsCatalog.GetServiceInfos();
		}

		protected override void OnDisconnectAllProfiles(ProgressTraitment workTraitment)
		{
			// The catalog calls here use the daemon's general traitment, not the one passed in.
			_WebConnectionsCatalog.DropAllConnections(_WebConnectionsCatalog.ParentDaemon._GeneralRepDaemonTraitment, this);
		}
		protected override Token OnProfilConnect(ProgressTraitment workTraitment, string no_profil)
		{
			WebServiceConnection conn = _WebConnectionsCatalog.AddConnection(_WebConnectionsCatalog.ParentDaemon._GeneralRepDaemonTraitment, this, no_profil);
			// A null connection from the catalog is passed on to the caller as a null token.
			if (conn != null)
				return conn.UsedToken;
			else
				return null;
		}
		protected override void OnProfilDisconnect(ProgressTraitment workTraitment, Token usedToken)
		{
			_WebConnectionsCatalog.DropConnection(_WebConnectionsCatalog.ParentDaemon._GeneralRepDaemonTraitment, this, usedToken);
		}


		/// <summary>
		/// Builds a new environment from the session's rights and parameters on each call, so
		/// callers never share one.
		/// </summary>
		RepEnvironment CreateRepEnvironment(WeSC.WebServiceSession forSession)
		{
			return _WebConnectionsCatalog.ParentDaemon.CreateEnvironment(forSession.UserRights, forSession.UserParams);
		}

		protected override string OnBeginTransaction(ProgressTraitment beginTransactionTraitment, WeSC.WebServiceSession forSession)
		{
			return Operation.BeginTransaction(CreateRepEnvironment(forSession));
		}

		protected override NoReturns OnCommit(ProgressTraitment commitTraitment, WeSC.WebServiceSession forSession, string transactionName)
		{
			try
			{
				RepDaemon rDaemon = _WebConnectionsCatalog.ParentDaemon;
				// The pooled connection is returned in finally whether the commit succeeds or
				// throws; the catch rethrows unchanged.
				IDbConnection conn = rDaemon.SqlPool.GetConnection(commitTraitment);
				try
				{
					return Operation.CommitTransaction(commitTraitment, CreateRepEnvironment(forSession), conn, RepJob.OperationWay.AUTOMATIC, transactionName);
				}
				finally
				{
					rDaemon.SqlPool.Delock(conn);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		protected override void OnRollback(ProgressTraitment rollbackTraitment, WeSC.WebServiceSession forSession, string transactionName)
		{
			Operation.RollBackTransaction(transactionName);
		}

		protected override NoReturns OnSave(ProgressTraitment saveTraitment, WeSC.WebServiceSession forSession, RepJob job)
		{	
			RepDaemon rDaemon = _WebConnectionsCatalog.ParentDaemon;
			RepEnvironment rEnv = CreateRepEnvironment(forSession);

			try
			{
				// A job with a transaction name is only appended to that transaction as XML, and
				// the method returns without borrowing a database connection. Failures on that
				// path are wrapped in UEG_Exception.
				if (job.NomDeTransation != "")
				{
					return Operation.AddOperation(rEnv, job.NomDeTransation, job.ToXml());
				}
			}
			catch (Exception e)
			{
				UEG_Exception E = new UEG_Exception(e, 33554541);
				throw E;
			}


			IDbConnection conn = rDaemon.SqlPool.GetConnection(saveTraitment);
			try
			{
				// Delayed jobs are stored through the borrowed connection and the daemon is
				// notified. Other jobs run immediately, and the daemon's queue is invalidated
				// afterwards.
				if ( (job.F & RepJob.OptionRepJob.PUSH_IN_DELAYED) == RepJob.OptionRepJob.PUSH_IN_DELAYED)
				{
					job.StoreForLater(saveTraitment, rEnv, conn);
					rDaemon.OnNewDelayedOperations();

					return new NoReturns();
				}
				else
				{
					Operation op = new Operation(job);
					NoReturns result = op.TraitementOperation(saveTraitment, rEnv, conn);
					rDaemon.InvalidateQueue();
					
					return result;
				}
			}
			finally
			{
				rDaemon.SqlPool.Delock(conn);
			}
		}
	}
}
