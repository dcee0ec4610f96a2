/*
 * Process-wide singleton holding the logger and the server IP address, plus read-only facts about
 * the running assembly: its folder, version text and file date. The first Instance access builds
 * both the logger and the address, so anything touching Globals early, such as TcpServer's static
 * fields, triggers a DNS lookup of the machine name.
 */
using Logger;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;

namespace PCL.Class
{
    internal sealed class Globals
    {
        private static readonly object Obj = new object();

        private static Globals _instance;

        public Logger.Logger Log { get; private set; }

        public IPAddress ServerIpAddress { get; private set; }

        public string LocalFolder
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public string Version
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3} ({4})",
                              version.Major, version.Minor, version.Build, version.Revision, Assembly.GetExecutingAssembly().GetName().Name);
            }
        }

        public DateTime ReleaseDate => File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);

        public static Globals Instance
        {
            get
            {
                // Double-checked: the unlocked test skips locking once the instance exists, and
                // the locked test stops two racing threads from both constructing it.
                if (_instance == null)
                {
                    lock (Obj)
                    {
                        if (_instance == null)
                            _instance = new Globals();
                    }
                }

                return _instance;
            }
        }

        private Globals()
        {
            Log = new Logger.Logger();
            // Utils.IpAddress returns either a resolved IPv4 address or loopback text, both
            // produced by IPAddress.ToString, so Parse accepts them.
            ServerIpAddress = IPAddress.Parse(Utils.IpAddress(Environment.MachineName));
        }
    }
}
