using System;
using System.Data;
using System.Linq;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The process plan table as the text the user edits: a line for each step, its name, level
    /// and description separated by tabs (as cells copied from a spreadsheet are).
    /// </summary>
    public static class ProcessPlanningTableTextConverter
    {
        private const char Separator = '\t';

        /// <param name="table">The table; its Step, Level and Description columns are written.</param>
        /// <param name="renameStep">Gives the name to write for each step's name; null keeps them.</param>
        public static string ConvertToText(DataTable table, Func<LinkingText, LinkingText> renameStep)
        {
            if (table == null)
                return "";
            return string.Join(Environment.NewLine, table.Rows.Cast<DataRow>().Select(row =>
            {
                var step = LinkingText.From(row["Step"]);
                if (renameStep != null)
                    step = renameStep(step);
                return string.Join(Separator.ToString(), step, row["Level"], row["Description"]).TrimEnd(Separator);
            }));
        }

        /// <summary>
        /// A table of the text's steps, with text columns Step, Level and Description; blank
        /// lines are left out. Step names may repeat here.
        /// </summary>
        public static DataTable ConvertToTable(string text)
        {
            var table = new DataTable("ProcessPlan");
            table.Columns.Add("Step", typeof(string));
            table.Columns.Add("Level", typeof(string));
            table.Columns.Add("Description", typeof(string));
            foreach (string line in (text ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                if (line.Trim().Length == 0)
                    continue;
                string[] cells = line.Split(new[] { Separator }, 3);
                table.Rows.Add(cells[0].Trim(), cells.Length > 1 ? cells[1].Trim() : "", cells.Length > 2 ? cells[2].Trim() : "");
            }

            return table;
        }
    }
}
