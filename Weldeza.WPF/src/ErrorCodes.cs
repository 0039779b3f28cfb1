/*
 * Integer error codes, starting at 2, for single-instance and command-line startup.
 */
namespace Weldeza.WPF
{
    internal enum ErrorCodes
    {
        InstanceAlreadyRunning = 2,
        InstanceStartedWithCliArguments = 3
    }
}
