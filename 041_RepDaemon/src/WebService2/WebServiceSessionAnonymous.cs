using IOLicence;
using logger;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.WebService2
{
    /// <summary>
    /// A session with no user profile: it grants only the Connected right, built once in the
    /// constructor and returned for every request. It reports "-" as its unified ID, claims no logs
    /// and sets only its ID in log information.
    /// </summary>
    public class WebServiceSessionAnonymous : WebServiceSession
    {
        Rights _Rights;

        public WebServiceSessionAnonymous(string connectName) : base(connectName)
        {
            _Rights = new Rights(false);
            _Rights.Add(CSTRights.Connected);
        }

        public override void SetLogInformation(ULog logs)
        {
            base.SetLogInformation(logs);
            // Only the session ID is filled in; the other log fields are null or zero.
            logs.SetInformation(null, 0, null, ID, null);
        }

        public override bool CheckLogOwner(ULog logs)
        {
            return false;
        }

        public override string GetUnifiedID()
        {
            return "-";
        }

        public override Rights GetRights(RepDaemon daemon, ProgressTraitment tt, ISqlConnectionsPool sqlPool)
        {
            return _Rights;
        }
    }
}
