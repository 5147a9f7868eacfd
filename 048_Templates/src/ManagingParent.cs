/*
 * A base form for selection windows, where subclasses override the where-clause, reference and
 * filter hooks, which do nothing here, and call a protected helper to raise OnSelect for
 * subscribers.
 */
using Listes;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Templates
{
	public class ManagingParent : AvForm.VForm, IWinSelect
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Returns an empty string and ignores assignments unless a subclass overrides it.
		/// </summary>
		public virtual string AddConditionWhere
		{
			get
			{
				return "";
			}
			set
			{
			}
		}

		public virtual string SelectedReference
		{
			set
			{
			}
		}

		public virtual event SelectEventHandler OnSelect;

		public ManagingParent()
		{
			InitializeComponent();
		}

		protected void OnOnSelect()
		{
			// Nothing is raised while no handler is subscribed.
			if (OnSelect != null)
			{
				OnSelect(this, new BrowseEventDataArgs());
			}
		}

		protected void OnOnSelect( Object champDeSelection)
		{
			if (OnSelect != null)
			{
				// Unlike the parameterless overload, this passes false plus the selected value to
				// the event data.
				OnSelect(this, new BrowseEventDataArgs(false, champDeSelection));
			}
		}

		public virtual void Filtre(Object Filtre)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ManagingParent
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(792, 848);
			this.Name = "ManagingParent";
			this.Text = "ManagingParent";
			this.vToolTip.SetToolTip(this, "");
			this.ResumeLayout(false);


		}

		public delegate void SelectEventHandler(Object source, BrowseEventDataArgs e);
	}
}
