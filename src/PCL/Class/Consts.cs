/*
 * Names of the native DLLs that the DllImport declarations load.
 */
namespace PCL.Class
{
    public sealed class Consts
    {
        public const string ServiceDllPath = @"PCLService.dll";
        public const string PclWin32WrapperDllPath = @"PCLWin32Wrapper.dll";
    }
}
