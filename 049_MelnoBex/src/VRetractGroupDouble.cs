/*
 * Pairs two VRetractGroup2 panels on one parent so that expanding either one makes it fill the
 * parent and collapses the other to its edge, while collapsing either one expands the other into
 * the fill. Assigning the properties subscribes to each group's Expanded and Collapsed events. The
 * four handlers share the _IsModification flag, which turns any event raised by their own changes
 * into a no-op. After each rearrangement, EvModificationEtat is raised with the group that started
 * it as sender. The handlers expect both groups to be assigned and to have a parent.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MelnoBex
{
	/// <summary>
	/// Description résumée de VRetractGroupDouble.
	/// </summary>
	public class VRetractGroupDouble : System.ComponentModel.Component
	{
		//---------------------------------------------------------------------
		[Browsable(true), Description("VRetractGroup2 si tué en haut du contrôle parent"),Category("VRetractGroupDouble")]
		public VRetractGroup2 RetractHaut
		{
			get{return _RetractHaut;}
			set
			{
				_RetractHaut=value;
				if(_RetractHaut!=null)
				{
					_RetractHaut.Expanded+=new EventHandler(_RetractHaut_Expanded);
					_RetractHaut.Collapsed+=new EventHandler(_RetractHaut_Collapsed);
					// With both groups present, the top group starts expanded; the RetractBas
					// setter does the same, so whichever property is assigned second sets it.
					if(_RetractBas!=null)_RetractHaut.IsCollapsed=false;
				}
			}
		}
		[Browsable(true), Description("VRetractGroup2 si tué en bas du contrôle parent"),Category("VRetractGroupDouble")]
		public VRetractGroup2 RetractBas
		{
			get{return _RetractBas;}
			set
			{
				_RetractBas=value;
				if(_RetractBas!=null)
				{
					_RetractBas.Expanded+=new EventHandler(_RetractBas_Expanded);
					_RetractBas.Collapsed+=new EventHandler(_RetractBas_Collapsed);
					if(_RetractHaut!=null)_RetractHaut.IsCollapsed=false;
				}
			}
		}
		//---------------------------------------------------------------------
		private bool _IsModification=true;
		//---------------------------------------------------------------------
		[Browsable(false), Description("Returne si le contrôle est en cours de modification la forme des VRetractGroupe"),Category("VRetractGroupDouble")]
		public bool IsModification {get {return !_IsModification;}}
		//---------------------------------------------------------------------
		private VRetractGroup2 _RetractHaut=null;
		//---------------------------------------------------------------------
		private VRetractGroup2 _RetractBas=null;

		//---------------------------------------------------------------------
		public event System.EventHandler EvModificationEtat=null;


		private System.ComponentModel.IContainer components = null;

		public VRetractGroupDouble():base()
		{
			// Notez que l'appel de InitializeComponent() est requis pour les UserControls.Net
			InitializeComponent();
	
		}
		/// <summary>
		/// Adding to the designer's container ties this component's disposal to the container's
		/// owner.
		/// </summary>
		public VRetractGroupDouble(System.ComponentModel.IContainer container)
		{
			///
			/// Requis pour la prise en charge du Concepteur Windows.Forms
			///
			container.Add(this);
			// Notez que l'appel de InitializeComponent() est requis pour les UserControls.Net
			InitializeComponent();
	
		}


		private void _RetractHaut_Collapsed(object sender, EventArgs e)
		{
			// The flag is true when idle; clearing it before changing the other group's
			// IsCollapsed makes the event that change raises return here without acting, so the
			// handlers don't recurse. The public IsModification reports its negation, true during
			// a rearrangement.
			if(_IsModification)
			{
				_IsModification=false;
				// Layout is suspended so the dock changes below are applied in one layout pass at
				// ResumeLayout(true) rather than after each assignment.
				_RetractHaut.Parent.SuspendLayout();
				try
				{
					//--- on se deploit
					if(_RetractBas.IsCollapsed)
						_RetractBas.IsCollapsed=false;
						
					if(_RetractBas.Dock==DockStyle.Fill)
						_RetractHaut.Dock=DockStyle.Bottom;

					// WinForms docks controls from the back of the z-order to the front, so the
					// Fill group is brought to the front to be laid out last and take only the
					// space left by the edge-docked group.
					_RetractBas.BringToFront();
					_RetractHaut.Dock=DockStyle.Top;
					_RetractBas.Dock=DockStyle.Fill;						

					if(EvModificationEtat!=null)
						EvModificationEtat(_RetractHaut,EventArgs.Empty);
				}
				finally
				{
					// Because this is in finally, layout resumes and the flag returns to true even
					// if a subscriber to EvModificationEtat throws, so later events are not
					// ignored.
					_RetractHaut.Parent.ResumeLayout(true);
					_IsModification=true;
				}
			}
		}
		//---------------------------------------------------------------------
		private void _RetractHaut_Expanded(object sender, EventArgs e)
		{
			if(_IsModification)
			{
				_IsModification=false;
				_RetractHaut.Parent.SuspendLayout();
				try
				{
					//--- on se contracte 
					if(!_RetractBas.IsCollapsed)
						_RetractBas.IsCollapsed=true;
						
					// Example: if the top group was Fill with the bottom at Bottom, the top group
					// is first set to Top, then brought to the front and set back to Fill, while
					// the bottom group stays at Bottom.
					if(_RetractHaut.Dock==DockStyle.Fill)
						_RetractHaut.Dock=DockStyle.Top;
					
					_RetractHaut.BringToFront();
					_RetractBas.Dock=DockStyle.Bottom;
					_RetractHaut.Dock=DockStyle.Fill;						

					if(EvModificationEtat!=null)
						EvModificationEtat(_RetractHaut,EventArgs.Empty);
				}
				finally
				{
					_RetractHaut.Parent.ResumeLayout(true);
					_IsModification=true;
				}
			}
		}
		//---------------------------------------------------------------------
		private void _RetractBas_Collapsed(object sender, EventArgs e)
		{
			if(_IsModification)
			{
				_IsModification=false;
				_RetractBas.Parent.SuspendLayout();
				try
				{
					//--- on se deploit
					if(_RetractHaut.IsCollapsed)
						_RetractHaut.IsCollapsed=false;
						
					if(_RetractHaut.Dock==DockStyle.Fill)
						_RetractHaut.Dock=DockStyle.Top;

					_RetractHaut.BringToFront();
					_RetractBas.Dock=DockStyle.Bottom;
					// A bottom collapse ends in the same layout as a top expand: the top group
					// fills and the bottom group sits at the bottom edge.
					_RetractHaut.Dock=DockStyle.Fill;						

					if(EvModificationEtat!=null)
						EvModificationEtat(_RetractBas,EventArgs.Empty);
				}
				finally
				{
					_RetractBas.Parent.ResumeLayout(true);
					_IsModification=true;
				}

			}
		}
		//---------------------------------------------------------------------
		private void _RetractBas_Expanded(object sender, EventArgs e)
		{
			if(_IsModification)
			{
				_IsModification=false;
				_RetractBas.Parent.SuspendLayout();
				try
				{
					//--- on se contracte 
					if(!_RetractHaut.IsCollapsed)
						_RetractHaut.IsCollapsed=true;
					
					if(_RetractBas.Dock==DockStyle.Fill)
						_RetractHaut.Dock=DockStyle.Bottom;
					
					_RetractBas.BringToFront();
					_RetractHaut.Dock=DockStyle.Top;
					// A bottom expand mirrors a top collapse: the bottom group fills and the top
					// group sits at the top edge.
					_RetractBas.Dock=DockStyle.Fill;						

					if(EvModificationEtat!=null)
						EvModificationEtat(_RetractBas,EventArgs.Empty);
				}
				finally
				{
					_RetractBas.Parent.ResumeLayout(true);
					_IsModification=true;
				}
			}
		}
		#region Composants Concepteur de composants

		/// <summary> 
		/// Libérer les ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed disposal releases the designer container; the base call runs in either
			// case.
			if( disposing )
			{
				if( components != null ) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
