/*
 * How the app was installed: store, Squirrel installer, or manual.
 */
namespace Weldeza.Core;

public enum InstallationType
{
    Store,
    Squirrel,
    Manual,
}
