/*
 * Holds one AutoMapper instance, built in the static constructor from the rules in onConfigure.
 * Extension methods use it to map an object to a target type, copy a source onto an existing
 * object, or map a sequence into an immutable list. Entity-to-model maps fill id-list constructor
 * parameters from loaded navigation lists, and the DTO maps run the other way, into entities.
 */
using AutoMapper;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Weldeza.Shared;
using Weldeza.Shared.Models.Autotracking;
using Weldeza.Shared.Models.Mapping;
using Weldeza.Storage.EntityFramework.Entities;
using Weldeza.Storage.EntityFramework.Entities.Calendar;
using Weldeza.Storage.EntityFramework.Entities.TimeEntryContext;
using PomodoroContext = Weldeza.Shared.Models.Pomodoro.PomodoroContext;
using Autotracking = Weldeza.Storage.EntityFramework.Entities.TimeEntryContext.AutotrackingContext;
using PomodoroContextEntity = Weldeza.Storage.EntityFramework.Entities.TimeEntryContext.PomodoroContext;
using SharedTimeEntryInvitationEntity = Weldeza.Storage.EntityFramework.Entities.TimeEntriesSharing.SharedTimeEntryInvitation;
using SharedTimeEntryInvitation = Weldeza.Shared.Models.SharedTimeEntryInvitation;
using CalendarTimeEntrySuggestionResponse = Weldeza.Storage.EntityFramework.Entities.TimeEntrySuggestions.CalendarTimeEntrySuggestionResponse;
using SharedCalendarTimeEntrySuggestionResponse = Weldeza.Shared.Models.TimeEntrySuggestions.CalendarTimeEntrySuggestionResponse;

namespace Weldeza.Storage.EntityFramework.Mappings
{
    internal static partial class ModelMapping
    {
        /// <summary>
        /// The field is assigned only after configuration finishes, so code inside onConfigure must
        /// not read it directly.
        /// </summary>
        private static readonly IMapper mapper;

        static ModelMapping()
        {
            var mapperConfiguration = new MapperConfiguration(onConfigure);

            // we create single instance per domain as it can be expensive
            mapper = mapperConfiguration.CreateMapper();
        }

        // Write mapping rules here
        private static void onConfigure(IMapperConfigurationExpression configure)
        {
            configure.SelfMapImmutableList<long>();

            configure.CreateMap<Organization, Shared.Models.Organization>();

            configure.CreateMap<Workspace, Shared.Models.Workspace>();

            configure.CreateMap<UserAccount, Shared.Models.UserAccount>();

            configure.CreateMap<UserAccountGroup, Shared.Models.UserAccountGroup>();

            configure.CreateMap<User, Shared.Models.User>();

            configure.CreateMap<Client, Shared.Models.Client>();

            // The model takes task ids rather than tasks, so they are drawn from the Tasks
            // navigation, which has to be loaded for any ids to appear.
            configure.CreateMap<Project, Shared.Models.Project>()
                .CalculateConstructorParameter(
                    "tasksIds",
                    (Project project) => selectIds(project.Tasks));

            configure.CreateMap<Task, Shared.Models.Task>();

            configure.CreateMap<Tag, Shared.Models.Tag>();

            configure.CreateMap<PomodoroContextEntity, PomodoroContext>();
            configure.CreateMap<Autotracking, Shared.Models.Autotracking.AutotrackingContext>();

            // Tag ids come from the Tags navigation; Favorite and Goal use the same pattern.
            configure.CreateMap<TimeEntry, Shared.Models.TimeEntry>()
                    .CalculateConstructorParameter(
                        "tagsIds",
                        (TimeEntry timeEntry) => selectIds(timeEntry.Tags).ToImmutableList());

            configure.CreateMap<Favorite, Shared.Models.Favorite>()
                    .CalculateConstructorParameter(
                        "tagsIds",
                        (Favorite favorite) => selectIds(favorite.Tags).ToImmutableList());

            // The lambda reads mapper only when a mapping runs, because the field is still unset
            // while this configuration executes.
            configure.CreateMapFromListToImmutable<Project, Shared.Models.Project>(() => mapper);
            configure.CreateMapFromListToImmutable<Task, Shared.Models.Task>(() => mapper);
            configure.CreateMapFromListToImmutable<Tag, Shared.Models.Tag>(() => mapper);

            configure.CreateMap<Preferences, Shared.Models.Preferences>();

            configure.CreateMap<AppData, Shared.Models.AppData>();

            configure.CreateMap<SharedTimeEntryInvitationEntity, SharedTimeEntryInvitation>();

            // The DTO maps go from shared DTOs into entities, for creating or updating stored
            // rows.
            configure.CreateMap<Shared.Models.DTO.CreateTimeEntryDto, TimeEntry>();

            configure.CreateMap<Shared.Models.DTO.CreateUserDto, User>();

            configure.CreateMap<Shared.Models.DTO.UpdateUserDto, User>();

            configure.CreateMap<Shared.Models.DTO.UpdateTimeEntryDto, TimeEntry>();

            configure.CreateMap<Shared.Models.DTO.UpdateTimeEntryGroupDto, TimeEntry>();

            configure.CreateMap<TimelineEvent, Shared.Models.TimelineEvent>();

            configure.CreateMap<Shared.Models.DTO.CreateTimelineEventDto, TimelineEvent>();

            // ConvertUsing replaces member-by-member mapping with userOnboardingConstruction for
            // this pair of types.
            configure
                .CreateMap<UserOnboarding, Shared.Models.Onboarding.UserOnboarding>()
                .ConvertUsing(userOnboardingConstruction);

            // Calendar types map in both directions: shared interfaces into entities for storing,
            // and entities into shared classes for reading.
            configure.CreateMap<Shared.Models.Calendar.IExternalCalendarIntegration, ExternalCalendarIntegration>();
            configure.CreateMap<Shared.Models.Calendar.IExternalCalendar, ExternalCalendar>();
            configure.CreateMap<Shared.Models.Calendar.IExternalCalendarEvent, ExternalCalendarEvent>();
            configure.CreateMap<ExternalCalendarIntegration, Shared.Models.Calendar.ExternalCalendarIntegration>();
            configure.CreateMap<ExternalCalendar, Shared.Models.Calendar.ExternalCalendar>();
            configure.CreateMap<ExternalCalendarEvent, Shared.Models.Calendar.ExternalCalendarEvent>();

            configure.CreateMap<CalendarTimeEntrySuggestionResponse, SharedCalendarTimeEntrySuggestionResponse>();

            // A goal carries three separate id lists, one each for projects, tasks and tags.
            configure.CreateMap<Goal, Shared.Models.Goal>()
                .CalculateConstructorParameter(
                    "projectIds",
                    (Goal goal) => selectIds(goal.Projects).ToImmutableList())
                .CalculateConstructorParameter(
                    "taskIds",
                    (Goal goal) => selectIds(goal.Tasks).ToImmutableList())
                .CalculateConstructorParameter(
                    "tagsIds",
                    (Goal goal) => selectIds(goal.Tags).ToImmutableList());
        }

