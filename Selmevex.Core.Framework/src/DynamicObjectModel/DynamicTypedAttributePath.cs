using System;
using System.Globalization;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// Represent a single path of attribute ids that does not overlap with any other path.
	/// </summary>
	public class DynamicTypedAttributePath
	{
		/// <summary>
		/// Serialized form is Prefix, then the object type id text, then a backslash, then the
		/// attribute path text. ToString writes this form and the string constructor reads it back.
		/// </summary>
		private const string Prefix = "DynamicTypedAttributePath:";
		private const string Delimiter = "\\";

		private readonly DynamicAttributePath attributePath = new DynamicAttributePath();

		public DynamicObjectTypeId ObjectTypeId { get; set; } = DynamicObjectTypeId.InvalidId;

		public DynamicTypedAttributePath()
		{
		}

		public DynamicTypedAttributePath(string serializedData)
		{
			if(!serializedData.StartsWith(Prefix, StringComparison.Ordinal))
			{
				throw new InvalidOperationException(
					String.Format(CultureInfo.CurrentCulture,
						"Attempted to create a DynamicTypedAttributePath with the non-path string: '{0}'", serializedData));
			}
			var serializedDataWithoutPrefix = serializedData.Substring(Prefix.Length);
			// The first backslash splits the two parts. This relies on the type id text containing
			// no backslash. If there is no backslash, IndexOf returns -1 and Substring throws.
			var indexOfDelimiter = serializedDataWithoutPrefix.IndexOf(Delimiter, StringComparison.Ordinal);
			var typeIdSubstring = serializedDataWithoutPrefix.Substring(0, indexOfDelimiter);
			var attributePathSubstring = serializedDataWithoutPrefix.Substring(indexOfDelimiter + 1);
			ObjectTypeId = new DynamicObjectTypeId(typeIdSubstring);
			// This replaces the empty path created by the field initializer.
			attributePath = new DynamicAttributePath(attributePathSubstring);
		}

		public DynamicTypedAttributePath(DynamicObjectTypeId objectTypeId)
		{
			ObjectTypeId = objectTypeId;
		}

		public DynamicTypedAttributePath(DynamicObjectTypeId objectTypeId, DynamicAttributeId pathRoot)
		{
			ObjectTypeId = objectTypeId;
			attributePath.Append(pathRoot);
		}

		public bool IsPathEmpty { get { return attributePath.IsEmpty; } }
		public int PathDepth { get { return attributePath.Depth; } }

		/// <summary>
		/// Appending a path component to the end of this path.
		/// </summary>
		/// <param name="id">The path component to append.</param>
		public void Append(DynamicAttributeId id)
		{
			attributePath.Append(id);
		}

		/// <summary>
		/// Return one dynamic attribute id, where 0 is the root and [PathDepth - 1] is the leaf.
		/// </summary>
		public DynamicAttributeId this[int i]
		{
			get
			{
				return attributePath[i];
			}
		}

		/// <summary>
		/// The hash uses only the path and ignores ObjectTypeId, which Equals does compare. Equal
		/// objects still hash the same. Paths with the same ids under different types land in the
		/// same bucket.
		/// </summary>
		public override int GetHashCode()
		{
			// Simplification - all attribute paths are tied to an object type. Assuming that
			// there is no magically correct internal path we don't find for a moment, we can
			// use the root attribute in the path as a collection bucket for attribute paths.
			// It is non-optimal if there are many components in a data set and the objects 
			// don't overlap.
			return attributePath.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var typedPath = obj as DynamicTypedAttributePath;
			if(typedPath == null)
				return false;
			// Two paths are equal only when both the object type and the full id sequence match.
			return ObjectTypeId == typedPath.ObjectTypeId && attributePath.Equals(typedPath.attributePath);
		}

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", Prefix, ObjectTypeId, Delimiter, attributePath);
		}
	}
}
