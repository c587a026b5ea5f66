/*
 * Loads, transforms and encodes raster images, bridging GDI+ Image/Bitmap objects and WPF
 * BitmapImage/BitmapSource objects in both directions. Loading applies the EXIF orientation
 * through GetRotateFlipFromMetaData, and ProcessBitmap chains a flip, RotateImageByAngle and a
 * bounds-clamped crop. Three Resize overloads cover stretching to an exact size, fitting the
 * longer side, and letterboxing onto a background. The encoding helpers write to memory or to
 * files, pass JPEG quality through GetEncoder, and GetOptimalImageFormat compares the encoded PNG
 * and JPEG sizes. The class keeps no state beyond two read-only defaults, and most methods return
 * new images that the caller owns and disposes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace Selmevex.Core.Framework.Utility {

    public static class ImageHelpers {

		public static readonly ImageFormat DefaultFormat = ImageFormat.Png;
		/// <summary>
		/// Quality on the JPEG 0–100 scale, used by GetOptimalImageFormat for the JPEG side of its
		/// size comparison.
		/// </summary>
		public static readonly long DefaultJpgQuality = 75L;

		public static Image ReadImageFromFile(string filename, ImageFormat format, out bool processingWasNecessary) {
			// Reading all bytes first closes the file at once, so it isn't locked while the image
			// lives. The MemoryStream stays open because GDI+ may read from its source stream for
			// the whole life of the Image.
			var image = Image.FromStream(new MemoryStream(File.ReadAllBytes(filename)));
			processingWasNecessary = false;

			var flip = ImageHelpers.GetRotateFlipFromMetaData(image);
			image.RotateFlip(flip);

			// Set only when the orientation was not the identity, so callers know the pixels now
			// differ from the file.
			if(flip != RotateFlipType.RotateNoneFlipNone) {
				processingWasNecessary = true;
			}

			return image;
		}

		/// <summary>
		/// Maps the EXIF orientation values 1 to 8 to the RotateFlipType that undoes them. For
		/// example, 6 gives Rotate90FlipNone, which turns the image 90° clockwise. A missing tag or
		/// any other value returns RotateNoneFlipNone.
		/// </summary>
		public static RotateFlipType GetRotateFlipFromMetaData(Image image) {
			var exifOrientationTagId = 0x112;//274
			PropertyItem propItem = image.PropertyItems.FirstOrDefault(x => x.Id == exifOrientationTagId);

			if(propItem != null) {
				// Only the first byte of the tag value is read. Values 1 to 8 fit in that byte.
				int orientation = propItem.Value[0];
				switch(orientation) {
					case 1:
					return RotateFlipType.RotateNoneFlipNone;
					case 2:
					return RotateFlipType.RotateNoneFlipX;
					case 3:
					return RotateFlipType.Rotate180FlipNone;
					case 4:
					return RotateFlipType.Rotate180FlipX;
					case 5:
					return RotateFlipType.Rotate90FlipX;
					case 6:
					return RotateFlipType.Rotate90FlipNone;
					case 7:
					return RotateFlipType.Rotate270FlipX;
					case 8:
					return RotateFlipType.Rotate270FlipNone;
				}
			}

			return RotateFlipType.RotateNoneFlipNone;
		}

		/// <summary>
		/// Round-trips the image: it encodes it in format, decodes that through WPF, builds a GDI+
		/// Bitmap from the same bytes and re-encodes it. Any exception along the way yields false.
		/// </summary>
		public static bool ImageIsValid(Image image, ImageFormat format) {
			Bitmap test = null;
			try {
				// StreamSource is the MemoryStream that CreateImageSource built over the encoded
				// bytes, so the Bitmap decodes exactly what GetBytes produced.
				test = new Bitmap(ImageHelpers.CreateImageSource(ImageHelpers.GetBytes(image, format)).StreamSource);
				var ms = new System.IO.MemoryStream();
				test.Save(ms, format);
			} catch(Exception) {
				return false;
			} finally {
				test?.Dispose();
			}

			return true;
		}

		/// <summary>
		///     Takes a System.Drawing.Bitmap and returns a System.Windows.Media.Imaging.BitmapSource.
		///     Version of an answer given at:
		///     http://stackoverflow.com/questions/2927184/c-sharp-convert-bitmap-image-to-wic-bitmapsource-img-imagesource-in-the-lates
		/// </summary>
		public static BitmapImage ConvertImageToBitmapImage(Bitmap bitmap, ImageFormat format) {
			var output = new BitmapImage();
			MemoryStream mem = new MemoryStream();
			bitmap.Save(mem, format);

			output.BeginInit();
			// Save leaves the position at the end. Without rewinding, EndInit would find no data
			// to decode.
			mem.Seek(0, System.IO.SeekOrigin.Begin);
			// The stream is not disposed. With no CacheOption set, the BitmapImage may still read
			// from it after EndInit.
			output.StreamSource = mem;
			output.EndInit();

			return output;
		}

		public static byte[] GetBytes(Image bitmap, ImageFormat format) {
			using(var stream = new System.IO.MemoryStream()) {
				bitmap.Save(stream, format);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// The new MemoryStream starts at position 0, so no rewind is needed before EndInit.
		/// </summary>
		public static BitmapImage CreateImageSource(byte[] imgData) {
			var src = new BitmapImage();
			src.BeginInit();
			src.StreamSource = new System.IO.MemoryStream(imgData);
			src.EndInit();
			return src;
		}

		public static Bitmap CreateImage(byte[] imgData) {
			return new Bitmap(new MemoryStream(imgData));
		}

		/// <summary>
		/// Precondition: source must be 32 bits per pixel in Bgra32 order, because its bytes are
		/// copied unconverted into the Format32bppArgb buffer. Int32Rect.Empty selects the whole
		/// source.
		/// </summary>
		public static Bitmap ConvertImage(BitmapSource source) {
			Bitmap map = new Bitmap(source.PixelWidth, source.PixelHeight, PixelFormat.Format32bppArgb);
			var data = map.LockBits(new Rectangle(System.Drawing.Point.Empty, map.Size),
									ImageLockMode.WriteOnly,
									System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			source.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
			map.UnlockBits(data);
			return map;
		}

		/// <summary>
		/// Every output channel receives the same weighted sum 0.3R + 0.59G + 0.11B, while alpha
		/// passes through. For example, pure red (255,0,0) becomes about 77 in all three channels.
		/// </summary>
		public static Bitmap MakeGrayscale(Bitmap original) {
			//create a blank bitmap the same size as original
			Bitmap newBitmap = new Bitmap(original.Width, original.Height);

			//get a graphics object from the new image
			using(Graphics g = Graphics.FromImage(newBitmap)) {
				//create the grayscale ColorMatrix
				ColorMatrix colorMatrix = new ColorMatrix(
				   new float[][]
				   {
					   new float[] {.3f, .3f, .3f, 0, 0},
					   new float[] {.59f, .59f, .59f, 0, 0},
					   new float[] {.11f, .11f, .11f, 0, 0},
					   new float[] {0, 0, 0, 1, 0},
					   new float[] {0, 0, 0, 0, 1}
				   });

				//create some image attributes
				ImageAttributes attributes = new ImageAttributes();

				//set the color matrix attribute
				attributes.SetColorMatrix(colorMatrix);

				//draw the original image on the new image
				//using the grayscale color matrix
				g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height), 0, 0,
							original.Width, original.Height, GraphicsUnit.Pixel, attributes);
			}
			return newBitmap;
		}

		/// <summary>
		/// Applies the flips, then the rotation, then the crop. On a zero-sized crop, or one that
		/// misses the rotated image, it sets error and returns a 1×1 bitmap in the original pixel
		/// format instead of throwing.
		/// </summary>
		public static Bitmap ProcessBitmap(Bitmap originalBitmap, bool horizontalFlip, bool verticalFlip, double rotation, Rectangle cropRectangle, out string error) {
			if(cropRectangle.Height == 0 || cropRectangle.Width == 0) {
				error = "The crop rectangle is too small.";
				return new Bitmap(1, 1, originalBitmap.PixelFormat);
			}
			var flip = RotateFlipType.RotateNoneFlipNone;
			// Flipping both ways equals a 180° rotation. A vertical flip alone is expressed as a
			// 180° rotation plus a horizontal flip.
			if(horizontalFlip && verticalFlip) {
				flip = RotateFlipType.Rotate180FlipNone;
			} else if(horizontalFlip) {
				flip = RotateFlipType.RotateNoneFlipX;
			} else if(verticalFlip) {
				flip = RotateFlipType.Rotate180FlipX;
			}
			// RotateFlip mutates in place, so it works on a copy to leave the caller's bitmap
			// untouched.
			var localBitmap = new Bitmap(originalBitmap);
			localBitmap.RotateFlip(flip);

			var rotatedImage = RotateImageByAngle(localBitmap, (float)rotation);
			localBitmap.Dispose();

			GraphicsUnit units = GraphicsUnit.Pixel;
			// For a bitmap, GetBounds in pixels is (0, 0, width, height) of the enlarged rotated
			// canvas.
			RectangleF rotatedBounds = rotatedImage.GetBounds(ref units);
			// Rejects the crop only when there is no overlap at all. A rectangle that merely
			// touches an edge counts as outside.
			if(cropRectangle.Right <= rotatedBounds.Left || cropRectangle.Left >= rotatedBounds.Right || cropRectangle.Bottom <= rotatedBounds.Top || cropRectangle.Top >= rotatedBounds.Bottom) {
				error = "The crop rectangle is outside of the image boundaries.";
				return new Bitmap(1, 1, originalBitmap.PixelFormat);
			}

			//Must make sure crop rectangle has dimensions that match rotatedBounds before cropping, which means it might not match the original image bounds if the rectangle is larger
			if(cropRectangle.Left < rotatedBounds.Left) {
				cropRectangle = Rectangle.FromLTRB((int)rotatedBounds.Left, cropRectangle.Top, cropRectangle.Right, cropRectangle.Bottom);
			}
			if(cropRectangle.Top < rotatedBounds.Top) {
				cropRectangle = Rectangle.FromLTRB(cropRectangle.Left, (int)rotatedBounds.Top, cropRectangle.Right, cropRectangle.Bottom);
			}
			// Clamps the size while keeping X and Y. For example, with bounds 0–100 wide and a
			// crop of X=80, width 50, the width becomes 20.
			if(cropRectangle.Right > rotatedBounds.Right) {
				cropRectangle = new Rectangle(cropRectangle.X, cropRectangle.Y, (int)(rotatedBounds.Right - cropRectangle.X), cropRectangle.Height);
			}
			if(cropRectangle.Bottom > rotatedBounds.Bottom) {
				cropRectangle = new Rectangle(cropRectangle.X, cropRectangle.Y, cropRectangle.Width, (int)(rotatedBounds.Bottom - cropRectangle.Y));
			}

			error = null;
			// Clone requires the rectangle to lie inside the bitmap, which the clamping above
			// arranges.
			Bitmap final = rotatedImage.Clone(cropRectangle, rotatedImage.PixelFormat);
			rotatedImage.Dispose();
			return final;
		}

		/// <summary>
		/// The canvas is the bounding box of the rotated rectangle: w' = |cos|·w + |sin|·h. For
		/// example, 100×50 at 45° gives about 106.07 → 106 on each side. At 90° it gives roughly
		/// 50×100, with the cast truncating the float.
		/// </summary>
		public static Bitmap RotateImageByAngle(System.Drawing.Image oldBitmap, float angleDegrees) {
			double theta = DegreesToRadians(angleDegrees);
			double cos = System.Math.Abs(System.Math.Cos(theta));
			double sin = System.Math.Abs(System.Math.Sin(theta));
			float newWidth = (float)(cos * oldBitmap.Width + sin * oldBitmap.Height);
			float newHeight = (float)(cos * oldBitmap.Height + sin * oldBitmap.Width);
			Bitmap newBitmap = new Bitmap((int)newWidth, (int)newHeight);
			newBitmap.SetResolution(oldBitmap.HorizontalResolution, oldBitmap.VerticalResolution); //maintain original bitmap's resolution

			using(Graphics g = Graphics.FromImage(newBitmap)) {
				// Corners not covered by the rotated image are left white rather than transparent.
				g.FillRegion(new SolidBrush(System.Drawing.Color.White), new Region(g.VisibleClipBounds));
				g.TranslateTransform(newWidth / 2, newHeight / 2);
				g.RotateTransform(angleDegrees);
				// The expression simplifies to −oldWidth/2, −oldHeight/2. Together with the first
				// translation, this puts the old image's centre on the canvas centre, so the
				// rotation pivots there.
				g.TranslateTransform((newWidth - (newWidth - oldBitmap.Width)) / -2, (newHeight - (newHeight - oldBitmap.Height)) / -2);
				// DrawImage at a point uses the image's DPI. The SetResolution call above keeps it
				// drawing at one canvas pixel per source pixel.
				g.DrawImage(oldBitmap, new PointF(0, 0));
			}
			return newBitmap;
		}

		private static double DegreesToRadians(float angle) {
			return (angle * System.Math.PI) / 180.0;
		}

		public static string BitmapToBase64(Bitmap image, ImageFormat imageFormat) {
			using(MemoryStream stream = new MemoryStream()) {
				image.Save(stream, imageFormat);
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>
		/// Stretches to exactly width×height, ignoring aspect ratio. The TileFlipXY wrap mode
		/// mirrors edge pixels when sampling past the border, which avoids a faint halo along the
		/// edges.
		/// </summary>
		public static Bitmap Resize(Image image, int width, int height, System.Drawing.Imaging.PixelFormat pixelFormat) {
			var destinationRect = new Rectangle(0, 0, width, height);
			var destImage = new Bitmap(width, height, pixelFormat);

			destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

			using(var graphics = Graphics.FromImage(destImage)) {
				// SourceCopy overwrites destination pixels, alpha included, instead of blending
				// with them.
				graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
				graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

				using(var wrapMode = new ImageAttributes()) {
					wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
					graphics.DrawImage(image, destinationRect, 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, wrapMode);
				}
			}

			return destImage;
		}

		/// <summary>
		/// Scales the longer side to maxSize and the other side proportionally, truncated by
		/// integer division. For example, 400×300 with 200 gives 200×150. A square image takes the
		/// else branch. The 24bpp result drops alpha.
		/// </summary>
		public static Image Resize(Image image, int maxSize) {
			int newWidth;
			int newHeight;
			if(image.Width > image.Height) {
				newWidth = maxSize;
				newHeight = maxSize * image.Height / image.Width;
			} else {
				newWidth = maxSize * image.Width / image.Height;
				newHeight = maxSize;
			}

			var result = new Bitmap(newWidth, newHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			using(var graphics = Graphics.FromImage(result)) {
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graphics.DrawImage(image, 0, 0, newWidth, newHeight);
			}

			return result;
		}

		/// <summary>
		/// Letterboxes the image: it fits inside desiredWidth×desiredHeight, is centred, and the
		/// rest is filled with backgroundColor. For example, 400×200 into 100×100 has a ratio of 2,
		/// which is greater than 1, so newHeight = 50 and startY = 25.
		/// </summary>
		public static Bitmap Resize(Image image, int desiredWidth, int desiredHeight, Color backgroundColor) {
			var newWidth = desiredWidth;
			var newHeight = desiredHeight;

			var originalRatio = ((float)image.Width) / image.Height;
			var desiredRatio = ((float)desiredWidth) / desiredHeight;
			if(originalRatio > desiredRatio) {
				newHeight = (int)System.Math.Floor(((desiredWidth / originalRatio)));
			} else {
				newWidth = (int)System.Math.Floor(((desiredHeight * originalRatio)));
			}

			var result = new Bitmap(desiredWidth, desiredHeight);
			using(var graphics = Graphics.FromImage(result)) {
				graphics.Clear(backgroundColor);
				var startX = (int)System.Math.Floor(((desiredWidth - newWidth) / 2.0));
				var startY = (int)System.Math.Floor(((desiredHeight - newHeight) / 2.0));
				graphics.DrawImage(image, startX, startY, newWidth, newHeight);
			}

			return result;
		}

		/// <summary>
		/// Returns each distinct ARGB value once, by calling GetPixel for every pixel, which takes
		/// time proportional to width × height.
		/// </summary>
		public static Color[] GetColors(Bitmap image) {
			var colors = new HashSet<Color>();
			for(int x = 0; x < image.Width; x++) {
				for(int y = 0; y < image.Height; y++) {
					colors.Add(image.GetPixel(x, y));
				}
			}
			return colors.ToArray();
		}

		/// <summary>
		/// Alpha is ignored, and the comparison is strict. With tolerance 5, a difference of 4
		/// matches but 5 does not, and tolerance 0 never matches.
		/// </summary>
		public static bool CompareColors(Color a, Color b, int tolerance) {
			return System.Math.Abs(a.R - b.R) < tolerance
				   && System.Math.Abs(a.G - b.G) < tolerance
				   && System.Math.Abs(a.B - b.B) < tolerance;
		}

		/// <summary>
		/// Returns null when no installed encoder matches the format's Guid.
		/// </summary>
		public static ImageCodecInfo GetEncoder(ImageFormat format) {
			var codecs = ImageCodecInfo.GetImageEncoders();

			return codecs.FirstOrDefault(info => info.FormatID == format.Guid);
		}

		/// <summary>
		/// Encodes the image both ways in memory. Ties go to JPEG.
		/// </summary>
		public static ImageFormat GetOptimalImageFormat(Image image) {
			var pngSize = GetPngFileSize(image);
			var jpgSize = GetJpgFileSize(image, DefaultJpgQuality);
			if(pngSize < jpgSize) {
				return ImageFormat.Png;
			}
			return ImageFormat.Jpeg;
		}

		public static long GetPngFileSize(Image image) {
			var ms = new MemoryStream();
			image.Save(ms, ImageFormat.Png);
			return ms.Length;
		}

		public static long GetJpgFileSize(Image image, long quality) {
			var ms = new MemoryStream();
			// A parameterless EncoderParameters has exactly one slot, which Param[0] fills with
			// the quality.
			var ep = new EncoderParameters();
			ep.Param[0] = new EncoderParameter(Encoder.Quality, quality);
			var codec = GetEncoder(ImageFormat.Jpeg);
			image.Save(ms, codec, ep);
			return ms.Length;
		}

		public static void SaveImageAsPngFile(Image image, string exportPath) {
			image.Save(exportPath, ImageFormat.Png);
		}

		/// <summary>
		/// Uses the same encoder setup as GetJpgFileSize but writes to exportPath.
		/// </summary>
		public static void SaveImageAsJpgFile(Image image, string exportPath, long quality) {
			var ep = new EncoderParameters();
			ep.Param[0] = new EncoderParameter(Encoder.Quality, quality);
			var codec = GetEncoder(ImageFormat.Jpeg);
			image.Save(exportPath, codec, ep);
		}

		/// <summary>
		///     https://stackoverflow.com/questions/22499407/how-to-display-a-bitmap-in-a-wpf-image/34415804#34415804
		/// </summary>
		public static BitmapSource ImageToBitmapSource(Image image) {
			// Throws InvalidCastException when the Image is not a Bitmap.
			Bitmap bmp = (Bitmap)image;
			Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);

			// Locking as Format32bppArgb converts from whatever the bitmap holds. In memory that
			// layout is B, G, R, A, which matches Bgra32 below.
			System.Drawing.Imaging.BitmapData bmpData =
				bmp.LockBits(
					rect,
					System.Drawing.Imaging.ImageLockMode.ReadOnly,
					PixelFormat.Format32bppArgb);

			// BitmapSource.Create copies the buffer, so unlocking afterwards leaves the result
			// intact.
			BitmapSource bitmapSource =
				BitmapSource.Create(
					bmpData.Width,
					bmpData.Height,
					bmp.HorizontalResolution,
					bmp.VerticalResolution,
					System.Windows.Media.PixelFormats.Bgra32,
					null,
					bmpData.Scan0,
					bmpData.Stride * bmpData.Height,
					bmpData.Stride);

			bmp.UnlockBits(bmpData);

			return bitmapSource;
		}

		public static Image Crop(BitmapSource bitmapSource, Int32Rect cropArea) {
			Bitmap bmp = new Bitmap(cropArea.Width, cropArea.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			var data = bmp.LockBits(new Rectangle(System.Drawing.Point.Empty, bmp.Size),
									System.Drawing.Imaging.ImageLockMode.WriteOnly,
									System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			// Converting to Bgr24 matches the B, G, R byte order of Format24bppRgb. CopyPixels
			// copies only cropArea, which must lie inside the source. Alpha is dropped.
			new FormatConvertedBitmap(bitmapSource, System.Windows.Media.PixelFormats.Bgr24, null, 0).CopyPixels(cropArea, data.Scan0, data.Height * data.Stride, data.Stride);
			bmp.UnlockBits(data);
			return bmp;
		}

		/// <summary>
		///     Following the idea of nVidia the size of our mipmap needs to be a power of 2. As an example if we have an image of
		///     124x456 the highest power of image would be 512 x 512. So having an image of size 546x876 the power of two would
		///     be 1024x1024
		/// </summary>
		public static int GetMipmapSizeRequiredForImage(int imageWidth, int imageHeight) {
			// Returns the smallest power of two that is at least the larger side, with a minimum
			// of 2. For example, 876 gives 1024, 512 stays 512 because the loop stops on equality,
			// and 1 gives 2.
			var max = imageWidth > imageHeight ? imageWidth : imageHeight;
			var mipMapSize = 2;
			while(max > mipMapSize) {
				mipMapSize *= 2;
			}
			return mipMapSize;
		}

		/// <summary>
		///     Creates an appropriate image for the final image that will be stored in the .FRS.
		///     The side of the mipmap image has to be a power of 2, to save space.
		///     We'll draw the original image in the first position.
		/// </summary>
		public static Image CreateMipmapImage(Image image) {
			var mipMapSize = ImageHelpers.GetMipmapSizeRequiredForImage(image.Width, image.Height);

			//Create mipmap container, total size
			Bitmap mipMapImage = new Bitmap(mipMapSize, mipMapSize, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			//Draw the original image as an initial mipmap
			using(var graphics = Graphics.FromImage(mipMapImage)) {
				// Explicit width and height draw the image at its pixel size in the top-left
				// corner, whatever its DPI.
				graphics.DrawImage(image, 0, 0, image.Width, image.Height);
			}

			return mipMapImage;
		}
	}
}
