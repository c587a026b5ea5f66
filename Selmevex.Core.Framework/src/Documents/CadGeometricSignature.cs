using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Globalization;

namespace Selmevex.Core.Framework.Documents
{
	/// <summary>
	/// If CentroidAmountPointOn, then it's a face or edge signature.
	/// Otherwise, it's a graphical planning plane signature.
	/// </summary>
	[Serializable]
	public class CadGeometricSignature
	{
		//used to set the width of our band around the target length/area in which a match is considered
		private const double LengthTolerance = 0.0003;
		/// <summary>
		/// PointOn and vectors must match within 1e-5 per coordinate, much tighter than the 0.0003
		/// band used for centroids.
		/// </summary>
		private const double PointOnTolerance = 1.0e-5;
		private const double VectorTolerance = 1.0e-5;

		//face/edge signature:
		private Vector3d centroid;
		private double amount; //length or area
		private Vector3d pointOn;

		//graphical planning plane signature:
		private Vector3d axis1;
		private Vector3d axis2;
		private Vector3d translation;


		public CadGeometricSignature(ESignatureType sigType)
		{
			SignatureType = sigType;

			if (SignatureType == ESignatureType.CentroidAmountPointOn)
			{
				// A negative amount marks it as unset; any other signature type leaves every
				// vector field null.
				amount = -1.0; //signifies a non-existent amount
				centroid = new Vector3d(0.0, 0.0, 0.0);
				pointOn = new Vector3d(0.0, 0.0, 0.0);
			}
			else if (SignatureType == ESignatureType.Axis1Axis2Translation)
			{
				axis1 = new Vector3d(1.0, 0.0, 0.0);
				axis2 = new Vector3d(0.0, 1.0, 0.0);
				translation = new Vector3d(0.0, 0.0, 0.0);
			}
		}


		public CadGeometricSignature()
		{
			SignatureType = ESignatureType.CentroidAmountPointOn;
			amount = -1.0; //signifies a non-existent amount
			centroid = new Vector3d(0.0, 0.0, 0.0);
			pointOn = new Vector3d(0.0, 0.0, 0.0);
		}


		public CadGeometricSignature(double amount, Vector3d centroid, Vector3d pointOn)
		{
			SignatureType = ESignatureType.CentroidAmountPointOn;
			this.amount = amount;
			this.centroid = new Vector3d(centroid);
			this.pointOn = new Vector3d(pointOn);
		}


		public CadGeometricSignature(Vector3d ax1, Vector3d ax2, Vector3d tran)
		{
			SignatureType = ESignatureType.Axis1Axis2Translation;
			axis1 = new Vector3d(ax1);
			axis2 = new Vector3d(ax2);
			translation = new Vector3d(tran);
		}


		public CadGeometricSignature(CadGeometricSignature other)
		{
			Set(other);
		}


		public ESignatureType SignatureType { get; private set; }

		public Vector3d Centroid => centroid;

		public double Amount
		{
			get => amount;
			// Rounds to 10 decimals so values read back from text compare like freshly computed
			// ones.
			set => amount = Math.Round(value, 10);
		}

		public Vector3d PointOn => pointOn;


		/// <summary>
		/// Copies only the fields of the other's type; the fields of the other type keep whatever
		/// they held before.
		/// </summary>
		public void Set(CadGeometricSignature other)
		{
			SignatureType = other.SignatureType;
			if (other.SignatureType == ESignatureType.CentroidAmountPointOn)
			{
				centroid = new Vector3d(other.centroid);
				amount = other.amount;
				pointOn = new Vector3d(other.pointOn);
			}
			else
			{
				axis1 = new Vector3d(other.axis1);
				axis2 = new Vector3d(other.axis2);
				translation = new Vector3d(other.translation);
			}
		}


