/*
 * Picks the data template for call-to-action items. View models of the DidYouKnowYouCan type get
 * the shortcuts onboarding template from application resources, looked up through a per-selector
 * dictionary. Every other item gets null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Weldeza.Core.Desktop.UI.TimeEntryGrouping;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Resources
{
    public class CallToActionTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The resource key is this constant's own name, so the application resource must be keyed
        /// shortcutsOnboardingTemplate.
        /// </summary>
        private const string shortcutsOnboardingTemplate = nameof(shortcutsOnboardingTemplate);

        private readonly Dictionary<string, DataTemplate> resources = new Dictionary<string, DataTemplate>();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is CallToActionViewModel viewModel) return selectCallToActionTemplate(viewModel);
            return null;
        }

        /// <summary>
        /// Only the shortcuts onboarding call to action has a template; other types get null.
        /// </summary>
        private DataTemplate selectCallToActionTemplate(CallToActionViewModel viewModel)
        {
            return viewModel.Type switch
            {
                CallToActionType.DidYouKnowYouCan
                => getTemplate(shortcutsOnboardingTemplate),
                _ => null
            };
        }

        /// <summary>
        /// The as cast gives null when the key is missing or holds something other than a
        /// DataTemplate.
        /// </summary>
        private DataTemplate getTemplate(string resourceName) =>
            resources.GetOrAdd(resourceName, Application.Current.Resources[resourceName] as DataTemplate);
    }
}
