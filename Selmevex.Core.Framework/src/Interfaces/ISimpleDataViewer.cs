/*
 * Contract for a viewer that holds a view model and prompts for input.
 */
namespace Selmevex.Core.Framework.Interfaces
{
    public interface ISimpleDataViewer<TViewModel>
    {
        TViewModel ViewModel { get; set; }

        void GetUserInput();
    }
}
