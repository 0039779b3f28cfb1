/*
 * Keeps login counters in app data storage and reports each login to analytics. The last email and
 * two counters are stored under separate app data keys. They are combined into one
 * LoginAnalyticsData value that starts from its default. Each ReportLogin call reads that value,
 * saves the updated one, and tracks a LogInEvent with the updated counts and whether the email
 * changed.
 */
using Weldeza.Shared;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Models;
using Weldeza.Storage;
using Weldeza.Storage.Settings;
using Weldeza.Core.Analytics;
using Weldeza.Core.Analytics.Events;

namespace Weldeza.Core.Services
{
    public sealed class LoginAnalyticsWithStorage : ILoginAnalyticsWithStorage
    {
        private readonly ISettingsStorage<LoginAnalyticsData> storage;
        private readonly IAnalyticsService analyticsService;

        public LoginAnalyticsWithStorage(
            IAppDataSource appDataSource,
            IAnalyticsService analyticsService)
        {
            this.analyticsService = analyticsService;

            // Each key comes with a getter that reads the field from the combined value and a
            // converter from the stored data. The last argument rebuilds the combined value from
            // the three parts.
            this.storage = SettingsStorageFactory.Create(
                appDataSource,
                LoginAnalyticsData.Default,
                AppDataKey.LastEmailUsed,
                data => data.LastLoginEmail,
                data => data.Value,
                AppDataKey.TotalLoginCount,
                data => data.TotalLoginCount,
                data => data.AsInt(),
                AppDataKey.CurrentUserLoginCount,
                data => data.CurrentUserLoginCount,
                data => data.AsInt(),
                (email, total, current) => new LoginAnalyticsData(email, total, current));
        }

        public void ReportLogin(Email email, AuthenticationMethod method)
        {
            var currentData = storage.CurrentValue;
            // Emails are compared by their string form, and LoginAnalyticsData decides how the
            // counters change in each case.
            var isDifferentEmail = email.ToString() != currentData.LastLoginEmail;
            var updatedData = isDifferentEmail
                ? currentData.LoginWithDifferentEmail(email.ToString())
                : currentData.LoginWithSameEmail();
            // The value is saved before tracking, so the event carries the counts that include
            // this login.
            storage.Save(updatedData);

            analyticsService.Track(new LogInEvent(
                method,
                updatedData.TotalLoginCount,
                updatedData.CurrentUserLoginCount,
                isDifferentEmail));
        }
    }
}
