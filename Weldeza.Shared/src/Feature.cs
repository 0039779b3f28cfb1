/*
 * Product features as enum members, from billable tracking and favorites through tasks, calendar
 * and reports.
 */
namespace Weldeza.Shared.Models;

public enum Feature
{
    Billable,
    CustomProjectColors,
    Favorites,
    SetFavoritesAsPublic,
    Tasks,
    SplitTimeEntry,
    CreateClients,
    CreatePrivateProjects,
    CreatePublicProjects,
    CreateTags,
    UpdateProjectPrivacy,
    Calendar,
    RemindersReport,
    DurationInput,
    Reports,
}
