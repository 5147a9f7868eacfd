using System;
using System.Windows.Forms;
using IOLicence;

namespace PlugIns
{
    /// <summary>
    /// Entrée de menu qui ouvre une fenêtre ; sans type, l'entrée ne lance rien.
    /// </summary>
    public class VFormPluginEntry : PluginMenuEntry
    {
        public VFormPluginEntry(string RefPriority, string MenuPath, string Image, Type FormType, params CSTRights[] Rights) :
            base(RefPriority, MenuPath, Image, FormType, Rights)
        {
        }

        /// <summary>
        /// Opens the window when licence and rights allow it; other objects are launched as a
        /// plugin.
        /// </summary>
        public override void Launch(object Param)
        {
            if (CallEntry == null || !typeof(Form).IsAssignableFrom(CallEntry))
            {
                base.Launch(Param);
                return;
            }
            try
            {
                if (this.Control(ParentPlugin.Manager.Licence, ParentPlugin.Manager.Rights))
                    ((Form)CreatePluginObject()).Show();
            }
            catch (Exception e)
            {
                logger.ULog.AppLog.Error(e, "Lancement du plugin");
            }
        }
    }
}
