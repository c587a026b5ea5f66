/*
 * Immutable RGBA color made of four floats, with a set of predefined colors and equality that
 * allows a small tolerance per channel.
 */
using System;

namespace Selmevex.CoreSdkApi.Entities
{
    public class SdkColor4F : ISdkColor4F
    {
        /// <summary>
        /// Channels that differ by less than this count as equal. For example, 0.5 and 0.5000005
        /// match, but a difference of exactly 1e-06 or more does not.
        /// </summary>
        private const float Tolerance = 1e-06f;

        public SdkColor4F(float r, float g, float b, float a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        public float R { get; }
        public float G { get; }
        public float B { get; }
        public float A { get; }

        // Commonly used defaults
        public static readonly SdkColor4F Red = new SdkColor4F(1, 0, 0, 1);
        public static readonly SdkColor4F Green = new SdkColor4F(0, 1, 0, 1);
        public static readonly SdkColor4F Blue = new SdkColor4F(0, 0, 1, 1);
        public static readonly SdkColor4F White = new SdkColor4F(1, 1, 1, 1);
        public static readonly SdkColor4F Black = new SdkColor4F(0, 0, 0, 1);
        public static readonly SdkColor4F GunMetalGray = new SdkColor4F(0.6f, 0.6f, 0.7f, 1);

        /// <summary>
        /// Accepts any ISdkColor4F, not only SdkColor4F. All four channels, alpha included, must
        /// fall within the tolerance.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is ISdkColor4F color &&
            System.Math.Abs(R - color.R) < Tolerance && System.Math.Abs(G - color.G) < Tolerance && System.Math.Abs(B - color.B) < Tolerance && System.Math.Abs(A - color.A) < Tolerance;

        public override int GetHashCode()
        {
            // Equality uses a tolerance, so every color shares one hash code to stay consistent with Equals.
            return 0;
        }
    }
}
