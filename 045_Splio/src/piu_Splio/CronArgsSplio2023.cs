using System;
using System.Collections.Generic;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace piu_Splio
{
    /// <summary>
    /// Options of the customer export task: where the file goes (URL, mail address and subject
    /// for a mailing), the stores, the colour code and when a full resynchronisation was asked.
    /// </summary>
    public class CronArgsSplio2023 : SerializableXml<CronArgsSplio2023>
    {
        public VNWURL URL = new VNWURL();
        public string EmailAddress = "";
        public string EmailSubject = "";
        public List<string> Magasins = new List<string>();
        public DateTime SynchroTotal = DateTime.MinValue;
        public int Couleur;
    }
}
