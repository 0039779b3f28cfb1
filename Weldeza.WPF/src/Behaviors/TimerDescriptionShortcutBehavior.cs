/*
 * Opens the project, tags or sharing drop-down when "@", "#" or "+" is typed at the start of the
 * description box or after whitespace, and the matching preference allows it. processDescription
 * saves the caret and the description without the shortcut, then turns shortcut mode on. A later
 * project pick, or a tags or sharing drop-down closing after changes, writes that description back
 * and restores focus and caret.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Interactors;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.WPF.Controls;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Startup;
using Microsoft.Xaml.Behaviors;
using Unit = System.Reactive.Unit;

namespace Weldeza.WPF.Behaviors
{
    public class TimerDescriptionShortcutBehavior : Behavior<ExtendedTextBox>
    {
        private const string projectShortcut = "@";
        private const string tagShortcut = "#";
        private const string inviteeShortcut = "+";

        private static readonly string[] allowedShortcuts =
        {
            projectShortcut,
            tagShortcut,
            inviteeShortcut
        };

        private readonly CompositeDisposable disposable = new CompositeDisposable();
        private readonly IEditableTimeEntryViewModel viewModel;


        private readonly IPreferencesInteractorFactory preferencesInteractorFactory;

        /// <summary>
        /// Shared between processDescription and returnToDescriptionAfterShortcut: the flag gates
        /// both drop-down subscriptions, and the index and text are what gets restored.
        /// </summary>
        private bool isShortcutModeActive;
        private int shortcutModeCaretIndex;
        private string shortcutModeDescription;

        public TimerDescriptionShortcutBehavior(IEditableTimeEntryViewModel viewModel)
        {
            this.viewModel = viewModel;
            preferencesInteractorFactory = WpfDependencyContainer.Instance.InteractorFactory.Preferences;
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            var preferencesChanged = preferencesInteractorFactory.ObserveChanges().Execute();

            // WithLatestFrom drops text changes until the preferences observable has emitted at
            // least once.
            AssociatedObject.Events().TextChanged
                .WithLatestFrom(preferencesChanged)
                .Subscribe((change, preferences) => processDescription(change, preferences, viewModel))
                .DisposeWith(disposable);

            // These signals end shortcut mode only while it is active, so selections made without
            // a shortcut leave the description untouched.
            Observable.Merge(
                    viewModel.ProjectDropDown.SelectedProject.SelectUnit(),
                    viewModel.TagsDropDown.ClosedAfterMadeChanges,
                    viewModel.TimeEntrySharingDropDown.ClosedAfterMadeChanges
                )
                .Where(_ => isShortcutModeActive)
                .ObserveOnMainThread()
                .Subscribe(_ => returnToDescriptionAfterShortcut(viewModel))
                .DisposeWith(disposable);

            // When a drop-down closes during shortcut mode, focus returns to the text box, but the
            // flag stays set until a selection signal arrives.
            Observable.Merge(
                    viewModel.ProjectDropDown.IsDropDownOpen,
                    viewModel.TagsDropDown.IsDropDownOpen,
                    viewModel.TimeEntrySharingDropDown.IsDropDownOpen
                )
                .Where(_ => isShortcutModeActive)
                .Where(CommonFunctions.IsFalse)
                .ObserveOnMainThread()
                .Subscribe(_ => { AssociatedObject.Focus(); })
                .DisposeWith(disposable);
        }

        protected override void OnDetaching()
        {
            disposable.Dispose();
            base.OnDetaching();
        }

        private void processDescription(TextChangedEventArgs args, Preferences preferences, IEditableTimeEntryViewModel viewModel)
        {
            // Only a single pure insertion counts; multi-part changes, replacements and deletions
            // are ignored.
            if (args.Changes.Count != 1) return;

            var textChange = args.Changes.First();

            if (textChange.RemovedLength > 0) return;

            var currentText = AssociatedObject.Text;
            var shortcuts = currentText.Substring(textChange.Offset, textChange.AddedLength);

            if (!allowedShortcuts.Contains(shortcuts)) return;
            // A shortcut inside a word, such as the "@" of an e-mail address, stays plain text.
            if (textChange.Offset > 0 && !char.IsWhiteSpace(currentText[textChange.Offset - 1])) return;

            shortcutModeCaretIndex = Math.Max(0, AssociatedObject.CaretIndex - 1);
            // For "fix bug @" the offset is 8, so start is 7 and end is 9, and the stored
            // description is "fix bug": both the preceding space and the shortcut are dropped. At
            // offset 0, only the shortcut character is cut.
            var startOfShortcut = Math.Max(0, textChange.Offset - 1);
            var endOfShortcut = textChange.Offset + 1;

            shortcutModeDescription = currentText.Substring(0, startOfShortcut)
                                      + currentText.Substring(endOfShortcut, currentText.Length - endOfShortcut);

            // Set before the switch so the default branch can clear it when the preference is off
            // or, for "+", the sharing button is hidden.
            isShortcutModeActive = true;

            switch (shortcuts)
            {
                case projectShortcut when preferences.ProjectShortcutEnabled:
                    viewModel.ProjectDropDown.IsDropDownOpen.Accept(true);
                    break;

                case tagShortcut when preferences.TagsShortcutEnabled:
                    viewModel.TagsDropDown.IsDropDownOpen.Accept(true);
                    break;

                case inviteeShortcut when preferences.SharingShortcutEnabled && viewModel.TimeEntrySharingDropDown.IsButtonVisible:
                    viewModel.TimeEntrySharingDropDown.IsDropDownOpen.Accept(true);
                    break;

                default:
                    isShortcutModeActive = false;
                    break;
            }
        }

        private void returnToDescriptionAfterShortcut(IEditableTimeEntryViewModel viewModel)
        {
            isShortcutModeActive = false;
            // Replacing the text removes the shortcut character from the box.
            viewModel.Description.Accept(shortcutModeDescription);
            AssociatedObject.Focus();
            AssociatedObject.CaretIndex = shortcutModeCaretIndex;
        }
    }
}
