/*
 * Registers the Splio module as a plugin named "Splio" that needs the "Splio" specific, with
 * priority 10000, no parameters and no entries.
 */
using PlugIns;


namespace Splio
{
    public class PluginParametrage : Plugin
    {
        public override void SetParamsList(TemplateObjet.ParamsControl.ParamsSet Params)
        {
			
        }

        protected override string GetSpecificsNeed()
        {
            return "Splio";
        }

        protected override int GetPriority()
        {
            return 10000;
        }

        protected override string GetName()
        {
            return "Splio";
        }

        protected override PluginEntry[] GetEntries()
        {
            // A zero-length array rather than null, so the plugin contributes no entries.
            return new PluginEntry[0];
        }
    }
}
