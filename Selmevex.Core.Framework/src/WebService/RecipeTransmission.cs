/*
 * Holds recipe contents as a single settable string, with no data contract attributes.
 */
namespace Selmevex.Core.Framework.WebService
{
    public class RecipeTransmission
    {
        public string Contents { get; set; }
    }
}
