using System.Linq;
using SyreRo.Model;
using Xunit;

namespace SyreRo.Tests
{
    public class ConnectJobTests
    {
        [Fact]
        public void ConnectThroughLoginFormSavesTheConnectionAndOpensTheTableSelector()
        {
            using (var pg = new PgJobHost("syrero_job_connect", "CREATE TABLE item (id int PRIMARY KEY, name varchar(20));"))
            {
                Assert.True(ConnectionSettings.Connected);
                Assert.Equal("Disconnect", pg.Ribbon.btnConnect.Label);
                Assert.True(ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Visible);
            }
        }
    }
}
