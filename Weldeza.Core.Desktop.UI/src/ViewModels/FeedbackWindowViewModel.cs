using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using Weldeza.Core.Analytics;
using Weldeza.Shared.Analytics;
using Weldeza.Core.Desktop.UI.Navigation.DialogInteraction;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Core.Login;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    /// <summary>
    /// Feedback form: a topic, a text, an optional attached file and optionally a copy of the
    /// local database, sent through the feedback interactor.
    /// </summary>
    public class FeedbackWindowViewModel : ReactiveObject, ILoadableViewModel, IValidatableViewModel
    {
        /// <summary>
        /// 10 × 1024 × 1024 = 10,485,760 bytes; a file of exactly this size is accepted.
        /// </summary>
        public const long MaxAttachedFileSizeInBytes = 10 * 1024 * 1024;

        private readonly IInteractorFactory interactorFactory;
        private readonly IAnalyticsService analyticsService;
        private readonly IUserAccessManager userAccessManager;
        private readonly IPlatformInfo platformInfo;
        private readonly IFileSystem fileSystem;

        private readonly Subject<Unit> triggerTopicFocus = new Subject<Unit>();
        private readonly Subject<Unit> triggerFeedbackTextFocus = new Subject<Unit>();
        private readonly Subject<Unit> triggerClose = new Subject<Unit>();

        public ValidationContext ValidationContext { get; } = new ValidationContext();

        /// <summary>
        /// Topic holds the chosen localized text, not an index.
        /// </summary>
        public IReadOnlyList<string> PossibleTopics { get; } = new[]
        {
            Resources.FeedbackTopicBugReport,
            Resources.FeedbackTopicFeatureRequest,
            Resources.FeedbackTopicQuestion,
            Resources.FeedbackTopicOther
        };

        [Reactive] public string Topic { get; set; }
        [Reactive] public string FeedbackText { get; set; }
        [Reactive] public bool AttachDatabase { get; set; }
        [Reactive] public string AttachedFileName { get; private set; }
        [Reactive] public long AttachedFileSize { get; private set; }
        [Reactive] public bool IsFileAttached { get; private set; }
        [Reactive] public bool IsFileSizeError { get; private set; }
        [Reactive] public bool IsSendingError { get; private set; }

        public ValidationHelper TopicValidation { get; }
        public ValidationHelper FeedbackTextValidation { get; }

        public Interaction<Unit, string> AttachFileDialog { get; } = new Interaction<Unit, string>();
        public SimpleDialogInteraction SuccessfullySentMessageDialog { get; } = new SimpleDialogInteraction(
            new SimpleDialogViewModel(Resources.FeedbackSentTitle, Resources.FeedbackSentMessage, Resources.Ok));

        public ReactiveCommand<Unit, Unit> AttachFile { get; }
        public ReactiveCommand<Unit, Unit> RemoveFile { get; }
        public ReactiveCommand<Unit, Unit> Send { get; }

        public IObservable<Unit> TriggerTopicFocus { get; }
        public IObservable<Unit> TriggerFeedbackTextFocus { get; }
        public IObservable<Unit> TriggerClose { get; }

        public FeedbackWindowViewModel(
            IInteractorFactory interactorFactory,
            IAnalyticsService analyticsService,
            IUserAccessManager userAccessManager,
            IPlatformInfo platformInfo,
            IFileSystem fileSystem)
        {
            this.interactorFactory = interactorFactory;
            this.analyticsService = analyticsService;
            this.userAccessManager = userAccessManager;
            this.platformInfo = platformInfo;
            this.fileSystem = fileSystem;

            TriggerTopicFocus = triggerTopicFocus.AsObservable();
            TriggerFeedbackTextFocus = triggerFeedbackTextFocus.AsObservable();
            TriggerClose = triggerClose.AsObservable();

            // Any non-empty topic passes, while the feedback text must contain a non-whitespace
            // character.
            TopicValidation = this.ValidationRule(
                vm => vm.Topic,
                this.WhenAnyValue(vm => vm.Topic).Select(topic => !string.IsNullOrEmpty(topic)),
                Resources.FeedbackTopicIsRequired);

            FeedbackTextValidation = this.ValidationRule(
                vm => vm.FeedbackText,
                this.WhenAnyValue(vm => vm.FeedbackText).Select(text => !string.IsNullOrWhiteSpace(text)),
                Resources.FeedbackTextIsRequired);

            AttachFile = ReactiveCommand.CreateFromTask(attachFile);
            RemoveFile = ReactiveCommand.Create(removeFile);
            Send = ReactiveCommand.CreateFromTask(send);
        }

        private async Task attachFile()
        {
            var path = await AttachFileDialog.Handle(Unit.Default);
            // A cancelled dialog keeps the current attachment and error state.
            if (string.IsNullOrEmpty(path))
                return;

            var size = fileSystem.FileInfo.New(path).Length;
            IsFileSizeError = size > MaxAttachedFileSizeInBytes;
            // An oversized file leaves any previously attached file in place.
            if (IsFileSizeError)
                return;

            AttachedFileName = path;
            AttachedFileSize = size;
            IsFileAttached = true;
        }

        private void removeFile()
        {
            AttachedFileName = null;
            AttachedFileSize = 0;
            IsFileAttached = false;
            // Removing a file also clears a size error from a rejected pick.
            IsFileSizeError = false;
        }

        /// <summary>
        /// An invalid form moves focus to the first field to fix; a failed send shows the sending
        /// error and keeps the window open.
        /// </summary>
        private async Task send()
        {
            // Cleared first so only this attempt's outcome is shown.
            IsSendingError = false;
            // Checked in form order, so focus goes to the first field that needs fixing.
            if (!TopicValidation.IsValid)
            {
                triggerTopicFocus.OnNext(Unit.Default);
                return;
            }

            if (!FeedbackTextValidation.IsValid)
            {
                triggerFeedbackTextFocus.OnNext(Unit.Default);
                return;
            }

            // When not logged in, nothing is sent and the sending error is shown.
            if (!userAccessManager.CheckIfLoggedIn())
            {
                IsSendingError = true;
                return;
            }

            var files = new List<string>();
            if (IsFileAttached)
                files.Add(AttachedFileName);
            // A fresh copy is made on each send.
            if (AttachDatabase)
                files.Add(copyDatabase());

            bool isSent;
            try
            {
                isSent = await interactorFactory.Misc.SendFeedback(Topic, FeedbackText, files.ToArray()).Execute();
            }
            catch (Exception exception)
            {
                // A throwing send is tracked and treated like a send that returned false.
                analyticsService.Track(exception);
                isSent = false;
            }

            IsSendingError = !isSent;
            if (!isSent)
                return;

            // The window closes only after the success dialog is dismissed.
            await SuccessfullySentMessageDialog.Handle();
            triggerClose.OnNext(Unit.Default);
        }

        /// <summary>
        /// The database file stays open while the app runs, so a copy of it is attached.
        /// </summary>
        private string copyDatabase()
        {
            // The copy keeps the database's file name in the temp folder; overwrite is on, so a
            // repeated send replaces the earlier copy.
            var copyPath = fileSystem.Path.Combine(fileSystem.Path.GetTempPath(), fileSystem.Path.GetFileName(platformInfo.DatabasePath));
            fileSystem.File.Copy(platformInfo.DatabasePath, copyPath, true);
            return copyPath;
        }
    }
}
