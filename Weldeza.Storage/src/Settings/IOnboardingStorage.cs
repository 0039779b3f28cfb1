using System;

namespace Weldeza.Storage.Settings
{
    public interface IOnboardingStorage
    {
        IObservable<bool> IsNewUser { get; }
        void SetIsNewUser(bool isNew);
        void Reset();
    }
}
