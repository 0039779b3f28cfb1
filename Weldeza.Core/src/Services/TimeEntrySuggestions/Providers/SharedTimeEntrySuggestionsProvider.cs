/*
 * Turns shared time entry invitations into suggestions and publishes them. The constructor
 * subscribes once to the invitations interactor and pushes each converted list into a
 * BehaviorSubject. Callers see that subject only as an observable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Weldeza.Core.Interactors;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.TimeEntrySuggestions;

namespace Weldeza.Core.Services.TimeEntrySuggestions.Providers;

public class SharedTimeEntrySuggestionsProvider : ITimeEntrySuggestionsProvider
{
    /// <summary>
    /// Seeded with an empty sequence, so a subscriber gets a value at once, before any invitation
    /// list arrives. Later subscribers get the most recent list.
    /// </summary>
    private readonly BehaviorSubject<IEnumerable<TimeEntrySuggestion>> suggestions
            = new BehaviorSubject<IEnumerable<TimeEntrySuggestion>>(Enumerable.Empty<TimeEntrySuggestion>());
    public IObservable<IEnumerable<TimeEntrySuggestion>> TimeEntrySuggestions { get; }

    public SharedTimeEntrySuggestionsProvider(IInteractorFactory interactorFactory)
    {
        Ensure.Argument.IsNotNull(interactorFactory, nameof(interactorFactory));

        // AsObservable hides the subject, so consumers cannot push values into it.
        TimeEntrySuggestions = suggestions.AsObservable();

        interactorFactory.TimeEntrySharing.ObserveSharedTimeEntryInvitations().Execute()
            .Select(convertToSuggestions)
            .Subscribe(suggestions);
    }

    private IEnumerable<SharedTimeEntrySuggestion> convertToSuggestions(ImmutableList<SharedTimeEntryInvitation> invitations) =>
        invitations.Select(convertToSuggestion);

    private SharedTimeEntrySuggestion convertToSuggestion(SharedTimeEntryInvitation invitation) =>
        new SharedTimeEntrySuggestion(
            invitation.Id,
            invitation.Description,
            invitation.Start,
            invitation.Duration,
            invitation.WorkspaceId,
            invitation.Workspace,
            invitation.UserServerId,
            invitation.Invitees,
            invitation.Owner,
            invitation.IsBillable,
            invitation.ProjectId,
            invitation.Project,
            invitation.TaskId,
            invitation.Task,
            invitation.Tags?.Select(t => t.Id).ToImmutableList(),
            invitation.Tags);
}
