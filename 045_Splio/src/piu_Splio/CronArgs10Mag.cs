using System;
using System.Collections.Generic;
using TemplateObjet;

namespace piu_Splio
{
    /// <summary>
    /// Options of the store-stock export task: the stores, and when a full resynchronisation was
    /// asked (a date after the last run asks for one at the next run).
    /// </summary>
    public class CronArgs10Mag : SerializableXml<CronArgs10Mag>
    {
        public List<string> Magasins = new List<string>();
        public DateTime SynchroTotal = DateTime.MinValue;
    }
}
