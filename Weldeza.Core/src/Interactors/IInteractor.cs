namespace Weldeza.Core.Interactors;

/// <summary>
/// T is covariant, so an IInteractor&lt;Task&lt;Goal&gt;&gt; can be used as an
/// IInteractor&lt;Task&gt;.
/// </summary>
public interface IInteractor<out T>
{
    /// <summary>
    /// Executes the main body of the interactor
    /// </summary>
    T Execute();
}
