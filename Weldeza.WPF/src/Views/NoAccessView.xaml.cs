/*
 * Wires a no-access screen to its NoWorkspaceViewModel once the control is activated. Four
 * clickable elements are bound to the Refresh, LogOut and OpenFocus commands. Five boolean
 * observables set the open-focus button caption and show or hide a progress ring, two panels and a
 * text. Every binding and subscription is added to the activation's disposable, so it is released
 * on deactivation. Observables switch to the main thread before touching controls, because WPF
 * elements may only be changed on their owning thread.
 */
using System;
using System.Reactive.Disposables;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared;
using Weldeza.WPF.Extensions;
using static Weldeza.Core.Desktop.UI.ViewModels.NoWorkspaceViewModel;
using ReactiveUI;
using System.Windows;

namespace Weldeza.WPF.Views
{
    public partial class NoAccessView : ReactiveUserControl<NoWorkspaceViewModel>
    {
        public NoAccessView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Throws if activation happens before a view model is assigned, because every
                // binding below dereferences it.
                Ensure.Argument.IsNotNull(ViewModel, nameof(ViewModel));

                this
                    .BindCommand(ViewModel, viewModel => viewModel.Refresh, view => view.refreshNowLink)
                    .DisposeWith(d);
                this
                .BindCommand(ViewModel, viewModel => viewModel.LogOut, view => view.reLoginLink)
                    .DisposeWith(d);
                this
                    .BindCommand(ViewModel, viewModel => viewModel.OpenFocus, view => view.openFocusButton)
                    .DisposeWith(d);
                // This link and reLoginLink both invoke the same LogOut command.
                this
                    .BindCommand(ViewModel, viewModel => viewModel.LogOut, view => view.wrongAppLogOutLink)
                    .DisposeWith(d);

                ViewModel.IsFocusAppInstalled
                    .ObserveOnMainThread()
                    .Subscribe(isInstalled =>
                        openFocusButton.Content = isInstalled
                            ? Weldeza.Shared.Resources.OpenWeldezaTwoPointZero
                            : Weldeza.Shared.Resources.GetWeldezaTwoPointZero)
                    .DisposeWith(d);

                bindVisibility(ViewModel.IsCheckPending, checkPendingProgressRing)
                    .DisposeWith(d);

                bindVisibility(ViewModel.HasFocusWorkspace, wrongAppPanel)
                    .DisposeWith(d);

                bindVisibility(ViewModel.ShowRefreshBranch, missingWorkspacePanel)
                    .DisposeWith(d);

                bindVisibility(ViewModel.RefreshFoundNothing, refreshFoundNothingText)
                    .DisposeWith(d);
            });
        }

        /// <summary>
        /// Maps true to Visible and false to Collapsed, so a hidden element takes no layout space;
        /// the caller must dispose the returned subscription.
        /// </summary>
        private static IDisposable bindVisibility(IObservable<bool> source, UIElement target)
            => source
                .ObserveOnMainThread()
                .Subscribe(isVisible => target.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed);
    }
}
