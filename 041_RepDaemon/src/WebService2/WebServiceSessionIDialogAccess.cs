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
	public class WebServiceSessionIDialogAccess : WebServiceSession
	{
		public WebServiceSessionIDialogAccess() : base("Interface de dialogue", null, TimeSpan.FromHours(2))
		{
			_GrantedApi = new HashSet<string>() { "Core", "Files" };
			_Rights = new Rights(CSTRights.RIGHT_CLIENT);
		}

		public override string NoProfil { get { return null; } }

		public override bool CheckLogOwner(ULog logs)
		{
			// une session de ce type ne peut JAMAIS lire les journaux
			return false;
		}

		public override string GetUnifiedID()
		{
			// n'est utilisé que par le daemon local, donc l'utilisateur n'a pas besoin d'être identifié
			return "-";
		}

		public override Task<(HttpStatusCode code, RestApiError err)> CollectEnvironmentAsync(ProgressTraitment pgLoad, HttpResponse response)
		{
			return Task.FromResult<(HttpStatusCode, RestApiError)>((HttpStatusCode.OK, null));
		}
	}
}
