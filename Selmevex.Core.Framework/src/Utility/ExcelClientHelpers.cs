/*
 * Reads data from Excel workbooks and fills Excel templates, using GemBox.Spreadsheet. On the read
 * side, ReadFromWorksheet opens a file, finds a named worksheet and passes it to a callback:
 * GetDataTable uses it to extract a DataTable and then trims empty trailing columns and rows, and
 * GetImages uses it to collect pictures. On the write side,
 * ProcessEachWorksheetInWorkbookAndSaveAs loads a template and collects the placeholder cells and
 * merged areas of each worksheet. It hands the placeholders to a caller action, then re-merges
 * areas pushed down by inserted rows, recalculates formulas and saves under a new name. The caller
 * action typically fills a DataBuffer, whose Flush shifts existing cells down, writes values,
 * images and hyperlinks, widens formula and conditional-formatting ranges, and records the
 * inserted rows in the WorksheetWrapper that RemergeCells later reads. GetDataTable, GetImages and
 * the template method report failures as message strings instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Logging.Documents;
using GemBox.Spreadsheet;
using GemBox.Spreadsheet.ConditionalFormatting;

namespace Selmevex.Core.Framework.Utility
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public static class ExcelClientHelpers
	{
		/// <summary>
		/// Reads every row from numberOfRowsToSkip to the end and every column up to
		/// CalculateMaxUsedColumns; for example, skipping 2 of 10 rows reads 8 rows starting at
		/// index 2, and with firstRowIsColumnNames the row at index 2 supplies the headers. The
		/// result is null when the file or worksheet could not be read, and errorMessage then says
		/// why.
		/// </summary>
		public static DataTable GetDataTable(string filename, uint numberOfRowsToSkip, bool firstRowIsColumnNames, string worksheetName, bool preserveEmptyColumnsOnRightSide, out string errorMessage)
		{
			// Assigned only inside the callback, so it stays null whenever ReadFromWorksheet fails
			// before invoking it.
			DataTable table = null;
			ReadFromWorksheet(filename, worksheetName, out errorMessage,
					worksheet =>
					{
						// Use GemBox data extraction from a worksheet to DataTable.
						table = worksheet.CreateDataTable(new CreateDataTableOptions(
							(int)numberOfRowsToSkip, // index of the 1st row
							0, // index of the 1st column
							worksheet.Rows.Count - (int)numberOfRowsToSkip, // number of rows
							worksheet.CalculateMaxUsedColumns()) // number of columns
						{
							ColumnHeaders = firstRowIsColumnNames,
							ExtractDataOptions = ExtractDataOptions.None,
							Resolution = ColumnTypeResolution.AutoPreferFirstCell
						});
					});
			// Empty tables are returned as they are; this also keeps the local check below from
			// indexing row or column -1.
			if (table == null || table.Rows.Count == 0 || table.Columns.Count == 0)
			{
				return table;
			}

			// Column trimming runs only when the bottom-right cell is empty, and it removes only
			// columns that are empty in every row.
			if (!preserveEmptyColumnsOnRightSide && IsTheLastColumnInTheTableEmpty())
			{
				TrimEmptyColumnsFromTheTableStartingOnTheRightAndStoppingWhenDataIsFound(table);
			}
			// Columns.Count is checked again because the column trim removes every column of a
			// table holding no values at all, and the local check would then index column -1;
			// after a partial trim it looks at the new last column.
			if (table.Columns.Count > 0 && IsTheLastColumnInTheTableEmpty())
			{
				TrimEmptyRowsFromTheTableStartingAtTheBottomAndStoppingWhenDataIsFound(table);
			}
			return table;

			// Inspects only the single cell in the last row and last column; both null and DBNull
			// count as empty.
			bool IsTheLastColumnInTheTableEmpty()
			{
				object lastValue = table.Rows[table.Rows.Count - 1][table.Columns.Count - 1];
				return lastValue == null || lastValue is DBNull;
			}
		}

		/// <summary>
		/// Walks the columns right to left and removes each one whose value is null or DBNull in
		/// every row, stopping at the first column that holds anything. For columns A, B and C
		/// where only A has data, C and B are removed. The array snapshot keeps the loop indexes
		/// valid while Columns shrinks.
		/// </summary>
		private static void TrimEmptyColumnsFromTheTableStartingOnTheRightAndStoppingWhenDataIsFound(DataTable table)
		{
			DataColumn[] columns = table.Columns.Cast<DataColumn>().ToArray();
			bool stop = false;
			for (int col = columns.Length - 1; col >= 0; col--)
			{
				DataColumn column = columns[col];
				for (int row = 0; row < table.Rows.Count; row++)
				{
					object value = table.Rows[row][column];
					if (value != null && !(value is DBNull))
					{
						stop = true;
						break;
					}
				}
				if (stop)
				{
					return;
				}
				table.Columns.Remove(column);
			}
		}

		/// <summary>
		/// Mirrors the column trim for rows: walks bottom-up, removes each row whose every column
		/// is null or DBNull, and stops at the first row with a value; the snapshot array keeps
		/// indexes valid while Rows shrinks.
		/// </summary>
		private static void TrimEmptyRowsFromTheTableStartingAtTheBottomAndStoppingWhenDataIsFound(DataTable table)
		{
			DataRow[] rows = table.Rows.Cast<DataRow>().ToArray();
			bool stop = false;
			for (int row = rows.Length - 1; row >= 0; row--)
			{
				DataRow dataRow = rows[row];
				for (int col = 0; col < table.Columns.Count; col++)
				{
					object value = dataRow[col];
					if (value != null && !(value is DBNull))
					{
						stop = true;
						break;
					}
				}
				if (stop)
				{
					return;
				}
				table.Rows.Remove(dataRow);
			}
		}

		/// <summary>
		/// Calls readAction only when the file exists, loads, and contains the named worksheet; in
		/// every other case it leaves errorMessage describing the failure. The message starts as
		/// empty so the out parameter is assigned on every path. Only the outer catch, which also
		/// catches exceptions thrown by readAction, writes to the log.
		/// </summary>
		private static void ReadFromWorksheet(string filename, string worksheetName, out string errorMessage, Action<ExcelWorksheet> readAction)
		{
			SetLicense();
			errorMessage = "";
			try
			{
				// Resolves a relative name against the current directory, so every message shows
				// the full path.
				filename = Path.GetFullPath(filename);
				if (File.Exists(filename))
				{
					ExcelFile excelFile = null;
					try
					{
						excelFile = ExcelFile.Load(filename);
					}
					catch(Exception e)
					{
						errorMessage = e.Message;
					}

					if (excelFile == null)
					{
						// The load exception text, if any, is appended after the prefix.
						errorMessage = "Unable to open the Excel workbook file '" + filename + "'. " + errorMessage;
					}
					else
					{
						ExcelWorksheet worksheet = null;
						try
						{
							// A null result and an exception are both treated as "not found", with
							// any exception text appended to the message.
							worksheet = excelFile.Worksheets[worksheetName];
						}
						catch (Exception ee)
						{
							errorMessage = ee.Message;
						}

						if (worksheet == null)
						{
							errorMessage = "No worksheet with the name '" + worksheetName + "' was found in file '"+ filename + "'. " + errorMessage;
						}
						else
						{
							readAction(worksheet);
						}
					}
				}
				else
				{
					errorMessage = "File '" + filename + "' does not exist.";
				}
			}
			catch (Exception e)
			{
				errorMessage = "Unable to read Excel data from file '" + filename + "'. " + e.Message;
				LoggingDocument.LogError(errorMessage);
			}
		}

		/// <summary>
		/// Registers the GemBox license; every method here that opens, reads or writes through
		/// GemBox calls it first.
		/// </summary>
		private static void SetLicense()
		{
			SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");
		}

		/// <summary>
		/// Steps run in a fixed order: check the template exists, check the output extension,
		/// delete any existing output, load, process each worksheet, save. For each worksheet with
		/// data, filterAndCreateFunc receives every non-empty cell's text with its row and column
		/// and returns a CellWrapper for cells to treat as placeholders or null for the rest.
		/// Returns an empty string on success, otherwise the message.
		/// </summary>
		public static string ProcessEachWorksheetInWorkbookAndSaveAs(string templateFile, string saveAsFile, ProgressTracker progressTracker, Action<WorksheetWrapper, List<CellWrapper>, ProgressTracker> action, Func<string, int, int, CellWrapper> filterAndCreateFunc)
		{
			SetLicense();
			string errorMessage = "";
			progressTracker.SetStatus("Opening template '" + templateFile + "'...");
			try
			{
				templateFile = Path.GetFullPath(templateFile);
				if (!File.Exists(templateFile))
				{
					return "File '" + templateFile + "' does not exist.";
				}

				saveAsFile = Path.GetFullPath(saveAsFile);

				// The comparison is case-sensitive, so only lower-case extensions pass; the thrown
				// exception becomes the returned message through the outer catch.
				if (Path.GetExtension(saveAsFile) != ".xlsx" && Path.GetExtension(saveAsFile) != ".xlsm")
				{
					throw new Exception("Unsupported export file extension.");
				}

				// Removing the old output first means a file that cannot be overwritten is
				// reported before any worksheet is processed.
				var deleteFileError = DeleteFileIfItExists(saveAsFile);
				if (deleteFileError != null)
				{
					return deleteFileError;
				}

				var workbook = ExcelFile.Load(templateFile);
				if (workbook == null)
				{
					errorMessage = "Unable to open the workbook.";
				}
				else
				{
					var worksheets = workbook.Worksheets;
					progressTracker.Init(worksheets.Count);
					
					foreach (var worksheet in worksheets)
					{
						var usedCellRange = worksheet.GetUsedCellRange(false);

						// Used cell range is null if the worksheet doesn't have any data, e.g. an empty "instructions" worksheet
						if (usedCellRange != null)
						{
							// Placeholders and merged areas are recorded before the action changes
							// the sheet, so their positions are those of the template.
							var templatedCells = FindTemplatedAndMergedCells(usedCellRange, filterAndCreateFunc, out var mergedAreas);

							var workSheet = new WorksheetWrapper(worksheet);
							action(workSheet, templatedCells, progressTracker.CreateSubtracker());

							// Must follow the action, because it reads the row inserts that
							// DataBuffer.Flush recorded in workSheet during the action.
							RemergeCells(workSheet, templatedCells, mergedAreas);

							try
							{
								// A formula calculation failure is logged but does not stop the
								// loop, and the workbook is still saved.
								worksheet.Calculate();
							}
							catch (Exception e)
							{
								LoggingDocument.LogError("Error calculating Excel formulas:  " + e.Message);
							}
						}

						// Called for empty worksheets too, so the finished count reaches the total
						// passed to Init.
						progressTracker.FinishedItem();
					}

					progressTracker.SetStatus("Saving new workbook to '" + saveAsFile + "'...");
      				workbook.Save(saveAsFile);
				}
			}
			catch (Exception e)
			{
				errorMessage = "Unable to write data to Excel file '" + saveAsFile + "'. " + e.Message;
				LoggingDocument.LogError(errorMessage);
			}

			return errorMessage;
		}

		/// <summary>
		/// The first pass gives a merged area in a column a Shift when a placeholder that started
		/// above it in that column moved down; for a cell moved from row 3 to row 7, an area
		/// starting at row 5 gets Shift 4. The second pass re-merges each area at its start row
		/// plus the rows inserted above it, keeping its row and column counts.
		/// </summary>
		private static void RemergeCells(WorksheetWrapper worksheet, List<CellWrapper> templatedCells, List<MergeAreaDetails> mergedAreas)
		{
			if (mergedAreas.Count <= 0)
			{
				return;
			}
			var ws = worksheet.Worksheet;
			foreach(var (column, oldRow, shift) in templatedCells.Select(c => (cell: c, shift: c.Row - c.OriginalRow)).Where(a => a.shift > 0).Select(a => (a.cell.Column, a.cell.OriginalRow, a.shift)))
			{
				foreach (var ma in mergedAreas.Where(ma => ma.StartColumn == column))
				{
					// Only areas that start below the placeholder's original row are shifted; when
					// several placeholders qualify, the last one processed sets the value.
					if (ma.StartRow > oldRow)
					{
						ma.Shift = shift;
					}
				}

            }
			// Need to keep track of which merged areas are in which worksheet, which columns have templated cells, what rows those are at, when to start the merging, how many rows were inserted above them and what range they should be merged into
			foreach (var mergedArea in mergedAreas)
			{
				for (int c = mergedArea.StartColumn; c < mergedArea.StartColumn + mergedArea.ColumnCount; c++)
				{
					var mergedAreaStartRow = mergedArea.StartRow;
                    var shiftedMergedAreaStartRow = mergedArea.StartRow + mergedArea.Shift;

					if (templatedCells.Any(tc => tc.Column == c && tc.OriginalRow < mergedAreaStartRow))
					{
						var insertInfo = worksheet.GetColumnInsertInfo(c);

						if (insertInfo != null)
						{
							// Each recorded insert spans FirstInsertedRow to LastInsertedRow and
							// adds Last minus First rows, which equals the count-1 rows
							// DataBuffer.Flush shifted cells down; an insert of rows 4 to 9
							// contributes 5.
							var rowsInserted =
								insertInfo.Where(info => info.FirstInsertedRow < shiftedMergedAreaStartRow)
									.Sum(info => info.LastInsertedRow - info.FirstInsertedRow);

							if (rowsInserted > 0)
							{
								var shiftedMergedAreaStart = mergedArea.StartRow + rowsInserted;
								var shiftedMergedAreaEnd = shiftedMergedAreaStart + mergedArea.RowCount - 1;
								var topLeftCell = worksheet.Worksheet.Cells[shiftedMergedAreaStart, mergedArea.StartColumn];
								var bottomRightCell = worksheet.Worksheet.Cells[shiftedMergedAreaEnd,
									mergedArea.StartColumn + mergedArea.ColumnCount - 1];
								var shiftedMergedArea = worksheet.Worksheet.Cells.GetSubrange(topLeftCell.Name, bottomRightCell.Name);
								
								List<CellStyle> preservedBorders = new List<CellStyle>();
								// Borders of the cells around the new range are captured before
								// merging and written back afterwards, matched by visit index, so
								// those neighbours keep the borders they had before the merge.
								ProcessCellsBorderingRange(worksheet.Worksheet, shiftedMergedArea, (cell, i) =>
								{
									preservedBorders.Add(new CellStyle(worksheet.Worksheet.Parent) { Borders = cell.Style.Borders });
								});
								
								shiftedMergedArea.Merged = true;
								
								ProcessCellsBorderingRange(worksheet.Worksheet, shiftedMergedArea, (cell, i) =>
								{
									cell.Style.Borders = preservedBorders[i].Borders;
								});
							}

							// Leaves the column loop once insert info exists for a column, so each
							// merged area is merged again at most once.
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Visits the cells just outside the range: above and below each column, then left and
		/// right of each row, skipping positions before the first row or column or past the used
		/// range. For B2:C3 this is B1, C1, B4, C4, A2, D2, A3 and D3. The index passed to the
		/// action counts visits in this order, so two calls over the same range line up.
		/// </summary>
		private static void ProcessCellsBorderingRange(ExcelWorksheet ws, CellRange range, Action<ExcelCell, int> action)
		{
			var usedSpace = ws.GetUsedCellRange(false);
			var rangeFirstCell = ws.Cells[range.StartPosition];
			var rangeEndCellt = ws.Cells[range.EndPosition];
			var rangeTopRow = rangeFirstCell.Row.Index;
			var rangeBottomRow = rangeEndCellt.Row.Index;
			var rangeLeftColumn = rangeFirstCell.Column.Index;
			var rangeRightColumn = rangeEndCellt.Column.Index;

			var rangeTopRow_1 = rangeTopRow - 1;
			var rangeBottomRow_1 = rangeBottomRow + 1;
			var rangeLeftColumn_1 = rangeLeftColumn - 1;
			var rangeRightColumn_1 = rangeRightColumn + 1;

			var index = 0;
			for (int c = rangeLeftColumn; c <= rangeRightColumn; c++)
			{
				if (rangeTopRow_1 >= 0) // check bounds
				{
					action(ws.Cells[rangeTopRow_1, c], index);
					index++;
				}

				if (rangeBottomRow_1 <= usedSpace.LastRowIndex) // check bounds
				{
					action(ws.Cells[rangeBottomRow_1, c], index);
					index++;
				}
			}

			for (int r = rangeTopRow; r <= rangeBottomRow; r++)
			{
				if (rangeLeftColumn_1 >= 0) // check bounds
				{
					action(ws.Cells[r, rangeLeftColumn_1], index);
					index++;
				}

				if (rangeRightColumn_1 <= usedSpace.LastColumnIndex) // check bounds
				{
					action(ws.Cells[r, rangeRightColumn_1], index);
					index++;
				}
			}
		}

		/// <summary>
		/// Returns null when there is nothing to delete or deletion succeeds, otherwise a message
		/// that carries the exception text.
		/// </summary>
		private static string DeleteFileIfItExists(string file)
		{
			if (File.Exists(file))
			{
				try
				{
					File.Delete(file);
				}
				catch (Exception e)
				{
					return "Cannot overwrite file '" + file + "'. " + e.Message;
				}
			}

			return null;
		}

		/// <summary>
		/// Encodes the image as PNG and anchors it inside the cell with a 6-pixel margin on each
		/// side, so it needs 12 pixels more than its size. A 100 by 40 image needs a column 112
		/// pixels wide and a row 52 pixels high. The column is widened at once; the row height is
		/// only recorded, keeping the largest value per row, and applied later by
		/// SetRowHeightsToFitImages.
		/// </summary>
		private static void AddImageToSheet(Image image, ExcelCell cell, ExcelWorksheet worksheet, Dictionary<int, int> rowHeightsToSet)
		{
			var ms = new MemoryStream();
			image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

			var imageHeightPlusBorder = image.Height + 12;
			var imageWitdhPlusBorder = image.Width + 12;

			//Add picture with border to the worksheet.
			var imageTopLeftAnchorCell = new AnchorCell(cell.Column, cell.Row, 6, 6, LengthUnit.Pixel);
			var imageBottomRightAnchorCell = new AnchorCell(cell.Column, cell.Row, 6+image.Width, 6+image.Height, LengthUnit.Pixel);

			var picture = worksheet.Pictures.Add(ms, ExcelPictureFormat.Png, imageTopLeftAnchorCell, imageBottomRightAnchorCell);

			var rowIndex = cell.Row.Index;
			if (rowHeightsToSet.ContainsKey(rowIndex))
			{
				rowHeightsToSet[rowIndex] = System.Math.Max(rowHeightsToSet[rowIndex], imageHeightPlusBorder);
			}
			else
			{
				rowHeightsToSet.Add(rowIndex, imageHeightPlusBorder);
			}

			if (cell.Column.GetWidth(LengthUnit.Pixel) < imageWitdhPlusBorder)
			{
				cell.Column.SetWidth(imageWitdhPlusBorder, LengthUnit.Pixel);
			}
		}

		/// <summary>
		/// Walks the used range row by row and column by column, recording each merged range once
		/// by its top-left corner and passing every non-null value as text, with the loop's row and
		/// column indexes, to filterAndCreateFunc; non-null results are collected in visiting
		/// order.
		/// </summary>
		private static List<CellWrapper> FindTemplatedAndMergedCells(CellRange usedRange, Func<string, int, int, CellWrapper> filterAndCreateFunc, out List<MergeAreaDetails> mergedAreas)
		{
			var templatedCells = new List<CellWrapper>();
			mergedAreas = new List<MergeAreaDetails>();

			// Enumerate all rows in the worksheet.
			for (int r = usedRange.FirstRowIndex; r <= usedRange.LastRowIndex; r++)
			{
				//Enumerate all columns in a row.
				for (int c = usedRange.FirstColumnIndex; c <= usedRange.LastColumnIndex; c++)
				{
					//Get the cell object simply by specifying the row and column indexes that belong to it.
					ExcelCell cell = usedRange[r, c];
					var value = cell.Value;

					{
						CellRange cellRange = cell.MergedRange;
						if (cellRange != null)
						{
							var mergeAreaDetails = new MergeAreaDetails(cellRange.FirstRowIndex,
								cellRange.LastRowIndex - cellRange.FirstRowIndex + 1, 
								cellRange.FirstColumnIndex, cellRange.LastColumnIndex - cellRange.FirstColumnIndex + 1);

							// merged area could be encountered multiple times as the cells are iterated throuth, row by row
							if (!mergedAreas.Any(ma => ma.StartColumn == mergeAreaDetails.StartColumn && ma.StartRow == mergeAreaDetails.StartRow))
							{
								mergedAreas.Add(mergeAreaDetails);
							}
						}

						if (value != null)
						{
							string cellValue = value.ToString();

							var cw = filterAndCreateFunc(cellValue, r, c);

							if (cw != null)
							{
								templatedCells.Add(cw);
							}
						}
					}
				}
			}

			return templatedCells;
		}

		/// <summary>
		/// Looks only at the cell directly below the filled range in the same column, and rewrites
		/// it only when it holds a formula beginning with "=".
		/// </summary>
		private static void UpdateFormulaBelow(WorksheetWrapper worksheet, int rangeStartRow, int rangeStartColumn, int rangeEndRow)
		{
			var cellBelow = worksheet.Worksheet.Cells[rangeEndRow + 1, rangeStartColumn];
			var formula = cellBelow.Formula;

			if (!string.IsNullOrEmpty(formula) && formula.StartsWith("="))
			{
				var rangeStartCell = worksheet.Worksheet.Cells[rangeStartRow, rangeStartColumn];
				var rangeEndCell = worksheet.Worksheet.Cells[rangeEndRow, rangeStartColumn];
				cellBelow.Formula = ModifyRangeAddresses(formula, rangeStartCell, rangeEndCell);
			}
		}

		/// <summary>
		/// Without a colon, each bare occurrence of the start cell becomes a start:end range: with
		/// cells B5 and B9, "=SUM(B5)" becomes "=SUM(B5:B9)". The lookbehind and lookahead keep B5
		/// from matching inside AB5 or B50. With exactly one colon, only the start cell in the text
		/// after it becomes the end cell: "=SUM(B5:B5)" becomes "=SUM(B5:B9)". Text with more than
		/// one colon is returned unchanged.
		/// </summary>
		private static string ModifyRangeAddresses(string range, ExcelCell rangeStartCell, ExcelCell rangeEndCell)
		{
			var rangeStart = CellNameToAbsoluteAddressConverter.Convert(rangeStartCell.Name);
			var stripped = rangeStart.Replace("$", "");

			var rangeEnd = rangeEndCell.Name;

			if (range.Contains(":"))
			{
				var rangeParts = range.Split(':');
				if (rangeParts.Length == 2)
				{
					var modified = Regex.Replace(rangeParts[1], "(?<![A-Za-z])" + Regex.Escape(stripped) + "(?!\\d)", rangeEnd);
					range = rangeParts[0] + ":" + modified;
				}
			}
			else
			{
				var cellRange = stripped + ":" + rangeEnd;
				range = Regex.Replace(range, "(?<![A-Za-z])" + Regex.Escape(stripped) + "(?!\\d)", cellRange);
				range = Regex.Replace(range, Regex.Escape(rangeStart) + "(?!\\d)", cellRange);
			}

			return range;
		}

		private static void AutosizeColumn(WorksheetWrapper worksheet, int column)
		{
			worksheet.Worksheet.Columns[column].AutoFit();
		}

		/// <summary>
		/// Returns every picture on the named worksheet as an Image; when the worksheet cannot be
		/// read the list is empty and errorMessage says why.
		/// </summary>
		public static List<Image> GetImages(string filename, string worksheetName, out string errorMessage)
		{
			var images = new List<Image>();
			ReadFromWorksheet(filename, worksheetName, out errorMessage,
					worksheet =>
					{
						foreach (var picture in worksheet.Pictures)
						{
							images.Add(picture.ToImage());
						}
					});
			return images;
		}

		/// <summary>
		/// Holds a position whose column is fixed and whose row can only advance, one row per
		/// MoveDown call.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public class RowColumn
		{
			public RowColumn(int row, int column)
			{
				Row = row;
				Column = column;
			}

			public int Row { get; private set;  }
			public int Column { get; }

			public void MoveDown()
			{
				Row++;
			}

		}

		/// <summary>
		/// Describes one placeholder found in the template. OriginalRow keeps the template row
		/// while Row advances with MoveDown, and RemergeCells treats their difference as how far
		/// the placeholder moved.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public class CellWrapper
		{
			public CellWrapper(int row, int column, string value, bool autosizeColumnOption, DynamicObjectTypeId forcedGrouping, string itemsCollectionValue)
			{
				OriginalRow = row;
				Row = row;
				Column = column;
				Value = value;
				AutosizeColumnOption = autosizeColumnOption;
				ForcedGrouping = forcedGrouping;
				ItemsCollectionValue = itemsCollectionValue;
			}
			
			public string Value { get; }
			public int Row { get; private set; }
			public int Column { get; }
			public bool AutosizeColumnOption { get; }
			public DynamicObjectTypeId ForcedGrouping { get; }
			public int OriginalRow { get; }
			public string ItemsCollectionValue { get; }

			public void MoveDown()
			{
				Row++;
			}
		}

		/// <summary>
		/// Holds a merged area's template position and size; Shift stays 0 unless RemergeCells'
		/// first pass finds a placeholder that moved down above it in the same column.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		private class MergeAreaDetails
		{
			public MergeAreaDetails(int startRow, int rowCount, int startColumn, int columnCount)
			{
				StartRow = startRow;
				RowCount = rowCount;
				StartColumn = startColumn;
				ColumnCount = columnCount;
			}

			public int StartRow { get; }
			public int RowCount { get; }
			public int StartColumn { get; }
			public int ColumnCount { get; }
			public int Shift { get; set; }
		}

		/// <summary>
		/// Collects values per column and row, then writes them into a worksheet in one Flush. The
		/// buffered row span is shared by all columns, so every column fills the rows from the
		/// lowest to the highest buffered row, with null wherever a column has no value.
		/// </summary>
		public class DataBuffer
		{
			private readonly MapMap<int, int, object> buffer = new MapMap<int, int, object>(10, 100);
			/// <summary>
			/// Start values chosen so that the first Buffer call sets both bounds.
			/// </summary>
			private int firstBufferedRow = int.MaxValue;
			private int lastBufferedRow = 0;
			private readonly Dictionary<int, bool> imageColumns = new Dictionary<int, bool>(10);
			private readonly Dictionary<int, bool> autosizeColumns = new Dictionary<int, bool>(10);

			public void SetColumnOptions(int column, bool autosize)
			{
				autosizeColumns[column] = autosize;
			}

			public void Buffer(int row, int column, object value)
			{
				// Keyed by column first, so the column loops in Flush can walk one column at a
				// time.
				buffer[column, row] = value;
				if (value is Image)
				{
					// Once a column receives an image it stays marked, which keeps Flush from
					// autosizing it.
					imageColumns[column] = true;
				}
				if (row < firstBufferedRow)
				{
					firstBufferedRow = row;
				}
				if (row > lastBufferedRow)
				{
					lastBufferedRow = row;
				}
			}

			private bool IsImageColumn(int column)
			{
				return imageColumns.ContainsKey(column);
			}

			private bool IsAutosizeColumn(int column)
			{
				// Columns never configured read as false.
				autosizeColumns.TryGetValue(column, out var isAutosize);
				return isAutosize;
			}

			private IEnumerable<int> GetColumnNumbers()
			{
				return buffer.OuterKeys;
			}

			private object[] GetColumnData(int column)
			{
				// Rows 4 to 9 give an array of 6 values, and row r lands at index r - 4.
				var data = new object[lastBufferedRow - firstBufferedRow + 1];
				foreach (var key in buffer.GetInnerKeys(column))
				{
					data[key - firstBufferedRow] = buffer[column, key];
				}

				return data;
			}

			/// <summary>
			/// The first pass moves existing cells down to make room; the second writes the
			/// buffered data and adjusts what depends on it; row heights for images are applied
			/// last. The order matters because values can only be written once the cells below have
			/// been copied away.
			/// </summary>
			public void Flush(WorksheetWrapper worksheet)
			{
				SetLicense();
				var ws = worksheet.Worksheet;
				// Measured once before any column is shifted, so each column copies the same span
				// of rows.
				var lastUsedRow = ws.GetUsedCellRange(false).LastRowIndex;
				var setHeightRows = new HashSet<int>();

				foreach (var column in GetColumnNumbers())
				{
					var columnData = GetColumnData(column);
					var count = columnData.Length;

					// Shift the _PLACEHOLDERS_ (templated cells) down by impacted number of rows
					if (columnData.Length > 1)
					{
						// Walks bottom-up so no cell is overwritten before it is copied; with
						// buffered rows 4 to 9 (count 6) and last used row 12, rows 12 to 5 move
						// to 17 to 10 and row 4 stays as the placeholder.
						for (var row = lastUsedRow; row > firstBufferedRow; row--)
						{
							var cell = ws.Cells[row, column];
							var shiftToCell = ws.Cells[row + count - 1, column];

							// Unmerge merged cells before shifting
							var mergedRange = cell.MergedRange;
							if (mergedRange != null)
							{
								ws.Cells.GetSubrange(mergedRange.StartPosition, mergedRange.EndPosition).Merged = false;
							}

							if (cell.Formula != null)
							{
								shiftToCell.Formula = cell.Formula;
							}
							else
							{
								shiftToCell.Value = cell.Value;
							}

							// Each target row's height is set only once, by the first column to
							// reach it; the second pass skips rows recorded here.
							if (!setHeightRows.Contains(shiftToCell.Row.Index))
							{
								shiftToCell.Row.Height = cell.Row.Height;
								setHeightRows.Add(shiftToCell.Row.Index);
							}

							CopyCellFormatting(cell, shiftToCell);
						}
					}
				}

				Dictionary<int, int> rowHeightsToSet = new Dictionary<int, int>();
				foreach (var column in GetColumnNumbers())
				{
					var columnData = GetColumnData(column);
					var firstCell = ws.Cells[firstBufferedRow, column];

					// need to apply formatting to cells that were already there
					if (columnData.Length > 1)
					{
						// New rows take the first cell's style, comment and hyperlink, and their
						// height is auto-fitted unless already set.
						for (int i = firstBufferedRow + 1; i <= lastBufferedRow; i++)
						{
							var followupCell = ws.Cells[i, column];

							if (!setHeightRows.Contains(followupCell.Row.Index))
							{
								followupCell.Row.AutoFit();
								setHeightRows.Add(followupCell.Row.Index);
							}

							CopyCellFormatting(firstCell, followupCell);
						}
					}

					// Place the buffered data in the inserted cell space
					for (var row = firstBufferedRow; row <= lastBufferedRow; row++)
					{
						var cell = (row == firstBufferedRow) ? firstCell : ws.Cells[row, column];
						// Cleared first so that the placeholder's formula does not remain
						// alongside the written value.
						cell.Formula = null; // reset templated formula cell, since this is not a formula

						// An image goes into the sheet as a picture with the cell value cleared, a
						// Hyperlink is written as blue underlined text pointing to its link, and
						// anything else, including null gaps, is stored as the value.
						var image = columnData[row - firstBufferedRow] as Image;
						if (image != null)
						{
							cell.Value = null;
							AddImageToSheet(image, cell, ws, rowHeightsToSet);
						}
						else if (columnData[row - firstBufferedRow] is Hyperlink hyperlink)
						{
							cell.Value = hyperlink.Text;
							cell.Style.Font.UnderlineStyle = UnderlineStyle.Single;
							cell.Style.Font.Color = SpreadsheetColor.FromName(ColorName.Blue);
							cell.Hyperlink.Location = hyperlink.Link.ToString();
							cell.Hyperlink.IsExternal = true;
						}
						else
						{
							cell.Value = columnData[row - firstBufferedRow];
						}
					}

					// modify any applicable conditional formatting rules to incorporate the added rows 
					foreach (var conditionalFormatRule in ws.ConditionalFormatting)
					{
						var lastRowCell = ws.Cells[lastBufferedRow, column];
						conditionalFormatRule.AppliesTo = ModifyRangeAddresses(conditionalFormatRule.AppliesTo, firstCell, lastRowCell);
					}

					UpdateFormulaBelow(worksheet, firstBufferedRow, column, lastBufferedRow);

					// Recorded even for a single buffered row, in which case it adds zero rows in
					// RemergeCells.
					worksheet.AddColumnInsertInfo(column, firstBufferedRow, lastBufferedRow);
					// Image columns already had their width set by AddImageToSheet, so autosizing
					// is skipped for them.
					if (IsAutosizeColumn(column) && !IsImageColumn(column))
					{
						AutosizeColumn(worksheet, column);
					}
				}

				SetRowHeightsToFitImages(rowHeightsToSet, ws);
			}

			/// <summary>
			/// Heights only ever grow to fit images; the first buffered row is auto-fitted to its
			/// content before being compared.
			/// </summary>
			private void SetRowHeightsToFitImages(Dictionary<int, int> rowHeightsToSet, ExcelWorksheet ws)
			{
				foreach (var rowHeight in rowHeightsToSet)
				{
					var rowIndex = rowHeight.Key;
					var row = ws.Rows[rowIndex];
					var height = rowHeight.Value;

					if (rowIndex == firstBufferedRow)
					{
						row.AutoFit();
					}

					if (row.GetHeight(LengthUnit.Pixel) < height)
					{
						row.SetHeight(height, LengthUnit.Pixel);
					}
				}
			}

			/// <summary>
			/// Copies style, comment and hyperlink but not the value or formula; used both when
			/// shifting cells and when giving new rows the first cell's look.
			/// </summary>
			private static void CopyCellFormatting(ExcelCell sourceCell, ExcelCell targetCell)
			{
				targetCell.Style = sourceCell.Style;
				targetCell.Comment = sourceCell.Comment;
				targetCell.Hyperlink = sourceCell.Hyperlink;
			}
		}

		/// <summary>
		/// Pairs a worksheet with a per-column log of inserted row spans;
		/// ProcessEachWorksheetInWorkbookAndSaveAs creates one per worksheet, DataBuffer.Flush
		/// writes the log, and RemergeCells reads it.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		public class WorksheetWrapper
		{
			public WorksheetWrapper(ExcelWorksheet worksheet)
			{
				Worksheet = worksheet;
			}

			public ExcelWorksheet Worksheet { get; }

			public string Name => Worksheet.Name;

			// the column data may get inserted, so we need to know how it shifted formula references to the column data range
			private readonly ListMap<int, InsertInfo> insertInfo = new ListMap<int, InsertInfo>(10);

			/// <summary>
			/// Each Flush adds one entry per buffered column, so repeated flushes on a worksheet
			/// accumulate entries for the same column.
			/// </summary>
			public void AddColumnInsertInfo(int column, int firstInsertedRow, int lastInsertedRow)
			{
				insertInfo.Add(column, new InsertInfo(firstInsertedRow, lastInsertedRow));
			}

			public IEnumerable<InsertInfo> GetColumnInsertInfo(int column)
			{
				return insertInfo.GetList(column);
			}
		}
	}
}
