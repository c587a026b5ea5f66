namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Stores information about a row insertion, telling the starting and ending row indices of that insertion.  This information may be useful after an InsertRange call.
    /// </summary>
    public class InsertInfo
    {
        /// <summary>
        /// Constructor for InsertInfo.
        /// </summary>
        /// <param name="firstInsertedRow">The row index of the beginning of the insertion.</param>
        /// <param name="lastInsertedRow">The row index of the end of the insertion.</param>
        public InsertInfo(int firstInsertedRow, int lastInsertedRow)
        {
            FirstInsertedRow = firstInsertedRow;
            LastInsertedRow = lastInsertedRow;
        }

        /// <summary>
        /// The row index of the beginning of the insertion.
        /// </summary>
        public int FirstInsertedRow { get; }
        /// <summary>
        /// The row index of the end of the insertion.
        /// </summary>
        public int LastInsertedRow { get; }
    }
}
