/*
 * Extends ReactiveUI's IScreen with generic loading of view models; the second overload takes no
 * input and uses Unit.
 */
using ReactiveUI;
using System.Reactive;

namespace Weldeza.Core.Desktop.UI.ViewModels.Base
{
    public interface IRootViewModel : IScreen
    {
        TViewModel Load<TViewModel, TInput>(TInput input) where TViewModel : ILoadableViewModel<TInput>;

        TViewModel Load<TViewModel>() where TViewModel : ILoadableViewModel<Unit>;
    }
}
