/*
 * Shows a page of ViewportBounds points, scaled to fit inside a pixel margin; host code draws on
 * it through render events, and the user selects, moves and resizes IObjectDesignable items with
 * the mouse. Each paint recomputes the page's on-screen rectangle, draws shadow, page and optional
 * background image, then raises BeginRender, Rendering with a PdfSharp XGraphics mapped to points,
 * and EndRender, and outlines the selection last. The mouse handlers convert pixels back to points
 * using the rectangle from the last paint. Button down picks an object and an action, each move
 * applies deltas to its bounds, and button up commits the selection and raises the change events.
 * View mode turns off selection, the outline and all mouse editing.
 */
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using MelnoBex;
using TemplateObjet.API;
using TemplateObjet.Interfaces;

namespace DesignProgress
{
    public class ObjectDesigner : VUserControl
    {
        public delegate void ObjectDesignerRenderAsyncEventHandler(ObjectDesigner Designer);
        /// <summary>
        /// Rendering receives an XGraphics already translated to the page's top-left corner and
        /// scaled so that one unit is one viewport point, clipped to the page.
        /// </summary>
        public delegate void ObjectDesignerRenderEventHandler(ObjectDesigner Designer, XGraphics Graph);
        public delegate void ObjectDesignerSelectChangeEventHandler(ObjectDesigner Designer, IObjectDesignable Selected);

        /// <summary>
        /// Corners are named by compass with y growing downward, so SE is the bottom-right handle
        /// and NW the top-left one.
        /// </summary>
        private enum UIAction
        {
            None = 0,
            Move = 1,
            SizeSE = 2,
            SizeNE = 3,
            SizeSW = 4,
            SizeNW = 5
        }

