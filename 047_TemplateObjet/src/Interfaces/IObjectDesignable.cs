using System.Drawing;
using TemplateObjet.API;

namespace TemplateObjet.Interfaces
{
    /// <summary>
    /// An element that a layout designer moves and resizes with the mouse. Geometry is in points.
    /// </summary>
    public interface IObjectDesignable
    {
        /// <summary>
        /// Bounds of the element before its rotation.
        /// </summary>
        RectangleF GetBoundsInPoint();

        void SetBoundsInPoint(RectangleF Bounds);

        /// <summary>
        /// Rotation of the element around its centre, in degrees; 0 when not rotated.
        /// </summary>
        float GetOrientation();

        /// <summary>
        /// Corners of the element once rotated.
        /// </summary>
        Polygon GetPolygonInPoint();
    }
}
