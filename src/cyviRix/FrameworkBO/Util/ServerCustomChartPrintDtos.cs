namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// What the server chart print takes and gives: the printed data, a document, and the binary format wanted.
    /// </summary>
    public class ServerCustomChartPrintDtos
    {
        /// <summary>
        /// The outcome of printing a chart.
        /// </summary>
        public class ReturnData
        {
        }

        /// <summary>
        /// A document passed to or from the chart print.
        /// </summary>
        public class DocumentData
        {
        }

        /// <summary>
        /// The binary format a printed document is returned in.
        /// </summary>
        public enum BinaryType
        {
            Pdf
        }
    }
}
