using System;
using System.Threading.Tasks;
using Xunit;

namespace PCL.Tests
{
    public class RequestTests
    {
        const string Sale = "<Request><Command>Sale</Command></Request>";

        /// <summary>
        /// Builds the exact response text, with CRLF breaks and three-space indentation, so
        /// Assert.Equal checks the layout as well as the result code.
        /// </summary>
        static string Answer(string command, string resultCode) =>
            $"<Response>\r\n   <Command>{command}</Command>\r\n   <ResultCode>{resultCode}</ResultCode>\r\n</Response>";

        [Fact]
        public void TransactionReachesTerminal()
        {
            using (var service = new TestService(TestService.Companion))
            {
                const string request = "<Request><Command>Sale</Command><Amount>100</Amount></Request>";
                Assert.Equal(Answer("Sale", "0"), TestService.Send(request));
                Assert.Equal(Answer("Refund", "0"), TestService.Send("<Request><Command>Refund</Command></Request>"));
                // Log() returns only what was written since this service started, so these lines
                // come from this test's own requests.
                Assert.Contains("[Info] Send: " + request, service.Log());
                Assert.Contains("[Info] Recieved: " + Answer("Sale", "0"), service.Log());
            }
        }

        [Fact]
        public void PinpadCommunicationTestAnswersTerminalInfo()
        {
            using (new TestService(TestService.Companion))
            {
                Assert.Matches(@"^<Test_Pinpad_Communication>\r\n<ResultCode>0</ResultCode>\r\n<SerialNumber>[0-9A-F]+</SerialNumber>\r\n<ProductNumber>[0-9A-F]+</ProductNumber>\r\n</Test_Pinpad_Communication>$",
                    TestService.Send("<Request><Command>Test_Pinpad_Communication</Command></Request>"));
            }
        }

        [Fact]
        public async Task RedKeyIsPressed()
        {
            using (var service = new TestService(TestService.Companion))
            {
                // The raw control character 0x17, the four-character text backslash-x-1-7 and the
                // XML form must all get the same answer.
                foreach (string request in new[] { "\x17", @"\x17", "<RedButton>Hit</RedButton>" })
                    Assert.Equal("<RedButton>Pressed</RedButton>", TestService.Send(request));

                // the key aborts a transaction that is still at the terminal
                Environment.SetEnvironmentVariable("PCLSTUB_DELAY_MS", "2000");
                try
                {
                    Task<string> sale = Task.Run(() => TestService.Send(Sale));
                    service.WaitUntilSent(Sale);
                    Assert.Equal("<RedButton>Pressed</RedButton>", TestService.Send("<RedButton>Hit</RedButton>"));
                    // While the Sale is still held, a Refund gets 10045, the same code
                    // ErrorAnswers expects for a request sent while the one before is pending.
                    Assert.Equal(Answer("Refund", "10045"), TestService.Send("<Request><Command>Refund</Command></Request>"));
                    // Awaiting lets the held Sale's connection finish before the service is
                    // disposed; its answer is not checked here.
                    await sale;
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PCLSTUB_DELAY_MS", null);
                }
            }
        }

        [Fact]
        public async Task ErrorAnswers()
        {
            using (var service = new TestService(TestService.Companion))
            {
                // the terminal leaves a request with no Command unanswered
                Assert.Equal("<Response>\r\n   <ResultCode>10041</ResultCode>\r\n</Response>", TestService.Send("<Request></Request>"));

                // a request while the one before it is still at the terminal
                Environment.SetEnvironmentVariable("PCLSTUB_DELAY_MS", "2000");
                try
                {
                    Task<string> first = Task.Run(() => TestService.Send(Sale));
                    service.WaitUntilSent(Sale);
                    Assert.Equal(Answer("Refund", "10045"), TestService.Send("<Request><Command>Refund</Command></Request>"));
                    Assert.Equal(Answer("Sale", "0"), await first);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PCLSTUB_DELAY_MS", null);
                }

                // no companion plugged in: the terminal library is restarted in vain
                TestService.Plug(null);
                // With the companion unplugged, Sale gets 10053, the code the pinpad test also
                // gives before a companion is activated.
                Assert.Equal(Answer("Sale", "10053"), TestService.Send("<Request><Command>Sale</Command></Request>"));
                Assert.Equal("<RedButton>Not Pressed</RedButton>", TestService.Send("<RedButton>Hit</RedButton>"));
            }
        }
    }
}
