/*
 * Registers a web plugin named "sysinfo" that exposes fourteen pages. Each page is an entry
 * pairing a two-level label with the type of its page module. Labels take the form "group|page",
 * with one group for system information and one for logs. The array built in GetEntries therefore
 * sets which pages exist, their order and their grouping.
 */
using LoadResources;

namespace RepDaemon
{
    public class WebPlugins : PlugIns.Plugin
    {
        /// <summary>
        /// Unlike the entry labels, the name is a fixed literal and does not pass through LoadPack.
        /// </summary>
        protected override string GetName()
        {
            return "sysinfo";
        }

        /// <summary>
        /// Builds a new array on every call, so the labels are computed again each time rather than
        /// cached.
        /// </summary>
        protected override PlugIns.PluginEntry[] GetEntries()
        {
            // Each group label is computed once and prefixed to every entry of its group, so
            // changing one of these strings renames a whole group.
            string trad = LoadPack.PseudoTranslate("Informations Système");
            string tradLogs = LoadPack.PseudoTranslate("Journaux");
            // Each label is "group|page", so entries sharing the text before the pipe belong
            // together. Ten entries fall under the system information group, followed by four
            // under the logs group. The array order is the order in which the entries are
            // returned. Each module is given as a Type, not as an instance. Adding a page means
            // adding one PluginIDialModule here with its group prefix.
            return new PlugIns.PluginEntry[] {
                new PlugIns.Addons.PluginIDialModule(
                    trad + "|" + LoadPack.PseudoTranslate("Accueil"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoHome)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    trad + "|" + LoadPack.PseudoTranslate("Réplication"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoReplication)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    trad + "|" + LoadPack.PseudoTranslate("Nettoyage Rep."),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoCarteReplication)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    trad + "|" + LoadPack.PseudoTranslate("Licence"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoLicence)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    trad + "|" + LoadPack.PseudoTranslate("Processus"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoProcessList)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    trad + "|" + LoadPack.PseudoTranslate("Connexions"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoSlotsList)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    trad + "|" + LoadPack.PseudoTranslate("Base de données"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoDB)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    trad + "|" + LoadPack.PseudoTranslate("Tâches automatisées"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoCronTab)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    trad + "|" + LoadPack.PseudoTranslate("Transferts en cours"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoTransfert)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    trad + "|" + LoadPack.PseudoTranslate("Statistiques réseau"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoStatsLinks)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    tradLogs + "|" + LoadPack.PseudoTranslate("Consultation"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoLogs)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    tradLogs + "|" + LoadPack.PseudoTranslate("Consultation inversée"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoInvertLogs)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    tradLogs + "|" + LoadPack.PseudoTranslate("Téléchargement"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoLogsDownload)
                ),
                new PlugIns.Addons.PluginIDialModule(
                    tradLogs + "|" + LoadPack.PseudoTranslate("Opérations en erreur"),
                    typeof(EmbeddedWeb.WebPluginSysInfo.WebPluginSysInfoOpError)
                )
            };
        }
    }
}
