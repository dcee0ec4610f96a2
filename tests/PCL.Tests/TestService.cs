using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UtilsLib;

namespace PCL.Tests
{
    // The service driven through its own OnStart, OnStop and OnCustomCommand, as mono-service drives it,
    // with the stand-in terminal's companion plugged in (PCLSTUB_COMPANION) or not.
    sealed class TestService : EvtetecPclService, IDisposable
    {
        public static readonly int Port = Convert.ToInt32(UtilsL.ConfigIniValue(UtilsL.ConfigIniType.HostPort));
        public static readonly string Companion = UtilsL.ConfigIniValue(UtilsL.ConfigIniType.UsbCOMString);
        static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PCL.log");
        readonly long _logStart;

        public TestService(string companion)
        {
            Plug(companion);
            _logStart = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            ServiceStarted = true;
            OnStart(new string[0]);
        }

        public static void Plug(string companion) => Environment.SetEnvironmentVariable("PCLSTUB_COMPANION", companion);

        public void Command(int command) => OnCustomCommand(command);

        public void StopService() => OnStop();

        void IDisposable.Dispose() => OnStop();

        // a socket in state LISTEN (0A) on the port; Mono's GetActiveTcpListeners lists every state
        public static bool Listening() =>
            File.ReadAllLines("/proc/net/tcp").Any(line => line.Contains($":{Port:X4} 00000000:0000 0A "));

        // what the service has logged since it was started
        public string Log()
        {
            using (var stream = File.Open(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(_logStart, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        // until the service has logged the request, just before it hands it to the terminal
        public void WaitUntilSent(string request)
        {
            for (int wait = 0; wait < 200 && !Log().Contains("[Info] Send: " + request); wait++)
                Thread.Sleep(50);
            Thread.Sleep(100);
        }

        // one request on one TCP connection, as a client sends it
        public static string Send(string request)
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, Port);
                var stream = client.GetStream();
                byte[] bytes = Encoding.ASCII.GetBytes(request);
                stream.Write(bytes, 0, bytes.Length);
                return new StreamReader(stream, Encoding.ASCII).ReadToEnd();
            }
        }
    }
}
