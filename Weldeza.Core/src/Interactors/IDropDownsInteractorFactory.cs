/*
 * Turns one drop-down request into its results asynchronously; IInteractorFactory exposes it as
 * AutoComplete.
 */
using System.Threading.Tasks;
using Weldeza.Shared.Models.DropDowns;

namespace Weldeza.Core.Interactors;

public interface IDropDownsInteractorFactory
{
    IInteractor<Task<IDropDownResults>> GetDropDownResults(IDropDownRequest request);
}
