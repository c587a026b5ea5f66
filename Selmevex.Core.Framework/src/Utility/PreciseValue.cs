using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Selmevex.Core.Framework.Utility;

/// <summary>
/// Holds a decimal with the number of digits to show after the point, read from the text it was
/// parsed from. A default instance has zero digits and is not bad.
/// </summary>
public struct PreciseValue
{
	public decimal Value { get; set; }
	public short SignificantFigures { get; set; }
	public bool IsBadValue { get; private set; }

	public override string ToString()
	{
		if (IsBadValue)
			return "BAD VALUE";
		// SignificantFigures becomes the F precision, so 2 prints 1.5 as "1.50".
		string format = "{0:F" + SignificantFigures.ToString(CultureInfo.InvariantCulture) + "}";
		return string.Format(CultureInfo.InvariantCulture, format, Value);
	}

	public string ToStringWithBadValueBackup(string defaultValue)
	{
		if (IsBadValue)
			return defaultValue;
		return ToString();
	}

	public static PreciseValue Parse(string serializedText)
	{
		PreciseValue val = new PreciseValue();

		// Try to convert the serialized text into a decimal
		decimal number;
		// Parsing with the invariant culture means the decimal separator is always '.', which the
		// digit count below relies on.
		val.IsBadValue = !decimal.TryParse(serializedText, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
		if (val.IsBadValue)
		{
			// Cannot convert the serialized text into a decimal, so don't run any more logic
			return val;
		}

		// The serialized text was converted into a decimal, so set the .Value property
		val.Value = number;

		// Now check the serialized text to determine the .SignificantFigures property
		bool foundDecimal = false;
		// Counts only the digits straight after the first '.' and stops at the first non-digit, so
		// "1.250e3" gives 3 and "12" gives 0.
		for (int i = 0; i < serializedText.Length; ++i)
		{
			char curChar = serializedText[i];

			if (curChar == '.')
				foundDecimal = true;
			else if (foundDecimal)
			{
				if (IsDigit(curChar))
					val.SignificantFigures++;
				else
					break;
			}
		}

		return val;
	}

	/// <summary>
	/// The result keeps the larger digit count: 1.5 + 2.25 gives 3.75 with 2 digits. A bad value on
	/// either side makes the result bad.
	/// </summary>
	public static PreciseValue operator +(PreciseValue a, PreciseValue b)
	{
		return new PreciseValue
		{
			Value = a.Value + b.Value,
			SignificantFigures = a.SignificantFigures > b.SignificantFigures ? a.SignificantFigures : b.SignificantFigures,
			IsBadValue = a.IsBadValue || b.IsBadValue
		};
	}

	public static PreciseValue operator -(PreciseValue a, PreciseValue b)
	{
		return new PreciseValue
		{
			Value = a.Value - b.Value,
			SignificantFigures = a.SignificantFigures > b.SignificantFigures ? a.SignificantFigures : b.SignificantFigures,
			IsBadValue = a.IsBadValue || b.IsBadValue
		};
	}

	private static bool IsDigit(char c)
	{
		return c == '0' || c == '1' || c == '2' || c == '3' || c == '4' || c == '5' || c == '6' || c == '7' || c == '8' || c == '9';
	}
}
