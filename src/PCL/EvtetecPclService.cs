/*
 * Windows service that opens the native payment library, tries to activate the configured
 * companion device and starts a TcpServer on the configured port. OnStop clears the static
 * ServiceStarted flag checked by the server and client loops, closes the library and stops the
 * server. Custom commands reopen or close the library or retry activation, and when run
 * interactively, Main drives OnStart and OnStop from the console.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Text;
using PCL.Class;
using UtilsLib;

namespace PCL
{
    public class EvtetecPclService : ServiceBase
    {
        #region Fields

        StringBuilder _companion = null;
            TcpServer _tcpServer = null;
        
        /// <summary>
        /// Starts true and only OnStop clears it; once false, the TcpServer and TcpClientListener
        /// loops exit.
        /// </summary>
        public static bool ServiceStarted = true;
    #endregion Fields

    #region Constructor
        public EvtetecPclService()
		{
			InitializeComponent();
		}
    #endregion Constructor

    #region Methods
        #region Event

        protected override void OnStart(string[] args)
            {
                try
                {
                    if (!StartWindowsService())
                        throw new InvalidOperationException("Can't Open PCL");
                }
                catch (Exception e)
                {
                    Globals.Instance.Log.Error(e.Message, "OnStart1", false);
                    // Rethrowing makes the service controller report the start as failed; errors
                    // such as a non-numeric HostPort also arrive here.
                    throw;
                }
            }

        protected override void OnStop()
                {
                    try
                    {
		                ServiceStarted = false;
                        // Passing false closes the library without the restart warning that
                        // PclServiceWrapper logs on retries.
                        PclServiceWrapper.ApiStopServiceWithService(false);

                        if (_tcpServer != null)
                        {
                            _tcpServer.StopServerWithService();
                            Globals.Instance.Log.Warning("Service Stopped", "OnStop", false);
                        }
                    }
                    catch (Exception e)
                    {
                        Globals.Instance.Log.Error(e.Message, "OnStop", false);
                    }
                    finally
                    {
                        _tcpServer = null;
                    }
                }

        /// <summary>
        /// The service controller accepts custom commands only in the 128 to 255 range, so StartPcl
        /// is 128, StopPcl 129 and ActivateCompanion 130.
        /// </summary>
        public enum CustomCommands
                {
                    StartPcl = 128,
                    StopPcl,
                    ActivateCompanion,
                }

        protected override void OnCustomCommand(int command)
                {
                    base.OnCustomCommand(command);
                    switch (command)
                        {
                            case (int)CustomCommands.StartPcl:
                                PclServiceWrapper.ApiStartServiceWithService();
                                break;
                            case (int)CustomCommands.StopPcl:
                                PclServiceWrapper.ApiStopServiceWithService();
                                break;
                            case (int)CustomCommands.ActivateCompanion:
                                // Reuses the companion string read from the config in
                                // StartWindowsService.
                                PclUtilitiesWrapper.ActivateByConfig(_companion, new StringBuilder(100));
                                break;
                        }
                }

        #endregion Event

        bool StartWindowsService() 
            {
                // If the native library can't be opened, startup stops before any TCP server
                // exists, and OnStart throws.
                if (!PclServiceWrapper.ApiStartServiceWithService())
                    return false;

                PclUtilitiesWrapper.ConnectedDevicesByConfig();

                // The configured companion string is passed to the native activation call and kept
                // for the ActivateCompanion command.
                _companion = new StringBuilder(UtilsL.ConfigIniValue(UtilsL.ConfigIniType.UsbCOMString));
                var strbActivated = new StringBuilder(100);
                var sPortNo = UtilsL.ConfigIniValue(UtilsL.ConfigIniType.HostPort);
                string startMessage = $"Release: {Globals.Instance.ReleaseDate.ToShortDateString()}; Version: {Globals.Instance.Version}; Machine Name: {Environment.MachineName}; IP Address: {Utils.IpAddress(Environment.MachineName)}; Port: {sPortNo}.";
                bool actByConfig = PclUtilitiesWrapper.ActivateByConfig(_companion, strbActivated);

                if (!actByConfig)
                {
                    // A failed activation does not stop startup: text in strbActivated adds a
                    // not-succeeded note naming it, otherwise a companion-not-found note is added.
                    startMessage += (strbActivated.ToString().Trim() != "") ?  ("\nActivation not succeeded on " + strbActivated) : ("\nUnable to find companion."); 
                }
                // Listens on all interfaces with the configured port, rather than TcpServer's
                // machine-address default.
                _tcpServer = new TcpServer(System.Net.IPAddress.Any, Convert.ToInt32(sPortNo));
                _tcpServer.StartServerWithService();

                Globals.Instance.Log.Info(startMessage, "StartWindowsService", false);
                return true;
            }
        #endregion Methods
        #region Service-Started-with-command

        static void Main(string[] args)
                {
                    EvtetecPclService service = new EvtetecPclService();
                    // From a console the service runs in-process until input arrives, then stops;
                    // otherwise the service controller hosts it.
                    if ( System.Environment.UserInteractive ) // Interactive..........
                    {
                        service.OnStart(args);
                        Console.WriteLine(@"Press any key to stop program...");
                        Console.Read();
                        service.OnStop();
                    }
                    else
                        ServiceBase.Run(service);
                }

        #endregion Service-Started-with-command

            private System.ComponentModel.IContainer components = null;
            protected override void Dispose(bool disposing)
                {
                    if (disposing && (components != null))
                    {
                        components.Dispose();
                    }
                    base.Dispose(disposing);
                }
            private void InitializeComponent()
                {
                    ServiceName = @"EvtetecPclService";
                }
    }
}