        /// <summary>
        /// Ignores the destination argument and always builds a new model, finding the step from
        /// the stored flow and the last finished step.
        /// </summary>
        private static Shared.Models.Onboarding.UserOnboarding userOnboardingConstruction(
            UserOnboarding userOnboarding,
            Shared.Models.Onboarding.UserOnboarding shouldNotBeUsed,
            ResolutionContext context
        )
        {
            var step = Shared.Models.Onboarding.OnboardingFlowsRepository.GetStep(userOnboarding.Flow, userOnboarding.LastFinishedStep);
            return new Shared.Models.Onboarding.UserOnboarding(userOnboarding.UserServerId, step);
        }

        private static IEnumerable<long> selectIds<TEntity>(List<TEntity> entities)
            where TEntity: IEntity
        {
            // Yields null when the navigation list is null; otherwise the ids are produced lazily.
            return entities?.Select(e => e.Id);
        }

        /// <summary>
        /// Maps any object to TResult through the shared mapper, which needs a map registered for
        /// the object's runtime type and TResult.
        /// </summary>
        public static TResult ProjectTo<TResult>(this object source)
            => mapper.Map<TResult>(source);

        /// <summary>
        /// Copies members from source onto the existing object and returns that object, instead of
        /// creating a new one.
        /// </summary>
        public static TResult UpdateFrom<TSource, TResult>(this TResult updatingObject, TSource source)
            => mapper.Map(source, updatingObject);

        /// <summary>
        /// AsEnumerable makes the query run first, so the mapping happens in memory and is not
        /// translated to SQL.
        /// </summary>
        public static ImmutableList<TDestination> ProjectToImmutableList<TSource, TDestination>(
            this IQueryable<TSource> query
        ) => ProjectTo<TSource, TDestination>(query.AsEnumerable()).ToImmutableList();

        /// <summary>
        /// Does the same for a sequence already in memory, and the result is built into an
        /// immutable list at once.
        /// </summary>
        public static ImmutableList<TDestination> ProjectToImmutableList<TSource, TDestination>(
            this IEnumerable<TSource> query
        ) => ProjectTo<TSource, TDestination>(query).ToImmutableList();
    }
}
