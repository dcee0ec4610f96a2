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

        public static bool ActivateByConfig(StringBuilder strB, StringBuilder strBActivated)
        {
            return ActivateIfExist(strB, strBActivated);
        }

        public static bool ConnectedDevicesbyConfig()
        {
            var strBb = new StringBuilder(100);
            ConnectedDevices(strBb);
            return !string.IsNullOrWhiteSpace(strBb.ToString());
        }

        #endregion Methods
    }
}
