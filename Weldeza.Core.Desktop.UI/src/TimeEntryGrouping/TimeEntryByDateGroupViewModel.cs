/*
 * Represents one date's heading in the grouped time entry list, holding its title, total duration
 * and display string, plus collapse and expand commands taken from TimeEntryByDateGroupCommands.
 * Equality and hashing both use only Date, so two groups for the same day match even when their
 * durations or titles differ.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Weldeza.Core.Desktop.UI.TimeEntryGrouping
{
    public class TimeEntryByDateGroupViewModel : IGroupViewModel, IFocusableListItemViewModel, INotifyPropertyChanged
    {
        private string durationString;

        private bool isFocused;

        public string Title { get; }

        public TimeSpan Duration { get; }

        /// <summary>
        /// Raises PropertyChanged on every set, even with an unchanged value, so the displayed
        /// duration can be refreshed in place.
        /// </summary>
        public string DurationString
        {
            get => durationString;
            set
            {
                durationString = value;
                OnPropertyChanged();
            }
        }

        public DateTime Date { get; }

        public bool IsExpanded { get; set; }

        /// <summary>
        /// An expanded group cannot take focus; collapsing it makes it focusable again.
        /// </summary>
        public bool CanFocus => !IsExpanded;

        public bool IsFocused
        {
            get => isFocused;
            set
            {
                isFocused = value;
                OnPropertyChanged();
            }
        }

        public RelayCommand<IGroupViewModel> CollapseExpand { get; }

        public RelayCommand<bool> CollapseExpandAllDays { get; }

        public TimeEntryByDateGroupViewModel(
            DateTime date,
            string title,
            TimeSpan duration,
            string durationString,
            TimeEntryByDateGroupCommands commands)
        {
            Date = date;
            Title = title;
            Duration = duration;
            DurationString = durationString;
            CollapseExpand = commands.CollapseExpand;
            CollapseExpandAllDays = commands.CollapseExpandAllDays;
        }

        public bool Equals(IGroupViewModel other)
            => other is TimeEntryByDateGroupViewModel timeEntriesByDateGroup
                && Date.Equals(timeEntriesByDateGroup.Date);

        /// <summary>
        /// A non-IGroupViewModel argument becomes null through the as cast, which the type pattern
        /// rejects, giving false.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as IGroupViewModel);

        public override int GetHashCode() => Date.GetHashCode();

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
