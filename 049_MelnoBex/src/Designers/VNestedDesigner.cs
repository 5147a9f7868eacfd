using System.ComponentModel;
using System.Windows.Forms.Design;

namespace MelnoBex.Designers
{
    /// <summary>
    /// Designer of a control that holds an inner container: the inner control that
    /// ISupportNestedDesigner gives is made designable, so that controls can be dropped into it.
    /// </summary>
    public class VNestedDesigner : ParentControlDesigner
    {
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            ISupportNestedDesigner nested = component as ISupportNestedDesigner;
            if (nested != null && nested.GetNestedControl() != null)
                EnableDesignMode(nested.GetNestedControl(), nested.GetNestedControl().Name);
        }
    }
}
