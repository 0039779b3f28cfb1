/*
 * Disposable setup assistant whose observables say whether it is active, whether the user is new,
 * whether goals and favorites can be revealed, and whether it opened itself. Initialize can
 * suppress auto opening.
 */
using System;
using System.Threading.Tasks;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.Core.Services.SetupAssistant
{
    public interface ISetupAssistantService : IDisposable
    {
        IObservable<bool> IsSetupAssistantActive { get; }
        IObservable<bool> IsNewUser { get; }
        IObservable<bool> CanRevealGoals { get; }
        IObservable<bool> CanRevealFavorites { get; }
        IObservable<bool> IsAutoOpened { get; }

        void ReportTimeEntryWasManuallyEdited();
        void ReportSetupAssistantWasClosed();
        Task Initialize(bool suppressAutoOpen = false);
    }
}
