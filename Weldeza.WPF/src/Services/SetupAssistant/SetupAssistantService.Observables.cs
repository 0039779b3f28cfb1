using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.WPF.Services.SetupAssistant
{
    public partial class SetupAssistantService
    {
        /// <summary>
        /// An item becomes Active the first time its reveal strategy allows it; every change of an
        /// item's status goes through applyStateTransition.
        /// </summary>
        private void setupRevealObservables()
        {
            stateTransitionRelay
                .Subscribe(applyStateTransition)
                .DisposedBy(disposable);

            revealStrategies.ForEach(strategy => strategy.CanReveal
                .Where(canReveal => canReveal)
                .Take(1)
                .Subscribe(_ => stateTransitionRelay.Accept((strategy.ItemType, SetupAssistantItemStatus.Active)))
                .DisposedBy(disposable));
        }

        /// <summary>
        /// The item is completed once the first entity of its kind exists.
        /// </summary>
        private void observeEntityCompletion<TEntity>(IObservable<IEnumerable<TEntity>> entities, SetupAssistantItemType type)
            => entities
                .Where(items => items.Any())
                .Take(1)
                .Subscribe(_ => stateTransitionRelay.Accept((type, SetupAssistantItemStatus.Completed)))
                .DisposedBy(disposable);

        /// <summary>
        /// The item is completed once the preference it is about is turned on.
        /// </summary>
        private void observePreferenceCompletion(IObservable<Preferences> preferences, Func<Preferences, bool> isTurnedOn, SetupAssistantItemType type)
            => preferences
                .Where(isTurnedOn)
                .Take(1)
                .Subscribe(_ => stateTransitionRelay.Accept((type, SetupAssistantItemStatus.Completed)))
                .DisposedBy(disposable);
    }
}
