/*
 * At version 1.4000 of si_site, drops the si_det_fports table through SQLExecuteNoError, without
 * IF EXISTS, and reports one unit of progress.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class SiteInternet_1_4 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_site"; }
        }

        protected override decimal Version
        {
            get { return 1.4000M; }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            this.SQLExecuteNoError("DROP TABLE si_det_fports");
            Progress.Done++;
        }
    }
}
