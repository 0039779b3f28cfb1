/*
 * Keeps the server ids of users who finished welcome onboarding as a comma-separated list that is
 * parsed on construction and rebuilt by ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models.Settings
{
    public class UsersServerIdsWhoCompletedWelcomeOnboarding
    {
        public static UsersServerIdsWhoCompletedWelcomeOnboarding Default => new("");

        public bool HasValue => usersIds.Count > 0;

        private readonly List<long> usersIds = new List<long>();

        public UsersServerIdsWhoCompletedWelcomeOnboarding(string storedValue)
        {
            if (string.IsNullOrEmpty(storedValue))
                return;

            // Non-numeric pieces are dropped, so "12,x,,7" gives [12, 7]; duplicates in the stored
            // text are kept.
            usersIds = storedValue
                .Split(',')
                .Select(s =>
                {
                    if (!long.TryParse(s, out var id))
                        return (long?)null;

                    return id;
                })
                .Where(id => id.HasValue)
                .Select(id => id.Value)
                .ToList();
        }

        public void AddIfMissing(long userId)
        {
            // Skips ids already present, so repeated calls add each id once.
            if (usersIds.Contains(userId))
                return;

            usersIds.Add(userId);
        }

        /// <summary>
        /// A null id never matches.
        /// </summary>
        public bool Contains(long? userServerId)
            => HasValue && userServerId.HasValue && usersIds.Contains(userServerId.Value);

        public override string ToString() => usersIds.Join(",");
    }
}
