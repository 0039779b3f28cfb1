/*
 * Declares interactors that observe shared time entry invitations as immutable lists and ensure
 * all invitees exist.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Weldeza.Shared.Models;

namespace Weldeza.Core.Interactors
{
    public interface ITimeEntrySharingInteractorFactory
    {
        IInteractor<IObservable<ImmutableList<SharedTimeEntryInvitation>>> ObserveSharedTimeEntryInvitations();
        IInteractor<Task> EnsureAllInviteesExist();
    }
}
