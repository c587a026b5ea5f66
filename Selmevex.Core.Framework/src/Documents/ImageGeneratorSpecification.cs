/*
 * Immutable description of an image to generate: pixel size, background RGB components, render
 * mode and whether PMI is drawn in front. Value equality over size, background and render mode
 * makes a specification usable as a dictionary or set key, and GetHashCode is built from those
 * same fields.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
	public class ImageGeneratorSpecification
	{
		public ImageGeneratorSpecification(int width, int height, int backgroundRed, int backgroundGreen, int backgroundBlue, RenderMode renderMode, bool pmiInFront)
		{
			Width = width;
			Height = height;
			BackgroundRed = backgroundRed;
			BackgroundGreen = backgroundGreen;
			BackgroundBlue = backgroundBlue;
			RenderMode = renderMode;
			PmiInFront = pmiInFront;
		}


		public int Width { get; }

		public int Height { get; }

		public int BackgroundRed { get; }

		public int BackgroundGreen { get; }

		public int BackgroundBlue { get; }

		public RenderMode RenderMode { get; }

		public bool PmiInFront { get; }


		private bool Equals(ImageGeneratorSpecification other)
		{
			return Width == other.Width && Height == other.Height && BackgroundRed == other.BackgroundRed && BackgroundGreen == other.BackgroundGreen && BackgroundBlue == other.BackgroundBlue && RenderMode == other.RenderMode;
		}


		/// <summary>
		/// Multiplies the running hash by 397 and XORs in the next field, so field order matters.
		/// For example, Width 1 and Height 0 give (1*397)^0 = 397 at that step, while Width 0 and
		/// Height 1 give 1.
		/// </summary>
		public override int GetHashCode()
		{
			return ((((((((Width * 397) ^ Height) * 397) ^ BackgroundRed) * 397) ^ BackgroundGreen) * 397) ^ BackgroundBlue) * 397 ^ RenderMode.GetHashCode();
		}


		/// <summary>
		/// Anything that is not an ImageGeneratorSpecification, including null, is unequal;
		/// otherwise the typed comparison decides.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is ImageGeneratorSpecification))
			{
				return false;
			}

			return Equals((ImageGeneratorSpecification)obj);
		}
	}
}
