/*
 * Entity handle keyed by an int id and tagged with an entity type that only appears in ToString.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.CoreSdkApi.Entities
{
    public class SdkEntityHandle : ISdkEntityHandle
    {
        private readonly EntityType entityType;

        internal SdkEntityHandle(int id, EntityType entityType)
        {
            this.entityType = entityType;
            Id = id;
        }

        internal int Id { get; }

        /// <summary>
        /// Equality compares Id alone. Handles with the same id but different entity types are
        /// therefore equal, and an SdkViewHandle is never equal to one.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is SdkEntityHandle handle && handle.Id == Id;

        public override int GetHashCode()
        {
            return Id;
        }

        public static SdkEntityHandle CreateEntityHandle(int id, EntityType entityType)
        {
            return new SdkEntityHandle(id, entityType);
        }

        public override string ToString()
        {
            return $"SdkEntityHandle ({entityType.ToString()} {Id})";
        }

        /// <summary>
        /// PrimaryId boxes the int id as an object.
        /// </summary>
        public object PrimaryId => Id;
    }
}
