/*
 * Declares which COM interfaces the rich text block exposes to WinRT: only IServiceProvider, given
 * by its interface ID and the vtable pointer from the ABI projection.
 */
using System.Runtime.InteropServices.ComTypes;
using WinRT;
using WinRT.Interop;
using System.Runtime.InteropServices;
using static System.Runtime.InteropServices.ComWrappers;

namespace Weldeza.WPF.Controls
{
    sealed class RichTextBlockWinRTTypeDetails : IWinRTExposedTypeDetails
    {
        public ComInterfaceEntry[] GetExposedInterfaces()
        {
          return new ComInterfaceEntry[] {
            new ComInterfaceEntry() { IID = ABI.System.IServiceProviderMethods.IID, Vtable = ABI.System.IServiceProviderMethods.AbiToProjectionVftablePtr }
          };
        }
    }
}
