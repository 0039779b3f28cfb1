/*
 * Shows a time entry's description and a colored project, task and client line, with add prompts
 * for the missing parts. update rebuilds the whole display from the TimeEntry dependency property.
 * It runs on Loaded, on each theme change while loaded, and when TimeEntry changes on a loaded
 * control. The theme subscription lasts from Loaded to Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Weldeza.Core.Extensions;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Model.Extensions;
using Weldeza.Shared.Models;
using Weldeza.WPF.Extensions;
using Weldeza.WPF.Services;

namespace Weldeza.WPF.Controls
{
    public partial class SimpleTimeEntryLabel : UserControl
    {
        /// <summary>
        /// Theme-change subscription, held only while the control is loaded.
        /// </summary>
        private IDisposable subscription;

        public static readonly DependencyProperty TimeEntryProperty =
            DependencyProperty.Register(
                nameof(TimeEntry),
                typeof(TimeEntry),
                typeof(SimpleTimeEntryLabel),
                new PropertyMetadata(defaultValue: null, onTimeEntryChanged));

        public SimpleTimeEntryLabel()
        {
            Loaded += simpleTimeEntryLabelLoaded;
            Unloaded += simpleTimeEntryLabelUnloaded;

            InitializeComponent();
        }

        private void simpleTimeEntryLabelLoaded(object sender, RoutedEventArgs e)
        {
            // Disposing first stops a repeated Loaded from stacking two theme subscriptions.
            subscription?.Dispose();
            subscription = Theming.ThemeChanged.Subscribe(_ => update());
            update();
        }

        private void simpleTimeEntryLabelUnloaded(object sender, RoutedEventArgs e)
        {
            subscription?.Dispose();
        }

        public TimeEntry TimeEntry
        {
            get => (TimeEntry)GetValue(TimeEntryProperty);
            set => SetValue(TimeEntryProperty, value);
        }

        private static void onTimeEntryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Changes made before loading are skipped because the Loaded handler calls update
            // anyway.
            if (d is SimpleTimeEntryLabel label && label.IsLoaded)
            {
                label.update();
            }
        }

        private void update()
        {
            // Every part starts collapsed so nothing from a previous entry lingers, and each part
            // is shown again only if the new entry has it.
            circle.Visibility = Visibility.Collapsed;
            description.Visibility = Visibility.Collapsed;
            project.Visibility = Visibility.Collapsed;

            var timeEntry = TimeEntry;
            if (timeEntry is null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(timeEntry.Description))
            {
                description.Visibility = Visibility.Visible;
                description.Text = timeEntry.Description;
            }

            if (timeEntry.Project != null)
            {
                // The runs are cleared before new ones are added, so repeated updates do not
                // append duplicates.
                project.Inlines.Clear();
                project.Visibility = Visibility.Visible;
                circle.Visibility = Visibility.Visible;
                var brush = timeEntry.Project.Color.ToAdjustedColor().ToBrush();
                circle.Fill = brush;

                project.Inlines.Add(new Run(timeEntry.Project.Name) { Foreground = brush });

                if (timeEntry.Task != null)
                {
                    project.Inlines.Add(new Run(timeEntry.Task.Name.FormatTask()) { Foreground = brush });
                }

                if (timeEntry.Project.Client != null)
                {
                    // The client run gets no foreground, so it keeps the text block's own color
                    // instead of the project brush.
                    project.Inlines.Add(new Run(timeEntry.Project.Client.Name.FormatClient()));
                }
            }
            
            updateEmptyState(timeEntry);
        }

        private void updateEmptyState(TimeEntry timeEntry)
        {
            addProjectLabel.Visibility = Visibility.Collapsed;
            addDescriptionLabel.Visibility = Visibility.Collapsed;

            var descriptionIsEmpty = string.IsNullOrEmpty(timeEntry.Description);
            // A project with an empty name counts as missing here, so the add prompts can appear
            // even while the project row is visible.
            var projectIsEmpty = string.IsNullOrEmpty(timeEntry.Project?.Name);

            // There are three cases. If both are empty, the description label alone shows
            // AddDetails. If only the description is empty, it shows AddDescription. If only the
            // project is empty, the separate AddProject label shows. If both are filled, no prompt
            // shows.
            if (descriptionIsEmpty)
            {
                addDescriptionLabel.Visibility = Visibility.Visible;
                var descriptionText = projectIsEmpty ? Weldeza.Shared.Resources.AddDetails : Weldeza.Shared.Resources.AddDescription;
                addDescriptionLabel.Text = $" + {descriptionText}";
            }

            if (projectIsEmpty && !descriptionIsEmpty)
            {
                addProjectLabel.Visibility = Visibility.Visible;
                addProjectLabel.Text = $"+ {Weldeza.Shared.Resources.AddProject}";
            }
        }
    }
}
