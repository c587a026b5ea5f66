/*
 * Handle for views keyed by a Guid. Equality and the hash code both use the Guid alone, so they
 * stay consistent with each other.
 */
using System;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.CoreSdkApi.Entities
{
    public class SdkViewHandle : ISdkEntityHandle
    {
        internal SdkViewHandle(Guid id)
        {
            Id = id;
        }

        internal Guid Id { get; }

        /// <summary>
        /// Only another SdkViewHandle can be equal. An SdkEntityHandle never is, even though both
        /// implement ISdkEntityHandle.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is SdkViewHandle handle && handle.Id == Id;

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public static SdkViewHandle CreateViewHandle(Guid id)
        {
            return new SdkViewHandle(id);
        }

        public override string ToString()
        {
            return $"SdkViewHandle ({Id})";
        }

        public object PrimaryId => Id;
    }
}
