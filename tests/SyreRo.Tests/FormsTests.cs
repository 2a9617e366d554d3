using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SyreRo.Forms;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SyreRo.Tests
{
    public class FormsTests
    {
        [Fact]
        public void ProgressFormRunsTheWorkOffTheUiThreadAndKeepsItsResult()
        {
            var uiThread = Thread.CurrentThread.ManagedThreadId;
            var workThread = uiThread;

            var deleting = new ProgressForm(() => { workThread = Thread.CurrentThread.ManagedThreadId; return 3; }, "Deleting...");
            deleting.ShowDialog();
            Assert.Equal(3, deleting.NrOfAffectedRows);
            Assert.NotEqual(uiThread, workThread);

            var saving = new ProgressForm(() => { return true; }, "Saving...");
            saving.ShowDialog();
            Assert.True(saving.SaveSuccess);

            var loading = new ProgressForm(() => DataLoadResultType.PreloadFilterRequired, postCaption: "Loaded.");
            loading.ShowDialog();
            Assert.Equal(DataLoadResultType.PreloadFilterRequired, loading.DataLoadResultType);
        }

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

        [Fact]
        public void DropdownHelperFiltersTheCellsListAndWritesThePickedValueIntoTheCell()
        {
            using (var host = new AddInHost())
            {
                var se = new ManagedSheetEntry(null, "shop", "dbo.Product", "dbo.Product", "table");
                se.SchemaInfo = new SchemaInformation(null, "shop");
                se.SchemaInfo.Headers.AddRange(new[] { "Name", "Color" });
                ManagedSheetManager.AddSettings(se);

                try
                {
                    // the list as ValidationListController writes it: values below a label on the list sheet, a named range
                    Excel.Worksheet listSheet = host.Application.Worksheets[se.NameValidationListSheet];
                    Excel.Range listRange = listSheet.Range["A2", "A4"];
                    listRange.Value2 = new object[,] { { "Blue" }, { "Green" }, { "Red" } };
                    new ExcelNameManager().AddOrReplaceNamedRange("ColorList", "=" + se.NameValidationListSheet + "!" + listRange.get_Address(), se.NameValidationListSheet);
                    se.ValidationLists = new Dictionary<string, string> { { "Color", "ColorList" } };

                    // column C holds "Color": column A is the internal key
                    se.Sheet.Activate();
                    se.Sheet.Range["C3"].Select();

                    var helper = new DropdownHelper();
                    var filter = (TextBox)helper.Controls["tbFilter"];
                    var values = (ListBox)helper.Controls["lbValues"];

                    helper.RefreshDropdownHelper();
                    Assert.Equal(new object[] { "Blue", "Green", "Red" }, values.Items.Cast<object>());

                    filter.Text = "RE";
                    Assert.Equal(new object[] { "Green", "Red" }, values.Items.Cast<object>());

                    values.SelectedItem = "Red";
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(values, new object[] { new KeyEventArgs(Keys.Enter) });
                    Assert.Equal("Red", (string)se.Sheet.Range["C3"].Value2);

                    // a new selection shows its list again with an empty filter
                    helper.RefreshDropdownHelper();
                    Assert.Equal(string.Empty, filter.Text);
                    Assert.Equal(3, values.Items.Count);

                    // a column without a list shows nothing
                    se.Sheet.Range["B3"].Select();
                    helper.RefreshDropdownHelper();
                    Assert.Equal(0, values.Items.Count);
                }
                finally
                {
                    ManagedSheetManager.RemoveSettings(se);
                }
            }
        }
    }
}
