using System.Reactive;
using System.Reactive.Disposables;
using System.Windows.Input;
using System.Windows.Media;
using Weldeza.Core.Desktop.UI;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Shared.Extensions;
using ReactiveUI;
using Weldeza.WPF.Extensions;
using static System.Windows.Input.KeyEventArgs;
using static Weldeza.Core.Desktop.UI.DropDowns.DropDownKeyboardOperation;

namespace Weldeza.WPF.Controls
{
    public partial class ProjectDropDown : ReactiveUserControl<ProjectDropDownViewModel>
    {
        public ProjectDropDown()
        {
            InitializeComponent();

            // Subscriptions live only while the control is active and are disposed on
            // deactivation.
            this.WhenActivated(setupSubscriptionsOnControlActivated);
        }

        private void setupSubscriptionsOnControlActivated(CompositeDisposable disposable)
        {
            this.WhenAnyViewModel(setupViewModelSubscriptions).DisposeWith(disposable);
        }

        /// <summary>
        /// A null url yields no image; a relative url is accepted as well as an absolute one.
        /// </summary>
        private static ImageSource getImageSourceFromUrl(string url) => url != null
            ? new System.Windows.Media.Imaging.BitmapImage(new System.Uri(url, System.UriKind.RelativeOrAbsolute))
            : null;
    }
}
