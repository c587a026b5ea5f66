/*
 * Eleven sizes from 50 to 150 in steps of 10. Each member's Description holds its number as text,
 * so code that reads the attribute gets "50" through "150" rather than the member name.
 */
using System.ComponentModel;

namespace Selmevex.Core.Framework.Utility
{
    public enum PlacementWidgetScreenSize
    {
        [Description("50")]
        Fifty,
        [Description("60")]
        Sixty,
        [Description("70")]
        Seventy,
        [Description("80")]
        Eighty,
        [Description("90")]
        Ninety,
        [Description("100")]
        Hundred,
        [Description("110")]
        HundredTen,
        [Description("120")]
        HundredTwenty,
        [Description("130")]
        HundredThirty,
        [Description("140")]
        HundredForty,
        [Description("150")]
        HundredFifty
    }
}
