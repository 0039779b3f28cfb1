/*
 * Represents one row of the time entry list, either a single entry or a group of entries that
 * share description, project, task, tags, billability and workspace. The constructor copies in
 * precomputed display values (durations, formatted strings, sync state) and the command objects
 * from TimeEntryByPropertiesGroupCommands. It also derives tooltip text from the tags, the
 * invitees and the suggestion subtype. Equals and GetHashCode use those grouping properties plus
 * the exact start time, while IsFromSameGroup compares only the start date. Among the settable
 * properties, only IsFocused raises PropertyChanged here.
 */
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.EqualityComparers;
using Weldeza.Shared.Models.Settings;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Weldeza.Shared.Model.Extensions;
using System;
using System.Reactive;
using ReactiveUI;
using Weldeza.Shared.Models.TimeEntrySuggestions;

using static Weldeza.Core.Desktop.UI.Transformations.TimeEntryExtensions;
using Weldeza.Core.Desktop.UI.ViewModels;

namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    public class TimeEntryByPropertiesGroupViewModel :
        IGroupViewModel,
        IEquatable<IGroupViewModel>,
        IFocusableListItemViewModel,
        INotifyPropertyChanged
    {
        /// <summary>
        /// Compares tag collections for Equals, IsFromSameGroup and GetHashCode; each instance
        /// creates its own.
        /// </summary>
        private readonly TagCollectionEqualityComparer tagsComparer;
        private readonly Project project;
        private readonly Weldeza.Shared.Models.Task task;
        /// <summary>
        /// Kept so equality can compare tags; only their names reach TagsTooltip.
        /// </summary>
        private readonly IEnumerable<Tag> tags;

        /// <summary>
        /// For a group this is the group's key entry. Its runtime type, for example a suggestion
        /// subtype, takes part in equality.
        /// </summary>
        public TimeEntry TimeEntry { get; }

        /// <summary>
        /// Holds the ids of all entries shown in the row. Its length is TimeEntriesCount.
        /// </summary>
        public long[] TimeEntryIds { get; }

        public DateTimeOffset Start { get; }

        public string Description { get; }

        public string Project => project?.Name;

        public string Task => task?.Name;

        public string Client => project?.Client?.Name;

        public string ProjectColor => project?.Color;

        public string TagsTooltip { get; }

        public bool IsBillable { get; }

        /// <summary>
        /// This is the key entry's own duration. Duration, by contrast, is filled with the sum over
        /// the whole group by the grouping code.
        /// </summary>
        public long? FirstGroupEntryDuration { get; }

        public string DurationString { get; }

        public string DurationTooltipText { get; }

        public long? Duration { get; }

        public long? WorkspaceId { get; }

        public int TimeEntriesCount => TimeEntryIds.Length;

        /// <summary>
        /// Ids {7} give false; ids {7, 9} give true.
        /// </summary>
        public bool IsTimeEntryGroup => TimeEntriesCount > 1;

        public bool IsSubItem { get; }

        public bool IsExpanded { get; set; }

        private bool isFocused;
        public bool IsFocused
        {
            get { return isFocused; }
            set
            {
                isFocused = value;
                // Raised on each assignment, so bindings pick up focus changes.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is null, not zero, when the entry's Invitees is null.
        /// </summary>
        public int? InviteesCount => TimeEntry?.Invitees?.Count;

        public string InviteesTooltipText { get; }

        public SyncStatus? SyncStatus { get; set; }

        public string LastSyncErrorMessage { get; }

        public bool AreFavoritesAvailable { get; }

        public bool IsSplitTimeEntryAvailable { get; }

        public TimeEntryDisplayMode DisplayMode { get; }

        public string TimeEntrySuggestionSourceString { get; }

        public bool HideStartAndStopTimes { get; }

        public RelayCommand<IGroupViewModel> CollapseExpand { get; }

        public RelayCommand<TimeEntryByPropertiesGroupViewModel> Continue { get; }

        public RelayCommand<bool> CollapseExpandAllDays { get; }

        public RelayCommand<TimeEntryByPropertiesGroupViewModel> RemoveTimeEntry { get; }

        public ReactiveCommand<TimeEntryByPropertiesGroupViewModel, Unit> PinAsFavorite { get; }

        public ReactiveCommand<TimeEntryByPropertiesGroupViewModel, Unit> SplitTimeEntry { get; }

        public RelayCommand<TimeEntryByPropertiesGroupViewModel> CreateDesktopShortcut { get; }

        public RelayCommand<TimeEntryByPropertiesGroupViewModel> AddAsAutoTrackerRule { get; }

        public RelayCommand<TimeEntryByPropertiesGroupViewModel> RemoveTimeEntryByKeyboardShortcut { get; }

        public RelayCommand<IGroupViewModel> Expand { get; }

        public RelayCommand<TimeEntryByPropertiesGroupViewModel> CollapseCurrentOrParentGroup { get; }

        public RelayCommand<EditTimeEntryDialogViewModelInput> OpenEditDialog { get; }

        public RelayCommand<TimeEntryByPropertiesGroupViewModel> AcceptTimeEntrySuggestionCommand { get; }

        public RelayCommand<TimeEntryByPropertiesGroupViewModel> DismissTimeEntrySuggestionCommand { get; }

        public TimeEntryByPropertiesGroupViewModel(
            TimeEntry timeEntry,
            long[] ids,
            DateTimeOffset start,
            string description,
            Project project,
            Weldeza.Shared.Models.Task task,
            bool isBillable,
            long? firstGroupEntryDuration,
            string durationString,
            long? duration,
            string startStopTimeString,
            long? workspaceId,
            IEnumerable<Tag> tags,
            bool isSubItem,
            TimeEntryByPropertiesGroupCommands commands,
            SyncStatus? syncStatus,
            bool areFavoritesAvailable,
            bool isSplitTimeEntryAvailable,
            TimeEntryDisplayMode displayMode,
            bool hideStartAndStopTimes,
            string lastSyncErrorMessage = "")
        {
            TimeEntry = timeEntry;
            TimeEntryIds = ids;
            Start = start;
            Description = description;
            this.project = project;
            this.task = task;
            IsBillable = isBillable;
            FirstGroupEntryDuration = firstGroupEntryDuration;
            DurationString = durationString;
            Duration = duration;
            // The start–stop text becomes the duration tooltip. For groups it can hold several
            // ranges on separate lines.
            DurationTooltipText = startStopTimeString;
            WorkspaceId = workspaceId;
            IsSubItem = isSubItem;
            SyncStatus = syncStatus;
            LastSyncErrorMessage = lastSyncErrorMessage;

            this.tags = tags;
            // tags must be non-null, because Select is called on it directly. FormatTagNames comes
            // from the static import of TimeEntryExtensions.
            TagsTooltip = tags
                .Select(t => t.Name)
                .Apply(FormatTagNames);

            tagsComparer = new TagCollectionEqualityComparer();

            // Command objects are taken from the holder as they are, so rows built with the same
            // holder share the same instances.
            CollapseExpand = commands.CollapseExpand;
            Continue = commands.Continue;
            CollapseExpandAllDays = commands.CollapseExpandAllDays;
            RemoveTimeEntry = commands.RemoveTimeEntry;
            PinAsFavorite = commands.PinAsFavorite;
            SplitTimeEntry = commands.SplitTimeEntry;
            CreateDesktopShortcut = commands.CreateDesktopShortcut;
            AddAsAutoTrackerRule = commands.AddAsAutoTrackerRule;
            RemoveTimeEntryByKeyboardShortcut = commands.RemoveTimeEntryByKeyboardShortcut;
            Expand = commands.Expand;
            CollapseCurrentOrParentGroup = commands.CollapseCurrentOrParentGroup;
            OpenEditDialog = commands.OpenEditDialog;
            AreFavoritesAvailable = areFavoritesAvailable;
            IsSplitTimeEntryAvailable = isSplitTimeEntryAvailable;
            DisplayMode = displayMode;
            AcceptTimeEntrySuggestionCommand = commands.AcceptTimeEntrySuggestionCommand;
            DismissTimeEntrySuggestionCommand = commands.DismissTimeEntrySuggestionCommand;
            // For an ordinary entry, "as" gives null, which the switch below maps to an empty
            // string.
            TimeEntrySuggestionSourceString = timeEntrySuggestionSourceToText(timeEntry as TimeEntrySuggestion);
            HideStartAndStopTimes = hideStartAndStopTimes;
            // timeEntry is dereferenced here, so it must not be null. A null Invitees leaves the
            // tooltip null.
            InviteesTooltipText = timeEntry.Invitees?.FormatUserNames();
        }

        /// <summary>
        /// A calendar suggestion gets a fixed text, and a shared-entry suggestion gets its owner
        /// inserted into the format string. Null and any other type fall to the discard case and
        /// give an empty string.
        /// </summary>
        private static string timeEntrySuggestionSourceToText(TimeEntrySuggestion timeEntrySuggestion) =>
            timeEntrySuggestion switch
            {
                CalendarEventTimeEntrySuggestion _ => Resources.SuggestionBasedOnCalendarEvents,
                SharedTimeEntrySuggestion sharedTimeEntry => string.Format(Resources.SuggestionBasedOnSharedTimeEntryInvitation, sharedTimeEntry.Owner),
                _ => string.Empty,
            };

        /// <summary>
        /// Requires the same entry runtime type, the same description, matching project and task
        /// ids (two nulls count as equal), the exact same Start, equal tags, the same billability
        /// and the same workspace. Example: otherwise identical rows starting at 09:00 and 10:00 on
        /// the same day are not equal, but IsFromSameGroup treats them as matching.
        /// </summary>
        public bool Equals(IGroupViewModel other)
            => other is TimeEntryByPropertiesGroupViewModel otherGroup
                && TimeEntry.GetType() == otherGroup.TimeEntry.GetType()
                && Description.Equals(otherGroup.Description)
                && project?.Id == otherGroup.project?.Id
                && task?.Id == otherGroup.task?.Id
                && Start == otherGroup.Start
                && tagsComparer.Equals(tags, otherGroup.tags)
                && IsBillable == otherGroup.IsBillable
                && WorkspaceId == otherGroup.WorkspaceId;

        public override bool Equals(object obj)
            => Equals(obj as IGroupViewModel);

        public bool IsFromSameGroup(TimeEntryByPropertiesGroupViewModel other)
        {
            // Same tests as Equals, except that only Start.Date is compared. Each value's date is
            // taken in its own offset.
            return TimeEntry.GetType() == other.TimeEntry.GetType()
                   && Description.Equals(other.Description)
                   && project?.Id == other.project?.Id
                   && task?.Id == other.task?.Id
                   && tagsComparer.Equals(tags, other.tags)
                   && IsBillable == other.IsBillable
                   && WorkspaceId == other.WorkspaceId
                   && Start.Date == other.Start.Date;
        }

        public override int GetHashCode()
            => HashCode.Combine(
                GetType(),
                Description,
                WorkspaceId,
                project?.Id,
                task?.Id,
                IsBillable,
                Start,
                tagsComparer.GetHashCode(tags));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "IsFocused" from its
        /// setter.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
