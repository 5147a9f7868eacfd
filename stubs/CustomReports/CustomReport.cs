// Stand-in for the report engine CustomReports (CustomReports.CustomReport: documents drawn from
// a layout), whose engine is not part of the shipped source. It does the plain work: a report's
// definition is read in the stand-in analysis form (ManagedReports.Params.EMEdition, a title and
// a query) and its rows are laid out on pages.
using System.Globalization;
using LoadResources;
using ManagedReports;
using ManagedReports.Params;
using norteRo.Metier.BaseSetup;
using RepGestionBase;
using TemplateObjet;

namespace CustomReports
{
    public class CustomReport
    {
        private readonly EMEdition _Definition;

        /// <summary>
        /// The report of this definition (uid or number).
        /// </summary>
        public CustomReport(ContexteReplicateur ctx, string NoDefinition)
        {
            var definition = MetierDefinitions.LoadFromDefinitions(ctx, NoDefinition);
            if (definition.IsCreation())
                throw new LException("Le rapport «{0}» n'existe pas", NoDefinition);
            _Definition = SerializableXml<EMEdition>.LoadFromXMLWithError(definition.GetDefinitionsDef());
        }

        /// <summary>
        /// Computes the report with the options' filter (else the one given) and lays it out;
        /// Watermark (such as «BROUILLON») is shown under the title. Preview and NoDocument are
        /// not used by the stand-in.
        /// </summary>
        public CustomReportFormater BuildAndRender(ContexteReplicateur ctx, Filters.UserFilterComponent Filter, CustomReportOptions Options, CultureInfo Culture, bool Preview, string Watermark, string NoDocument)
        {
            var report = new ManagedReport(ctx, _Definition, !string.IsNullOrEmpty(Options?.Filter) ? ctx.CreateFilter(Options.Filter) : Filter) { RenderCulture = Culture };
            var formater = new CustomReportFormater();
            var data = report.Compute(ctx, new ManagedReport.MngReportArgs(formater), ctx.ProgressTraitment.Stats);
            if (data != null)
                data.SubTitle = Watermark ?? "";
            return formater;
        }
    }
}
