using System.Reactive;

namespace Weldeza.Core.Desktop.UI.ViewModels.Base
{
    /// <summary>
    /// Marks a view model that RootViewModel.Load creates.
    /// </summary>
    public interface ILoadableViewModelBase
    {
    }

    /// <summary>
    /// A view model that RootViewModel.Load creates from an input of type TInput.
    /// </summary>
    public interface ILoadableViewModel<TInput> : ILoadableViewModelBase
    {
    }

    /// <summary>
    /// A view model that RootViewModel.Load creates without input.
    /// </summary>
    public interface ILoadableViewModel : ILoadableViewModel<Unit>
    {
    }
}
