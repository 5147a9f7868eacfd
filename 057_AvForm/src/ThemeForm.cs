using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelnoBex;
using Parametre;
using TemplateObjet;

namespace AvForm
{
    /// <summary>
    /// Window that takes the current user's theme when it loads and each time the theme changes,
    /// and whose inputs can be switched off while background jobs work on its data.
    /// </summary>
    public class ThemeForm : Form, IUserConfort
    {
        private UserConfort _UserConfort;
        private readonly HashSet<object> _Holders = new HashSet<object>();
        private readonly Dictionary<Control, bool> _EnabledBefore = new Dictionary<Control, bool>();

        /// <summary>
        /// Name under which the window keeps its layout for the user; the class name by default.
        /// </summary>
        public string NomDeSauveGarde { get; set; }

        /// <summary>
        /// The layout values of this window, kept in the current user's comfort settings under
        /// NomDeSauveGarde.
        /// </summary>
        public UserConfort UserConfort
        {
            get
            {
                string name = string.IsNullOrEmpty(NomDeSauveGarde) ? GetType().Name : NomDeSauveGarde;
                if (_UserConfort == null || _UserConfort.Owner != name || _UserConfort.Params != CurrentUser.ConfortParams)
                    _UserConfort = new UserConfort(CurrentUser.ConfortParams, name);
                return _UserConfort;
            }
        }

        /// <summary>
        /// The theme is applied once the Load handlers have run, so that controls are themed in
        /// the size and layout the window is shown with.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ApplyTheme();
            Params.ModificationTheme += Params_ModificationTheme;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Params.ModificationTheme -= Params_ModificationTheme;
            base.OnFormClosed(e);
        }

        private void Params_ModificationTheme(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(ApplyTheme));
            else
                ApplyTheme();
        }

        /// <summary>
        /// Gives the window the user's window colour and font, then themes every control of it.
        /// </summary>
        private void ApplyTheme()
        {
            if (Params.DesignMode || CurrentUser.Params == null)
                return;
            var theme = CurrentUser.Params.LocalComportement.Theme;
            BackColor = theme.ParamsCouleurfond1;
            if (theme.ParamsFontFenetre != null)
                Font = theme.ParamsFontFenetre;
            VUserControl.IUpDateIUControl(this, UserConfort);
        }

        /// <summary>
        /// A job starts using the window's data: its inputs are switched off until every job that
        /// asked releases it with DecInterface. Asking twice for the same job counts once.
        /// </summary>
        public void IncInterface(object Holder)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<object>(IncInterface), Holder);
                return;
            }
            if (!_Holders.Add(Holder) || _Holders.Count > 1)
                return;
            foreach (Control c in Controls)
            {
                _EnabledBefore[c] = c.Enabled;
                c.Enabled = false;
            }
            UseWaitCursor = true;
        }

        /// <summary>
        /// A job is done with the window's data; the inputs come back once no job holds them.
        /// Releasing a job that holds nothing does nothing.
        /// </summary>
        public void DecInterface(object Holder)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action<object>(DecInterface), Holder);
                return;
            }
            if (!_Holders.Remove(Holder) || _Holders.Count > 0)
                return;
            foreach (KeyValuePair<Control, bool> kv in _EnabledBefore)
                if (!kv.Key.IsDisposed)
                    kv.Key.Enabled = kv.Value;
            _EnabledBefore.Clear();
            UseWaitCursor = false;
        }
    }
}
