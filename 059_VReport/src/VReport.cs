using System.Globalization;
using RepGestionBase;
using VReport.Formaters;

namespace VReport
{
    /// <summary>
    /// Une édition : what builds, with a context and a culture, into a formater whose pages are
    /// previewed or printed.
    /// </summary>
    public abstract class VReport
    {
        public abstract VReportFormater Build(ContexteMetier Contexte, CultureInfo RenderCulture);
    }
}
