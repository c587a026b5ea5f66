/*
 * Reports progress as a total item count, finished items and a status text.
 */
namespace Selmevex.CoreSdkApi
{
    public interface ISdkProgressTracker
    {
        void Init(long numberOfItems);
        void FinishedItem();
        void SetNumberOfItemsFinished(long numFinished);
        void SetStatus(string value);
    }
}
