/*
 * Declares the daemon as a plugin named "RepDaemon". At initialization it registers UpdatePolaris
 * as an extra type for the XML serialization of RepQueuedWork. It also exposes the scheduled tasks
 * and the web controller the host can list, and adds two network parameters to the parameter set.
 * Both overridden setup methods call the base class first, so these additions come on top of what
 * it already defines.
 */
using System;

using TemplateObjet.ParamsControl;
using PlugIns;
using IOLicence;
using RepCommon;
using LoadResources;
using EmbeddedHttpServer;
using RepDaemon.WebService2;

using RepDaemon.TachesCron;

namespace RepDaemon
{
    /// <summary>
    /// Plugin de démarrage du Daemon
    /// </summary>
    public class PlugInfos : Plugin
    {
        public PlugInfos() : base()
        {
        }
        /// <summary>
        /// Délivre le nom du plugin
        /// </summary>
        /// <returns></returns>
        protected override string GetName()
        {
            return "RepDaemon";
        }

        protected override void OnInitialization()
        {
            base.OnInitialization();

            // Adds UpdatePolaris to the types SerializableXml handles for RepQueuedWork, done once
            // here after the base initialization; the array form lets several types be given in
            // one call.
            TemplateObjet.SerializableXml<RepCommon.RepQueuedWork>.AddInheritance( new Type[] { typeof(UpdatePolaris) });

            return ;
        }

        /// <summary>
        /// Délivre la liste des plugins de ce signifiants.
        /// </summary>
        /// <returns></returns>
        protected override PluginEntry[] GetEntries()
        {

            // Six cron tasks and one web controller. Each task label and category goes through
            // LoadPack.Translate, an empty string gives no configuration control, and an empty
            // rights array requires no right. The live message task is built without a category
            // argument. The "fichephoto" controller answers at "/fichephoto" once attached,
            // because PluginWebControler.Attach lowercases the name.
            return new PluginEntry[] {
                new PluginCronTache( LoadPack.Translate("Renvoi opérations"), typeof(RepostOperations), "", LoadPack.Translate("Système/Réplication"), new IOLicence.CSTRights[] { }),
                new PluginCronTache( LoadPack.Translate("Envoyer un live message"), typeof(LiveMessage), "CronDesigner.CronTabConfControls.ArgsMessageConf", new IOLicence.CSTRights[] { IOLicence.CSTRights.Message }),
                new PluginCronTache( LoadPack.Translate("Sauvegarde de la base"), typeof(SaveBDD), "CronDesigner.CronTabConfControls.ArgsSaveBDDConf", LoadPack.Translate("Système/Base de données"),new IOLicence.CSTRights[] { IOLicence.CSTRights.ADMIN }),
                new PluginCronTache( LoadPack.Translate("Générer une analyse"), typeof(MReport), "CronDesigner.CronTabConfControls.ArgsMReportConf",  LoadPack.Translate("Editions"), new IOLicence.CSTRights[] { }),
                new PluginCronTache( LoadPack.Translate("Maintenance de la base"), typeof(BDDMaintenance), "", LoadPack.Translate("Système/Base de données"), new IOLicence.CSTRights[] { }),
                new PluginCronTache( LoadPack.Translate("Resynchronisation générale de la base"), typeof(GeneralResync), "", LoadPack.Translate("Système/Base de données"), new IOLicence.CSTRights[] { CSTRights.Resynchronisation }),new PluginWebControler("fichephoto", typeof(WebService2.WebControleur.FichePhoto), CSTRights.Visualisation)
            };
        }
        /// <summary>
        /// Définition des paramètres réseaux
        /// </summary>
        /// <param name="Params"></param>
        public override void SetParamsList(ParamsSet Params)
        {
            base.SetParamsList(Params);
            
            // Both parameters are integers defaulting to 0, stored at the AAController location in
            // the "Network" group; autoport has an empty description.
            Params.AddParam(new Param("Network", "autoport", "Distribution automatique de ports",
                        ParamType.Int, 0, ParamLocation.AAController, ""));            
            Params.AddParam(new Param("Network", "service_port", "Port de service HTTPS",
                        ParamType.Int, 0, ParamLocation.AAController, "Port du service HTTPS"));

        }


    }//PlugInfos
}
