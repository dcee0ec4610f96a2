/*
 * USB companion record for native calls: string pointers for port and name, and a one-byte
 * activation flag.
 */
using System.Runtime.InteropServices;

namespace PCL.Class
{
    public struct UsbCompanionInfo
	{
		[MarshalAs(UnmanagedType.LPTStr)]
		public string szPort;           // Port COMx...
		
		[MarshalAs(UnmanagedType.U1)]	
		public bool fActivated;

		[MarshalAs(UnmanagedType.LPTStr)]
		public string szName;
	}
}
