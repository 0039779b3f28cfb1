/*
 * Connects the feedback form to FeedbackWindowViewModel. Topic, feedback text and the
 * attach-database checkbox bind both ways. Validation errors and focus requests flow from the view
 * model to the matching inputs, and the attached file's icon, name and size text are derived from
 * view-model values. Every subscription made in OnActivated is added to the one
 * CompositeDisposable, so disposing it releases them all together. Either the cancel button or the
 * view model's close trigger closes the window.
 */
using ModernWpf.Controls;
using ReactiveUI;
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Extensions;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Views.ContentDialog;

namespace Weldeza.WPF.Windows
{
    public partial class FeedbackWindow : DisposableSubscriptionWindow<FeedbackWindowViewModel>, ICanAttachDialog
    {
        public FeedbackWindow()
        {
            InitializeComponent();
        }

        protected override void OnActivated(CompositeDisposable d)
        {
            // The items source is set before the SelectedItem binding so that a view-model topic
            // can be matched against the loaded items.
            topicComboBox.ItemsSource = ViewModel.PossibleTopics;
            this.Bind(ViewModel,
                vm => vm.Topic,
                view => view.topicComboBox.SelectedItem)
                .DisposeWith(d);

            this.BindValidationError(
                ViewModel,
                vm => vm.TopicValidation,
                view => view.topicComboBox
            ).DisposeWith(d);

            // Focus requests come from the view model, for example to move the user to an invalid
            // field, and only the view can act on them.
            ViewModel.TriggerTopicFocus
                .Subscribe(_ => topicComboBox.Focus())
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.FeedbackText,
                view => view.feedbackTextBox.Text)
                .DisposeWith(d);

            this.BindValidationError(
                ViewModel,
                vm => vm.FeedbackTextValidation,
                view => view.feedbackTextBox
            ).DisposeWith(d);

            ViewModel.TriggerFeedbackTextFocus
                .Subscribe(_ => feedbackTextBox.Focus())
                .DisposeWith(d);

            this.Bind(ViewModel,
                vm => vm.AttachDatabase,
                view => view.attachDatabaseCheckBox.IsChecked)
                .DisposeWith(d);

            ViewModel.AttachFileDialog
                .BindToNativeOpenFileDialog()
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                vm => vm.AttachFile,
                view => view.browseForImageButton)
                .DisposeWith(d);

            this.OneWayBind(ViewModel,
                vm => vm.IsFileSizeError,
                view => view.fileSizeErrorText.Visibility)
                .DisposeWith(d);

            this.OneWayBind(ViewModel,
                vm => vm.IsSendingError,
                view => view.sendingErrorText.Visibility)
                .DisposeWith(d);

            this.OneWayBind(ViewModel,
                vm => vm.IsFileAttached,
                view => view.attachedFilePanel.Visibility)
                .DisposeWith(d);

            // The icon and name text both derive from AttachedFileName, so a single change to it
            // updates both displays together.
            ViewModel.WhenAnyValue(vm => vm.AttachedFileName)
                .Select(FileNameToIconConversion.GetIconFromFileName)
                .BindTo(this, view => view.attachedFileIcon.Source)
                .DisposeWith(d);

            ViewModel.WhenAnyValue(vm => vm.AttachedFileName)
                .Select(trimPath)
                .BindTo(this, view => view.attachedFileNameTextBlock.Text)
                .DisposeWith(d);

            ViewModel.WhenAnyValue(vm => vm.AttachedFileSize)
                .Select(bytesToString)
                .BindTo(this, view => view.attachedFileSizeTextBlock.Text)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                vm => vm.RemoveFile,
                view => view.removeFileButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel,
                vm => vm.Send,
                view => view.sendButton)
                .DisposeWith(d);

            ViewModel.SuccessfullySentMessageDialog.BindToView(this)
                .DisposeWith(d);

            // Merging the two sources lets a cancel click and the view model's TriggerClose share
            // one subscription that calls Close.
            Observable.Merge(
                    cancelButton.Events().Click.SelectUnit(),
                    ViewModel.TriggerClose
                )
                .Subscribe(_ => Close())
                .DisposeWith(d);
        }

        /// <summary>
        /// A null path passes through as null, leaving the name text empty. Otherwise the directory
        /// is dropped and the file name is passed to EllipsizeMiddle with 34.
        /// </summary>
        private static string trimPath(string originalPath)
            => originalPath == null ? null : Path.GetFileName(originalPath).EllipsizeMiddle(34);

        /// <summary>
        /// Picks the largest 1024-based unit not above the size. For example, 1536 gives Log(1536,
        /// 1024) ≈ 1.06, floored to index 1, so 1536 / 1024 = 1.5 and the result is "1.5 KB".
        /// </summary>
        private static string bytesToString(long byteCount)
        {
            string[] suffix = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

            // Zero is handled here because Log(0) is negative infinity and could not produce a
            // valid suffix index.
            if (byteCount == 0)
                return "0 " + suffix[0];
            var bytes = Math.Abs(byteCount);
            int index = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double scaled = Math.Round(bytes / Math.Pow(1024, index), 1);
            // The magnitude was used for the log, so the sign is reapplied here. For example,
            // -2048 gives "-2 KB".
            return $"{Math.Sign(byteCount) * scaled} {suffix[index]}";
        }

        /// <summary>
        /// Content dialogs are placed inside rootGrid, which lets bindings such as
        /// SuccessfullySentMessageDialog.BindToView show dialogs in this window.
        /// </summary>
        public IDisposable AttachDialog(ContentDialog contentDialog)
            => contentDialog.AttachTo(rootGrid);
    }
}
