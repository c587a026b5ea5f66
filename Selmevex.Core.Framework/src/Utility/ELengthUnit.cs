/*
 * Length units, with None first so a default value of 0 means no unit.
 */
using System.ComponentModel;

namespace Selmevex.Core.Framework.Utility
{
    public enum ELengthUnit
    {
        /// <summary>
        /// Browsable(false) hides None from property grids, so only real units are offered.
        /// </summary>
        [Browsable(false)]
        None,
        Nanometer,
        Micrometer,
        Millimeter,
        Centimeter,
        Decimeter,
        Meter,
        Kilometer,
        Inch,
        Foot,
        Mile,
        MilliInch,
        MicroInch
    }
}
