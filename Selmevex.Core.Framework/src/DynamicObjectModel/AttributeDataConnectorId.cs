/*
 * Identifies a data connector by a Guid plus a name kept for display; equality and hashing use
 * only the Guid, so two ids with the same Guid and different names are equal. ToString writes
 * "guid (name)", the form the string constructor reads back.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    [Serializable]
    public struct AttributeDataConnectorId : IEquatable<AttributeDataConnectorId>
    {
        private readonly Guid id;
        private readonly string debugName;

        public AttributeDataConnectorId(Guid id, string debugName)
        {
            this.id = id;
            this.debugName = debugName;
        }

        public AttributeDataConnectorId(string serializedText)
        {
            // Text without a space gives -1 here and Substring then throws.
            int spaceIndex = serializedText.IndexOf(' ');
            string idText = serializedText.Substring(0, spaceIndex);
            id = new Guid(idText);
            // e.g. a 36-character guid followed by " (Reader)" has its space at 36, so the name
            // starts at 38 with length 45 − 39 = 6, giving Reader without the closing parenthesis.
            debugName = serializedText.Substring(spaceIndex + 2, serializedText.Length - (spaceIndex + 3));
        }

        /// <summary>
        /// Built on Guid.Empty, so any id with an empty Guid equals it whatever its name.
        /// </summary>
        public static AttributeDataConnectorId InvalidId { get; } = new AttributeDataConnectorId(Guid.Empty, "INVALID ATTRIBUTE DATA CONNECTOR ID");

        public Guid Id => id;

        public static bool operator ==(AttributeDataConnectorId a, AttributeDataConnectorId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(AttributeDataConnectorId a, AttributeDataConnectorId b)
        {
            return !(a == b);
        }

        public bool Equals(AttributeDataConnectorId attributeDataConnectorId)
        {
            return id == attributeDataConnectorId.id;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AttributeDataConnectorId))
            {
                return false;
            }

            return Equals((AttributeDataConnectorId)obj);
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", id, debugName);
        }
    }
}
