/*
 * Links table barreent to task. It adds a bigint column no_task, indexes it and adds a foreign key
 * to task(no_task), as version 14.0200 of barreent.
 */
using RepMetier;
using System;
using System.ComponentModel.DataAnnotations;
using Npgsql;
using VReport;
using System.ServiceProcess;
using System.Runtime;
using System.Security.Policy;
using RepCommon.Constantes;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class BarreEnt_14_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "barreent"; }
        }

        protected override decimal Version
        {
            get
            {
                return 14.0200M;
            }
        }
        protected override bool DoTransaction()
        {
            return false;
        }
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The column must exist before the index and the foreign key below can refer to it, so
            // this call comes first.
            SQLCreateColumn("barreent", "no_task", "bigint", null, false, true);
            SQLExecuteNoError("create index ix_barreent_task_task on barreent(no_task)");
            // ON DELETE SET NULL clears no_task on barreent rows whose task is deleted, and ON
            // UPDATE CASCADE carries a changed task key into them. The constraint is given no
            // name, so PostgreSQL generates one.
            SQLExecuteNoError("alter table barreent add  foreign key(no_task) references task(no_task) on update cascade on delete set null");

        }
    }
}
