/*
 * Defines what an editable time entry exposes to its view: dropdown view models for description,
 * project and sharing, plus tags through ITagSelectionProvider; display strings for project, task
 * and client; settable billable, tooltip and duration values; and flags and a tooltip for missing
 * required fields. Description text, user input and focus states are relay types rather than plain
 * properties.
 */
using System.Collections.Immutable;
using System.Reactive.Subjects;
using ReactiveUI.Fody.Helpers;
using Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;
using Weldeza.Core.Desktop.UI.DropDowns.Project;
using Weldeza.Core.Desktop.UI.DropDowns.TimeEntrySharing;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.Core.Desktop.UI.Timer;
using Weldeza.Shared.Extensions.Reactive;

namespace Weldeza.Core.Desktop.UI.ViewModels
{
    public interface IEditableTimeEntryViewModel : ITagSelectionProvider
    {
        DescriptionDropDownViewModel DescriptionDropDown { get; }

        ProjectDropDownViewModel ProjectDropDown { get; }

        TimeEntrySharingDropDownViewModel TimeEntrySharingDropDown { get; }

        BehaviorRelay<string> Description { get; }

        Relay<string> DescriptionUserInput { get; }

        string ProjectName { get; }

        string ProjectColor { get; }

        string TaskName { get; }

        string ClientName { get; }

        /// <summary>
        /// Same shape as ITagSelectionProvider.Tags, which it redeclares; one public property on an
        /// implementing class satisfies both.
        /// </summary>
        ImmutableDictionary<long, string> Tags { get; }

        ImmutableHashSet<long> InviteesServerIds { get; }

        bool IsBillableEnabled { get; }

        bool IsBillable { get; set; }

        string BillableTooltip { get; set; }

        string Duration { get; set; }

        /// <summary>
        /// An Rx subject, so callers can both publish TimeEntryUpdate values into it and subscribe
        /// to them.
        /// </summary>
        ISubject<TimeEntryUpdate> TimeEntryEditedByUser { get; }

        int InviteesCount { get; }
            
        bool IsTimeEntryGroup { get; }

        [Reactive]
        bool IsRequiredDescriptionMissing { get; }

        [Reactive]
        bool IsRequiredProjectOrTaskMissing { get; }

        [Reactive]
        bool IsRequiredTagMissing { get; }

        [Reactive]
        bool DisableStartStopButtonExecution { get; }

        [Reactive]
        string RequiredFieldsMissingTooltip { get; }

        BehaviorRelay<bool> IsDescriptionFocused { get; }
            
        BehaviorRelay<bool> IsDurationFocused { get; }
    }
}
