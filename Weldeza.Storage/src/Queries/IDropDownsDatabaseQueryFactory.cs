/*
 * Single search query that turns a drop-down request into its results.
 */
using System.Threading.Tasks;
using Weldeza.Shared.Models.DropDowns;

namespace Weldeza.Storage.Queries
{
    public interface IDropDownsDatabaseQueryFactory
    {
        IQuery<Task<IDropDownResults>> Search(IDropDownRequest request);
    }
}
