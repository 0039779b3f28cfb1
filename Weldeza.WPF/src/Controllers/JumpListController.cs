/*
 * Keeps the Windows taskbar jump list in step with three time-entry streams of the taskbar view
 * model. The constructor combines the recent, favorite and frequent lists into one JumpListData,
 * drops values the comparer finds equal to the previous one, and hands each new value to
 * updateJumpList. On the UI dispatcher, updateJumpList rebuilds the whole list: three fixed task
 * entries, then one launch entry per time entry. Every entry starts the application executable
 * with command-line text built from an options object, so choosing it runs the matching start,
 * continue or stop command. Disposing ends the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Shell;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using CommandLineInterface;
using Weldeza.Core;
using Weldeza.Core.Desktop.UI.ViewModels;
using Weldeza.Shared;
using Weldeza.Core.Analytics;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.Analytics;
using Weldeza.Shared.Models.JumpList;

namespace Weldeza.WPF.Controllers
{
    using Resources = Weldeza.Shared.Resources;

    public class JumpListController : IDisposable
    {
        /// <summary>
        /// Holds the view-model subscription; disposing it stops any further rebuilds of the jump
        /// list.
        /// </summary>
        private readonly CompositeDisposable disposable = new CompositeDisposable();
        private readonly IPathProvider pathProvider;
        private static readonly JumpListDataEqualityComparer jumpListDataComparer = new JumpListDataEqualityComparer();

        public JumpListController(TaskbarViewModel viewModel, IPathProvider pathProvider)
        {
            this.pathProvider = pathProvider;

            // CombineLatest emits nothing until each of the three streams has produced a value,
            // and after that emits on every change to any of them, always pairing the newest list
            // of each; DistinctUntilChanged then skips a value the comparer finds equal to the
            // last one, so an unchanged set does not rebuild the list.
            viewModel.RecentTimeEntries.CombineLatest(
                    viewModel.FavoriteTimeEntries,
                    viewModel.FrequentTimeEntries,
                    (recent, favorites, frequent) =>
                        new JumpListData(recent, favorites, frequent))
                .DistinctUntilChanged(jumpListDataComparer)
                .Subscribe(data => updateJumpList(data))
                .DisposeWith(disposable);
        }

        private async Task updateJumpList(JumpListData model)
        {
            // The jump list is read and changed only inside this dispatcher callback, and the
            // awaits in the lambda resume there, so only the item lists are built on the thread
            // pool.
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                // Reuses the list already attached to the application when there is one, otherwise
                // starts from a new one.
                var jumpList = JumpList.GetJumpList(Application.Current) ?? new JumpList();
                // Clearing first makes every update a full rebuild, so entries from an earlier
                // value never linger.
                jumpList.JumpItems.Clear();
                createTasks(jumpList);

                var recent = await generateItems(model.Recent, Resources.RecentTimeEntries, TimeEntryStartOrigin.JumpListRecent);
                // Items are added in the order recent, frequent, favorites: model.Frequent fills
                // the frequent category and model.Favorites the favorites category.
                var favorites = await generateItems(model.Frequent, Resources.FrequentTimeEntries, TimeEntryStartOrigin.JumpListFrequent);
                var frequent = await generateItems(model.Favorites, Resources.Favorites, TimeEntryStartOrigin.JumpListFavorites);

                jumpList.JumpItems.AddRange(recent);
                jumpList.JumpItems.AddRange(favorites);
                jumpList.JumpItems.AddRange(frequent);

                try
                {
                    // If Apply throws an access violation or unauthorized access exception, the
                    // exception is swallowed and this update is simply dropped with no retry; any
                    // other exception type is not caught.
                    jumpList.Apply();
                }
                catch (Exception exception) when (exception is AccessViolationException
                                                  || exception is UnauthorizedAccessException)
                {
                }
            });
        }

        /// <summary>
        /// Adds the three fixed entries, new, continue and stop, under the category named by
        /// Resources.Tasks; each carries only an origin that marks the jump list as the source of
        /// the command.
        /// </summary>
        private void createTasks(JumpList jumpList)
        {
            jumpList.JumpItems.Add(generateItem(Resources.New, Resources.Tasks, new StartOptions
            {
                Origin = TimeEntryStartOrigin.JumpListNew
            }.ToCommandText()));

            jumpList.JumpItems.Add(generateItem(Resources.Continue, Resources.Tasks, new ContinueOptions
            {
                Origin = ContinueTimeEntryMode.JumpListContinue
            }.ToCommandText()));

            jumpList.JumpItems.Add(generateItem(Resources.Stop, Resources.Tasks, new StopOptions
            {
                Origin = TimeEntryStopOrigin.JumpList
            }.ToCommandText()));
        }

        /// <summary>
        /// Maps each time entry to a JumpTask on the thread pool; an empty input list gives an
        /// empty result, so that category gets no entries.
        /// </summary>
        private Task<List<JumpTask>> generateItems(ImmutableList<TimeEntryJumpListItem> timeEntryDtos,
            string category, TimeEntryStartOrigin origin)
            => Task.Run(()
                => timeEntryDtos
                    .Select(te => generateItem(generateItemTitle(te), category, generateStartArguments(te, origin)))
                    .ToList());

        /// <summary>
        /// Every entry launches the executable path from pathProvider, with the arguments as its
        /// command line.
        /// </summary>
        private JumpTask generateItem(string title, string customCategory, string arguments)
            => new JumpTask
            {
                Title = title,
                CustomCategory = customCategory,
                Arguments = arguments,
                ApplicationPath = pathProvider.ApplicationExecutablePath
            };

        /// <summary>
        /// Copies description, project, client, task, workspace, organization, billable flag and
        /// tags into StartOptions, so launching the item starts a matching time entry tagged with
        /// the given origin.
        /// </summary>
        private string generateStartArguments(TimeEntryJumpListItem timeEntry, TimeEntryStartOrigin origin)
            => new StartOptions
            {
                Description = timeEntry.Description,
                Project = timeEntry.ProjectName,
                Client = timeEntry.ClientName,
                Task = timeEntry.TaskName,
                Workspace = timeEntry.WorkspaceName,
                Organization = timeEntry.OrganizationName,
                Billable = timeEntry.IsBillable,
                IndividualTags = timeEntry.TagNames,
                Origin = origin
            }.ToCommandText();

        /// <summary>
        /// Joins the description and the project part with " • "; with no project part the title is
        /// the description alone. Example: description "Write report", project "Docs", task
        /// "Draft", client "Z" gives "Write report • Docs: Draft • Z".
        /// </summary>
        private string generateItemTitle(TimeEntryJumpListItem timeEntry)
        {
            var projectTitle = getProjectTitle(timeEntry);
            if (string.IsNullOrEmpty(projectTitle))
            {
                return timeEntry.Description;
            }

            return $"{timeEntry.Description} • {projectTitle}";
        }

        /// <summary>
        /// Builds "project: task • client" and leaves out task or client when null or whitespace.
        /// It returns "" when the project name is null or whitespace, so task and client are never
        /// shown without a project. Example: project "Docs", no task, client "Z" gives "Docs • Z".
        /// </summary>
        private string getProjectTitle(TimeEntryJumpListItem timeEntry)
        {
            if (string.IsNullOrWhiteSpace(timeEntry.ProjectName))
            {
                return "";
            }

            var stringBuilder = new StringBuilder();
            stringBuilder.Append($"{timeEntry.ProjectName}");

            if (!string.IsNullOrWhiteSpace(timeEntry.TaskName))
            {
                stringBuilder.Append($": {timeEntry.TaskName}");
            }

            if (!string.IsNullOrWhiteSpace(timeEntry.ClientName))
            {
                stringBuilder.Append($" • {timeEntry.ClientName}");
            }

            return stringBuilder.ToString();
        }

        public void Dispose()
            => disposable.Dispose();
    }
}
