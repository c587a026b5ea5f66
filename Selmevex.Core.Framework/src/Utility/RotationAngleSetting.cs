/*
 * Four quarter-turn angles. Each Description holds the angle as text, from "0" to "270".
 */
using System.ComponentModel;

namespace Selmevex.Core.Framework.Utility
{
    public enum RotationAngleSetting
    {
        [Description("0")]
        Zero,
        [Description("90")]
        Ninty,
        [Description("180")]
        OneEighty,
        [Description("270")]
        TwoSeventy
    }
}
