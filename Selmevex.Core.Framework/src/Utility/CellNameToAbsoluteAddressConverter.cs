namespace Selmevex.Core.Framework.Utility;

/// <summary>
/// Turns a cell name such as "B12" into its absolute address "$B$12".
/// </summary>
public static class CellNameToAbsoluteAddressConverter
{
	public static string Convert(string cellName)
	{
		var rowStart = 0;
		while (rowStart < cellName.Length && char.IsLetter(cellName[rowStart]))
		{
			rowStart++;
		}

		return "$" + cellName.Substring(0, rowStart) + "$" + cellName.Substring(rowStart);
	}
}
