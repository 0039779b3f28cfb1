/*
 * Interactors returning observable streams of local settings: seen news, whether the apps menu was
 * visited, automatic update installation, and setup item states.
 */
using System;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Core.Interactors;

public interface ILocalSettingsInteractorFactory
{
    IInteractor<IObservable<SeenNewsSettings>> ObserveSeenNewsSettings();
    IInteractor<IObservable<bool>> ObserveAppsMenuHasBeenVisitedSettings();
    IInteractor<IObservable<bool>> ObserveInstallUpdatesAutomaticallySettings();
    IInteractor<IObservable<SetupItemsStateSettings>> ObserveSetupItemsStateSettings();
}
