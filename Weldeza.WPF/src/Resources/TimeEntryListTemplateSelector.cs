/*
 * Maps each row of the time entry list (day headers, grouped entries, summary totals, calls to
 * action, alert banners and goals) to a DataTemplate according to its view model type. Grouped
 * entries are split further by the entry they hold, so suggestions and ordinary entries render
 * with different templates. Each template is resolved with FindResource from the container and
 * given with its key to GetOrAdd on a per-instance dictionary. Items of any other type get null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Shared.Models.TimeEntrySuggestions;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Resources
{
    public class TimeEntryListTemplateSelector : DataTemplateSelector
    {
        private const string dayHeaderItemTemplate = nameof(dayHeaderItemTemplate);
        /// <summary>
        /// Unlike the other keys, this one is not the constant's own name, so the XAML resource
        /// must be keyed singleTimeEntryItemTemplate.
        /// </summary>
        private const string timeEntryItemTemplate = "singleTimeEntryItemTemplate";
        private const string timeEntrySuggestionItemTemplate = nameof(timeEntrySuggestionItemTemplate);
        private const string summaryTotalItemTemplate = nameof(summaryTotalItemTemplate);
        private const string callToActionItemTemplate = nameof(callToActionItemTemplate);
        private const string alertBannerItemTemplate = nameof(alertBannerItemTemplate);
        private const string goalsItemTemplate = nameof(goalsItemTemplate);

        private readonly Dictionary<string, DataTemplate> resources = new Dictionary<string, DataTemplate>();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The cast throws InvalidCastException for a container that is not a FrameworkElement,
            // and FindResource needs one.
            var content = (FrameworkElement)container;

            // Each arm tests only the runtime type. FindResource is evaluated as a GetOrAdd
            // argument on every call, so a key absent from both the element tree and the
            // application resources throws here.
            return item switch
            {
                TimeEntryByDateGroupViewModel _
                    => resources.GetOrAdd(dayHeaderItemTemplate, content.FindResource(dayHeaderItemTemplate) as DataTemplate),
                TimeEntryByPropertiesGroupViewModel viewModel
                    =>  selectTimeEntryTemplate(viewModel, content),
                SummaryTotalViewModel viewModel
                    => resources.GetOrAdd(summaryTotalItemTemplate, content.FindResource(summaryTotalItemTemplate) as DataTemplate),
                CallToActionViewModel _
                    => resources.GetOrAdd(callToActionItemTemplate, content.FindResource(callToActionItemTemplate) as DataTemplate),
                AlertBannerViewModel viewModel
                    => resources.GetOrAdd(alertBannerItemTemplate, content.FindResource(alertBannerItemTemplate) as DataTemplate),
                GoalsViewModel _
                    => resources.GetOrAdd(goalsItemTemplate, content.FindResource(goalsItemTemplate) as DataTemplate),
                _ => null
            };
        }

        private DataTemplate selectTimeEntryTemplate(TimeEntryByPropertiesGroupViewModel item, FrameworkElement element)
        {
            // TimeEntrySuggestion is tested before the catch-all so suggestions get their own
            // template. A group with no TimeEntry gets null, and any other entry object gets the
            // single-entry template.
            return item.TimeEntry switch
            {
                TimeEntrySuggestion _
                    => resources.GetOrAdd(timeEntrySuggestionItemTemplate, element.FindResource(timeEntrySuggestionItemTemplate) as DataTemplate),
                null
                    => null,
                _
                    => resources.GetOrAdd(timeEntryItemTemplate, element.FindResource(timeEntryItemTemplate) as DataTemplate)
            };
        }
    }
}
