/*
 * Immutable pairing of a usage type with linking text. Equality compares both fields with
 * object.Equals, and boxed values of any other type are unequal. The hash multiplies the type's
 * hash by 397 and XORs it with the description's hash, or with 0 when the description is null.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
	public struct EntityUsage
	{
		public EntityUsage(EntityUsageType usageType, LinkingText usageDescription)
		{
			UsageType = usageType;
			UsageDescription = usageDescription;
		}

		public EntityUsageType UsageType { get; }
		public LinkingText UsageDescription { get; }

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (obj.GetType() != typeof(EntityUsage))
			{
				return false;
			}

			return Equals((EntityUsage) obj);
		}

		public bool Equals(EntityUsage other)
		{
			return Equals(other.UsageType, UsageType) && Equals(other.UsageDescription, UsageDescription);
		}

		public override int GetHashCode()
		{
			return (UsageType.GetHashCode() * 397) ^ (UsageDescription != null ? UsageDescription.GetHashCode() : 0);
		}
	}
}
