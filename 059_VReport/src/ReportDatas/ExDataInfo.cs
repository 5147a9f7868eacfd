namespace VReport.ReportDatas
{
    /// <summary>
    /// Where the value of one detail key of a column is stored in the data of a line.
    /// </summary>
    public class ExDataInfo
    {
        /// <summary>
        /// Index of the value in DataSetLine.ColumnsDatas.
        /// </summary>
        public int DataIndex;

        public ExDataInfo(int DataIndex)
        {
            this.DataIndex = DataIndex;
        }
    }
}
