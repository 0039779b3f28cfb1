/*
 * Lets an activation callback that returns a Task be passed to ReactiveUI's synchronous
 * WhenActivated, receiving the activation's CompositeDisposable.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ReactiveUI;

namespace Weldeza.Core.Desktop.UI.Extensions
{
    public static class ActivatableViewModelExtensions
    {
        public static void WhenActivated(this IActivatableViewModel viewModel, Func<CompositeDisposable, Task> task)
        {
            // The callback is invoked inside the synchronous activation block and its returned
            // Task is discarded.
            viewModel.WhenActivated(disposable => {task(disposable);});
        }
    }
}
