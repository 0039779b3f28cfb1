/*
 * Sends one analytics event to PostHog right away and keeps it in local storage when sending fails
 * for a reason other than a rejected request. The event is passed to the constructor, and each
 * execution makes one CaptureEvents call with a one-element batch. A stored event is later picked
 * up by the periodic flush, which reads the unsent messages from the same analytics queries.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Weldeza.Shared.Analytics.PostHog;
using Weldeza.Networking.ApiClients.Interfaces;
using Weldeza.Networking.Exceptions;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Logging;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Interactors.Analytics;

internal sealed class SendPostHogMessageInteractor : InteractorBase<Task>
{
    private readonly IPostHogApi api;
    private readonly IDatabaseQueryFactory databaseQueryFactory;
    private readonly PostHogEvent postHogMessage;

    public SendPostHogMessageInteractor(
        ILog log, IPostHogApi api, IDatabaseQueryFactory databaseQueryFactory, PostHogEvent postHogMessage)
        : base(log)
    {
        Ensure.Argument.IsNotNull(api, nameof(api));
        Ensure.Argument.IsNotNull(databaseQueryFactory, nameof(databaseQueryFactory));
        Ensure.Argument.IsNotNull(postHogMessage, nameof(postHogMessage));

        this.api = api;
        this.databaseQueryFactory = databaseQueryFactory;
        this.postHogMessage = postHogMessage;
    }

    protected override async Task ExecuteInteractor()
    {
        await sendEvent(postHogMessage);
    }

    private async Task sendEvent(PostHogEvent postHogEvent)
    {
        try
        {
            await api.CaptureEvents(new[] { postHogEvent });
        }
        catch (PostHogApiBadRequestException)
        {
            // A rejected message is not stored locally;
            // resending it later would always be rejected as well.
        }
        catch
        {
            // This covers any exception other than a bad request, such as a network failure. The
            // store call is not wrapped, so if storing also fails, that exception propagates to
            // the caller.
            await databaseQueryFactory.Analytics.StoreUnsentPostHogMessage(postHogEvent).Execute();
        }
    }
}
