// Stand-in for the analysis engine ManagedReports (ManagedReports.ManagedReport), whose engine is
// not part of the shipped source. It does the plain work: the edition's query runs with the
// report's filters and its rows become a VReport data set, handed to the formatter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Filters;
using InfosReaders;
using ManagedReports.Params;
using RepGestionBase;
using TemplateObjet;
using VReport;
using VReport.Configuration;
using VReport.Constantes;
using VReport.Formaters;

namespace ManagedReports
{
    /// <summary>
    /// Analyse calculée. With comparative filters each value column is followed by the same value
    /// computed with them («… (comparaison)»), on the rows of the same keys. The stand-in does not
    /// convert currencies: without a currency in the arguments, a filter whose stores use several
    /// raises MultiMoneyReportException; a currency given in the arguments restricts the filter to
    /// the stores of that currency.
    /// </summary>
    public class ManagedReport
    {
        /// <summary>
        /// Arguments d'un calcul : the formatter that gets the data set, and the currency.
        /// </summary>
        public class MngReportArgs
        {
            public readonly VReportFormater Formater;

            /// <summary>
            /// Monnaie du calcul ; null for all
            /// </summary>
            public InfosMonnaie Monnaie { get; set; }

            public MngReportArgs(VReportFormater Formater)
            {
                this.Formater = Formater;
            }
        }

        private UserFilterComponent _Filter;
        private string _Filters = "";
        private string _ComparativeFilters;

        public CultureInfo RenderCulture { get; set; } = CultureInfo.InvariantCulture;

        /// <summary>
        /// L'analyse calculée
        /// </summary>
        public EMEdition Parametres { get; set; }

        /// <summary>
        /// Filter null: the filter of the context's profile.
        /// </summary>
        public ManagedReport(ContexteMetier Contexte, EMEdition Parametres, UserFilterComponent Filter)
        {
            this.Parametres = Parametres;
            SetFilters(Filter ?? Contexte.CreateFilter());
        }

        /// <summary>
        /// Sélecteur de l'analyse : the main table it reads (the first of its FROM clause), "" when
        /// it has none.
        /// </summary>
        public string GuessSelector(ContexteMetier Contexte)
        {
            Match from = Regex.Match(Parametres?.From ?? "", @"\bFROM\s+([A-Za-z_][A-Za-z0-9_.]*)", RegexOptions.IgnoreCase);
            return from.Success ? from.Groups[1].Value.ToLowerInvariant() : "";
        }

        /// <summary>
        /// Les étapes d'un calcul : the query, then the layout.
        /// </summary>
        public static void StepsCompute(ProgressTraitment Traitment, CultureInfo Culture, VReportFormater Formater)
        {
            Traitment.Stats.AddStep(new ProgressStep("calcul", "", true));
            Traitment.Stats.AddStep(new ProgressStep("mise en page", "", false));
        }

        /// <summary>
        /// Filtre de l'utilisateur, kept as its XML (each computation starts again from it).
        /// </summary>
        public void SetFilters(UserFilterComponent Filter)
        {
            _Filter = Filter;
            _Filters = Filter.XMLFilter;
        }

        public void SetComparativeFilters(UserFilterComponent Filter)
        {
            _ComparativeFilters = Filter.XMLFilter;
        }

        /// <summary>
        /// Monnaies des magasins que le filtre retient
        /// </summary>
        public IEnumerable<InfosMonnaie> GetFilterMoneyUsed(InfosMagasins Magasins)
        {
            return Magasins.GetSelectedMonnaies(_Filter);
        }

