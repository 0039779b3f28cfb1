/*
 * Tracks the tags chosen in a tags drop-down as an id-to-name map. The drop-down is loaded through
 * the root view model and is given a callback that reads this map. While the view model is active,
 * it feeds the default workspace id into the drop-down. It also applies each tag selection to the
 * map. Both subscriptions end on deactivation.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.DropDowns.Tags;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace Weldeza.Core.Desktop.UI.ViewModels.Controls
{
    public class TagComboBoxViewModel : ReactiveObject, ILoadableViewModel<TagComboBoxViewModel.Input>, IActivatableViewModel
    {
        public record Input(EntityCreationOrigin EntityCreationOrigin);

        private readonly IInteractorFactory interactorFactory;

        public TagsDropDownViewModel TagsDropdownViewModel { get; private set; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        /// <summary>
        /// Whether the tags drop-down is open.
        /// </summary>
        public IObservable<Option<bool>> IsOpen => TagsDropdownViewModel.IsDropDownOpen.Select(isOpen => (Option<bool>)isOpen);

        [Reactive]
        public ImmutableDictionary<long, string> Tags { get; private set; } = ImmutableDictionary<long, string>.Empty;

        public TagComboBoxViewModel(IRootViewModel rootViewModel, IInteractorFactory interactorFactory, Input input)
        {
            this.interactorFactory = interactorFactory;
            // Passes isTagSelected as a callback, so the drop-down checks the current Tags map
            // rather than a copy.
            TagsDropdownViewModel = rootViewModel.Load<TagsDropDownViewModel, TagsDropDownViewModel.Input>(new TagsDropDownViewModel.Input(isTagSelected, input.EntityCreationOrigin));
            
            // Subscriptions are made per activation and disposed with the activation's
            // CompositeDisposable.
            this.WhenActivated(onActivated);
        }

        private void onActivated(CompositeDisposable disposable)
        {
            interactorFactory.Workspaces.ObserveDefaultWorkspaceId().Execute()
                .Subscribe(id => TagsDropdownViewModel.WorkspaceId.Accept(id))
                .DisposeWith(disposable);

            TagsDropdownViewModel.TagSelection
                .Subscribe(updateTags)
                .DisposeWith(disposable);
        }

        private bool isTagSelected(Tag tag)
            => Tags.ContainsKey(tag.Id);

        private void updateTags(TagItemViewModel tag)
        {
            // Copies the map into a mutable dictionary and assigns a fresh immutable map. The
            // property then changes identity and the [Reactive] property notifies listeners.
            var tags = Tags.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            // A checked tag is added. An unchecked tag is removed, and removing an id that is not
            // present leaves the map unchanged.
            if (tag.IsChecked)
                tags.Add(tag.Id, tag.Name);
            else
                tags.Remove(tag.Id);

            Tags = tags.ToImmutableDictionary();
        }
    }
}
