/*
 * A common contract for drop-down requests: each one exposes the text being searched for.
 */
namespace Weldeza.Shared.Models.DropDowns
{
    public interface IDropDownRequest
    {
        string SearchTerm { get; }
    }
}
