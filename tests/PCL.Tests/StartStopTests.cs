/*
 * Checks the service's start and stop. Start logs one version line that ends in the activation
 * outcome for each companion setting, and it leaves the port listening. Stop finishes quickly,
 * logs a warning, closes the port and leaves getTerminalInfo failing.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Xunit;

namespace PCL.Tests
{
    public class StartStopTests
    {
        [DllImport("PCLService.dll")]
        static extern bool getTerminalInfo(ref uint serialNumber, ref uint productNumber);

        [Theory]
        [InlineData("COM3", "")]
        [InlineData("COM9", "\nActivation not succeeded on COM9")]
        [InlineData(null, "\nUnable to find companion.")]
        public void StartLogsActivationAndListens(string companion, string outcome)
        {
            using (var service = new TestService(companion))
            {
                // After the outcome the pattern needs a newline followed by the next entry's year
                // or the end of the log, so any extra text after the outcome fails the match.
                Assert.Matches($@"\[Info\] StartWindowsService Release: [^;]+; Version: [^;]+; Machine Name: [^;]+; IP Address: [^;]+; Port: {TestService.Port}\.{Regex.Escape(outcome)}\n(\d{{4}}-|$)", service.Log());
                Assert.True(TestService.Listening());
            }
        }

        [Fact]
        public void StopClosesTerminalAndPort()
        {
            var service = new TestService(TestService.Companion);
            TestService.Send("<Request><Command>Sale</Command></Request>");
            var stopwatch = Stopwatch.StartNew();
            service.StopService();

            // no thread of the server's is left to wait out and abort
            Assert.InRange(stopwatch.ElapsedMilliseconds, 0, 2000);

            Assert.Contains("[Warning] OnStop Service Stopped", service.Log());
            Assert.False(TestService.Listening());
            uint serialNumber = 0, productNumber = 0;
            // The test calls PCLService.dll directly and expects false once the service has
            // stopped.
            Assert.False(getTerminalInfo(ref serialNumber, ref productNumber));
        }
    }
}
