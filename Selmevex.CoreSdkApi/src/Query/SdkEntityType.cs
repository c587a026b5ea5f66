/*
 * Kinds of entity the SDK can query. Invalid is the enum's default value and is also the default
 * result type of ISdkApi.Search.
 */
namespace Selmevex.CoreSdkApi.Query
{
    public enum SdkEntityType
    {
        Invalid,
        Workspace,
        Component,
        ComponentInstance,
        ComponentOccurrence,
        Entity,
        Pmi,
        SupplementalGeometry,
        View,
        Document,
        DocumentPage
    }
}
