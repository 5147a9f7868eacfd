using System;

namespace PlugIns
{
    /// <summary>
    /// Point d'entrée d'un objet de plugin
    /// </summary>
    public interface IPluggable
    {
        /// <summary>
        /// Event exposed by a plugin object.
        /// </summary>
        event EventHandler EvPlugIn;
        /// <summary>
        /// Param is the caller's launch argument; PluginComportement passes its environment here.
        /// </summary>
        void RunPlug(PluginEntry Options, object Param);
    }
}
