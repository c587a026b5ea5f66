/*
 * Pairs the handle of an annotation's definition with the handle of its occurrence;
 * ISdkApi.AddAnnotation returns this type.
 */
namespace Selmevex.CoreSdkApi.Entities
{
    public class SdkAnnotationInfo
    {
        public SdkAnnotationInfo(SdkEntityHandle definitionHandle, SdkEntityHandle occurrenceHandle)
        {
            DefinitionHandle = definitionHandle;
            OccurrenceHandle = occurrenceHandle;
        }

        public SdkEntityHandle DefinitionHandle { get; }
        public SdkEntityHandle OccurrenceHandle { get; }
    }
}
