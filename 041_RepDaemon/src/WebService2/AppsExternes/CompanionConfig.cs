using System.ComponentModel;

namespace RepDaemon.WebService2.AppsExternes
{
    /// <summary>
    /// Réglages de l'application Companion, kept as XML in the options of its external app
    /// (app_externe.options): the stores it sees, as a store filter.
    /// </summary>
    public class CompanionConfig
    {
        [Description("Filtre (XML) des magasins envoyés à l'application ; tous si vide")]
        public string MagasinXMLFilter = "";
    }
}
