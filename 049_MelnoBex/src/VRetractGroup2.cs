/*
 * A collapsible WinForms group: a clickable title and a +/- button in the header, optional header
 * buttons, an inner panel that hosts nested content, and an optional bottom splitter for resizing
 * by drag. Collapsing stores the expanded size in _RealSize, hides the panel and splitter, and
 * shrinks the height to the header height; expanding restores that height. Each Resize re-lays out
 * the inner panel and, once UpdateIU has supplied a UserConfort, saves height, panel height and
 * collapsed state under keys built from Name. UpdateIU's first call loads those saved values.
 * Header buttons are built from Buttons when the handle is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using LoadResources;
using Parametre;
using PlugIns;
using TemplateObjet;
using utilitaires;
using MelnoBex.Designers;
namespace MelnoBex
{
	[Designer(typeof(VNestedDesigner), typeof(IDesigner))]
	public class VRetractGroup2 : VUserControl, ISupportNestedDesigner
	{
		/// <summary>
		/// Left offset of the inner panel when UseLeftMargin is true.
		/// </summary>
		private const int TailleMarge = 18;
		/// <summary>
		/// Header height with no header buttons; also the collapsed height then.
		/// </summary>
		private const int TailleTop = 21;
		/// <summary>
		/// Header height, and collapsed height, when Buttons is not empty.
		/// </summary>
		private const int TailleTopButton = 31;
		/// <summary>
		/// Expanded size, kept while collapsed so the Size getter and Expand can return to it.
		/// </summary>
		private Size _RealSize;
		private VSplitter vSplitterControl;
		private VPanel _vPanelContainer;
		private VLabel vLabelTitle;
		private VButton vButtonCollapse;
		private VTooltip vTooltip1;
		private IContainer components = null;

		/// <summary>
		/// Left X of the last header button placed; 0 means none yet, so AddButton starts from the
		/// right edge.
		/// </summary>
		private int _LastXButton;

		public VRetractGroup2()
		{
			SetStyle(ControlStyles.ResizeRedraw, false);
			SetStyle(ControlStyles.Selectable, true);
			InitializeComponent();

			// Reassigning the field's own value through the property makes splitter visibility and
			// panel layout match it after InitializeComponent.
			ProvideGrip = _CanResize;
			if (IsCollapsed)
			{
				OnCollapsed();
			}
			else
			{
				OnExpanded();
			}
		}

		[Description("Ne pas faire de sauvegarde des possition de ce VRetractGroup2")]
		[Category("VRetractGroup2")]
		[Browsable(true)]
		[DefaultValue(false)]
		public bool NePasSauvegarder
		{
			get
			{
				return _NePasSauvegarder;
			}

			set
			{
				_NePasSauvegarder = value;
			}
		}

		private bool _NePasSauvegarder = false;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		public VPanel vPanelContainer
		{
			get
			{
				return (_vPanelContainer);
			}
		}

		[Description("Titre de la zone rétractable")]
		[Category("Apparence")]
		[Browsable(true)]
		public string Title
		{
			get
			{
				return (vLabelTitle.Text);
			}

			set
			{
				vLabelTitle.Text = value;
				Invalidate();
			}
		}

		[Description("Rétractation ?")]
		[Category("Apparence")]
		[Browsable(false)]
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public bool IsCollapsed
		{
			get
			{
				return (_Collapsed);
			}

			set
			{
				// Acts only on a real change; Collapse and Expand do the work and raise the
				// events.
				if (_Collapsed != value)
				{
					if (value)
					{
						Collapse();
					}
					else
					{
						Expand();
					}
				}
			}
		}

		[Description("Grippe de redimensionnement")]
		[Category("Apparence")]
		[Browsable(true)]
		[DefaultValue(false)]
		public bool ProvideGrip
		{
			get
			{
				return (_CanResize);
			}

			set
			{
				_CanResize = value;
				vSplitterControl.Visible = _CanResize;
				ReSizeControle();
			}
		}
		private VRetractGroupButtonCollection _Buttons = new VRetractGroupButtonCollection();
		private List<VButton> _ButtonsAdded = new List<VButton>();

		[Description("Décalage vers la droit")]
		[Category("Apparence")]
		[Browsable(true)]
		[DefaultValue(true)]
		public bool UseLeftMargin
		{
			get
			{
				return (_UseLeftMargin);
			}

			set
			{
				_UseLeftMargin = value;
				ReSizeControle();
			}
		}
		private bool _UseLeftMargin = true;

		[Description("Taille de l'objet")]
		[Category("Apparence")]
		[Browsable(true)]
		public new Size Size
		{
			get
			{
				// Hides Control.Size: while collapsed the getter reports the stored expanded size,
				// not the header-only size.
				if (_Collapsed)
					return (_RealSize);
				return (base.Size);
			}

			set
			{
				_RealSize = value;
				base.Size = value;
				// Expand returns early unless collapsed, so setting Size on a collapsed group
				// expands it at the new size.
				Expand();
			}
		}

		[Browsable(false)]
		public Size CollapseSize
		{
			get
			{
				if (_Buttons.Count == 0)
					return (new Size(Width, TailleTop));
				return (new Size(Width, TailleTopButton));
			}
		}

		[Browsable(false)]
		public Size ExpandSize
		{
			get
			{
				return (_RealSize);
			}
		}

		[Description("Buttons de l'entete de gauche à droite")]
		[Category("Apparence")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public VRetractGroupButtonCollection Buttons
		{
			get
			{
				return (_Buttons);
			}
		}

		[Description("Se produit lorsque cette zone rétractable est réduite")]
		[Category("Rétractation")]
		public event EventHandler Collapsed = null;

		[Description("Se produit lorsque cette zone rétractable est déployée")]
		[Category("Rétractation")]
		public event EventHandler Expanded = null;

		/// <summary>
		/// Removes the VButtons made earlier and rebuilds them in collection order; since AddButton
		/// places right to left, the first item ends up rightmost.
		/// </summary>
		private void _Buttons_CollectionChanged(object sender, EventArgs e)
		{
			foreach (VButton but in _ButtonsAdded)
				Controls.Remove(but);
			_ButtonsAdded.Clear();
			_LastXButton = 0;
			foreach (VRetractGroupBouton obj in _Buttons)
				AddButton(obj);
		}

		public Control GetNestedControl()
		{
			return (vPanelContainer);
		}

		public void Collapse()
		{
			if (_Collapsed == true)
				return;
			vTooltip1.RemoveAll();
			SuspendLayout();
			try
			{
				// Read before _Collapsed turns true, because afterwards the Size getter would
				// return _RealSize itself.
				_RealSize = Size;
				_Collapsed = true;
				OnCollapsed();
				// Set after the flag, so the Resize handler's ReSizeControle skips panel layout
				// while collapsed.
				if (_Buttons.Count == 0)
					Height = TailleTop;
				else
					Height = TailleTopButton;

				if (Collapsed != null)
					Collapsed(this, EventArgs.Empty);
			}
			finally
			{
				ResumeLayout(true);
			}
		}

		public void Expand()
		{
			if (_Collapsed == false)
				return;
			vTooltip1.RemoveAll();
			SuspendLayout();
			try
			{
				_Collapsed = false;
				OnExpanded();
				// The Resize this causes lays out the panel again, since _Collapsed is already
				// false.
				Height = _RealSize.Height;
				if (Expanded != null)
					Expanded(this, EventArgs.Empty);
			}
			finally
			{
				ResumeLayout(true);
			}
		}

		private void OnCollapsed()
		{
			vButtonCollapse.Text = "+";
			vTooltip1.SetToolTip(vButtonCollapse, LoadPack.Translate("Etendre la zone rétractable"));
			_vPanelContainer.Visible = false;
			vSplitterControl.Visible = false;
		}

		private void OnExpanded()
		{
			vButtonCollapse.Text = "-";
			vTooltip1.SetToolTip(vButtonCollapse, LoadPack.Translate("Réduire la zone rétractable"));
			// The splitter returns only when ProvideGrip is on.
			vSplitterControl.Visible = _CanResize;
			_vPanelContainer.BringToFront();
			_vPanelContainer.Visible = true;
		}

		private bool _CanResize = false;
		bool _Collapsed = false;
		/// <summary>
		/// -1 means no drag in progress; MouseMove applies changes only while this is above 0, so a
		/// press at Y 0 drags nothing.
		/// </summary>
		private int _MouseStartY = -1;

		private void vSplitterControl_MouseDown(object sender, MouseEventArgs e)
		{
			_MouseStartY = e.Y;
		}

		private void vSplitterControl_MouseUp(object sender, MouseEventArgs e)
		{
			ApplyCorrection(e.Y);
			// Repaints the form right away so the drag shows as it happens.
			FindForm().Update();
			_MouseStartY = -1;
		}

		private void vSplitterControl_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && _MouseStartY > 0)
			{
				ApplyCorrection(e.Y);
				FindForm().Update();
			}
		} 

		private void ApplyCorrection(int Y)
		{
			// The splitter is docked at the bottom and moves with each height change, so e.Y is
			// relative to its new place and the offset is the increment since the last step: start
			// 4, mouse at 34 gives +30.
			int offset = Y - _MouseStartY;
			int min = TailleTop;
			if (_Buttons.Count > 0)
				min = TailleTopButton;
			// Minimum keeps header and splitter visible: 21 or 31, plus the splitter height (8
			// from InitializeComponent) when shown.
			if (vSplitterControl.Visible == true)
				min += vSplitterControl.Height;


			// Vérification de la validité du décalage
			if (Height + offset > Parent.ClientSize.Height)
				Height = Parent.ClientSize.Height;
			else if (Height + offset < min)
				Height = min;
			else
				Height += offset;
		}

		/// <summary>
		/// The parameter hides the Height property, so inside this method Height is the requested
		/// value.
		/// </summary>
		public void SetHeight(int Height)
		{
			if (Parametre.Params.DesignMode) return;
			// Stored even when collapsed, so the next Expand uses it.
			_RealSize.Height = Height;
			if (IsCollapsed== false)
			{
				SetBounds(Left, Top, Width, Height);
				// Recalcul de la hauteur en fonction des
				int diff = 0;
				// Panel gets what is left below the header and above the splitter: 200 with no
				// buttons and an 8-pixel splitter gives 200-21-8 = 171, and the splitter goes just
				// under the panel.
				if (_Buttons.Count == 0)
					diff = Height - TailleTop;
				else
					diff = Height - TailleTopButton;
				if (vSplitterControl.Visible == true)
				{

					diff -= vSplitterControl.Height;
					vSplitterControl.Top = _vPanelContainer.Top + diff;
				}
				if (_vPanelContainer.Height != diff)
					_vPanelContainer.Height = diff;

				ReSize();
				Update();
			}
		}

		private void vButtonCollapse_Click(object sender, EventArgs e)
		{
			IsCollapsed = !IsCollapsed;
		}

		private void vLabelTitle_Click(object sender, EventArgs e)
		{
			IsCollapsed = !IsCollapsed;
		}

		private void vLabelTitle_MouseEnter(object sender, EventArgs e)
		{
			// Hover color comes from the current user's theme; MouseLeave restores the control's
			// own ForeColor.
			vLabelTitle.ForeColor = Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsCouleurSelecteMenu;
		}

		private void vLabelTitle_MouseLeave(object sender, EventArgs e)
		{
			vLabelTitle.ForeColor = ForeColor;
		}
		#region Gestion du resize

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (vButtonCollapse.Focused && keyData == Keys.Escape)
			{
				IsCollapsed = !IsCollapsed;
				// Returning true consumes Escape so the form does not process it too.
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void VRetractGroup2_Resize(object sender, EventArgs e)
		{
			ReSizeControle();
			if (_UserConfort is object)
			{

				if (Parametre.Params.DesignMode)
					return;
				if (NePasSauvegarder == true)
					return;

				// Size.Height returns _RealSize when collapsed, so the saved height is always the
				// expanded one.
				if (ProvideGrip == true)
					_UserConfort.SauvParam(Name + ".Height2", Size.Height);
				_UserConfort.SauvParam(Name + "._vPanelContainer.Height2", vPanelContainer.Height);
				_UserConfort.SauvParam(Name + ".IsCollapsed2", IsCollapsed);
			}
		}

		private void ReSizeControle()
		{
			if (IsCollapsed == false)
			{
				ReSize();
			}
		}

		private void ReSize()
		{
			if (Parametre.Params.DesignMode)
				return;
			
			// Example: Width 337, Height 204, margin on, no buttons, grip on gives panel bounds
			// (18, 21, 319, 175).
			int leftmarge = TailleMarge;
			if (_UseLeftMargin == false)
				leftmarge = 0;
			int top = TailleTop;
			if (_Buttons.Count > 0)
				top = TailleTopButton;
			int width = Width - leftmarge;
			int height = Height - top;
			if (_CanResize == true)
				height -= vSplitterControl.Height;

			// Bounds are set only when they differ, avoiding needless layout passes on every
			// Resize.
			if (leftmarge != _vPanelContainer.Left ||
				top != _vPanelContainer.Top ||
				width != _vPanelContainer.Width ||
				height != _vPanelContainer.Height)
			{
				_vPanelContainer.SuspendLayout();
				try
				{
					_vPanelContainer.SetBounds(leftmarge, top, width, height);
				}
				finally
				{
					_vPanelContainer.ResumeLayout(true);
				}
			}
			if (_Buttons.Count > 0)
			{
				// Caps the title width at the X of the last item in Buttons minus 25 and enables
				// ellipsis so a long title is cut short.
				vLabelTitle.MaximumSize = new Size((Buttons[Buttons.Count - 1]).Location.X - 25, 0);
				vLabelTitle.AutoEllipsis = true;
			}
		}
		#endregion

		private void AddButton(VRetractGroupBouton Button)
		{
			VButton vbutton = new VButton();
			// Right anchoring keeps header buttons against the right edge when the group is
			// resized.
			vbutton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			vbutton.ImageAlign = ContentAlignment.MiddleLeft;
			Button.SetBouton(vbutton);
			Graphics gg = CreateGraphics();
			// Width is the measured text plus 25 pixels of room.
			vbutton.Size = new Size((int)(gg.MeasureString(vbutton.Text, vbutton.Font).Width) + 25, vbutton.Size.Height);
			int lastX = _LastXButton;
			if (lastX == 0)
				lastX = Width;
			// Each button sits 3 pixels left of the previous one: Width 337 and a 60-wide button
			// give X 274; a following 50-wide button gets 221.
			lastX = lastX - 3 - vbutton.Width;
			vbutton.Location = new Point(lastX, 3);
			_LastXButton = lastX;
			Controls.Add(vbutton);
			_ButtonsAdded.Add(vbutton);
		}

		/// <summary>
		/// Saved values are loaded only on the first UpdateIU call that passes the checks.
		/// </summary>
		private bool _FirstLoad = false;
		private UserConfort _UserConfort = null;

		public override void UpdateIU(UserConfort UserConfort)
		{
			if (Parametre.Params.DesignMode == false && UserConfort is object && (Parametre.CurrentUser.Params is object))
			{
				base.UpdateIU(UserConfort);
				if (UserConfort is object)
				{
					_UserConfort = UserConfort;
					if (_FirstLoad == false && UserConfort is object)
					{

						_FirstLoad = true;
						if (NePasSauvegarder == true)
							return;
						// Cleared while restoring so the resizes below are not saved back halfway;
						// set again at the end.
						_UserConfort = null;
						if (ProvideGrip == true)
							Size = new Size(Width, (int)UserConfort.LoadParam(Name + ".Height2", Height));
						vPanelContainer.Height = (int)UserConfort.LoadParam(Name + "._vPanelContainer.Height2", vPanelContainer.Height);
						IsCollapsed = (bool)UserConfort.LoadParam(Name + ".IsCollapsed2", IsCollapsed);
						ReSize();
						_UserConfort = UserConfort;
					}
				}
			}
		}

		#region Code généré par le Concepteur VB.NET

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			_vPanelContainer = new VPanel();
			vSplitterControl = new VSplitter();
			vButtonCollapse = new VButton();
			vLabelTitle = new VLabel();
			vTooltip1 = new VTooltip();
			SuspendLayout();
			_vPanelContainer.BackColor = SystemColors.Control;
			_vPanelContainer.Location = new Point(TailleMarge, TailleMarge);
			_vPanelContainer.Name = "_vPanelContainer";
			_vPanelContainer.Size = new Size(319, 178);
			_vPanelContainer.TabIndex = 2;
			vTooltip1.SetToolTip(_vPanelContainer, "");
			vSplitterControl.Dock = DockStyle.Bottom;
			vSplitterControl.Location = new Point(0, 196);
			vSplitterControl.Name = "vSplitterControl";
			vSplitterControl.Size = new Size(337, 8);
			vSplitterControl.TabIndex = 3;
			vSplitterControl.TabStop = false;
			vTooltip1.SetToolTip(vSplitterControl, "");
			vSplitterControl.MouseDown += new MouseEventHandler(vSplitterControl_MouseDown);
			vSplitterControl.MouseMove += new MouseEventHandler(vSplitterControl_MouseMove);
			vSplitterControl.MouseUp += new MouseEventHandler(vSplitterControl_MouseUp);
			vButtonCollapse.IconSize = 32;
			vButtonCollapse.ImageFromIconPack = null;
			vButtonCollapse.Location = new Point(0, 2);
			vButtonCollapse.MultiLineLabel = true;
			vButtonCollapse.Name = "vButtonCollapse";
			vButtonCollapse.Size = new Size(14, 14);
			vButtonCollapse.TabIndex = 0;
			vButtonCollapse.Text = "+";
			vTooltip1.SetToolTip(vButtonCollapse, "");
			vButtonCollapse.UseVisualStyleBackColor = true;
			vButtonCollapse.Click += new EventHandler(vButtonCollapse_Click);
			vLabelTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			vLabelTitle.AutoSize = true;
			vLabelTitle.BackColor = SystemColors.Control;
			vLabelTitle.ColorFix = true;
			vLabelTitle.Cursor = Cursors.Arrow;
			vLabelTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			vLabelTitle.ForeColor = SystemColors.WindowText;
			vLabelTitle.Location = new Point(15, 2);
			vLabelTitle.Name = "vLabelTitle";
			vLabelTitle.Size = new Size(101, 13);
			vLabelTitle.TabIndex = 1;
			vLabelTitle.Text = "Zone rétractable";
			vTooltip1.SetToolTip(vLabelTitle, "");
			vLabelTitle.Click += new EventHandler(vLabelTitle_Click);
			vLabelTitle.MouseEnter += new EventHandler(vLabelTitle_MouseEnter);
			vLabelTitle.MouseLeave += new EventHandler(vLabelTitle_MouseLeave);
			vTooltip1.AutoPopDelay = 5000;
			vTooltip1.ToolTipTitle = "";
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			AutoValidate = AutoValidate.EnablePreventFocusChange;
			BackColor = SystemColors.Control;
			Controls.Add(vLabelTitle);
			Controls.Add(vButtonCollapse);
			Controls.Add(_vPanelContainer);
			Controls.Add(vSplitterControl);
			Name = "VRetractGroup2";
			Size = new Size(337, 204);
			vTooltip1.SetToolTip(this, "");
			HandleCreated += new EventHandler(VRetractGroup2_HandleCreated);
			Resize += new EventHandler(VRetractGroup2_Resize);
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
		private void VRetractGroup2_HandleCreated(object sender, EventArgs e)
		{
			// Built here because AddButton needs a handle for CreateGraphics and the final Width
			// for placement.
			_Buttons_CollectionChanged(null, null);
		}

	}
}
