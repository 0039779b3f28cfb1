using ModernWpf.Controls;
using ReactiveUI;
using System.Threading.Tasks;

namespace Weldeza.WPF.Views.ContentDialog
{
    /// <summary>
    /// Marks that a view is a ContentDialog.
    /// </summary>
    /// <typeparam name="TViewModel">Type of associates viewmodel.</typeparam>
    public interface IDialogFor<TViewModel> : IViewFor<TViewModel>, IActivatableView where TViewModel : class
    {
        /// <summary>
        /// Completes with the dialog's result after it closes. The placement decides where it
        /// appears.
        /// </summary>
        Task<ContentDialogResult> ShowAsync(ContentDialogPlacement placement);
    }
}
