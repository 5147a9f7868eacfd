/*
 * Supplies the plug-in's name, priority and specifics key to the Plugin base class through
 * overrides. SetParamsList only forwards to the base.
 */
using PlugIns;
using MelnoBex;
using LienSGBDM;
using LoadResources;
using AvForm;
using TemplateObjet;

namespace Jaldadex
{
    /// <summary>
    /// Registers the Jaldadex module with the plug-in host.
    /// </summary>
    public class PluginParametrage : Plugin
    {
        #region AUTRE

        public override void SetParamsList(TemplateObjet.ParamsControl.ParamsSet Params)
        {
            base.SetParamsList(Params);
        }

        protected override string GetSpecificsNeed()
        {
            return "jaldadex";
        }
        protected override int GetPriority()
        {
            return 10000;
        }

        protected override string GetName()
        {
            return "Jaldadex";
        }

        #endregion

        /// <summary>
        /// Returns a zero-length array, so the plug-in contributes no entries.
        /// </summary>
        protected override PluginEntry[] GetEntries()
        {
            string titre = LoadPack.Translate("A&nalyses") + "|";

            return new PluginEntry[0];
        }
    }
}
