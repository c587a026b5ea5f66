/*
 * Applies a temporary value through a callback on construction and restores the original value
 * through the same callback on Dispose, which suits a using block.
 */
using System;

namespace Selmevex.Core.Framework.Utility
{
    public class TemporarySwapper<T> : IDisposable
    {
        private readonly T original;
        private readonly Action<T> changer;

        public TemporarySwapper(T original, T temporary, Action<T> changer)
        {
            this.original = original;
            this.changer = changer;
            changer(temporary);
        }

        public void Dispose()
        {
            changer(original);
        }
    }
}
