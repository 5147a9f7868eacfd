/*
 * Declares an update-processing plugin entry that only forwards its name, type and rights to the
 * base and cannot be launched directly.
 */
using System;
using IOLicence;
using TemplateObjet;

namespace PlugIns
{
    public class PluginMAJTraitment : PluginEntry
    {
        public override bool IsDirectLaunchable()
        {
            return false;
        }

        public PluginMAJTraitment(string MAJModuleName, Type MAJObjectType, params CSTRights[] Rights) :
            base(MAJModuleName, MAJObjectType, Rights)
        {
        }
    }
}
