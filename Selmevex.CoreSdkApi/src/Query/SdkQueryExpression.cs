/*
 * Holds query tokens as a sequence of token sequences. It is kept as passed and not copied, so a
 * lazy source is evaluated each time Tokens is enumerated.
 */
using System.Collections.Generic;

namespace Selmevex.CoreSdkApi.Query
{
    public class SdkQueryExpression : ISdkQueryExpression
    {
        public SdkQueryExpression(IEnumerable<IEnumerable<ISdkQueryToken>> tokens)
        {
            Tokens = tokens;
        }

        public IEnumerable<IEnumerable<ISdkQueryToken>> Tokens { get; }
    }
}
