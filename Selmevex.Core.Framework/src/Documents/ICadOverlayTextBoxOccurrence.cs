/*
 * Displayable child occurrence that exposes the overlay text box it refers to.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadOverlayTextBoxOccurrence : ICadDisplayableChildOccurrence
  {
    ICadOverlayTextBox OverlayTextBox { get; }
  }
}