		public override bool Equals(object obj)
		{
			if (!(obj is CadGeometricSignature other))
			{
				return false;
			}

			if (SignatureType != other.SignatureType)
			{
				return false;
			}

			if (SignatureType == ESignatureType.CentroidAmountPointOn)
			{
				//MathUtilities.CoordsAreDifferent() probably wouldn't work for this case since our tolerance for amount varies RELATIVE TO THE PROPORTIONS
				//of the feature itself; for a plane, the tolerance varies with the AREA, but for a cylinder, the tolerance varies with the SQUARE ROOT OF
				//THE AREA (i.e., LENGTH) since the area is proportional to both the LENGTH and the DIAMETER.
				double amountTolerance = 0.00000001;
				// The band grows with the square root of the amount. For an area of 100, the
				// tolerance is 2 * 10 * 0.0003 = 0.006. Near zero it falls back to a floor of
				// 1e-8.
				if (amountTolerance < 2.0 * Math.Sqrt(Amount) * LengthTolerance)
				{
					// The band comes from this instance's Amount only, so a.Equals(b) and
					// b.Equals(a) can differ when the amounts differ.
					amountTolerance = 2.0 * Math.Sqrt(Amount) * LengthTolerance;
				}

				if (Math.Abs(Amount - other.Amount) > amountTolerance)
				{
					return false;
				}

				// The centroid is checked with the length tolerance, not the amount band.
				if (centroid.CoordsAreDifferent(other.centroid, LengthTolerance))
				{
					return false;
				}

				if (pointOn.CoordsAreDifferent(other.pointOn, PointOnTolerance))
				{
					return false;
				}
			}
			else //Axis1Axis2Translation case
			{
				if (axis1.CoordsAreDifferent(other.axis1, VectorTolerance))
				{
					return false;
				}
				if (axis2.CoordsAreDifferent(other.axis2, VectorTolerance))
				{
					return false;
				}
				if (translation.CoordsAreDifferent(other.translation, VectorTolerance))
				{
					return false;
				}
			}

			return true;
		}


		public override int GetHashCode()
		{
			// Equals compares the amount and every coordinate within a tolerance, so only the
			// signature type can take part in the hash without equal signatures hashing
			// differently.
			return (int)SignatureType;
		}


		/// <summary>
		/// Compares the signatures to see if you should swap them (i.e., -1 means you'd swap the signatures, 0 means they're the same, and 1 means don't swap). 
		/// In effect, this simply compares the X coordinates of pointOn or axis1 since it's the easiest thing to write a consistent comparison for.
		/// </summary>
		public int CompareWith(CadGeometricSignature other)
		{
			// Face/edge signatures always sort before plane signatures.
			if (SignatureType == ESignatureType.CentroidAmountPointOn &&
				other.SignatureType == ESignatureType.Axis1Axis2Translation)
			{
				return -1;
			}

			if (SignatureType == ESignatureType.Axis1Axis2Translation && other.SignatureType == ESignatureType.CentroidAmountPointOn)
			{
				return 1;
			}

			if (SignatureType == ESignatureType.CentroidAmountPointOn)
			{
				// This is an exact double comparison, so nearly equal X values give a nonzero
				// result. CompareWithTolerance applies the tolerance.
				if (pointOn.X == other.pointOn.X)
				{
					return 0;
				}

				if (pointOn.X > other.pointOn.X)
				{
					return 1;
				}

				return -1;
			}

			if (axis1.X == other.axis1.X)
			{
				return 0;
			}

			if (axis1.X > other.axis1.X)
			{
				return 1;
			}

			return -1;
		}


		public int CompareWithTolerance(CadGeometricSignature other)
		{
			if (SignatureType == ESignatureType.CentroidAmountPointOn && other.SignatureType == ESignatureType.Axis1Axis2Translation)
			{
				return -1;
			}

			if (SignatureType == ESignatureType.Axis1Axis2Translation && other.SignatureType == ESignatureType.CentroidAmountPointOn)
			{
				return 1;
			}

			if (SignatureType == ESignatureType.CentroidAmountPointOn)
			{
				// Within 1e-5 the signatures count as equal. The ordering uses only X, so
				// signatures that differ elsewhere still compare as 0.
				if (Math.Abs(pointOn.X - other.pointOn.X) < PointOnTolerance)
				{
					return 0;
				}

				return pointOn.X > other.pointOn.X ? 1 : -1;
			}

			if (Math.Abs(axis1.X - other.axis1.X) < VectorTolerance)
			{
				return 0;
			}

			return axis1.X > other.axis1.X ? 1 : -1;
		}


