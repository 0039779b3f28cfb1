namespace Weldeza.Core.Desktop.UI.Navigation.DialogInteraction
{
    /// <summary>
    /// This view model yields an output, usually when set this means the
    /// view model has finished with its job
    /// </summary>
    public interface IOutputViewModel<TOutput>
    {
        /// <summary>
        /// Setting this usually means the view model has finished, so it should be set once the
        /// result is final.
        /// </summary>
        TOutput Output { get; set; }
    }
}
