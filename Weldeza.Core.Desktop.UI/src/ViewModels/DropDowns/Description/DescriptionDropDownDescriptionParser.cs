/*
 * Turns typed description text into a description search request for the drop-down, returned as an
 * already completed task.
 */
using System.Threading.Tasks;
using Weldeza.Shared.Models.DropDowns;

namespace Weldeza.Core.Desktop.UI.ViewModels.DropDowns.Description
{
    public class DescriptionDropDownDescriptionParser
    {
        public Task<IDropDownRequest> Parse(string description, System.Func<Task<long?>> getDefaultWorkspaceId)
        {
            return Task.FromResult<IDropDownRequest>(new DescriptionDropDownSearchRequest(description));
        }
    }
}
