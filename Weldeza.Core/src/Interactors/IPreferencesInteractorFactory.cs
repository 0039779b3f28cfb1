/*
 * Declares interactors for reading, observing and updating the user's preferences, each wrapping a
 * Task or observable result.
 */
using System;
using System.Threading.Tasks;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Core.Interactors
{
    public interface IPreferencesInteractorFactory
    {
        IInteractor<Task<Preferences>> Get();
        IInteractor<IObservable<Preferences>> ObserveChanges();
        IInteractor<Task<Preferences>> Update(EditPreferencesDto preferences);
    }
}
