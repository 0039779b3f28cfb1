/*
 * Chooses the row template for the description drop-down, whose rows come from three modes
 * (suggestions, projects, tags) as distinct view model types. Each type maps to a resource key
 * equal to a constant's own name. The key is resolved with FindResource, which searches upward
 * from the item's container and then the application resources. The result is handed with the key
 * to GetOrAdd on a per-instance dictionary.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.Resources
{
    public class DescriptionDropDownTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each key is the constant's own name through nameof, so the XAML resource keys must spell
        /// these names exactly, for example suggestionsModeHeader.
        /// </summary>
        private const string suggestionsModeHeader = nameof(suggestionsModeHeader);
        private const string suggestionsModeTimeEntry = nameof(suggestionsModeTimeEntry);
        private const string suggestionsModeProject = nameof(suggestionsModeProject);
        private const string suggestionsModeTask = nameof(suggestionsModeTask);
        private const string projectsModeNoProject = nameof(projectsModeNoProject);
        private const string projectsModeHeader = nameof(projectsModeHeader);
        private const string projectsModeProject = nameof(projectsModeProject);
        private const string projectsModeTask = nameof(projectsModeTask);
        private const string tagsModeTag = nameof(tagsModeTag);

        private readonly Dictionary<string, DataTemplate> resources = new Dictionary<string, DataTemplate>();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The direct cast throws InvalidCastException if the container is not a
            // FrameworkElement. FindResource is defined on FrameworkElement, so the cast is needed
            // to call it.
            var content = (FrameworkElement)container;

            // Matching uses only the runtime type, and the discards ignore the view model's
            // contents. A null item matches no type pattern, so it falls to the last arm, as does
            // any unknown item, and both get null.
            return item switch
            {
                SuggestionsModeHeaderViewModel _
                    => getOrAddTemplate(suggestionsModeHeader, content),
                SuggestionsModeTimeEntryViewModel _
                    => getOrAddTemplate(suggestionsModeTimeEntry, content),
                SuggestionsModeProjectViewModel _
                    => getOrAddTemplate(suggestionsModeProject, content),
                SuggestionsModeTaskViewModel _
                    => getOrAddTemplate(suggestionsModeTask, content),
                ProjectsModeNoProjectViewModel _
                    => getOrAddTemplate(projectsModeNoProject, content),
                ProjectsModeHeaderViewModel _
                    => getOrAddTemplate(projectsModeHeader, content),
                ProjectsModeProjectViewModel _
                    => getOrAddTemplate(projectsModeProject, content),
                ProjectsModeTaskViewModel _
                    => getOrAddTemplate(projectsModeTask, content),
                TagsModeTagViewModel _
                    => getOrAddTemplate(tagsModeTag, content),
                _ => null
            };
        }

        /// <summary>
        /// FindResource is an argument, so it runs on every call. It throws if the key is found
        /// neither up the element tree nor in the application resources. A resource that is not a
        /// DataTemplate becomes null.
        /// </summary>
        private DataTemplate getOrAddTemplate(string key, FrameworkElement element)
            => resources.GetOrAdd(key, element.FindResource(key) as DataTemplate);
    }
}
