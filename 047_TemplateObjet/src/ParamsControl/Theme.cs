using System.Drawing;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// The user's theme: fonts and colours of windows, menus and lists, read from the parameter
    /// values under the key named after each property. A font that is not set is null (the
    /// controls then keep their own look); a colour that is not set gives the system colour of
    /// the same use.
    /// </summary>
    public class Theme
    {
        readonly IParamsValues _ParamsValues;

        public Theme(IParamsValues ParamsValues)
        {
            _ParamsValues = ParamsValues;
        }

        Color GetColor(string Key, Color Default)
        {
            Color c = _ParamsValues == null ? Color.Empty : _ParamsValues.GetColor(Key);
            return c.IsEmpty ? Default : c;
        }

        Font GetFont(string Key)
        {
            return _ParamsValues == null ? null : _ParamsValues.GetFont(Key);
        }

        bool GetBool(string Key)
        {
            return _ParamsValues != null && _ParamsValues.GetBool(Key);
        }

        public Font ParamsFontFenetre { get { return GetFont("ParamsFontFenetre"); } }
        public Font ParamsFontMenu { get { return GetFont("ParamsFontMenu"); } }
        public Font ParamsFontLigne { get { return GetFont("ParamsFontLigne"); } }

        public Color ParamsCouleurText { get { return GetColor("ParamsCouleurText", SystemColors.ControlText); } }
        public Color ParamsCouleurfond1 { get { return GetColor("ParamsCouleurfond1", SystemColors.Control); } }
        public Color ParamsCouleurfond2 { get { return GetColor("ParamsCouleurfond2", SystemColors.ControlLight); } }
        public Color ParamsCouleurSaisie { get { return GetColor("ParamsCouleurSaisie", SystemColors.WindowText); } }
        public Color ParamsCouleurSeparateur1 { get { return GetColor("ParamsCouleurSeparateur1", SystemColors.ControlDark); } }
        public Color ParamsCouleurSeparateur2 { get { return GetColor("ParamsCouleurSeparateur2", SystemColors.Control); } }

        /// <summary>
        /// Back colours of odd and even rows of a list, its text colour and the outline of the
        /// selected row.
        /// </summary>
        public Color ParamsCouleurLigne1 { get { return GetColor("ParamsCouleurLigne1", SystemColors.Window); } }
        public Color ParamsCouleurLigne2 { get { return GetColor("ParamsCouleurLigne2", SystemColors.Window); } }
        public Color ParamsCouleurEcriture { get { return GetColor("ParamsCouleurEcriture", SystemColors.WindowText); } }
        public Color ParamsCouleurSelect { get { return GetColor("ParamsCouleurSelect", SystemColors.Highlight); } }

        /// <summary>
        /// True when a list paints every second row in its second colour.
        /// </summary>
        public bool ParamsUneligneSur2 { get { return GetBool("ParamsUneligneSur2"); } }

        public Color ParamsCouleurTextMenu { get { return GetColor("ParamsCouleurTextMenu", SystemColors.MenuText); } }
        public Color ParamsCouleurFondMenu { get { return GetColor("ParamsCouleurFondMenu", SystemColors.Menu); } }
        public Color ParamsCouleurBarMenu { get { return GetColor("ParamsCouleurBarMenu", SystemColors.ControlLight); } }
        public Color ParamsCouleurSelecteMenu { get { return GetColor("ParamsCouleurSelecteMenu", SystemColors.Highlight); } }

        /// <summary>
        /// True when menus show the side bar under their icons.
        /// </summary>
        public bool ParamsBar { get { return GetBool("ParamsBar"); } }

        /// <summary>
        /// True when menus are painted with a gradient.
        /// </summary>
        public bool ParamsDegrade { get { return GetBool("ParamsDegrade"); } }
    }
}
