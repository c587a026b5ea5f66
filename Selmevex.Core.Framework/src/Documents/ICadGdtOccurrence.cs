/*
 * Occurrence of a GDT annotation that mirrors its 3D and balloon flags and enumerates the
 * fingerprintable entities associated with it.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadGdtOccurrence : ICadDisplayableChildOccurrence
  {
    ICadGdtAnnotation Gdt { get; }

    bool IsAnnotation3D { get; }
    bool IsBalloon { get; }
    IEnumerable<IFingerprintable> GetAssociatedEntities();
  }
}
