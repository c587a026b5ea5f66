/*
 * Wraps a Guid as a typed id for animation sequences. Equality and hashing use only the Guid, so
 * equal ids work as dictionary keys. InvalidId holds Guid.Empty, NewId makes a fresh random id,
 * and ToString gives the Guid text that the string constructor reads back.
 */
using System;
using System.Globalization;

namespace Selmevex.Core.Framework.Documents
{
	public struct AnimationSequenceId : IEquatable<AnimationSequenceId>
	{
		public AnimationSequenceId(Guid id)
		{
			Id = id;
		}

		/// <summary>
		/// new Guid throws on null or on text that is not in a Guid format, so bad input fails
		/// here.
		/// </summary>
		public AnimationSequenceId(string serializedText)
		{
			Id = new Guid(serializedText);
		}

		public Guid Id { get; }

		public static AnimationSequenceId InvalidId { get; } = new AnimationSequenceId(Guid.Empty);

		public static AnimationSequenceId NewId()
		{
			return new AnimationSequenceId(Guid.NewGuid());
		}

		public static bool operator==(AnimationSequenceId a, AnimationSequenceId b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(AnimationSequenceId a, AnimationSequenceId b)
		{
			return !(a == b);
		}

		public bool Equals(AnimationSequenceId other)
		{
			return Id == other.Id;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is AnimationSequenceId))
				return false;
			return Equals((AnimationSequenceId) obj);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{0}", Id);  
		}
	}
}