        private bool _ViewModeOnly;
        private Image _Background_img;
        private bool _ShowBackground = true;
        private UIAction _current_action = UIAction.None;
        /// <summary>
        /// Selection shown with the crimson outline; MouseDown and MouseUp can change it without
        /// going through SelectObject.
        /// </summary>
        private IObjectDesignable _SelectedObject;
        /// <summary>
        /// Last selection reported through SelectChange; MouseUp compares against it so the event
        /// fires only on a real change, and SelectObject does not update it.
        /// </summary>
        private IObjectDesignable _OldSelectedObject;
        /// <summary>
        /// Object under an active drag, set on left button down and cleared on button up; while it
        /// is non-null MouseMove edits its bounds.
        /// </summary>
        private IObjectDesignable _SelectedObjectForManipulation;
        private IObjectDesignable _HoverObject;
        /// <summary>
        /// Page rectangle in control pixels, rebuilt by _ComputeLayout at every paint and reused by
        /// TranslatePoint for hit testing between paints.
        /// </summary>
        private Rectangle pixSurface_Affichage;
        private int _marge_visuelle = 32;
        public float DpiX = 300, DpiY = 300;
        /// <summary>
        /// Page size in points, the unit of object bounds, the XGraphics scale and the clamping in
        /// MouseMove.
        /// </summary>
        private SizeF _ViewportBounds = new SizeF(300, 300);
        private Size _pixZoneDessin;
        private IContainer components;
        public readonly List<IObjectDesignable> Objects = new List<IObjectDesignable>();
        /// <summary>
        /// Last mouse position in points; MouseMove derives each drag delta from it before
        /// overwriting it.
        /// </summary>
        public PointF RealMousePosition = new Point();
        private VerticalAlignment _VerticalAlignment = VerticalAlignment.Center;
        [Description("Evènement se produisant avant chaque rendu"), Category("Comportement")]
        public event ObjectDesignerRenderAsyncEventHandler BeginRender;
        [Description("Evènement se produisant pour chaque rendu"), Category("Comportement")]
        public event ObjectDesignerRenderEventHandler Rendering;
        [Description("Evènement se produisant après chaque rendu"), Category("Comportement")]
        public event ObjectDesignerRenderAsyncEventHandler EndRender;
        [Description("Evènement se produisant lorsque l'utilisateur change de sélection"), Category("Comportement")]
        public event ObjectDesignerSelectChangeEventHandler SelectChange;
        [Description("Obtient ou définit une image de fond pour aider au design"), Category("Theme")]
        public Image BackgroundImg
        {
            get
            {
                return _Background_img;
            }
            set
            {
                _Background_img = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The setter does not invalidate, so a new size shows at the next repaint.
        /// </summary>
        public SizeF ViewportBounds
        {
            get
            {
                return _ViewportBounds;
            }
            set
            {
                _ViewportBounds = value;
            }
        }

        [Description("Obtient ou définit le nombre de pixel pour la marge du contrôle (plus joli)"), Category("Theme")]
        public int VisualMarge
        {
            get
            {
                return _marge_visuelle;
            }
            set
            {
                _marge_visuelle = value;
                Invalidate();
            }
        }

        public IObjectDesignable HoverObject
        {
            get
            {
                return _HoverObject;
            }
        }

        public IObjectDesignable SelectedObject
        {
            get
            {
                return _SelectedObject;
            }
        }

        public bool ViewMode
        {
            get
            {
                return _ViewModeOnly;
            }
            set
            {
                _ViewModeOnly = value;
            }
        }

        public bool ShowBackground
        {
            get
            {
                return _ShowBackground;
            }
            set
            {
                _ShowBackground = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Chooses whether the page sits at the top, centre or bottom of the free area; like
        /// ViewportBounds it applies at the next repaint.
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return _VerticalAlignment;
            }
            set
            {
                _VerticalAlignment = value;
            }
        }

        public ObjectDesigner()
        {
            InitializeComponent();
        }

        [Description("Se produit lorsque l'utilisateur à fini de modifier un élément"), Category("Comportement")]
        public event EventHandler ItemChanged;

        /// <summary>
        /// Null clears the selection, an object outside Objects leaves it unchanged, and both still
        /// repaint; in view mode the call does nothing.
        /// </summary>
        public void SelectObject(IObjectDesignable se)
        {
            if (_ViewModeOnly)
                return;

            if (se == null)
            {
                _SelectedObject = null;
            }
            else if (Objects.Contains(se))
            {
                _SelectedObject = se;
            }

            Invalidate();
        }

        /// <summary>
        /// Fits the largest rectangle with the viewport's aspect ratio into the control minus the
        /// margin on every side. Example: zone 400x200 pixels and viewport 100x100 give ratio 1, a
        /// first guess of 400x400, then the height crop of 0.5 gives 200x200, placed 100 pixels
        /// right of the margin when centred.
        /// </summary>
        private void _ComputeLayout()
        {
            _pixZoneDessin = new Size(Width - _marge_visuelle * 2, Height - _marge_visuelle * 2);
            // Starts from the full zone; one side is then derived from the other through the ratio
            // r.
            Size WorkSize = new Size(_pixZoneDessin.Width, _pixZoneDessin.Height);
            float r = _ViewportBounds.Width / _ViewportBounds.Height;
            if (r < 0f)
            {
                WorkSize.Width = (int)(WorkSize.Height * r);
            }
            else
            {
                WorkSize.Height = (int)(WorkSize.Width / r);
            }


            // Either crop scales both sides by the same factor, so the aspect ratio is kept while
            // the rectangle shrinks to fit the zone.
            if (_pixZoneDessin.Width < WorkSize.Width)
            {
                double crop = (double)_pixZoneDessin.Width / WorkSize.Width;
                WorkSize.Width = (int)(WorkSize.Width * crop);
                WorkSize.Height = (int)(WorkSize.Height * crop);
            }
            if (_pixZoneDessin.Height < WorkSize.Height)
            {
                double crop = (double)_pixZoneDessin.Height / WorkSize.Height;
                WorkSize.Width = (int)(WorkSize.Width * crop);
                WorkSize.Height = (int)(WorkSize.Height * crop);
            }
            if (_VerticalAlignment == VerticalAlignment.Center)
            {
                pixSurface_Affichage = new Rectangle(new Point(_marge_visuelle + (_pixZoneDessin.Width - WorkSize.Width) / 2, _marge_visuelle + (_pixZoneDessin.Height - WorkSize.Height) / 2), WorkSize);
            }
            else if (_VerticalAlignment == VerticalAlignment.Bottom)
            {
                // Bottom alignment pushes the page down until only the bottom margin remains under
                // it.
                pixSurface_Affichage = new Rectangle(new Point(_marge_visuelle + (_pixZoneDessin.Width - WorkSize.Width) / 2, (_marge_visuelle + (_pixZoneDessin.Height - WorkSize.Height))), WorkSize);
            }
            else
            {
                // Any other alignment keeps the page just under the top margin.
                pixSurface_Affichage = new Rectangle(new Point(_marge_visuelle + (_pixZoneDessin.Width - WorkSize.Width) / 2, _marge_visuelle), WorkSize);
            }

        }

        /// <summary>
        /// Left empty so the default background erase is skipped; OnPaint clears the whole surface
        /// itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.CompositingMode = CompositingMode.SourceOver;
            g.CompositingQuality = CompositingQuality.HighQuality;
            // Layout is recomputed on every paint, which is what makes SizeChanged's Invalidate
            // enough to follow a resize.
            _ComputeLayout();
            g.Clear(SystemColors.AppWorkspace);
            // A zero or negative viewport or a margin larger than the control leaves only the
            // cleared workspace colour.
            if (_ViewportBounds.Width <= 0f || _ViewportBounds.Height <= 0f || _pixZoneDessin.Width <= 0 || _pixZoneDessin.Height <= 0)
            {
                return;
            }

            // Builds a drop shadow shifted 5 pixels right and down, with a rounded right and
            // bottom side, whose gradient is black toward the lower-right and fades to fully
            // transparent at its edge.
            using (GraphicsPath path = new GraphicsPath())
            {
                path.StartFigure();
                float thickness = 5f;
                RectangleF shadow = pixSurface_Affichage;
                shadow.X += 5f;
                shadow.Y += 5f;
                path.AddLine(new PointF(shadow.Left, shadow.Top), new PointF(shadow.Right, shadow.Top));
                path.AddArc(new RectangleF(new PointF(shadow.Right - thickness, shadow.Top), new SizeF(thickness * 2f, thickness * 2f)), 270f, 90f);
                path.AddArc(new RectangleF(new PointF(shadow.Right - thickness, shadow.Bottom - thickness), new SizeF(thickness * 2f, thickness * 2f)), 0f, 90f);
                path.AddArc(new RectangleF(new PointF(shadow.Left, shadow.Bottom - thickness), new SizeF(thickness * 2f, thickness * 2f)), 90f, 90f);
                path.CloseFigure();
                using (PathGradientBrush b = new PathGradientBrush(path))
                {
                    b.CenterPoint = new PointF(shadow.Left + (int)(shadow.Width * 0.75), shadow.Top + (int)(shadow.Height * 0.75));
                    b.CenterColor = Color.Black;
                    Color edge = Color.FromArgb(0, Color.Black);
                    b.SurroundColors = new Color[1] { edge };
                    b.FocusScales = new PointF(0.9f, 0.9f);
                    g.FillPath(b, path);
                }
            }
            g.FillRectangle(Brushes.White, pixSurface_Affichage);
            // The border is drawn one pixel outside the page so the clip set next does not cut it
            // off.
            g.DrawRectangle(Pens.Black, pixSurface_Affichage.X - 1, pixSurface_Affichage.Y - 1, pixSurface_Affichage.Width + 2, pixSurface_Affichage.Height + 2);
            // Clipping keeps the background image, host drawing and selection outline inside the
            // page.
            g.Clip = new Region(pixSurface_Affichage);
            if (_Background_img != null && _ShowBackground)
            {
                g.DrawImage(_Background_img, pixSurface_Affichage);
            }

            XGraphics gr = XGraphics.FromGraphics(g, new XSize(1.0, 1.0));
            gr.SmoothingMode = XSmoothingMode.HighQuality;
            gr.TranslateTransform(pixSurface_Affichage.X, pixSurface_Affichage.Y);
            // XUnit.FromPoint(w).Inch times 72 turns points into inches and back, so each factor
            // is page pixels per viewport point, and host code draws directly in points.
            gr.ScaleTransform((double)pixSurface_Affichage.Width / (XUnit.FromPoint(_ViewportBounds.Width).Inch * 72.0), (double)pixSurface_Affichage.Height / (XUnit.FromPoint(_ViewportBounds.Height).Inch * 72.0));
            if (BeginRender != null)
            {
                BeginRender(this);
            }

            if (Rendering != null)
            {
                Rendering(this, gr);
            }

            if (EndRender != null)
            {
                EndRender(this);
            }

            // The outline is drawn in the object's own rotated frame: the origin moves to the
            // centre of its bounds, rotates by its orientation, and a rectangle centred on that
            // origin is stroked.
            if (_SelectedObject != null && !_ViewModeOnly)
            {
                RectangleF BoundsInPoint = _SelectedObject.GetBoundsInPoint();
                using (Pen p = new Pen(Color.FromArgb(160, Color.Crimson), 1f))
                {
                    XRect rect = new XRect(-BoundsInPoint.Width / 2f, -BoundsInPoint.Height / 2f, BoundsInPoint.Width, BoundsInPoint.Height);
                    gr.TranslateTransform(BoundsInPoint.X + BoundsInPoint.Width / 2f, BoundsInPoint.Y + BoundsInPoint.Height / 2f);
                    gr.RotateTransform(_SelectedObject.GetOrientation());
                    gr.DrawRectangle(p, rect);
                }
            }
        }

        /// <summary>
        /// Inverse of the paint mapping, from control pixels to viewport points. Example: a page at
        /// x 132 that is 200 pixels wide for 100 points maps mouse x 232 to (232 - 132) / 2 = 50.
        /// </summary>
        private PointF TranslatePoint(Point CurrentPoint)
        {
            PointF result = new Point();
            result.X = (CurrentPoint.X - pixSurface_Affichage.X) / (float)(pixSurface_Affichage.Width / _ViewportBounds.Width);
            result.Y = (CurrentPoint.Y - pixSurface_Affichage.Y) / (float)(pixSurface_Affichage.Height / _ViewportBounds.Height);
            return result;
        }

        private void ChangeMouseCursor(Cursor cursor)
        {
            if (Cursor != cursor)
            {
                Cursor = cursor;
            }
        }

        /// <summary>
        /// Picks a resize corner or Move from where the point falls in the object's unrotated
        /// bounds; callers have already found the point inside the object. Each corner handle is 5
        /// percent of the width and height, at least 2 points.
        /// </summary>
        private UIAction ActionSelect(PointF MouseReal, IObjectDesignable Obj)
        {
            RectangleF CurrentRect = Obj.GetBoundsInPoint();

            float frame_action = CurrentRect.Width * 0.05f;
            float frame_action_y = CurrentRect.Height * 0.05f;
            if (frame_action < 2)
            {
                frame_action = 2;
            }
            if (frame_action_y < 2)
            {
                frame_action_y = 2;
            }
            // Shrinks the test rectangle to the bottom-right handle. Example: bounds (10, 10, 100,
            // 40) give handles 5 by 2, so SE covers x 105 to 110 and y 48 to 50.
            CurrentRect.X += (CurrentRect.Width - frame_action);
            CurrentRect.Y += (CurrentRect.Height - frame_action_y);
            CurrentRect.Width = frame_action;
            CurrentRect.Height = frame_action_y;
            if (CurrentRect.Contains(MouseReal))
            {
                return UIAction.SizeSE;
            }
            RectangleF bounds = Obj.GetBoundsInPoint();
            // Moves the same handle box up to the top edge for NE, then left for NW, keeping its
            // size.
            CurrentRect.Y = bounds.Y;
            if (CurrentRect.Contains(MouseReal))
            {
                return UIAction.SizeNE;
            }
            CurrentRect.X = bounds.X;
            if (CurrentRect.Contains(MouseReal))
            {
                return UIAction.SizeNW;
            }
            CurrentRect.X = bounds.X;
            // Y is still the top edge here, so adding height minus handle height drops the box to
            // the bottom-left corner; in the example it lands at y 48.
            CurrentRect.Y += (bounds.Height - frame_action_y);
            if (CurrentRect.Contains(MouseReal))
            {
                return UIAction.SizeSW;
            }
            return UIAction.Move;
        }

        private void ObjectDesigner_MouseDown(object sender, MouseEventArgs e)
        {
            if (!_ViewModeOnly)
            {
                ChangeMouseCursor(Cursors.Cross);
                // A drag starts only with the left button and only when none is in progress; other
                // buttons just set the cross cursor.
                if (_SelectedObjectForManipulation == null && (e.Button & MouseButtons.Left) > MouseButtons.None)
                {
                    PointF MouseReal = TranslatePoint(e.Location);
                    // The loop has no break, so when objects overlap the last one in Objects
                    // containing the point wins.
                    foreach (IObjectDesignable obj2 in Objects)
                    {
                        // Unrotated objects are hit tested against their bounds, rotated ones
                        // against their polygon.
                        if (obj2.GetOrientation() == 0f)
                        {
                            if (obj2.GetBoundsInPoint().Contains(MouseReal))
                            {
                                _SelectedObjectForManipulation = obj2;
                                _SelectedObject = _SelectedObjectForManipulation;
                                ChangeMouseCursor(Cursors.SizeAll);
                                _current_action = ActionSelect(MouseReal, obj2);
                            }
                        }
                        else if (obj2.GetPolygonInPoint().IsInside(MouseReal))
                        {
                            _SelectedObjectForManipulation = obj2;
                            _SelectedObject = _SelectedObjectForManipulation;
                            ChangeMouseCursor(Cursors.SizeAll);
                            _current_action = ActionSelect(MouseReal, obj2);
                        }
                    }
                }
            }
        }

        private void ObjectDesigner_MouseUp(object sender, MouseEventArgs e)
        {
            if (!_ViewModeOnly)
            {
                // Ending a click on empty space clears the selection, because no drag object was
                // set on button down.
                _SelectedObject = _SelectedObjectForManipulation;
                _SelectedObjectForManipulation = null;
                ChangeMouseCursor(Cursors.Cross);
                Invalidate();
                // ItemChanged is raised on every button up in edit mode, whether or not anything
                // moved.
                if (ItemChanged != null)
                {
                    ItemChanged(this, e);
                }

                if (_SelectedObject != _OldSelectedObject)
                {
                    _OldSelectedObject = _SelectedObject;
                    if (SelectChange != null)
                    {
                        SelectChange(this, _SelectedObject);
                    }
                }
            }
        }

        private void ObjectDesigner_MouseMove(object sender, MouseEventArgs e)
        {
            if (ViewMode)
            {
                return;
            }
            // The delta is taken in points from the previous move, so each event applies only the
            // motion since the last one.
            PointF MouseReal = TranslatePoint(e.Location);
            float difference_move_x = MouseReal.X - RealMousePosition.X;
            float difference_move_y = MouseReal.Y - RealMousePosition.Y;
            RealMousePosition.X = MouseReal.X;
            RealMousePosition.Y = MouseReal.Y;
            _HoverObject = null;
            // Unlike MouseDown, hover stops at the first object containing the point.
            foreach (IObjectDesignable obj2 in Objects)
            {
                if (obj2.GetOrientation() == 0f)
                {
                    if (!obj2.GetBoundsInPoint().Contains(MouseReal))
                    {
                        continue;
                    }
                    _HoverObject = obj2;
                    break;
                }
               else if (obj2.GetPolygonInPoint().IsInside(MouseReal))
                {
                    _HoverObject = obj2;
                    break;
                }
            }

            if (_HoverObject != null)
            {
                // The cursor reflects the handle under the pointer even when no drag is active.
                switch (ActionSelect(MouseReal, _HoverObject))
                {
                case UIAction.Move:
                    ChangeMouseCursor(Cursors.SizeAll);
                    break;
                case UIAction.SizeNE:
                    ChangeMouseCursor(Cursors.SizeNESW);
                    break;
                case UIAction.SizeNW:
                    ChangeMouseCursor(Cursors.SizeNWSE);
                    break;
                case UIAction.SizeSE:
                    ChangeMouseCursor(Cursors.SizeNWSE);
                    break;
                case UIAction.SizeSW:
                    ChangeMouseCursor(Cursors.SizeNESW);
                    break;
                default:
                    break;
                }
            }
            else
            {
                ChangeMouseCursor(Cursors.Cross);
            }

            // Past this point the code runs only while a drag started in MouseDown is active.
            if (_SelectedObjectForManipulation == null)
            {
                return;
            }

            RectangleF CurrentRect = _SelectedObjectForManipulation.GetBoundsInPoint();
            // Each corner moves its own edges and keeps the opposite ones fixed; NW, for example,
            // shifts X and Y by the delta and shrinks Width and Height by the same amount.
            switch (_current_action)
            {
            case UIAction.Move:
                CurrentRect.X += difference_move_x;
                CurrentRect.Y += difference_move_y;
                break;
            case UIAction.SizeSE:
                CurrentRect.Width += difference_move_x;
                CurrentRect.Height += difference_move_y;
                break;
            case UIAction.SizeNW:
                CurrentRect.X += difference_move_x;
                CurrentRect.Y += difference_move_y;
                CurrentRect.Width -= difference_move_x;
                CurrentRect.Height -= difference_move_y;
                break;
            case UIAction.SizeNE:
                CurrentRect.Y += difference_move_y;
                CurrentRect.Width += difference_move_x;
                CurrentRect.Height -= difference_move_y;
                break;
            case UIAction.SizeSW:
                CurrentRect.X += difference_move_x;
                CurrentRect.Width -= difference_move_x;
                CurrentRect.Height += difference_move_y;
                break;
            }
            // A handle dragged past the opposite edge flips the rectangle, and the drag continues
            // from the mirrored corner so the fixed edge stays put.
            if (CurrentRect.Width < 0f)
            {
                CurrentRect.X += CurrentRect.Width;
                CurrentRect.Width = -CurrentRect.Width;
                if (_current_action == UIAction.SizeSE) _current_action = UIAction.SizeSW;
                else if (_current_action == UIAction.SizeSW) _current_action = UIAction.SizeSE;
                else if (_current_action == UIAction.SizeNE) _current_action = UIAction.SizeNW;
                else if (_current_action == UIAction.SizeNW) _current_action = UIAction.SizeNE;
            }
            if (CurrentRect.Height < 0f)
            {
                CurrentRect.Y += CurrentRect.Height;
                CurrentRect.Height = -CurrentRect.Height;
                if (_current_action == UIAction.SizeSE) _current_action = UIAction.SizeNE;
                else if (_current_action == UIAction.SizeNE) _current_action = UIAction.SizeSE;
                else if (_current_action == UIAction.SizeSW) _current_action = UIAction.SizeNW;
                else if (_current_action == UIAction.SizeNW) _current_action = UIAction.SizeSW;
            }
            // Unrotated objects are pushed back inside the viewport. Example: viewport width 100
            // and a rectangle at X 90, width 20 end at X 80. The right and bottom checks run last,
            // so an object larger than the viewport ends with a negative X or Y.
            if (_SelectedObjectForManipulation.GetOrientation() == 0f)
            {
                if (CurrentRect.Y < 0f)
                {
                    CurrentRect.Y = 0f;
                }

                if (CurrentRect.X < 0f)
                {
                    CurrentRect.X = 0f;
                }

                if (CurrentRect.Y + CurrentRect.Height > _ViewportBounds.Height)
                {
                    CurrentRect.Y = _ViewportBounds.Height - CurrentRect.Height;
                }

                if (CurrentRect.X + CurrentRect.Width > _ViewportBounds.Width)
                {
                    CurrentRect.X = _ViewportBounds.Width - CurrentRect.Width;
                }
                _SelectedObjectForManipulation.SetBoundsInPoint(CurrentRect);
            }
            else
            {
                // Rotated objects are first applied as moved so their polygon can be tested; the
                // move is kept as long as at least one vertex lies strictly inside the viewport.
                _SelectedObjectForManipulation.SetBoundsInPoint(CurrentRect);
                Polygon CurrentPoly = _SelectedObjectForManipulation.GetPolygonInPoint();
                bool KeepRectangle = false;
                foreach (PointF p in CurrentPoly.Points)
                {
                    if (p.X > 0f && p.X < _ViewportBounds.Width && p.Y > 0f && p.Y < _ViewportBounds.Height)
                    {
                        KeepRectangle = true;
                        break;
                    }
                }
                // Only the position is stepped back by this event's delta; a width or height
                // change from the same event stays.
                if (!KeepRectangle)
                {
                    CurrentRect.X -= difference_move_x;
                    CurrentRect.Y -= difference_move_y;
                }
                _SelectedObjectForManipulation.SetBoundsInPoint(CurrentRect);
            }
            Invalidate();
        }

        /// <summary>
        /// Only invalidates; the new layout comes from _ComputeLayout during the repaint.
        /// </summary>
        private void ObjectDesigner_SizeChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the default cross cursor and size, and attaches the resize and mouse handlers that
        /// drive all editing.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Transparent;
            Cursor = Cursors.Cross;
            Name = "ObjectDesigner";
            Size = new Size(376, 260);
            SizeChanged += new EventHandler(ObjectDesigner_SizeChanged);
            MouseDown += new MouseEventHandler(ObjectDesigner_MouseDown);
            MouseMove += new MouseEventHandler(ObjectDesigner_MouseMove);
            MouseUp += new MouseEventHandler(ObjectDesigner_MouseUp);
            ResumeLayout(false);
        }
    }
}
