/*
 * Drives two custom commands through TestService. ActivateCompanion turns the pinpad test from
 * result 10053 into 0 once a companion is plugged in. StopPcl and StartPcl switch the red-button
 * answer between Not Pressed and Pressed.
 */
using Xunit;

namespace PCL.Tests
{
    public class CustomCommandTests
    {
        const string PinpadTest = "<Test_Pinpad_Communication/>";

        [Fact]
        public void ActivateCompanionActivatesConfiguredCompanion()
        {
            using (var service = new TestService(null))
            {
                Assert.Contains("<ResultCode>10053</ResultCode>", TestService.Send(PinpadTest));

                // The companion is plugged in only after start, so the service stays without one
                // until the command activates it.
                TestService.Plug(TestService.Companion);
                service.Command((int)EvtetecPclService.CustomCommands.ActivateCompanion);

                Assert.Contains("<ResultCode>0</ResultCode>", TestService.Send(PinpadTest));
            }
        }

        [Fact]
        public void StopPclThenStartPcl()
        {
            using (var service = new TestService(TestService.Companion))
            {
                service.Command((int)EvtetecPclService.CustomCommands.StopPcl);
                Assert.Equal("<RedButton>Not Pressed</RedButton>", TestService.Send("<RedButton>Hit</RedButton>"));

                service.Command((int)EvtetecPclService.CustomCommands.StartPcl);
                Assert.Equal("<RedButton>Pressed</RedButton>", TestService.Send("<RedButton>Hit</RedButton>"));
            }
        }
    }
}