        /// <summary>
        /// Runs the edition's query (and again with the comparative filters when given), builds the
        /// data set and hands it to the formatter. Null when the edition has no query.
        /// </summary>
        public DataSet Compute(ContexteReplicateur ctx, MngReportArgs Args, ProgressStats Stats)
        {
            if (string.IsNullOrEmpty(Parametres?.Select))
                return null;
            if (Stats.NbSteps > 0)
                Stats.ChangeToStep(0, 1);

            var data = new DataSet { Title = Parametres.Title };
            var rows = Query(ctx, _Filters, Args.Monnaie, data, true);
            Dictionary<string, object[]> comparison = null;
            if (_ComparativeFilters != null)
            {
                comparison = new Dictionary<string, object[]>();
                foreach (var row in Query(ctx, _ComparativeFilters, Args.Monnaie, data, false))
                    comparison[Key(row.Key)] = row.Value;
            }

            int values = data._ColumnsDef.Count;
            if (comparison != null)
            {
                for (int i = 0; i < values; i++)
                {
                    var column = data._ColumnsDef[i];
                    data._ColumnsDef.Add(new ColumnParameter(column.Title + " (comparaison)", column.Type, values + i));
                }
            }
            foreach (var row in rows)
            {
                object[] compared;
                if (comparison == null)
                    data.AddRow(row.Key, row.Value);
                else
                    data.AddRow(row.Key, row.Value.Concat(comparison.TryGetValue(Key(row.Key), out compared) ? compared : new object[values]).ToArray());
            }

            if (Stats.NbSteps > 1)
                Stats.ChangeToStep(1, 1);
            Args.Formater?.Render(data);
            return data;
        }

        private static string Key(object[] keys)
        {
            return string.Join("\u0001", keys.Select(k => Convert.ToString(k, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Rows of the query with this filter, as keys and values; Define: the levels (shown as
        /// they are) and the columns (shown by their type) of the data set are made from the
        /// query's columns.
        /// </summary>
        private List<KeyValuePair<object[], object[]>> Query(ContexteReplicateur ctx, string XmlFilter, InfosMonnaie Monnaie, DataSet Data, bool Define)
        {
            UserFilterComponent filter = ctx.CreateFilter(XmlFilter);
            InfosMagasins magasins = InfosMagasin.CreateFromBase(ctx.ProgressTraitment, ctx.Pool, filter);
            if (Monnaie != null)
                magasins.RestrictToMoney(filter, Monnaie);
            else if (magasins.IsMultiMonnaie(filter))
                throw new MultiMoneyReportException();
            filter.FilterQuery(Parametres.From);
            string where = filter.SQLFilter;
            string sql = "SELECT " + Parametres.Select + " " + Parametres.From
                + (where != "" ? " WHERE " + where : "")
                + (string.IsNullOrEmpty(Parametres.GroupBy) ? "" : " GROUP BY " + Parametres.GroupBy)
                + (string.IsNullOrEmpty(Parametres.OrderBy) ? "" : " ORDER BY " + Parametres.OrderBy);

            var rows = new List<KeyValuePair<object[], object[]>>();
            ctx.SQLReader(sql, (reader, result) =>
            {
                var dr = result.DataReader;
                int levels = Math.Min(Parametres.Levels, dr.FieldCount);
                if (Define)
                {
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        if (i < levels)
                            Data._LevelsDef.Add(new LevelParameter(dr.GetName(i), ElementFieldType.Reference));
                        else
                            Data._ColumnsDef.Add(new ColumnParameter(dr.GetName(i), FieldType(dr.GetFieldType(i)), i - levels));
                    }
                }
                while (dr.Read())
                {
                    reader.CancelCheck();
                    var values = new object[dr.FieldCount];
                    dr.GetValues(values);
                    for (int i = 0; i < values.Length; i++)
                        if (values[i] is DBNull)
                            values[i] = null;
                    rows.Add(new KeyValuePair<object[], object[]>(values.Take(levels).ToArray(), values.Skip(levels).ToArray()));
                }
            });
            return rows;
        }

        private static ElementFieldType FieldType(Type type)
        {
            if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
                return ElementFieldType.Decimal;
            if (type == typeof(int) || type == typeof(long) || type == typeof(short))
                return ElementFieldType.Quantity;
            if (type == typeof(DateTime))
                return ElementFieldType.Date;
            if (type == typeof(bool))
                return ElementFieldType.Bool;
            return ElementFieldType.Reference;
        }
    }
}
