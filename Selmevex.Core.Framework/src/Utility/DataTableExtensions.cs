/*
 * Extension helpers for System.Data tables and rows. SetPrimaryKeyAndConvertColumnToStringIfNeeded
 * gives a table a string-typed primary key, which GetAttributeValue then uses through Rows.Find.
 * The other helpers search rows by a column's text, drop rows whose cells are all null or DBNull,
 * and read cells with a caller-supplied fallback when a cell is empty.
 */
using System;
using System.Data;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;

namespace Selmevex.Core.Framework.Utility
{
    public static class DataTableExtensions
    {
        public static void SetPrimaryKeyAndConvertColumnToStringIfNeeded(this DataTable table, string columnName)
        {
            DataColumn oldColumn = table.Columns[columnName];
            if (oldColumn != null)
            {
                if (oldColumn.DataType != typeof(string))
                {
                    // The old column is renamed to a unique GUID so the new string column can take
                    // the original name while both columns exist.
                    Guid tempColumnName = Guid.NewGuid();
                    oldColumn.ColumnName = tempColumnName.ToString();
                    DataColumn newStringColumn = new DataColumn(columnName, typeof(string));
                    table.Columns.Add(newStringColumn);

                    foreach (DataRow row in table.Rows)
                    {
                        object value = row[oldColumn];
                        // Non-empty values are copied as text, so an int 42 becomes "42"; empty
                        // cells stay DBNull in the new column.
                        if (value != null && value != DBNull.Value)
                        {
                            row[newStringColumn] = value.ToString();
                        }
                    }
                    table.Columns.Remove(oldColumn);
                }
            }
            // This runs whether or not a conversion took place.
            table.PrimaryKey = new DataColumn[1] { table.Columns[columnName] };
        }

        public static Object GetAttributeValue(this DataTable tableToCheck, string key, DynamicAttributeId attributeId)
        {
            try
            {
                // Rows.Find needs the table's primary key to be set, as the method above does.
                DataRow row = tableToCheck.Rows.Find(key);
                if (row != null)
                {
                    return row[attributeId.Name];
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a missing key or column, is logged and yields null, the
                // same result as no matching row.
                Console.WriteLine(e);
                LoggingDocument.Instance.Log(LoggingLevel.Error, "error", e.StackTrace);
            }
            return null;
        }

        public static DataRow GetRowWithFieldValue(this DataTable table, string columnName, string fieldValue)
        {
            // Each cell's text is compared, and DBNull gives an empty string, so a fieldValue of
            // "" matches empty cells. The first match wins, and null is returned when no row
            // matches.
            return table.Rows.Cast<DataRow>().FirstOrDefault(row => row[columnName].ToString() == fieldValue);
        }

        /// <summary>
        /// Removes rows that are completely empty
        /// </summary>
        /// <param name="table">The table to remove empty rows from</param>
        public static void CleanEmptyRows(this DataTable table)
        {
            // ToArray takes a snapshot of the matches before any row is deleted, so the collection
            // is not changed while it is being enumerated.
            foreach (DataRow row in table.Rows.Cast<DataRow>().Where(IsRowEmpty).ToArray())
            {
                row.Delete();
            }
            // AcceptChanges removes the deleted rows from the table.
            table.AcceptChanges();
        }

        private static bool IsRowEmpty(DataRow row)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                object value = row[column];
                if (value != null && value != DBNull.Value)
                    return false;
            }
            return true;
        }

        public static string SafeGetStringValueFromCell(this DataRow operationRow, string columnName, String defaultValue)
        {
            object value = operationRow[columnName];
            return value == DBNull.Value || value == null ? defaultValue : value.ToString();
        }

        public static LinkingText SafeGetLinkingTextFromCell(this DataRow operationRow, string columnName, LinkingText defaultValue)
        {
            object value = operationRow[columnName];
            return value == DBNull.Value || value == null ? defaultValue : LinkingText.From(value);
        }

        public static int SafeGetIntValueFromCell(this DataRow operationRow, string columnName, int defaultValue)
        {
            object value = operationRow[columnName];
            // The value is converted through its text, so 12 or "12" both give 12.
            return value == DBNull.Value || value == null ? defaultValue : Convert.ToInt32(value.ToString());
        }
    }
}
