/*
 * Child occurrence that exposes the displayable child it refers to.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadDisplayableChildOccurrence : ICadChildOccurrence
  {
    ICadDisplayableChild DisplayableChild { get; }
  }
}
