/*
 * Session owned by a service rather than a user: it carries the service number and NUR, has no
 * profile, tags logs with the service number and claims only that service's logs. Environment
 * collection finishes at once with OK and no error, so there is nothing to load for it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using EmbeddedHttpServer.Constants;
using EmbeddedHttpServer.Core;

using IOLicence;

using logger;

using norroZo;
using norroZo.Core;
using norroZo.Right;

using RepGestionBase;

using TemplateObjet;

using WebServiceCore;
using WebServiceCore.RestApi;

namespace RepDaemon.WebService2
{
	public class WebServiceSessionService : WebServiceSession
	{
		#region Attributes

		private readonly string _NoService;
		public string NoService { get => _NoService; }

		private int _NUR;
		public int NUR { get => _NUR; }

		public override string NoProfil { get { return null; } }

		#endregion
		#region Construct

		public WebServiceSessionService(string connectName, string no_service, string serviceName, int nur) : base(connectName, null, null)
		{
			_NUR = nur;
			_NoService = no_service;
			// A service session is granted only these three API names.
			_GrantedApi = new HashSet<string>(new string[] { "Core", "Files", "Replication" });
			Rename($"#{LocalSessionNumber} : {serviceName} (NUR {nur})");
		}

		public override void SetLogInformation(ULog logs)
		{
			base.SetLogInformation(logs);
			logs.SetInformation(no_service: _NoService);
		}

		public override bool CheckLogOwner(ULog logs)
		{
			return logs.IsForService(_NoService);
		}

		public override string GetUnifiedID()
		{
			// The ID is the service number behind a "service:" prefix, so service "12" gives
			// "service:12".
			return $"service:{_NoService}";
		}

		public override Task<(HttpStatusCode code, RestApiError err)> CollectEnvironmentAsync(ProgressTraitment pgLoad, HttpResponse response)
		{
			return Task.FromResult<(HttpStatusCode, RestApiError)>((HttpStatusCode.OK, null));
		}

		#endregion
	}
}
