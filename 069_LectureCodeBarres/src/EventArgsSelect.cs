using System;
using System.Collections.Generic;

namespace LectureCodeBarres
{
    /// <summary>
    /// End of a barcode search: the code read and the numbers it was resolved to (articles,
    /// criteria or models, after the control's TypeRecherche); empty when the code is unknown.
    /// </summary>
    public class EventArgsSelect : EventArgs
    {
        public string Code { get; private set; }
        public List<string> Nos { get; private set; }

        public bool Trouve { get { return Nos.Count > 0; } }

        public EventArgsSelect(string Code, List<string> Nos)
        {
            this.Code = Code;
            this.Nos = Nos;
        }
    }
}
