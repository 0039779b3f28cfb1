/*
 * Activatable ReactiveUI view for T that also exposes window owner, show, activate, close and
 * dialog operations.
 */
using ReactiveUI;

namespace Weldeza.WPF.Windows
{
    public interface IWindowFor<T> : IViewFor<T>, IActivatableView where T : class
    {
        System.Windows.Window Owner { get; set; }

        void Show();
        bool Activate();
        void Close();

        bool? ShowDialog();
    }
}
