/*
 * Holds a list of visibility flags for the form, wrapped in a nested class that derives from a
 * generic XML-serializable template typed on itself.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using AvForm;
using Templates;

namespace PlanAchat
{
    public partial class SaisiePLan : AvForm.VForm
    {
        #region XML
        public class Serial_Visible : TemplateObjet.SerializableXml<SaisiePLan.Serial_Visible>
        {
            public List<bool> Visible;
            public Serial_Visible(List<bool> Visible)
            {
                this.Visible = Visible;
            }
            /// <summary>
            /// Starts with an empty list rather than null, so flags can be added at once.
            /// </summary>
            public Serial_Visible()
            {
                Visible = new List<bool>();
            }
        }
        #endregion
    }
}
