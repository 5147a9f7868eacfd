using System;
using System.Collections.Generic;
using System.Linq;
using LoadResources;
using PlugIns;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;

namespace norroZo.Utilitaire
{
    /// <summary>
    /// Tâche automatisée : une ligne de la table crontab (plan, opération "Assembly|Type", options,
    /// arguments XML) et le travail que la classe dérivée fait dans Run.
    /// </summary>
    public abstract class CronTache
    {
        /// <summary>
        /// Plan d'exécution "minutes heures jom mois annee jos", each field "*", a number, a list
        /// "1,5", a range "1-5" or a step "*/15" or "0-30/10"; jos counts from 0 = Sunday (7 is
        /// Sunday too). A date must match every field.
        /// </summary>
        public class Plan
        {
            private readonly HashSet<int>[] _Fields = new HashSet<int>[6];
            private static readonly int[] _Min = { 0, 0, 1, 1, 1, 0 };
            private static readonly int[] _Max = { 59, 23, 31, 12, 9999, 7 };

            public Plan(string plan)
            {
                var parts = (plan ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 6)
                    throw new LException("Plan d'exécution «{0}» invalide : six champs attendus", plan);
                for (int i = 0; i < 6; i++)
                    _Fields[i] = ParseField(parts[i], i);
                if (_Fields[5] != null && _Fields[5].Contains(7))
                    _Fields[5].Add(0);
            }

            /// <summary>
            /// Null means "*" (every value).
            /// </summary>
            private static HashSet<int> ParseField(string field, int index)
            {
                if (field == "*")
                    return null;
                var values = new HashSet<int>();
                foreach (var item in field.Split(','))
                {
                    var range = item;
                    int step = 1;
                    int slash = item.IndexOf('/');
                    if (slash >= 0)
                    {
                        range = item.Substring(0, slash);
                        step = int.Parse(item.Substring(slash + 1));
                        if (step <= 0)
                            throw new LException("Pas «{0}» invalide", item);
                    }
                    int from, to;
                    if (range == "*")
                    {
                        from = _Min[index];
                        to = _Max[index];
                    }
                    else if (range.IndexOf('-') > 0)
                    {
                        var bounds = range.Split('-');
                        from = int.Parse(bounds[0]);
                        to = int.Parse(bounds[1]);
                    }
                    else
                    {
                        from = int.Parse(range);
                        // "5/10" runs from 5 to the end of the field
                        to = slash >= 0 ? _Max[index] : from;
                    }
                    if (from < _Min[index] || to > _Max[index] || from > to)
                        throw new LException("Valeur «{0}» hors limites", item);
                    for (int v = from; v <= to; v += step)
                        values.Add(v);
                }
                return values;
            }

            private bool Match(int index, int value)
            {
                return _Fields[index] == null || _Fields[index].Contains(value);
            }

            /// <summary>
            /// First minute strictly after From that matches the plan; DateTime.MinValue when none
            /// comes within the years the plan allows (at most 8 years ahead).
            /// </summary>
            public DateTime GetNextExecution(DateTime From)
            {
                var start = new DateTime(From.Year, From.Month, From.Day, From.Hour, From.Minute, 0, From.Kind).AddMinutes(1);
                var day = start.Date;
                for (int i = 0; i < 366 * 8; i++, day = day.AddDays(1))
                {
                    if (!Match(4, day.Year) || !Match(3, day.Month) || !Match(2, day.Day) || !Match(5, (int)day.DayOfWeek))
                        continue;
                    for (int h = day == start.Date ? start.Hour : 0; h < 24; h++)
                    {
                        if (!Match(1, h))
                            continue;
                        for (int m = (day == start.Date && h == start.Hour) ? start.Minute : 0; m < 60; m++)
                        {
                            if (Match(0, m))
                                return new DateTime(day.Year, day.Month, day.Day, h, m, 0, From.Kind);
                        }
                    }
                }
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Compte rendu d'une exécution, rempli par la tâche.
        /// </summary>
        public class CronTacheRunOutArgs
        {
            public bool IsError;
            public string Message = "";
        }

        /// <summary>
        /// no_crontab ; empty for a task not yet saved.
        /// </summary>
        public string NoTache = "";
        public string Libelle = "";
        public string NoProfil = "";
        public string NoReplicateur = "";
        public string SendReportTo = "";
        /// <summary>
        /// "Assembly|Type" of the task (crontab.operation).
        /// </summary>
        public string Operation = "";
        public string ExecutionPlan = "* * * * * *";
        /// <summary>
        /// Arguments de la tâche en XML (crontab.args).
        /// </summary>
        public string Config = "";
        public CronTabOptions Flags = CronTabOptions.None;
        /// <summary>
        /// Heure locale.
        /// </summary>
        public DateTime NextExecution;
        public PluginCronTache PluginInfos;

        public virtual string LogName => "cron";

        /// <summary>
        /// Nombre d'exécutions simultanées permises pour ce type de tâche.
        /// </summary>
        public virtual int RunLimit { get { return 1; } }

        public virtual bool NeedUserParams { get { return true; } }

        protected abstract void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs);

