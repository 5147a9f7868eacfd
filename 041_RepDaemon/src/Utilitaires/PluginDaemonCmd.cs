using IOLicence;
using PlugIns;
using System;

namespace RepDaemon.Utilitaires {
  /// <summary>
  /// Plugin d'extension spécialisé pour la création de commande serveurs
  /// </summary>
  public class PluginDaemonCmd : PluginEntry {
    /// <summary>
    /// Pas de commande directement lançable
    /// </summary>
    /// <returns>False</returns>
    public override bool IsDirectLaunchable() {
      // Server commands are reached only through their request type, so the plugin never appears
      // as something the user can start.
      return false;
    }

    /// <summary>
    /// The rights array holds one slot whose value is the default for CSTRights, so no specific
    /// right is asked for here.
    /// </summary>
    public PluginDaemonCmd(string CmdName, Type CmdRequestType) : 
      base(CmdName, CmdRequestType, new CSTRights[1]) {
    }
  }
}
