using System;

namespace Selmevex.Core.Framework.Primitives.Mesh {
  /// <summary>
  /// A 3D point or vector in 3D space. Immutable.
  /// </summary>
  [Serializable]
  public class ImmutableCoords<T> {
    public ImmutableCoords(T x, T y, T z) {
      this.X = x;
      this.Y = y;
      this.Z = z;
    }

    /// <summary>
    /// The x coordinate of the point or vector.
    /// </summary>
    public T X { get; }

    /// <summary>
    /// The y coordinate of the point or vector.
    /// </summary>
    public T Y { get; }

    /// <summary>
    /// The z coordinate of the point or vector.
    /// </summary>
    public T Z { get; }

    /// <summary>
    /// Non-null results only for ImmutableCoords of the same T or a subclass of it.
    /// </summary>
    public override bool Equals(object obj) {
      var other = obj as ImmutableCoords<T>;
      if (other == null) {
        return false;
      }
      return Equals(other);
    }

    /// <summary>
    /// Tests to see if two points are equal in X, Y, and Z. Subclasses can override.
    /// </summary>
    /// <param name="other">The point to test against.</param>
    /// <returns></returns>
    protected virtual bool Equals(ImmutableCoords<T> other) {
      // ReSharper disable CompareOfFloatsByEqualityOperator
      return X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
      // ReSharper restore CompareOfFloatsByEqualityOperator
    }

    /// <summary>
    /// Performs GetHashCode of x, y, and z with random nonsense greatly inspired by best practice from ReSharper.
    /// http://stackoverflow.com/q/263400 
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode() {
      unchecked {
        // Unchecked lets the multiply wrap on overflow instead of throwing.
        var result = this.X.GetHashCode();
        // 397 should be a large prime number
        result = result * 397 ^ this.Y.GetHashCode();
        // Ordered mix, so (1,2,3) and (3,2,1) usually hash differently.
        result = result * 397 ^ this.Z.GetHashCode();
        return result;
      }
    }
  }
}
