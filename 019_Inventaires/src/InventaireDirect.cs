using System;
using AvForm;
using LoadResources;
using PlugIns;

namespace Inventaires
{
    /// <summary>
    /// Inventory over a model selection: the plug-in's selection action launches it with
    /// { TypeDonnees, filter control, control }.
    /// </summary>
    public class InventaireDirect : VForm, IPluggable
    {
        public event EventHandler EvPlugIn;

        public InventaireDirect()
        {
            Text = LoadPack.Translate("Inventaires");
        }

        public void RunPlug(PluginEntry Options, object Param)
        {
            Show();
            if (EvPlugIn != null) EvPlugIn(this, EventArgs.Empty);
        }
    }
}
