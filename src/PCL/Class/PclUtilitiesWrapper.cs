/*
 * Wraps two native companion-device functions from the Win32 wrapper DLL, passing UTF-16 buffers
 * that the native side fills; EvtetecPclService calls both at startup.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace PCL.Class
{
    public class PclUtilitiesWrapper
    {
        #region External Functions

        [DllImport(Consts.PclWin32WrapperDllPath, EntryPoint = "ActivateIfExist", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ActivateIfExist([MarshalAs(UnmanagedType.LPWStr)] StringBuilder strBWhatToBe, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder strBActivated);

        [DllImport(Consts.PclWin32WrapperDllPath, EntryPoint = "ConnectedDevices", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ConnectedDevices([MarshalAs(UnmanagedType.LPWStr)] StringBuilder strB);

        #endregion External Functions

        #region Methods

        public static bool ActivateByConfig(StringBuilder strBWhatToBe, StringBuilder strBActivated)
        {
            return ActivateIfExist(strBWhatToBe, strBActivated);
        }

        public static bool ConnectedDevicesByConfig()
        {
            // The 100-character capacity is the buffer the native call can write into; any
            // non-blank text counts as devices found, whatever the native return value.
            var strBDevices = new StringBuilder(100);
            ConnectedDevices(strBDevices);
            return !string.IsNullOrWhiteSpace(strBDevices.ToString());
        }

        #endregion Methods
    }
}
