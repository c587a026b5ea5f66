/*
 * Checks that occurrence and part fingerprints come back unchanged after being written to text and
 * parsed again. Also checks that Matrix4x4 inverts, that it prints and reads the identity as "I",
 * that signatures equal within tolerance hash alike, and that text naming no known entity is
 * refused. One helper transform is shared by two tests, and one static catalog is passed to every
 * FromString and ToString call so that text is written and read against the same catalog.
 */
using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Xunit;

namespace Selmevex.Tests.Framework
{
    public class MathAndFingerprintTests
    {
        /// <summary>
        /// Shared by every test and handed to both parsing and printing, so each round trip uses
        /// one catalog instance.
        /// </summary>
        private static readonly DoNothingFingerprintCatalog Catalog = new DoNothingFingerprintCatalog();

        private static Matrix4x4 QuarterTurnAndShift()
        {
            var transform = new Matrix4x4();
            // These axes turn x onto (0, 1, 0), a quarter turn about z, which the position check
            // at the end of the first test relies on.
            transform.SetRotations(new Vector3d(0, 1, 0), new Vector3d(-1, 0, 0));
            transform.SetTranslate(new Vector3d(10, -2.5, 0.125));
            return transform;
        }

        [Fact]
        public void AnOccurrenceFingerprintKeepsItsTransformThroughItsText()
        {
            Matrix4x4 transform = QuarterTurnAndShift();
            // The quoted text is the matrix's own ToString, so this parse only works if that
            // format can be read back.
            var fingerprint = (OccurrenceFingerprint)CoreFingerprint.FromString("occurrence originalTransform=\"" + transform + "\"", Catalog);

            var parsedAgain = (OccurrenceFingerprint)CoreFingerprint.FromString(fingerprint.ToString(Catalog), Catalog);

            Assert.Equal(transform, parsedAgain.OriginalTransform);
            Assert.True(fingerprint.FullEquals(parsedAgain));
            // Worked example: (1, 0, 0) turns to (0, 1, 0), and adding the shift (10, -2.5, 0.125)
            // gives (10, -1.5, 0.125).
            Assert.Equal(new Vector3d(10, -1.5, 0.125), parsedAgain.OriginalTransform.TransformPosition(new Vector3d(1, 0, 0)));
        }

        [Fact]
        public void TheIdentityIsWrittenAsIAndReadBack()
        {
            var fingerprint = (OccurrenceFingerprint)CoreFingerprint.FromString("occurrence originalTransform=\"I\"", Catalog);

            Assert.True(fingerprint.OriginalTransform.IsIdentity());
            // A default-constructed matrix is the identity and prints as the single letter the
            // parser accepted above.
            Assert.Equal("I", new Matrix4x4().ToString());
        }

        [Fact]
        public void AMatrixTimesItsInverseIsTheIdentityAndASingularOneHasNone()
        {
            Matrix4x4 transform = QuarterTurnAndShift();
            // No rotation entry can be 3, so Inverse is exercised on a matrix that is not just a
            // turn plus a shift.
            transform.M11 = 3;

            Assert.True(transform.Multiply(transform.Inverse()).IsIdentity());
            Vector3d point = new Vector3d(4, 5, 6);
            Assert.Equal(point, transform.Inverse().TransformPosition(transform.TransformPosition(point)));
            // Sixteen zeros give a singular matrix, for which Inverse throws instead of returning
            // a result.
            Assert.Throws<InvalidOperationException>(() => new Matrix4x4(new double[16]).Inverse());
        }

        [Fact]
        public void APartFingerprintParsesBackFromItsText()
        {
            var signature = new CadGeometricSignature(1.5, new Vector3d(1, 2, 3), new Vector3d(0, 0, 1));
            var fingerprint = new PartFingerprint(null, "Bracket", signature, 501, 2, new List<SourceCadIdTrail>());

            ICoreFingerprint parsed = CoreFingerprint.FromString(fingerprint.ToString(Catalog), Catalog);

            Assert.IsType<PartFingerprint>(parsed);
            Assert.True(fingerprint.FullEquals(parsed));
            // Printing the parsed fingerprint must give identical text, so the text form is stable
            // across round trips.
            Assert.Equal(fingerprint.ToString(Catalog), parsed.ToString(Catalog));
        }

        [Fact]
        public void SignaturesEqualWithinTheirToleranceAreOneInAHashSet()
        {
            var signature = new CadGeometricSignature(100.0004, new Vector3d(1, 2, 3), new Vector3d(0, 0, 1));
            // The two sizes differ by 0.0002, which Equals treats as equal.
            var nearlyTheSame = new CadGeometricSignature(100.0006, new Vector3d(1, 2, 3), new Vector3d(0, 0, 1));

            Assert.True(signature.Equals(nearlyTheSame));
            // A HashSet keeps one entry only if GetHashCode also agrees for values that Equals
            // treats as equal.
            Assert.Single(new HashSet<CadGeometricSignature> { signature, nearlyTheSame });
        }

        [Fact]
        public void TextOfNoKnownEntityTypeIsRefused()
        {
            // xUnit's Throws<Exception> passes only for exactly System.Exception, not for a
            // subclass.
            Assert.Throws<Exception>(() => CoreFingerprint.FromString("gizmo name=\"x\"", Catalog));
        }
    }
}
