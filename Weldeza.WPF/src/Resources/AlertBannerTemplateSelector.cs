/*
 * Picks the WPF data template for alert banner items by mapping the banner view model's Type to a
 * resource key. The template is looked up in the application-wide resources and passed, with a
 * key, to the GetOrAdd extension on a per-instance dictionary.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Resources
{
    public class AlertBannerTemplateSelector : DataTemplateSelector
    {
        private const string unsyncedTimeEntriesWarningTemplate = nameof(unsyncedTimeEntriesWarningTemplate);

        private readonly Dictionary<string, DataTemplate> resources = new Dictionary<string, DataTemplate>();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not alert banner view models get no template.
            if (item is AlertBannerViewModel viewModel) return selectTemplate(viewModel);
            return null;
        }

        private DataTemplate selectTemplate(AlertBannerViewModel viewModel)
        {
            // Only the unsynced-entries warning type maps to a template, and every other banner
            // type returns null.
            return viewModel.Type switch
            {
                AlertBannerType.UnsyncedTimeEntriesWarning
                => getTemplate(unsyncedTimeEntriesWarningTemplate),
                _ => null
            };
        }
        
        /// <summary>
        /// The Application.Current.Resources lookup is an argument, so it runs on every call before
        /// GetOrAdd sees the key. A missing resource, or one that is not a DataTemplate, becomes
        /// null through the as cast.
        /// </summary>
        private DataTemplate getTemplate(string resourceName) =>
            resources.GetOrAdd(unsyncedTimeEntriesWarningTemplate, Application.Current.Resources[resourceName] as DataTemplate);
    }
}
