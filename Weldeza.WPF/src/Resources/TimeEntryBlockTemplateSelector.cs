/*
 * Chooses the template for a calendar time entry block by looking at the entry the block wraps.
 * Shared suggestions get their own list item template, and every other non-null entry gets the
 * standard one. Templates are found with FindResource from the container and passed with their key
 * to GetOrAdd on a per-instance dictionary.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Weldeza.Core.Desktop.UI.CalendarUI;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.TimeEntrySuggestions;

namespace Weldeza.WPF.Resources
{
    public class TimeEntryBlockTemplateSelector : DataTemplateSelector
    {
        private const string timeEntryBlockListItemTemplate = nameof(timeEntryBlockListItemTemplate);
        private const string sharedTimeEntryBlockListItemTemplate = nameof(sharedTimeEntryBlockListItemTemplate);

        private readonly Dictionary<string, DataTemplate> resources = new Dictionary<string, DataTemplate>();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The cast throws for a container that is not a FrameworkElement, and FindResource
            // needs one.
            var content = (FrameworkElement)container;

            // Only TimeEntryBlockViewModel items are handled, and anything else gets null.
            return item switch
            {
                TimeEntryBlockViewModel viewModel
                    => selectTimeEntryTemplate(viewModel, content),
                _ => null
            };
        }

        private DataTemplate selectTimeEntryTemplate(TimeEntryBlockViewModel block, FrameworkElement element)
        {
            // The SharedTimeEntrySuggestion arm must come before the catch-all, or shared
            // suggestions would get the standard template. A block whose TimeEntry is null gets
            // null rather than a template.
            return block.TimeEntry switch
            {
                SharedTimeEntrySuggestion _
                    => resources.GetOrAdd(sharedTimeEntryBlockListItemTemplate, element.FindResource(sharedTimeEntryBlockListItemTemplate) as DataTemplate),
                null
                    => null,
                _
                    => resources.GetOrAdd(timeEntryBlockListItemTemplate, element.FindResource(timeEntryBlockListItemTemplate) as DataTemplate)
            };
        }
    }
}
