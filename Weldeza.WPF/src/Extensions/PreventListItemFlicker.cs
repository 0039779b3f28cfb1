using System;
using System.Windows;
using System.Windows.Controls;

namespace Extensions
{
    /// <summary>
    /// Defers view setup until the first DataContext arrives.
    /// </summary>
    static class PreventListItemFlicker
    {
        public static void PreventFlickerCausedByItemRecreation<T, TViewModel>(
            this T control, Action<TViewModel> setup)
            where T : UserControl
        {
            // The handler attached to DataContextChanged keeps this instance reachable, so it does
            // not need to be stored.
            new PreventFlickering<T, TViewModel>(control, setup);
        }

        class PreventFlickering<T, TViewModel>
            where T : UserControl
        {
            private readonly T control;
            private readonly Action<TViewModel> setup;

            public PreventFlickering(T control, Action<TViewModel> setup)
            {
                this.setup = setup;
                this.control = control;
                control.DataContextChanged += setupLayout;
            }

            private void setupLayout(object sender, DependencyPropertyChangedEventArgs args)
            {
                // Unsubscribes on the first change, so setup runs at most once. If that first
                // value is not a TViewModel, setup never runs.
                control.DataContextChanged -= setupLayout;

                if (!(args.NewValue is TViewModel viewModel))
                    return;

                setup(viewModel);
            }
        }
    }
}
