using System.Collections.Generic;
using System.Globalization;
using AvForm;
using VReport.Formaters;

namespace LienSGBDM.Impressions
{
    /// <summary>
    /// Éditions du poste : builds reports on a front-end context and shows them.
    /// </summary>
    public static class VReporter
    {
        /// <summary>
        /// Builds each report in the culture given and opens its preview window; Owner is the
        /// window they are shown for.
        /// </summary>
        public static void BuildAndPreview(VForm Owner, List<global::VReport.VReport> Reports, CultureInfo RenderCulture)
        {
            using (var contexte = new ContexteFrontEnd(new DesignProgress.Traitment()))
            {
                foreach (global::VReport.VReport report in Reports)
                {
                    var formater = report.Build(contexte, RenderCulture ?? LoadResources.LoadPack.CurrentCulture) as IPrintableFormater;
                    if (formater != null)
                        VPreviewWindow.CreatePreviewBox(formater);
                }
            }
        }
    }
}
