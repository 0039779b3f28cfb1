using System;
using System.Linq;
using System.Reactive.Linq;
using Weldeza.Core.Desktop.UI;
using Task = System.Threading.Tasks.Task;

namespace Weldeza.Tests
{
    public sealed partial class DesktopUiTests
    {
        /// <summary>
        /// What jobs 28-54 need of the test container: signing in a given account, and the
        /// platform services whose use the tests assert, as recording stand-ins given through the
        /// container's interface.
        /// </summary>
        internal sealed partial class TestContainer : IDependencyContainer
        {
            /// <summary>
            /// Signs in the given account (the stand-in's owner and teammate share one workspace).
            /// </summary>
            public static async System.Threading.Tasks.Task<TestContainer> SignedInAs(string email)
            {
                _ = WeldezaApiStandIn.Root;
                var container = new TestContainer();
                _ = container.RootViewModel;
                var accounts = container.UnauthenticatedWeldezaApiProvider.Accounts;
                var verifier = accounts.GetCodeVerifier();
                var redirect = accounts.GetSuccessRedirectUri("weldeza-ui-tests");
                var login = accounts.GetLoginUri(accounts.GetState(), accounts.GetCodeChallenge(verifier), redirect);
                var response = await browser.GetAsync($"{login.AbsoluteUri}&login_hint={Uri.EscapeDataString(email)}");
                var code = System.Web.HttpUtility.ParseQueryString(response.Headers.Location.Query)["code"];
                await container.UserAccessManager.Login(await accounts.GetAccessToken(code, verifier, redirect));
                await container.Synced();
                return container;
            }

            /// <summary>
            /// Runs on the main event loop, where the views drive their view models.
            /// </summary>
            public T OnMain<T>(Func<T> action) => Observable.Start(action, SchedulerProvider.MainScheduler).Wait();

            public void OnMain(Action action) => Observable.Start(action, SchedulerProvider.MainScheduler).Wait();

            /// <summary>
            /// A full sync, as the sync button runs it, awaited to its end.
            /// </summary>
            public async Task Synced()
            {
                await InteractorFactory.Sync.TriggerFullSync().Execute().LastOrDefaultAsync();
                await SyncManager.ProgressObservable.FirstAsync(progress => progress != Weldeza.Core.Sync.SyncProgress.Syncing);
            }
        }
    }
}
