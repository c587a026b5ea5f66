/*
 * Ordered list of DynamicAttributeIds that round-trips through a string: a fixed prefix followed
 * by the ids' text forms joined with backslashes. The string constructor splits that text and
 * parses each segment with the DynamicAttributeId string constructor. Equality and hashing compare
 * the ids one by one, in order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	public class DynamicAttributePath
	{
		private const string Prefix = "DynamicAttributePath:";
		private const string Delimiter = "\\";
		readonly List<DynamicAttributeId> path = new();

		public DynamicAttributePath()
		{
		}

		public DynamicAttributePath(string serializedPath)
		{
			if (!serializedPath.StartsWith(Prefix, StringComparison.Ordinal))
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Attempted to create a DynamicAttributePath with the non-path string: '{0}'", serializedPath));
			foreach (var s in serializedPath.Substring(Prefix.Length).Split(new[] { Delimiter }, StringSplitOptions.None))
				Append(new DynamicAttributeId(s));
		}

		public bool IsEmpty => path.Count == 0;

		public int Depth => path.Count;

		public void Append(DynamicAttributeId id)
		{
			path.Add(id);
		}

        public override string ToString()
		{
			return string.Format(
				CultureInfo.InvariantCulture,
				"{0}{1}",
				Prefix,
				PathString);
		}

		public override bool Equals(object obj)
		{
			var other = obj as DynamicAttributePath;
			if (other == null)
				return false;

			if (other.Depth != Depth)
				return false;

			for (var i = 0; i < path.Count; i++)
			{
				if (path[i] != other[i])
					return false;
			}
			return true;
		}

        protected string PathString
		{
			get
			{
				var sb = new StringBuilder();
				// Writes every id except the last followed by the delimiter, then writes the last
				// one alone. Math.Max leaves the second loop empty for an empty path. Example: ids
				// a, b, c give a\b\c.
				for (var i = 0; i < path.Count - 1; i++)
					sb.AppendFormat("{0}{1}", path[i], Delimiter);
				for (var i = Math.Max(path.Count - 1, 0); i < path.Count; i++)
					sb.Append(path[i]);
				return sb.ToString();
			}
		}

		public DynamicAttributeId this[int i] => path[i];

        public override int GetHashCode()
		{
			var hash = 17;
			// unchecked lets the running product wrap on overflow instead of throwing in a checked
			// build.
			foreach (var id in path)
				hash = unchecked(hash * 31 + EqualityComparer<DynamicAttributeId>.Default.GetHashCode(id));
			return hash;
		}
	}
}
