namespace Weldeza.Core.Services
{
    /// <summary>
    /// Login counters kept between runs: the e-mail of the last login, all logins on this
    /// installation, and the logins in a row of the same user.
    /// </summary>
    public sealed record LoginAnalyticsData(string LastLoginEmail, int TotalLoginCount, int CurrentUserLoginCount)
    {
        public static LoginAnalyticsData Default { get; } = new LoginAnalyticsData(null, 0, 0);

        /// <summary>
        /// Another user signed in: the per-user count starts again at one.
        /// </summary>
        public LoginAnalyticsData LoginWithDifferentEmail(string email)
            => new LoginAnalyticsData(email, TotalLoginCount + 1, 1);

        public LoginAnalyticsData LoginWithSameEmail()
            => this with { TotalLoginCount = TotalLoginCount + 1, CurrentUserLoginCount = CurrentUserLoginCount + 1 };
    }
}
