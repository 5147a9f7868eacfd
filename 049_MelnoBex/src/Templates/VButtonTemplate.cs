using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MelnoBex.Templates
{
    /// <summary>
    /// Button whose text, icon, size and dialog result come from a template, so that the same
    /// action looks the same in every window. Properties set after the template override it.
    /// </summary>
    public class VButtonTemplate : VButton
    {
        private VButtonTemplateType _ButtonTemplate = VButtonTemplateType.OK;

        public VButtonTemplate()
        {
            ApplyTemplate();
        }

        [Description("Modèle du bouton")]
        [Category("Apparence")]
        [Browsable(true)]
        [DefaultValue(VButtonTemplateType.OK)]
        public VButtonTemplateType ButtonTemplate
        {
            get { return _ButtonTemplate; }
            set
            {
                _ButtonTemplate = value;
                ApplyTemplate();
            }
        }

        private void ApplyTemplate()
        {
            // A small square button only shows a minus sign; the others are 75 x 23 (Select,
            // whose label is longer, 90 x 23) with the icon on the left of the text.
            if (_ButtonTemplate == VButtonTemplateType.BTN_MOINS)
            {
                Set("-", null, DialogResult.None, new Size(23, 23));
                ImageAlign = ContentAlignment.MiddleCenter;
                return;
            }
            ImageAlign = ContentAlignment.MiddleLeft;
            switch (_ButtonTemplate)
            {
                case VButtonTemplateType.Ok:
                case VButtonTemplateType.Niveau2:
                    Set("&Valider", "Ok", DialogResult.OK, new Size(75, 23));
                    break;
                case VButtonTemplateType.Annuler:
                    Set("&Annuler", "Annuler", DialogResult.Cancel, new Size(75, 23));
                    break;
                case VButtonTemplateType.Refuser:
                    Set("&Refuser", "Annuler", DialogResult.Cancel, new Size(75, 23));
                    break;
                case VButtonTemplateType.Fermer:
                    Set("&Fermer", "Fermer", DialogResult.Cancel, new Size(75, 23));
                    break;
                case VButtonTemplateType.Assistant:
                    Set("A&ssistant", "Assistant", DialogResult.None, new Size(75, 23));
                    break;
                case VButtonTemplateType.Create:
                    Set("&Créer", null, DialogResult.None, new Size(75, 23));
                    break;
                case VButtonTemplateType.Modify:
                    Set("&Modifier", "Modifier", DialogResult.None, new Size(75, 23));
                    break;
                case VButtonTemplateType.Delete:
                    Set("&Supprimer", "Supprimer", DialogResult.None, new Size(75, 23));
                    break;
                case VButtonTemplateType.Select:
                    Set("&Sélectionner", "Ok", DialogResult.OK, new Size(90, 23));
                    break;
            }
        }

        private void Set(string text, string icon, DialogResult result, Size size)
        {
            Text = LoadResources.LoadPack.Translate(text);
            ImageFromIconPack = icon;
            DialogResult = result;
            Size = size;
        }
    }
}
