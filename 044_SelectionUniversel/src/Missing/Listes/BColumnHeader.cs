using System.ComponentModel;
using System.Drawing;

namespace Listes
{
    public partial class BColumnHeader
    {
        /// <summary>
        /// Alignment of the cells that a designer gives; the list draws them as Alignement says.
        /// </summary>
        [DefaultValue(ContentAlignment.MiddleLeft)]
        public ContentAlignment ColAlign { get; set; } = ContentAlignment.MiddleLeft;
    }
}
