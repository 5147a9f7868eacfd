using System;
using AvForm;
using LoadResources;
using PlugIns;

namespace Gueltes
{
    /// <summary>
    /// Defines an incentive plan over a selection of models or customers: the selection actions of
    /// the plug-in launch it with { TypeDonnees, filter control, control }.
    /// </summary>
    public class DefinePlan : VForm, IPluggable
    {
        public event EventHandler EvPlugIn;

        /// <summary>
        /// The kind of selection it was launched on (models or customers).
        /// </summary>
        public PluginSelectList.TypeParam TypeDonnees;

        public DefinePlan()
        {
            Text = LoadPack.Translate("Plan de gueltes");
        }

        public void RunPlug(PluginEntry Options, object Param)
        {
            object[] args = Param as object[];
            if (args != null && args.Length > 0 && args[0] is PluginSelectList.TypeParam)
                TypeDonnees = (PluginSelectList.TypeParam)args[0];
            Show();
            if (EvPlugIn != null) EvPlugIn(this, EventArgs.Empty);
        }
    }
}
