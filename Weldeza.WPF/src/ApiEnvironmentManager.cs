using Weldeza.Networking;

namespace Weldeza.WPF
{
    public static class ApiEnvironmentManager
    {
        /// <summary>
        /// Always Production; no other environment can be chosen here.
        /// </summary>
        public static ApiEnvironment CurrentEnvironment
            => ApiEnvironment.Production;
    }
}
