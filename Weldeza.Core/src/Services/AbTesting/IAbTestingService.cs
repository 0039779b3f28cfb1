
/*
 * Reports whether an experiment is enabled and reads its typed value, given a default.
 */
namespace Weldeza.Core.Services.AbTesting
{
    public interface IAbTestingService
    {
        bool IsExperimentEnabled (string experimentKey);
        
        T GetExperimentValue<T> (string experimentKey, T defaultValue); 
    }
}
