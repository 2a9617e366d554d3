using System.Linq;
using SyreRo.Model;
using Xunit;

namespace SyreRo.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartWithoutLicenseKeyAsksForOneAndKeepsConnectDisabled()
        {
            using (var host = new AddInHost(confirmLicense: false))
            {
                // the licence check ran: its message, then the License Key dialog (cancelled)
                Assert.Contains(host.StartDialogs, d => d.StartsWith("LicenseKey"));
                Assert.True(host.StartDialogs.Count >= 2);

                var ribbon = host.Ribbon;
                Assert.False(ribbon.btnConnect.Enabled);
                Assert.StartsWith("Version: ", ribbon.lblVersionInfo.Label);

                // what a confirmed key does
                ribbon.InitializeRibbon(true);
                Assert.True(ribbon.btnConnect.Enabled);
            }
        }
    }
}
