/*
 * Holds the font and mesh fidelity for text tessellation, plus a dictionary from each character to
 * its SymbolData that starts empty on construction.
 */
using System.Collections.Generic;
using System.Drawing;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.TextGeneration {
  class TesselationData {
    public Dictionary<char, SymbolData> tesselationDict;
    public Font font;
    public double meshFidelity;

    public TesselationData(Font font, double meshFidelity) {
      this.font = font;
      this.meshFidelity = meshFidelity;
      this.tesselationDict = new Dictionary<char, SymbolData>();
    }
  }
}
