/*
 * Bridges client requests to the native payment library. ApiDoTransactionExWithService answers
 * red-button requests by simulating a pin-pad key and rejects a request arriving while another is
 * flagged running. Otherwise it makes sure the library is open and the terminal answers, then runs
 * doTransactionEx and replaces empty or failed results with XML error responses from
 * Utils.CheckOutput. The start and stop methods keep the static _pclClosed flag in step with the
 * library so repeated starts don't reopen it. All state is static and shared by every client
 * thread; PIP_COMPANION_INFO is a fixed-size companion layout.
 */
using PCL;
using PCL.Class;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using UtilsLib;

namespace PCLServiceTester
{
    /// <summary>
    /// CharSet.Auto makes the inline strings UTF-16 on Windows; each SizeConst counts characters
    /// including the terminating null.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class PIP_COMPANION_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string AddressIP;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        public string AddressMAC;
        
        [MarshalAs(UnmanagedType.U1)]
        public bool fActivated;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 26)]
        public string szName;

        [MarshalAs(UnmanagedType.U1)]
        public bool UseSsl;
    }

}
namespace PCL.Class
{
    public class PclServiceWrapper
    {
        #region External Functions

        [DllImport(Consts.PclWin32WrapperDllPath, EntryPoint = "InitPCL", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool apiStartService();

        [DllImport(Consts.PclWin32WrapperDllPath, EntryPoint = "ClosePCL", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool apiStopService();

        /// <summary>
        /// Writes the response into outBuffer as ANSI text, up to the builder's capacity; inBuffer
        /// is also marshalled as ANSI.
        /// </summary>
        [DllImport(Consts.ServiceDllPath, EntryPoint = "doTransactionEx", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ApiDoTransactionEx(IntPtr transactionReq,
            IntPtr transactionResp,
            ushort nApplicationNumber,
            string inBuffer,
            uint inBufferSize,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder outBuffer,
            out ulong outBufferSize);

        [DllImport(Consts.ServiceDllPath, EntryPoint = "inputSimul", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool inputSimul(string str);

        [DllImport(Consts.ServiceDllPath, EntryPoint = "getTerminalInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool getTerminalInfo(ref uint serialNumber, ref uint productNumber);

        [DllImport(Consts.ServiceDllPath, EntryPoint = "create_itransactionin", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr create_itransactionin();

        [DllImport(Consts.ServiceDllPath, EntryPoint = "create_itransactionout", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr create_itransactionout();

        #endregion External Functions

        #region Methods

        /// <summary>
        /// 0x17 is the default key; only that key is logged before inputSimul sends the string.
        /// </summary>
        private static bool PinpadButton(string str = "\x17")
        {
            if (str == "\x17")
                Globals.Instance.Log.Info("Pressing on Red Abort key...", "PinpadButton", false);
            return inputSimul(str);
        }

        private static bool ApiGetTerminalInfo(ref uint serialNumber, ref uint productNumber)
        {
            return getTerminalInfo(ref serialNumber, ref productNumber);
        }

        /// <summary>
        /// Set while a non-red-button request is being processed; shared by all client threads, it
        /// is what the busy check tests.
        /// </summary>
        private static bool _transactionRunning = false;
        /// <summary>
        /// True until InitPCL first succeeds, and true again after a stop or a start exception.
        /// </summary>
        private static bool _pclClosed = true;
        /// <summary>
        /// Native transaction objects created once on first use and reused by every later
        /// transaction.
        /// </summary>
        private static IntPtr _transactionReq = IntPtr.Zero;
        private static IntPtr _transactionResp = IntPtr.Zero;

        public static bool ApiDoTransactionExWithService(string requestStr, StringBuilder outBuffer)
        {
            #region Red Button press
            // Accepts the 0x17 character itself, its escaped text form, or a RedButton Hit
            // element.
            bool redButton = requestStr.Contains("\x17") || requestStr.Contains(@"\x17") || requestStr.Contains(@"<RedButton>Hit</RedButton>");
            // Example: a request arriving while the flag is set gets result 10045 and false; the
            // flag is also cleared, so the next request is accepted.
            if (_transactionRunning && !redButton)
            {
                outBuffer.Replace(outBuffer.ToString(), Utils.CheckOutput(requestStr, @"", "10045"));
                Globals.Instance.Log.Warning("Timeout. You should check the status of the last transaction.\r\nThe prev. transaction is already running", "ApiDoTransactionExWithService (PclServiceWrapper)", false);
                _transactionRunning = false;
                return false;
            }
            // Flags normal requests as running; red-button requests leave the flag unchanged, so
            // they pass the busy check during a running transaction.
            _transactionRunning |= !redButton;
            if (redButton)
            {
                if (PinpadButton("\x17"))
                {
                    outBuffer.Replace(outBuffer.ToString(), @"<RedButton>Pressed</RedButton>");
                    return true;
                }
                outBuffer.Replace(outBuffer.ToString(), @"<RedButton>Not Pressed</RedButton>");
                return false;
            }
            #endregion

            // At most two attempts: open the library and query the terminal, closing the library
            // for a restart after a failure.
            int attemptsLeft = 2;
            try
            {
                uint nProductNum = 0;
                uint nSerialNum = 0;
                bool res;
                do
                {
                    PclServiceWrapper.ApiStartServiceWithService();
                    if (attemptsLeft < 2) Thread.Sleep(512);
                    res = ApiGetTerminalInfo(ref nSerialNum, ref nProductNum);
                    if (res)
                    {
                        break;
                    }
                    PclServiceWrapper.ApiStopServiceWithService(true);
                    // Example: the first failure logs Restart Service 1 with attemptsLeft at 2; a
                    // second failure logs 2, drops attemptsLeft to 0 and leaves res false.
                    Globals.Instance.Log.Error($"GetTerminalInfo. Restart Service {3 - attemptsLeft}", "doTransactionEx Send", false);
                } while (--attemptsLeft > 0);

                if (res)
                {
                    // attemptsLeft is 2 after first-try success and 1 after success on the retry,
                    // which is logged as Restart 2.
                    if (attemptsLeft != 2)
                        Globals.Instance.Log.Warning($"Restart {3 - attemptsLeft} Successfull; Serial Number: {nSerialNum:X}; Product Number: {nProductNum:X}", "Send", false);

                    if (requestStr.Contains("Test_Pinpad_Communication"))
                    {
                        // ResultCode is 0 on the first attempt and 1 on the retry, which also adds
                        // an XML comment; the numbers are written in hex.
                        outBuffer.Replace(outBuffer.ToString(), $"<Test_Pinpad_Communication>\r\n<ResultCode>{2 - attemptsLeft}</ResultCode>{((2 == attemptsLeft) ? "" : "<!-- Not at the first attempt!-->")}\r\n<SerialNumber>{nSerialNum:X}</SerialNumber>\r\n<ProductNumber>{nProductNum:X}</ProductNumber>\r\n</Test_Pinpad_Communication>");
                        _transactionRunning = false;
                        return true;
                    }

                    if (_transactionReq == IntPtr.Zero)
                        _transactionReq = create_itransactionin();
                    if (_transactionResp == IntPtr.Zero)
                        _transactionResp = create_itransactionout();
                    ulong outBufferSize = Convert.ToUInt64(outBuffer.Length);
                    res = ApiDoTransactionEx(_transactionReq,
                        _transactionResp,
                        51037,
                        requestStr,
                        (uint)requestStr.Length,
                        outBuffer,
                        out outBufferSize);
                    // An empty reply, whatever the native result, becomes a 10041 response while
                    // res keeps the native result.
                    string responseStr = outBuffer.ToString().Trim();
                    // Error Code '' (or empty) handling
                    if (string.IsNullOrEmpty(responseStr))
                        outBuffer.Replace(outBuffer.ToString(), Utils.CheckOutput(requestStr, responseStr, "10041"));
                }
                else
                {
                    // Both attempts failed to reach the terminal: result 10053.
                    outBuffer.Replace(outBuffer.ToString(), Utils.CheckOutput(requestStr, @"", "10053"));
                }

                _transactionRunning = false;
                return res;
            }
            catch
            {
                // Any exception, including a missing DLL or entry point, returns result 10041 and
                // clears the running flag.
                outBuffer.Replace(outBuffer.ToString(), Utils.CheckOutput(requestStr, @"", "10041"));
                _transactionRunning = false;
                return false;
            }
        }

        public static bool ApiStartServiceWithService()
        {
            UtilsL.DeleteOnStartAndOnClose();
            try
            {
                // InitPCL is called on every start, but its result only matters while the library
                // is marked closed; once it is open, start reports success.
                bool res = apiStartService();
                if (_pclClosed)
                {
                    if (res)
                    {
                        _pclClosed = false;
                        Thread.Sleep(512);
                    }
                    else
                        Globals.Instance.Log.Error("Can't Open PCL", "PclServiceWrapper. Start.", false);
                }
                else
                    res = true;
                return res;
            }
            catch (Exception ex)
            {
                Globals.Instance.Log.Error(ex.Message, "PclServiceWrapper. Start.", false);
                // Marking the library closed makes the next start treat it as unopened.
                _pclClosed = true;
                return false;
            }
        }

        public static bool ApiStopServiceWithService(bool onRestartPcl = false)
        {
            try
            {
                // When already closed, only UtilsL.DeleteOnStartAndOnClose runs; otherwise the
                // library is marked closed, with a warning when restarting, and a 512 ms pause
                // follows.
                if (_pclClosed)
                    UtilsL.DeleteOnStartAndOnClose();
                else
                {
                    if (onRestartPcl)
                        Globals.Instance.Log.Warning("Connection problem. Trying to restart  PCL", "Stop.", false);
                    _pclClosed = true;
                    Thread.Sleep(512);
                }

                // ClosePCL is called in both branches and its result is returned.
                return apiStopService();
            }
            catch (Exception ex)
            {
                Globals.Instance.Log.Error(ex.Message, "PCL Stop.", false);
                return false;
            }
        }
        #endregion Methods
    }
}