		public string ToFormattedString(int amountDigits = 8, int centroidAndPointOnDigits = 6)
		{
			if (SignatureType == ESignatureType.CentroidAmountPointOn)
			{
				double roundedAmount = Math.Round(Amount, amountDigits);

				Vector3d roundedCentroid = new Vector3d(Centroid);
				roundedCentroid.RoundOff(centroidAndPointOnDigits);

				Vector3d roundedPointOn = new Vector3d(PointOn);
				roundedPointOn.RoundOff(centroidAndPointOnDigits);

				// Rounds copies so the stored vectors stay unrounded.
				return string.Format(CultureInfo.InvariantCulture, "centroid: {0} amount: {1} pointOn: {2}", roundedCentroid, roundedAmount, roundedPointOn);
			}

			//else, we have a graph plane signature:
			return string.Format(CultureInfo.InvariantCulture, "axis1: {0} axis2: {1} translation: {2}", axis1, axis2, translation);
		}


		public override string ToString()
		{
			if (SignatureType == ESignatureType.CentroidAmountPointOn)
			{
				// Gives 7 space-separated numbers for face/edge and 9 for a plane, which is the
				// token count FromString uses to pick the type.
				return Centroid.ToString(6) + " " + Amount.ToString("G8", CultureInfo.InvariantCulture) + " " + PointOn.ToString(6);
			}
			else
			{
				return axis1.ToString(8) + " " + axis2.ToString(8) + " " + translation.ToString(6);
			}
		}


		public void FromString(string text)
		{
			// Splitting on single spaces makes doubled or trailing spaces add tokens, and the
			// string is then rejected.
			string[] temp = text.Split(' ');

			if (temp.Length == 7)
			{
				SignatureType = ESignatureType.CentroidAmountPointOn;
				centroid = new Vector3d(Convert.ToDouble(temp[0], CultureInfo.InvariantCulture), Convert.ToDouble(temp[1], CultureInfo.InvariantCulture),
					Convert.ToDouble(temp[2], CultureInfo.InvariantCulture));
				// Goes through the Amount setter, so the value is rounded to 10 digits.
				Amount = Convert.ToDouble(temp[3], CultureInfo.InvariantCulture);
				pointOn = new Vector3d(Convert.ToDouble(temp[4], CultureInfo.InvariantCulture), Convert.ToDouble(temp[5], CultureInfo.InvariantCulture),
					Convert.ToDouble(temp[6], CultureInfo.InvariantCulture));
			}
			else if (temp.Length == 9)
			{
				SignatureType = ESignatureType.Axis1Axis2Translation;
				axis1 = new Vector3d(Convert.ToDouble(temp[0], CultureInfo.InvariantCulture), Convert.ToDouble(temp[1], CultureInfo.InvariantCulture),
					Convert.ToDouble(temp[2], CultureInfo.InvariantCulture));
				axis2 = new Vector3d(Convert.ToDouble(temp[3], CultureInfo.InvariantCulture), Convert.ToDouble(temp[4], CultureInfo.InvariantCulture),
					Convert.ToDouble(temp[5], CultureInfo.InvariantCulture));
				translation = new Vector3d(Convert.ToDouble(temp[6], CultureInfo.InvariantCulture), Convert.ToDouble(temp[7], CultureInfo.InvariantCulture),
					Convert.ToDouble(temp[8], CultureInfo.InvariantCulture));
			}
			else
			{
				throw new Exception("Unexpected signature string");
			}
		}


		/// <summary>
		/// For use with fingerprints that only store one geometric signature (like fingerprints for annotations, etc.). 
		/// If the fingerprint holds no signature, a default signature is returned.
		/// </summary>
		public static CadGeometricSignature ExtractSignature(string fingerprint)
		{
			CadGeometricSignature sig = new CadGeometricSignature();

			// Expects text of the form signature="...". Everything after the first closing quote
			// is ignored.
			string[] split1 = fingerprint.Split(new string[] { "signature=" }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (split1.Length == 2)
			{
				string[] split2 = split1[1].Split('"');
				// Throws when no quote follows "signature=".
				sig.FromString(split2[1].Trim('"'));
			}

			return sig;
		}
	}
}
