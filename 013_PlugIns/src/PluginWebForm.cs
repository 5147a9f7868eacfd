/*
 * Describes a plugin entry bound to a web form type, with a display name, an icon name and a
 * launch-once flag.
 */
using System;
using LoadResources;
using IOLicence;

namespace PlugIns
{
    /// <summary>
    /// Un "PluginWebForm" est un plugin associé à une web-app
    /// </summary>
    public class PluginWebForm : PlugIns.PluginEntry
    {
        public readonly LString WebFormName;
        public readonly string IconName;
        public readonly bool LaunchOneTime = true;

        /// <summary>
        /// The base entry name is typeOfWForm.FullName, so a null type throws before the body runs.
        /// </summary>
        public PluginWebForm(Type typeOfWForm, LString webFormName, string image, bool launchOneTime = true, params CSTRights[] rights)
            :base(typeOfWForm.FullName, typeOfWForm, rights)
        {
            WebFormName = webFormName;
            IconName = image;
            // True unless the caller passes false.
            LaunchOneTime = launchOneTime;
        }

    }
}
