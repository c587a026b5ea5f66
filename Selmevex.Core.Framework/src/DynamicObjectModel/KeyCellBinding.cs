/*
 * Pairs a DataTable column name with a LinkingText key. IsValid needs that column to exist and at
 * least one row whose cell, converted by LinkingText.From, equals the key. Equality compares both
 * parts. The hash multiplies the name's hash by 397 and XORs in the key's hash, with null parts
 * counting as 0.
 */
using System.Data;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	public struct KeyCellBinding
	{
		// ColumnName - name of column
		// KeyValue - combination of attribute id and value

		public KeyCellBinding(string columnName, LinkingText keyValue)
		{
			ColumnName = columnName;
			KeyValue = keyValue;
		}

		public string ColumnName { get; }
		public LinkingText KeyValue { get; }
		public bool IsEmpty { get { return ColumnName == null || this.KeyValue == null; } }
		public bool IsValid(DataTable table)
		{
			if (table == null)
				return false;
			if (IsEmpty)
				return false;
			// Columns[string] returns null for an unknown name instead of throwing, so the null
			// check below ends the test.
			var column = table.Columns[ColumnName];
			if (column == null)
				return false;
			foreach (DataRow row in table.Rows)
			{
				// Rows are scanned in order and the scan stops at the first match, so a table with
				// no rows gives false.
				if (Equals(LinkingText.From(row[column]), KeyValue))
					return true;
			}
			return false;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (obj.GetType() != typeof(KeyCellBinding))
				return false;
			return Equals((KeyCellBinding)obj);
		}

		public bool Equals(KeyCellBinding other)
		{
			return other.ColumnName == this.ColumnName && Equals(other.KeyValue, this.KeyValue);
		}

		public static bool operator ==(KeyCellBinding a, KeyCellBinding b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(KeyCellBinding a, KeyCellBinding b)
		{
			return !(a == b);
		}

		public override int GetHashCode()
		{
			return ((ColumnName != null ? ColumnName.GetHashCode() : 0) * 397) ^ (KeyValue != null ? KeyValue.GetHashCode() : 0);
		}
	}
}
