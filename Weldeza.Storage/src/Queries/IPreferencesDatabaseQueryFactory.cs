/*
 * Query factory that reads preferences and applies an edit DTO, yielding the resulting
 * preferences.
 */
using System.Threading.Tasks;
using Weldeza.Shared.Models;
using Weldeza.Shared.Models.DTO;

namespace Weldeza.Storage.Queries
{
    public interface IPreferencesDatabaseQueryFactory
    {
        IQuery<Task<Preferences>> Update(EditPreferencesDto preferences);
        IQuery<Task<Preferences>> Get();
    }
}
