using System.Collections.Generic;

namespace Selmevex.CoreSdkApi.Query
{
    public interface ISdkQueryExpression
    {
        /// <summary>
        /// The tokens are joined by logical OR. If the tokens in a set have
        /// more than one element the tokens are joined by logical AND.
        /// </summary>
        IEnumerable<IEnumerable<ISdkQueryToken>> Tokens { get; }
    }
}
