using RepGestionBase;
using TemplateObjet;

namespace LienSGBDM
{
    /// <summary>
    /// Contexte de travail du poste (the front end), outside a service: its traitment, its logs.
    /// </summary>
    public class ContexteFrontEnd : ContexteMetier
    {
        public ContexteFrontEnd(ProgressTraitment ProgressTraitment)
            : base(ProgressTraitment, null)
        {
        }
    }
}
