using System;
using System.Globalization;
using System.Security.Permissions;
using System.Xml.Serialization;

namespace Selmevex.Core.Framework.Utility;

/// <summary>
/// A ViewId has a unique identifier and contains methods that allow it to be serialized to text.
/// This is important when ViewIds need to be passed around as options from the start command line.
/// </summary>
[Serializable()]
public struct ViewId : IEquatable<ViewId>
{
	/// <summary>
	/// Constructor for a Guid.
	/// </summary>
	public ViewId(Guid id)
	{
		Id = id;
	}

	/// <summary>
	/// Constructor that takes serialized text.
	/// </summary>
	public ViewId(string serializedText)
	{
		// Throws FormatException when the text is not a Guid.
		this.Id = new Guid(serializedText);
	}

	public Guid Id { get; }

	/// <summary>
	/// This will create a new Guid.
	/// </summary>
	public static ViewId CreateNewId()
	{
		return new ViewId(Guid.NewGuid());
	}

	#region Operators

	public static bool operator ==(ViewId a, ViewId b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(ViewId a, ViewId b)
	{
		return !(a == b);
	}
	#endregion

	#region IEquatable

	public bool Equals(ViewId other)
	{
		return this.Id == other.Id;
	}

	public override bool Equals(object obj)
	{
		if (!(obj is ViewId))
			return false;

		return Equals((ViewId)obj);
	}
	#endregion

	public override int GetHashCode()
	{
		return this.Id.GetHashCode();
	}

	public override string ToString()
	{
		// Guid's default "D" format, which the string constructor parses back.
		return string.Format(CultureInfo.InvariantCulture, "{0}", this.Id);
	}

	/// <summary>
	/// Empty id
	/// </summary>
	public static ViewId InvalidId { get; } = new ViewId(Guid.Empty);
}
