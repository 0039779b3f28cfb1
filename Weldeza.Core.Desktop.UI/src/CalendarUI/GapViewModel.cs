/*
 * Represents an empty stretch between calendar blocks and holds its layout values. Its command
 * creates a time entry for that stretch and opens the edit dialog on it. Both init-only members
 * must be assigned before the command runs.
 */
using System;
using ReactiveUI;
using System.Reactive;
using System.Threading.Tasks;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;

namespace Weldeza.Core.Desktop.UI.CalendarUI
{
    public class GapViewModel
    {
        /// <summary>
        /// These are passed unchanged to CreateTimeEntry, and duration may be null.
        /// </summary>
        private readonly TimeSpan start;
        private readonly TimeSpan? duration;

        public double VerticalOffset { get; }

        public double Height { get; }

        public double OneHourHeight { get; }

        public bool IsRunning { get; }

        public ReactiveCommand<EditTimeEntryDialogViewModelInput, Unit> OpenEditDialog { get; init; }

        public Func<TimeSpan, TimeSpan?, TimeEntryStartOrigin, Task<TimeEntry>> CreateTimeEntry { get; init; }

        public ReactiveCommand<Unit, Unit> CreateTimeEntryAndEdit { get; }

        public GapViewModel(TimeSpan start, TimeSpan? duration, double verticalOffset, double height, double oneHourHeight, bool isRunning)
        {
            this.start = start;
            this.duration = duration;
            VerticalOffset = verticalOffset;
            Height = height;
            OneHourHeight = oneHourHeight;
            IsRunning = isRunning;

            CreateTimeEntryAndEdit = ReactiveCommand.CreateFromTask(createTimeEntryAndEdit);
        }

        private async Task createTimeEntryAndEdit()
        {
            var timeEntry = await CreateTimeEntry(start, duration, TimeEntryStartOrigin.CalendarFillGap);
            // A null result means no entry exists to edit, so no dialog opens.
            if (timeEntry == null) return;

            var input = new EditTimeEntryDialogViewModelInput(
                timeEntry,
                new[] { timeEntry.Id },
                true,
                EditTimeEntryUiElement.Description,
                EditTimeEntryDialogMode.EditExistingTimeEntry,
                true);

            // Subscribing is what makes the command run, and its result is ignored.
            OpenEditDialog.Execute(input).Subscribe();
        }

        /// <summary>
        /// Equality uses only the layout values and the running flag, not start, duration or the
        /// delegates, so two gaps drawn in the same place compare equal. GetHashCode combines the
        /// same four values.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this) return true;
            if (!(obj is GapViewModel other)) return false;

            return VerticalOffset.Equals(other.VerticalOffset)
                && Height.Equals(other.Height)
                && OneHourHeight == other.OneHourHeight
                && IsRunning == other.IsRunning;
        }

        public override int GetHashCode()
            => HashCode.Combine(VerticalOffset, Height, OneHourHeight, IsRunning);
    }
}
