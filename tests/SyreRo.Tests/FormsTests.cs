using System;
using System.Windows.Forms;
using SyreRo.Forms;
using SyreRo.Model;
using Xunit;

namespace SyreRo.Tests
{
    public class FormsTests
    {
        [Fact]
        public void ProgressFormShowsAnExceptionOfTheWorkAndReportsAFailedLoad()
        {
            var failing = new ProgressForm(new Func<DataLoadResultType>(() => throw new InvalidOperationException("lost connection")));

            using (var dialogs = new Dialogs(form => DialogResult.OK))
            {
                failing.ShowDialog();
                Assert.Contains(dialogs.Seen, d => d.StartsWith("Error: An error occurred:") && d.Contains("lost connection"));
            }

            Assert.Equal(DataLoadResultType.UnhandledError, failing.DataLoadResultType);
        }
    }
}
