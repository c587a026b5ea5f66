/*
 * Exception thrown when text that should hold two fingerprints joined by a separator cannot be
 * split; each constructor names the offending text in the message when it is given.
 */
using System;

namespace Selmevex.Core.Framework.Fingerprints
{
    public class BadDualFingerprintException : Exception
    {
        public BadDualFingerprintException() :
            base("Not a valid dual fingerprint")
        {
        }

        public BadDualFingerprintException(string fingerprintText) :
            base(fingerprintText + " is not a valid dual fingerprint")
        {
        }

        public BadDualFingerprintException(string fingerprintText, Exception inner) :
            base(fingerprintText + " is not a valid dual fingerprint", inner)
        {
        }
    }
}
