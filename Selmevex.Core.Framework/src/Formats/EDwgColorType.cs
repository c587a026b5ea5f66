namespace Selmevex.Core.Framework.Formats
{
	/// <summary>
	/// The color type to output the 3D part/instance TrueColor or IndexColor
	/// </summary>
	public enum EDwgColorType
	{
		/// <summary>
		/// Try to find the matching Index Color for the selmevex render color
		/// </summary>
		UseIndexColor,

		/// <summary>
		/// Use the original selmevex render color
		/// </summary>
		UseTrueColor
	}
}
