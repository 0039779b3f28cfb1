using System.Reactive.Disposables;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Weldeza.Core.Desktop.UI.ViewModels.Controls;
using Weldeza.Shared.Extensions;
using ReactiveUI;
using Weldeza.WPF.Extensions;

namespace Weldeza.WPF.Controls
{
    public partial class ProjectComboBox : ReactiveUserControl<ProjectComboBoxViewModel>
    {
        /// <summary>
        /// Shown by placeholderTextBlock through an ElementName binding; this is a plain property,
        /// so a change after the binding has read it does not refresh the text.
        /// </summary>
        public string PlaceholderText { get; set; }

        public ProjectComboBox()
        {
            InitializeComponent();

            // Subscriptions are rebuilt for each view model and disposed when the control
            // deactivates.
            this.WhenActivated(d => this.WhenAnyViewModel(setupViewModelSubscriptions).DisposeWith(d));
        }

        private void updateColorCircle(string color, bool isVisible)
        {
            // Visibility is set even when color is null, so a missing color keeps the previous
            // fill.
            projectColorCircle.Visibility = isVisible.CollapseIfFalse();
            if (color != null)
            {
                projectColorCircle.Fill = color?.ToAdjustedColor().ToBrush();
            }
        }
    }
}
