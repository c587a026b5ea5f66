/*
 * Identifies a component occurrence by the ordered chain of instance fingerprints from just below
 * a root occurrence down to that occurrence, plus an optional fully resolved transform. The chain
 * is built either by walking an occurrence's Parent links or by parsing a serialized string. That
 * string has a header that may carry the transform, followed by delimited breadcrumbs that are
 * catalog keys resolved to instance fingerprints. The hash code is cached from the chain, so any
 * change to the path must be followed by UpdateHashCode. Equals compares only the chain,
 * FullEquals also compares instance details and the transform, and RootOccurrenceFingerprint keeps
 * an empty chain and equals any root fingerprint.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

#endregion

namespace Selmevex.Core.Framework.Fingerprints
{
    [Serializable]
    public class OccurrenceFingerprint : CoreFingerprint
    {
        /// <summary>
        /// Parses the format produced by ToString(IFingerprintCatalog), for example "occurrence
        /// originalTransform=\"...\" $OccurrenceBreadCrumb$=k1 $OccurrenceBreadCrumb$=k2", which
        /// gives the header plus two catalog keys.
        /// </summary>
        public OccurrenceFingerprint(string serializedFingerprint, IFingerprintCatalog fingerprintCatalog)
        {
            var dataParts = serializedFingerprint.Split(new string[] { Delimiter }, StringSplitOptions.None);
            // Regex.IsMatch succeeds if "occurrence" appears anywhere in the header part, not only
            // at its start.
            if (!Regex.IsMatch(dataParts[0], FingerprintHeader))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The serialized fingerprint '{0}' is not an occurrence fingerprint!", serializedFingerprint),
                    "serializedFingerprint");
            }

            OriginalTransform = ExtractOriginalTransform(dataParts[0]);

            // skip the first element, which is the header
            for (int i = 1; i < dataParts.Length; i++)
            {
                // Each key must resolve to an InstanceFingerprint, otherwise the cast in
                // AppendToPath throws; the catalog order becomes the path order.
                AppendToPath(fingerprintCatalog.GetFingerprint(dataParts[i]));
            }

            UpdateHashCode();
        }

        /// <summary>
        /// Walks upward from the occurrence and prepends each instance, so the path ends up ordered
        /// top-down. Because the loop is do-while, the starting occurrence is always included even
        /// if it is rootOccurrence itself. The root is never included, and the walk also stops at a
        /// null parent.
        /// </summary>
        public OccurrenceFingerprint(ICadComponentOccurrence occurrence, ICadComponentOccurrence rootOccurrence)
        {
            OriginalTransform = occurrence.GetFullyResolvedTransform();

            do
            {
                PrependToPath(occurrence.Instance.Fingerprint);
                occurrence = occurrence.Parent;
            } while ((occurrence != rootOccurrence) && (occurrence != null));
            UpdateHashCode();
        }

        /// <summary>
        /// Leaves the path empty and the cached hash at 0; RootOccurrenceFingerprint is built
        /// through this constructor.
        /// </summary>
        public OccurrenceFingerprint()
        {
            OriginalTransform = null;
        }

        /// <summary>
        /// Adopts the given list and hash without copying, so callers must pass a list that no
        /// other object holds.
        /// </summary>
        private OccurrenceFingerprint(List<InstanceFingerprint> orderedPath, int hashCode, Matrix4x4 originalTransform)
        {
            this.orderedPath = orderedPath;
            this.hashCode = hashCode;
            this.OriginalTransform = originalTransform;
        }

        public OccurrenceFingerprint DeepCopy()
        {
            // Instances and the transform are copied, so changes made to the copy, such as entity
            // id fixes, never reach this object.
            return new OccurrenceFingerprint(orderedPath.Select(ifp => (InstanceFingerprint)ifp.DeepCopy()).ToList(), hashCode, this.OriginalTransform == null ? null : new Matrix4x4(OriginalTransform));
        }

        /// <summary>
        /// Order-sensitive fold over the path. For a path [a, b] the result is ((0 * 397) ^ a) *
        /// 397 ^ b, so swapping instances changes the hash; an empty path hashes to 0.
        /// </summary>
        private void UpdateHashCode()
        {
            hashCode = 0;
            foreach (var path in orderedPath)
            {
                hashCode = (hashCode * 397) ^ path.GetHashCode();
            }
        }

        private static Matrix4x4 ExtractOriginalTransform(string fingerprintFragment)
        {
            var value = ExtractOptionalValue(fingerprintFragment, "originalTransform=");
            if (value == null)
            {
                return null;
            }

            var matrix = new Matrix4x4();
            matrix.FromString(value);
            return matrix;
        }

        /// <summary>
        /// Returns the text inside the first pair of quotes after the first occurrence of
        /// variableName, or null if the name is absent. For example, "occurrence
        /// originalTransform=\"m\"" yields "m".
        /// </summary>
        private static string ExtractOptionalValue(string fingerprintFragment, string variableName)
        {
            var nameValuePair = fingerprintFragment.Split(new string[] { variableName }, 2, StringSplitOptions.RemoveEmptyEntries);

            if (nameValuePair.Length != 2)
            {
                return null;
            }

            return nameValuePair[1].Split('\"')[1].Trim('\"');
        }

        private const string FingerprintHeader = "occurrence";
        /// <summary>
        /// Separates the header from each breadcrumb in both parsing and ToString. The leading
        /// space is part of the delimiter.
        /// </summary>
        private const string Delimiter = " $OccurrenceBreadCrumb$=";

        private int hashCode;
        private readonly List<InstanceFingerprint> orderedPath = new List<InstanceFingerprint>();
        public IList<InstanceFingerprint> Path
        {
            get { return orderedPath.AsReadOnly(); }
        }

        /// <summary>
        /// Stays null when the fingerprint was parsed from a string without an originalTransform
        /// value, or when it was built by the parameterless constructor.
        /// </summary>
        public Matrix4x4 OriginalTransform { get; }

        private void AppendToPath(ICoreFingerprint breadcrumb)
        {
            var instance = (InstanceFingerprint)breadcrumb;
            orderedPath.Add(instance);
        }

        private void PrependToPath(ICoreFingerprint breadcrumb)
        {
            var instance = (InstanceFingerprint)breadcrumb;
            orderedPath.Insert(0, instance);
        }

        public override bool Equals(object obj)
        {
            var fingerprint = obj as OccurrenceFingerprint;
            if (fingerprint == null)
            {
                return false;
            }

            if (fingerprint.orderedPath.Count != orderedPath.Count)
            {
                return false;
            }

            // Compares instances from leaf to top with their Equals, and ignores
            // OriginalTransform.
            for (var i = orderedPath.Count - 1; i >= 0; i--)
            {
                if (!Equals(orderedPath[i], fingerprint.orderedPath[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            var fingerprint = obj as OccurrenceFingerprint;
            if (fingerprint == null)
            {
                return false;
            }

            if (fingerprint.orderedPath.Count != orderedPath.Count)
            {
                return false;
            }

            for (var i = orderedPath.Count - 1; i >= 0; i--)
            {
                if (!orderedPath[i].FullEquals(fingerprint.orderedPath[i]))
                {
                    return false;
                }
            }

            // object.Equals is used so that two null transforms count as equal.
            return Equals(OriginalTransform, fingerprint.OriginalTransform);
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            // Each path entry is written as the delimiter followed by the catalog key. Calling
            // AddToOrUpdateCatalog also registers every instance in the catalog as a side effect.
            var stringBuilder = new StringBuilder(orderedPath.Count);
            foreach (var path in orderedPath)
            {
                stringBuilder.AppendFormat("{0}{1}", Delimiter, fingerprintCatalog.AddToOrUpdateCatalog(path));
            }

            var originalTransformString = OriginalTransform == null
                ? string.Empty
                : string.Format(CultureInfo.InvariantCulture, " originalTransform=\"{0}\"", OriginalTransform);

            return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", FingerprintHeader, originalTransformString, stringBuilder);
        }

        public override int CompareWith(ICoreFingerprint fingerprint)
        {
            var otherBreadcrumb = ((OccurrenceFingerprint)fingerprint);
            // Orders by an ordinal comparison of the two objects' parameterless ToString results,
            // and throws InvalidCastException if the argument is not an OccurrenceFingerprint.
            return string.CompareOrdinal(ToString(), otherBreadcrumb.ToString());
        }

        /// <summary>
        /// Returns the deepest non-empty name along the path, preferring an instance's own name
        /// over its component's name at each step. Returns "&lt;Unknown&gt;" for an empty path or
        /// when no names are found.
        /// </summary>
        public override string GetTargetName()
        {
            string previousName = "<Unknown>";
            foreach (var instance in Path)
            {
                if (!string.IsNullOrEmpty(instance.Name))
                {
                    previousName = instance.Name;
                }
                else
                {
                    var componentFingerprint = instance.ComponentFingerprint as ComponentFingerprint;
                    if (componentFingerprint != null && !string.IsNullOrEmpty(componentFingerprint.Name))
                    {
                        previousName = componentFingerprint.Name;
                    }
                }
            }
            return previousName;
        }

        public override int CompareWithTolerance(ICoreFingerprint fingerprint)
        {
            return CompareWith(fingerprint);
        }

        public override ICoreFingerprint FixFingerprintEntityIds(ICadProduct product)
        {
            // The instances of the copy are changed in place, so the hash is recomputed
            // afterwards; the original fingerprint stays untouched.
            var temp = DeepCopy();
            foreach (var instanceFingerprint in temp.orderedPath)
            {
                instanceFingerprint.FixEntityId(product);
            }
            temp.UpdateHashCode();
            return temp;
        }

        public override ICoreFingerprint AddMissingFingerprintInformation(ICadProduct product)
        {
            var temp = DeepCopy();
            foreach (var instanceFingerprint in temp.orderedPath)
            {
                instanceFingerprint.AddMissingFingerprintInformation(product);
            }
            temp.UpdateHashCode();
            return temp;
        }
    }

    /// <summary>
    /// The path is always empty, and both serialization and hashing use a fixed string instead of
    /// the chain.
    /// </summary>
    [Serializable]
    public class RootOccurrenceFingerprint : OccurrenceFingerprint
    {
        public override string ToString(IFingerprintCatalog fingerprintCatalog)
        {
            return "occurrence name=\"root\"";
        }

        public override bool IsRoot => true;

        /// <summary>
        /// Equal to any fingerprint whose IsRoot is true, regardless of its type.
        /// </summary>
        public override bool Equals(object obj)
        {
            var occurrence = obj as ICoreFingerprint;
            if (occurrence == null)
            {
                return false;
            }
            return occurrence.IsRoot;
        }

        public override bool FullEquals(ICoreFingerprint obj)
        {
            return Equals(obj);
        }

        public override int GetHashCode()
        {
            return "occurrence name=\"root\"".GetHashCode();
        }
    }
}
