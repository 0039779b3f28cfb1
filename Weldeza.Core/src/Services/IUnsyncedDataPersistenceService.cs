/*
 * Declares a service that persists unsynced data, along with the fixed path of a JSON file in the
 * user's Documents folder.
 */
using System;
using System.Threading.Tasks;

namespace Weldeza.Core.Services
{
    public interface IUnsyncedDataPersistenceService
    {
        public static readonly string UnsyncedDataFilePath = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
            "unsynced-migration-dump.json");

        Task PersistUnsyncedData();
    }
}
