namespace Weldeza.Shared.Models.DropDowns
{
    /// <summary>
    /// Marker for the items a dropdown request returns.
    /// </summary>
    public interface IDropDownResults
    {
    }
}
