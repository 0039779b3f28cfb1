/*
 * Builds display text for time entries: a task suffix, a client suffix joined by a middle dot, a
 * sorted tag list, a shortened list of user names, and separator-joined lines. Empty inputs give
 * empty strings here, except the user list, which gives null.
 */
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;

namespace Weldeza.Shared.Model.Extensions
{
    public static class TimeEntryFormattingExtensions
    {
        public const string CentralDotSymbol = "•";

        /// <summary>
        /// For example, "Design" gives ": Design", while null or "" gives "".
        /// </summary>
        public static string FormatTask(this string taskName)
            => string.IsNullOrEmpty(taskName) ? "" : $": {taskName}";

        /// <summary>
        /// For example, "Acme" gives " • Acme", so it can be appended straight after a project
        /// name.
        /// </summary>
        public static string FormatClient(this string clientName)
            => string.IsNullOrEmpty(clientName) ? "" : $" {CentralDotSymbol} {clientName}";

        public static string FormatTags(this IEnumerable<string> tags)
            => tags.SortIgnoringCase().Join(", ");

        /// <summary>
        /// The first two users are always kept. Further users are added until the total name length
        /// reaches 60, and the user who crosses that limit is kept too. With name lengths 10, 10,
        /// 30, 15 and 20, the totals run 20, 50 and 65, so four names are kept and the fifth is
        /// dropped. The kept names are then sorted and joined with ", " and the And resource text.
        /// The sequence is enumerated more than once, so a lazy source runs again each time.
        /// </summary>
        public static string FormatUserNames(this IEnumerable<UserAccount> users)
        {
            if (users.None()) return null;
            var usersToFormat = users.Take(2).ToList();
            var length = usersToFormat.Sum(u => u.Name.Length);
            foreach (var user in users.Skip(2))
            {
                usersToFormat.Add(user);
                length += user.Name.Length;
                if (length >= 60) break;
            }
            var formattedUserNames = usersToFormat.Select(u => u.Name).Ordered().Join(", ", $" {Resources.And} ");
            return formattedUserNames;
        }

        /// <summary>
        /// Null and empty lines are dropped before joining, so no separator is doubled or left
        /// dangling.
        /// </summary>
        public static string FormatStringWithSeparator(string separatorString, params string[] lines)
            => lines.WhereNot(string.IsNullOrEmpty).Join(separatorString);
    }
}
