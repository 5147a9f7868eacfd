using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

namespace MelnoBex.Designers
{
    /// <summary>
    /// Editor of an icon-pack name in the designer's property grid: the name is typed as text and
    /// the icon it names is shown beside it.
    /// </summary>
    public class LoadPackImageDesigner : UITypeEditor
    {
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            string name = e.Value as string;
            if (string.IsNullOrEmpty(name))
                return;
            using (Image image = LoadResources.LoadPack.Images(name, e.Bounds.Height))
                e.Graphics.DrawImage(image, e.Bounds);
        }
    }
}
