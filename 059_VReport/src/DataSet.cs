using System;
using System.Collections.Generic;
using VReport.Configuration;

namespace VReport
{
    /// <summary>
    /// Data of a report: the definitions of its grouping levels, details and columns, and the tree
    /// of its lines under a root line. Rows are added with the keys of every level and detail, and
    /// the grouping lines are made on the way.
    /// </summary>
    public class DataSet
    {
        public string Title { get; set; } = "";

        public string SubTitle { get; set; } = "";

        /// <summary>
        /// Réglages du rapport
        /// </summary>
        public ReportParameter Report { get; } = new ReportParameter();

        public readonly List<LevelParameter> _LevelsDef = new List<LevelParameter>();
        public readonly List<DetailParameter> _DetailsDef = new List<DetailParameter>();
        public readonly List<ColumnParameter> _ColumnsDef = new List<ColumnParameter>();

        public readonly DataSetLine Root = new DataSetLine(null, 0, 0, null);

        /// <summary>
        /// Number of rows added; 0 for an empty report.
        /// </summary>
        public int NbAddedDataRows { get; private set; }

        /// <summary>
        /// Adds a row: Keys gives the key of each level, then of each detail; Datas the values,
        /// at the indexes the columns name. A row with the keys of an existing one replaces its
        /// values.
        /// </summary>
        public DataSetLine AddRow(object[] Keys, params object[] Datas)
        {
            if (Keys == null || Keys.Length != _LevelsDef.Count + _DetailsDef.Count)
                throw new ArgumentException(LoadResources.LoadPack.StringFormat("Une ligne doit avoir {0} clés", _LevelsDef.Count + _DetailsDef.Count));
            DataSetLine line = Root;
            // Without any key every row is a line of its own under the root.
            if (Keys.Length == 0)
            {
                line = new DataSetLine(Root, 0, 0, null);
                Root.Children.Add(line);
            }
            for (int i = 0; i < Keys.Length; i++)
            {
                int level = Math.Min(i + 1, _LevelsDef.Count);
                int detail = Math.Max(0, i + 1 - _LevelsDef.Count);
                DataSetLine child = line.Children.Find(l => Equals(l.Key, Keys[i]));
                if (child == null)
                {
                    child = new DataSetLine(line, level, detail, Keys[i]);
                    line.Children.Add(child);
                }
                line = child;
            }
            line.ColumnsDatas.Clear();
            if (Datas != null)
                line.ColumnsDatas.AddRange(Datas);
            NbAddedDataRows++;
            return line;
        }

        /// <summary>
        /// Every line but the root, each grouping line before the lines under it.
        /// </summary>
        public IEnumerable<DataSetLine> Lines
        {
            get
            {
                var stack = new Stack<DataSetLine>();
                for (int i = Root.Children.Count - 1; i >= 0; i--)
                    stack.Push(Root.Children[i]);
                while (stack.Count > 0)
                {
                    DataSetLine line = stack.Pop();
                    yield return line;
                    for (int i = line.Children.Count - 1; i >= 0; i--)
                        stack.Push(line.Children[i]);
                }
            }
        }
    }
}
