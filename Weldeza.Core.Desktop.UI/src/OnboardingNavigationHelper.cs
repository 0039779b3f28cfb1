/*
 * Decides which screen to open once a user is stored. It loads that user through the database
 * query factory, reads the stored list of server ids that completed welcome onboarding from the
 * app data source, and asks the root view model to navigate. The user's ServerId must be in that
 * list for the main screen; otherwise the welcome window opens.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Weldeza.Core.Analytics;
using Weldeza.Core.Desktop.UI.Navigation;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Core.Desktop.UI.ViewModels.Base;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Settings;
using Weldeza.Storage;
using Weldeza.Storage.Queries;

namespace Weldeza.Core.Desktop.UI
{
    public class OnboardingNavigationHelper : IOnboardingNavigation
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IAppDataSource appDataSource;
        private readonly IRootViewModel rootViewModel;

        public OnboardingNavigationHelper(
            IRootViewModel rootViewModel,
            IDatabaseQueryFactory databaseQueryFactory,
            IAppDataSource appDataSource)
        {
            this.rootViewModel = rootViewModel;
            this.appDataSource = appDataSource;
            this.databaseQueryFactory = databaseQueryFactory;
        }

        /// <summary>
        /// Does nothing when no user is stored; otherwise goes to the main screen or to the welcome
        /// window depending on the stored onboarding record.
        /// </summary>
        public async Task NavigateToOnboardingOrProceed()
        {
            var user = await databaseQueryFactory
                .User
                .Get()
                .Execute();

            // With no stored user no navigation is requested, so the root view model stays on
            // whatever screen it already shows.
            if (user == null) return;

            if (userHasAlreadyCompletedWelcomeScreenOnboarding(user))
            {
                await rootViewModel.Navigate<MainViewModel>();
                // Returning here keeps the welcome window navigation below from also running after
                // the main screen opens.
                return;
            }

            await rootViewModel.Navigate<WelcomeWindowViewModel>();
        }

        private bool userHasAlreadyCompletedWelcomeScreenOnboarding(User user)
        {
            // A missing entry gives a null value, which is passed straight to
            // UsersServerIdsWhoCompletedWelcomeOnboarding.
            var storedSetting = appDataSource.Get(AppDataKey.UsersWhoCompletedOnboarding)?.Value;
            var userCompletedOnboarding = new UsersServerIdsWhoCompletedWelcomeOnboarding(storedSetting);
            // Membership is decided by ServerId alone, not by any other field of the stored user.
            return userCompletedOnboarding.Contains(user.ServerId);
        }
    }
}
