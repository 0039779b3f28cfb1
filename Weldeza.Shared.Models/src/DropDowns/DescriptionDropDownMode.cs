/*
 * Selects what the description drop-down lists; None, value 0, is the default.
 */
namespace Weldeza.Shared.Models.DropDowns
{
    public enum DescriptionDropDownMode
    {
        None,
        TimeEntry,
        Project,
        Tags
    }
}
