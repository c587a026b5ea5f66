using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
  /// <summary>
  /// Encapsulates an occurrence of a body.
  /// </summary>
  public interface ICadBodyOccurrence : ICadChildOccurrence
  {
    /// <summary>
    /// The body that this occurrence displays under its parent component occurrence.
    /// </summary>
    ICadBody Body { get; }
  }
}