        public DateTime GetNextExecution(DateTime From)
        {
            return new Plan(ExecutionPlan).GetNextExecution(From);
        }

        /// <summary>
        /// Runs the task, stores its execution dates and options in crontab, sends the report to
        /// SendReportTo, and returns the report. An exception from the task becomes an error
        /// report.
        /// </summary>
        public string Run(ContexteReplicateur ctx, string Emetteur)
        {
            var started = DateTime.UtcNow;
            var outArgs = new CronTacheRunOutArgs();
            try
            {
                OnBeforeRun(ctx);
                Run(ctx, outArgs);
            }
            catch (Exception e)
            {
                ctx.Logs.Error(e);
                outArgs.IsError = true;
                outArgs.Message = e.Message;
            }

            if ((Flags & CronTabOptions.CRON_NO_FORCE_CHANGED) == 0 || NextExecution <= DateTime.Now)
                NextExecution = GetNextExecution(DateTime.Now);
            if (NoTache != null && NoTache != "")
            {
                ctx.SqlExecute("UPDATE crontab SET lastexecution = {0}, nextexecution = {1}, options = {2} WHERE no_crontab = {3}",
                    started, NextExecution.ToUniversalTime(), (int)Flags, Convert.ToInt64(NoTache));
            }

            string report = outArgs.IsError
                ? LoadPack.StringFormat("La tâche «{0}» lancée par {1} a échoué : {2}", Libelle, Emetteur, outArgs.Message)
                : outArgs.Message;
            if (SendReportTo != null && SendReportTo != "")
            {
                try
                {
                    ctx.Daemon.SendUMessage(ctx, LoadPack.StringFormat("Tâche automatisée «{0}»", Libelle),
                        report == "" ? LoadPack.StringFormat("La tâche «{0}» lancée par {1} s'est terminée sans erreur.", Libelle, Emetteur) : report,
                        new[] { SendReportTo });
                }
                catch (Exception e)
                {
                    ctx.Logs.Warning(e);
                }
            }
            return report;
        }

        /// <summary>
        /// Appelé avant Run ; CronTacheWithArgs y lit ses arguments.
        /// </summary>
        protected virtual void OnBeforeRun(ContexteReplicateur ctx)
        {
        }

        /// <summary>
        /// Instruction that writes the task to crontab: an insert for a new task (the number is
        /// given by the replication), an update otherwise.
        /// </summary>
        public Instruction InstructionSave()
        {
            var plan = ExecutionPlan.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var fields = new List<Field>
            {
                new Field("no_rep_replicateur", NoReplicateur),
                new Field("no_profil", NoProfil),
                new Field("libelle", Libelle),
                new Field("minutes", plan[0]),
                new Field("heures", plan[1]),
                new Field("jom", plan[2]),
                new Field("mois", plan[3]),
                new Field("annee", plan[4]),
                new Field("jos", plan[5]),
                new Field("operation", Operation),
                new Field("args", Config ?? ""),
                new Field("options", (int)Flags),
                new Field("send_report_to", SendReportTo ?? ""),
                new Field("nextexecution", NextExecution.ToUniversalTime()),
            };
            if (NoTache == null || NoTache == "")
            {
                fields.Add(new Field("lastexecution", DateTime.UtcNow));
                return new InstructionInsert("crontab", fields);
            }
            return new InstructionUpdate("crontab", fields, NoTache);
        }

        /// <summary>
        /// Task of the type named by Operation ("Assembly|Namespace.Type"), from the registered
        /// cron plug-ins, else by type name among the loaded assemblies (all parts of the program
        /// are in RepDaemon, so the assembly part is not required to exist).
        /// </summary>
        public static CronTache CreateFromOperation(string Operation)
        {
            var infos = PluginManager.DefaultManager.SearchCronTaskByEntryName(Operation);
            Type type = infos != null ? infos.TacheCronObjectType : null;
            if (type == null)
            {
                var typeName = Operation.Substring(Operation.IndexOf('|') + 1);
                type = typeof(CronTache).Assembly.GetType(typeName)
                    ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            }
            if (type == null || !typeof(CronTache).IsAssignableFrom(type))
                throw new LException("La tâche automatisée «{0}» n'existe pas", Operation);
            var task = (CronTache)Activator.CreateInstance(type);
            task.Operation = Operation;
            task.PluginInfos = infos;
            return task;
        }

        public static CronTache CreateFromDefinition(CronTaskDefinition Definition)
        {
            var task = CreateFromOperation(Definition.Operation);
            task.NoTache = Definition.No;
            task.Libelle = Definition.Libelle ?? "";
            task.NoProfil = Definition.NoProfil;
            task.NoReplicateur = Definition.NoReplicateur;
            task.SendReportTo = Definition.SendReportTo ?? "";
            task.ExecutionPlan = Definition.Plan;
            task.Config = Definition.Args ?? "";
            task.Flags = (CronTabOptions)Definition.Options;
            task.NextExecution = Definition.NextExecution.HasValue
                ? DateTime.SpecifyKind(Definition.NextExecution.Value, DateTimeKind.Utc).ToLocalTime()
                : task.GetNextExecution(DateTime.Now);
            return task;
        }
    }
}
