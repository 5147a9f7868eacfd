/*
 * Web controller for the "home" page: it renders Home.cshtml full screen under the title
 * "Accueil", and its LectureRights constant names the no-rights-needed right.
 */
using EmbeddedHttpServer;
using LoadResources;
using WebServiceCore.API;
using RepGestionBase;

namespace RepDaemon.WebService2.WebControleur
{
    [PHCAPI]
    [PHCAPIDoc(GroupName = "Home")]
    public class Home : ConnecteurWebFrom, IPHCAPI
    {
        public const string NamePage = "home";
        private const string LectureRights = "droit:NoRightsNeeded";

        public Home()
        {
            NamecsHtml = "Home.cshtml";
            Titre = "Accueil";
            GuildCache = "{CDC40530-8728-4FB0-ACE2-55128431F6F5}";
            EcranFull = true;
        }

    }
}
