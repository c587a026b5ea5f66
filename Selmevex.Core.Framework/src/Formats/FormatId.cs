/*
 * Value-type identifier that pairs a Guid with a display name. Equality and hashing use only the
 * Guid, so ids with the same Guid but different names are equal, and default(FormatId) equals
 * InvalidId.
 */
using System;
using System.Globalization;

namespace Selmevex.Core.Framework.Formats
{

    [Serializable]
    public struct FormatId : IEquatable<FormatId>
    {

        private readonly string debugName;

        public FormatId(Guid id, string debugName)
        {
            this.Id = id;
            this.debugName = debugName;
        }

        public FormatId(string serializedText)
        {
            var split = serializedText.IndexOf(' ');
            var guidText = serializedText.Substring(0, split);
            this.Id = new Guid(guidText);

            // Parses the ToString form "<guid> (<name>)": the name starts two characters past the
            // first space, skipping " (", and its length drops the closing ")". With a
            // 36-character Guid and name Step, split is 36 and the name is read from index 38 for
            // 4 characters. Text with no space makes split -1 and Substring throws.
            this.debugName = serializedText.Substring(split + 2, serializedText.Length - (split + 3));
        }

        public Guid Id { get; }

        public static FormatId InvalidId { get; } = new FormatId(Guid.Empty, "INVALID FORMAT ID");

        // A format id that matches all formats
        public static FormatId WildcardId { get; } = new FormatId(new Guid("1D3276AA-6972-456D-8FE6-7303A2E3EDAB"), "WILDCARD ID");

        /// <summary>
        /// Compares Ids only; WildcardId gets no special case here.
        /// </summary>
        public static bool operator ==(FormatId a, FormatId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(FormatId a, FormatId b)
        {
            return !(a == b);
        }

        public bool Equals(FormatId formatId)
        {
            return Id == formatId.Id;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FormatId))
            {
                return false;
            }

            return Equals((FormatId)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", Id, this.debugName);
        }

    }
}
