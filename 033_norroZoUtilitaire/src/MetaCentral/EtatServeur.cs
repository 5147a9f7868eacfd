using System.ComponentModel;

namespace norroZo.MetaCentral
{
    /// <summary>
    /// Etat d'une base dans l'échange entre bases, with its behaviour.
    /// </summary>
    public class EtatServeur
    {
        [Description("Comportement de la base")]
        public MetaComportement MetaComportement = new MetaComportement();
    }
}
