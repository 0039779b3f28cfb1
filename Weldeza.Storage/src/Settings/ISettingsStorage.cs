/*
 * Adds Save to an observable value of the same type T.
 */
using Weldeza.Shared;

namespace Weldeza.Storage.Settings
{
    public interface ISettingsStorage<T> : IObservableValue<T>
    {
        void Save(T settings);
    }
}
