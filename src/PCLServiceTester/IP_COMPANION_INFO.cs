/*
 * Pointer-string layout of an IP companion record, with one-byte flags for activation and SSL use.
 */
using System.Runtime.InteropServices;

namespace PCLServiceTester
{
    public struct IP_COMPANION_INFO
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string AddressIP;
        
        [MarshalAs(UnmanagedType.LPTStr)]
        public string AddressMAC;
        
        /// <summary>
        /// U1 marshals each bool as one byte rather than the default four-byte Win32 BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool fActivated;
        
        [MarshalAs(UnmanagedType.LPTStr)]
        public string szName;
        
        [MarshalAs(UnmanagedType.U1)]
        public bool UseSsl;
    }

}
