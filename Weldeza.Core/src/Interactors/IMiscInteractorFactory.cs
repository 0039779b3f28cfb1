/*
 * Assorted interactors: authenticated web links to reports, account, projects and timer pages,
 * each tagged with the ExternalLinkElement that asked for it, plus sending feedback with attached
 * files and counting unsynced entities.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Shared.Models.Sync;

namespace Weldeza.Core.Interactors;

public interface IMiscInteractorFactory
{
    IInteractor<Task<string>> GetAuthenticatedReportsLink(ExternalLinkElement externalLinkElement);
    IInteractor<Task<string>> GetAuthenticatedAccountLink(ExternalLinkElement externalLinkElement);
    IInteractor<Task<string>> GetAuthenticatedProjectsLink(ExternalLinkElement externalLinkElement);
    IInteractor<Task<string>> GetAuthenticatedTimerLink(ExternalLinkElement externalLinkElement);

    /// <summary>
    /// Unlike the other link methods this one yields a string directly rather than a Task; billable
    /// and both id filters default to null.
    /// </summary>
    IInteractor<string> GetDetailedReportsLink(ExternalLinkElement externalLinkElement,
        long workspaceId,
        DateTime from,
        DateTime to,
        bool? billable = null,
        IEnumerable<long> projectsIds = null,
        IEnumerable<long> tagsIds = null);

    IInteractor<Task<bool>> SendFeedback(string subject, string message, string[] filePaths);

    IInteractor<Task<EntitiesCount>> GetUnsyncedEntities();
}
