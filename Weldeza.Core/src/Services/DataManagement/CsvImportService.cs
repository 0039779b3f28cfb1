/*
 * Reads time entries from a CSV file and stores them in a local workspace. It returns a failure
 * value instead of importing when the file has no usable rows, or when it uses tasks that the
 * workspace's plan does not allow. Rows are mapped by a registered class map and loaded fully into
 * memory. They are then filtered and checked, and only after that written through a single
 * database import query.
 */
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Globalization;
using System.IO.Abstractions;
using CsvHelper;
using CsvHelper.Configuration;
using Weldeza.Core.Interactors;
using Weldeza.Core.Services.DataManagement.Serialization;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;
using Weldeza.Storage.Queries;
using Feature = Weldeza.Shared.Models.Feature;

namespace Weldeza.Core.Services.DataManagement
{
    public class CsvImportService : IImportService
    {
        private readonly IDatabaseQueryFactory databaseQueryFactory;
        private readonly IWorkspacesInteractorFactory workspacesInteractorFactory;
        private readonly IFileSystem fileSystem;

        public CsvImportService(
            IDatabaseQueryFactory databaseQueryFactory,
            IWorkspacesInteractorFactory workspacesInteractorFactory,
            IFileSystem fileSystem)
        {
            this.databaseQueryFactory = databaseQueryFactory;
            this.workspacesInteractorFactory = workspacesInteractorFactory;
            this.fileSystem = fileSystem;
        }

        public async Task<Result<Unit, ImportFailure>> Import(string fileName, long workspaceLocalId)
        {
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                MissingFieldFound = null
            };

            using (var reader = fileSystem.File.OpenText(fileName))
            using (var csv = new CsvReader(reader, csvConfig, false))
            {
                csv.Context.RegisterClassMap<CsvImportMap>();

                var entities =
                    await csv.GetRecordsAsync<ImportedTimeEntryDto>().ToListAsync();
                // Blank rows, such as trailing empty lines, are dropped before the emptiness
                // check, so a file holding only a header fails as ZeroRecordsFound.
                entities = entities.Where(entity => entity.HasAnyData).ToList();

                if (entities.None())
                    return ImportFailure.ZeroRecordsFound;

                // The permission is queried only after the file is known to contain rows.
                var areTasksAvailable =
                    await workspacesInteractorFactory.IsFeaturePermissionAvailable(workspaceLocalId, Feature.Tasks).Execute();

                var containsTasks =
                    entities.Any(entity => !string.IsNullOrWhiteSpace(entity.TaskName));

                // A single row with a non-blank task name rejects the whole file, and nothing is
                // written.
                if (containsTasks && !areTasksAvailable)
                    return ImportFailure.FreePlanTasksNotSupported;

                await databaseQueryFactory
                    .Entities
                    .Import(workspaceLocalId, entities)
                    .Execute();

                // The file stays open until the database import has finished, because the return
                // happens inside the using blocks.
                return Unit.Default;
            }
        }
    }
}
