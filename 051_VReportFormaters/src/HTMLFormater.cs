/*
 * Writes a data set as an HTML table to a text writer that the caller supplies and that is not
 * closed here. Render builds an HTMLLayout over the writer and data set, then runs the page loop.
 * Each real page is wrapped in a div and a table, captioned with the report name and sub-name. The
 * layout renders the header when given null and renders each line inside tbody.
 */
using System;
using LoadResources;
using VReport.ReportDatas;
using VReport.Formaters.PrintableUtils.HTML;

namespace VReport.Formaters
{
	/// <summary>
	/// Permet le rendu des DataSet au format HTML
	/// </summary>
	public class HTMLFormater : VReportFormater
	{
		private readonly System.IO.TextWriter _RenderStream;

		private HTMLLayout _CurrentLayout;

		public HTMLFormater(System.IO.TextWriter renderStream)
		{
			_RenderStream = renderStream; 
		}

		public override String ToString() 
		{
			return LoadPack.Translate("Exportation HTML"); 
		}

		/// <summary>
		/// Exporte les DataSet vers le format HTML 
		/// </summary>
		public override void Render(DataSet DataSet)
		{
			base.Render(DataSet);

			// RenderPage and RenderLine use this layout without a null check, so it must be built
			// first.
			_CurrentLayout = new HTMLLayout(_RenderStream,DataSet);

			BeginRender(); 
			try
			{
				while(!RenderPage(false)); 
			}
			finally
			{
				EndRender();
			}
		}

		/// <summary>
		/// Mise en page manuelle
		/// </summary>
		public override bool RenderPage(bool Simulate) 
		{
			// When simulating, nothing is written and only the base result is passed back.
			if (!Simulate)
			{
                _RenderStream.WriteLine("<div class='report'>");
                _RenderStream.WriteLine("<table>");
                _RenderStream.Write("<caption>");
                _RenderStream.Write(ReportLocalizedName);
                _RenderStream.Write(" - ");
                _RenderStream.Write(ReportLocalizedSubName);
                _RenderStream.WriteLine("</caption>");
				_CurrentLayout.Render(null);
                _RenderStream.WriteLine("<tbody>");
			}

			bool Result = base.RenderPage(Simulate);

			if (!Simulate)
			{
                _RenderStream.WriteLine("</tbody>");
                _RenderStream.WriteLine("</table>");
				_RenderStream.WriteLine("</div>"); 
			}

			return Result;
		}



        protected override Double RenderLine(Double Position, DataSetLine Datas, bool Evaluate)
		{
			if (!Evaluate)
			{
				_CurrentLayout.Render(Datas); 
			}

			return 0.0;
		}
    }
}
