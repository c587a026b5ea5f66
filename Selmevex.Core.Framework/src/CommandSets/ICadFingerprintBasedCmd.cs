/*
 * Lets a fingerprint-based cad command return the arguments that apply to one entity of a product.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    public interface ICadFingerprintBasedCmd : ICadCommand
    {
        IEnumerable<IFingerprintBasedArgs> GetCommandArgsForEntity(ICadEntity entityToMatch, ICadProduct cadProduct);
    }
}
