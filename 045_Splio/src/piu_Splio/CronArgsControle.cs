using System;
using System.Collections.Generic;
using TemplateObjet;

namespace piu_Splio
{
    /// <summary>
    /// Options of the customer-data check task: the stores, what is checked (e-mail, phone
    /// against name, invalid phone), and when a full pass was asked.
    /// </summary>
    public class CronArgsControle : SerializableXml<CronArgsControle>
    {
        public List<string> Magasins = new List<string>();
        public DateTime SynchroTotal = DateTime.MinValue;
        public bool Email;
        public bool TelNom;
        public bool TelInvalide;
    }
}
