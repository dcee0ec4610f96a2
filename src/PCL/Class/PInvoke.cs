/*
 * Declares kernel32 imports for reading the last Win32 error and setting the directory searched
 * for native DLLs.
 */
using System.Runtime.InteropServices;

namespace PCL.Class
{
    class PInvoke
    {
        #region Fields

        [DllImport("kernel32.dll")]
        internal static extern uint GetLastError();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetDllDirectory(string lpPathName);

        #endregion Fields
    }
}
