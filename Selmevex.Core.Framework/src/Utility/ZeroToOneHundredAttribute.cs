/*
 * Marker attribute with no members or constructor arguments.
 */
using System;

namespace Selmevex.Core.Framework.Utility
{
  public class ZeroToOneHundredAttribute : Attribute
  {
    public ZeroToOneHundredAttribute()
    {
    }
  }
}
