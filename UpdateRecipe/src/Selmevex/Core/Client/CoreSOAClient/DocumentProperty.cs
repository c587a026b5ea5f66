/*
 * Holds one name and value pair, as built by the property update parser.
 */
namespace Selmevex.Core.Client.CoreSOAClient
{
    public struct DocumentProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
