/*
 * Represents a web service session opened by an external application rather than by a user. Its
 * profile, log tagging, log ownership check and unified ID all come from the app's
 * MetierAppExterne record. Environment collection is always refused for these sessions.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using EmbeddedHttpServer.Core;
using RepGestionBase;
using TemplateObjet;
using WebServiceCore.RestApi;
using norroZo.Core;
using WebServiceCore;

namespace RepDaemon.WebService2
{
    public class WebServiceSessionApp : WebServiceSession
    {
        /// <summary>
        /// Informations relatives à l'user logué
        /// </summary>
        private readonly MetierAppExterne _AppInfos;
        public MetierAppExterne AppInfos { get { return _AppInfos; } }
        /// <summary>
        /// The profile comes from the app's own setting, not from a logged-in user.
        /// </summary>
        public override string NoProfil { get { return _AppInfos.GetAppExterneNoProfil(); } }
        public WebServiceSessionApp(string connectName, MetierAppExterne appInfos)
            : base(connectName, null)
        {
            _AppInfos = appInfos;

            // The session is renamed so it can be identified by its local number and the app's
            // name.
            Rename(String.Format("#{0} : {1}", LocalSessionNumber, _AppInfos.GetAppExterneNom()));
        }

        public override void SetLogInformation(logger.ULog logs)
        {
            base.SetLogInformation(logs);
            // Log entries are tagged with the app number and session number, on top of what the
            // base class sets.
            logs.SetInformation(null, _AppInfos.GetAppExterneNo(), null, LocalSessionNumber, null);
        }

        public override bool CheckLogOwner(logger.ULog logs)
        {
            return logs.IsForApp(_AppInfos.GetAppExterneNo());
        }

        public override string GetUnifiedID()
        {
            // The "app:" prefix keeps app IDs apart from IDs of other session kinds.
            return "app:" + _AppInfos.GetAppExterneNo();
        }

        public override Task<(HttpStatusCode code, RestApiError err)> CollectEnvironmentAsync(ProgressTraitment pgLoad, HttpResponse response)
        {
            // App sessions always get 403 with an error and never collect the environment.
            return Task.FromResult((HttpStatusCode.Forbidden, new RestApiError("Accès interdit")));
        }
    }
}
