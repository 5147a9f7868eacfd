using System.Collections.Generic;

namespace VReport
{
    /// <summary>
    /// A line of a report's data: the root (level 0), a grouping line of one key at a level, or a
    /// detail line under the last level. Only the lines of the finest grain carry values.
    /// </summary>
    public class DataSetLine
    {
        /// <summary>
        /// Grouping level of the line, 0 for the root.
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// Detail level under the last grouping level, 0 for a grouping line.
        /// </summary>
        public int DetailLevel { get; private set; }

        /// <summary>
        /// Key of the line at its level (or detail level); null for the root.
        /// </summary>
        public object Key { get; private set; }

        public DataSetLine Parent { get; private set; }

        public readonly List<DataSetLine> Children = new List<DataSetLine>();

        /// <summary>
        /// Values of the line, at the indexes the columns give.
        /// </summary>
        public readonly List<object> ColumnsDatas = new List<object>();

        public DataSetLine(DataSetLine Parent, int Level, int DetailLevel, object Key)
        {
            this.Parent = Parent;
            this.Level = Level;
            this.DetailLevel = DetailLevel;
            this.Key = Key;
        }
    }
}
