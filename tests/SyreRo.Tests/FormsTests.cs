/*
 * Exercises two forms on their own, outside any database job: ProgressForm running work that
 * throws, and the file picker of ImportFileForm. A Dialogs scope answers every window opened while
 * it lives and keeps the texts it saw in Seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            // The work throws at once, as a data load does when it loses its connection.
            var failing = new ProgressForm(new Func<DataLoadResultType>(() => throw new InvalidOperationException("lost connection")));

            using (var dialogs = new Dialogs(form => DialogResult.OK))
            {
                // ShowDialog runs the work; the exception surfaces as an error dialog, not as an
                // exception out of ShowDialog.
                failing.ShowDialog();
                Assert.Contains(dialogs.Seen, d => d.StartsWith("Error: An error occurred:") && d.Contains("lost connection"));
            }

            // After the failure the form reports UnhandledError as the load result.
            Assert.Equal(DataLoadResultType.UnhandledError, failing.DataLoadResultType);
        }

        [Fact]
        public void ImportFromFilePickerListsCsvFiles()
        {
            // A new folder holding one csv and one json file, so the listing shows what the
            // picker's filter lets through.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "syrero_forms_import_" + Guid.NewGuid().ToString("N")));
            File.WriteAllText(Path.Combine(folder.FullName, "items.csv"), "id;name");
            File.WriteAllText(Path.Combine(folder.FullName, "items.json"), "[]");
            var listed = new List<string>();
            using (new Dialogs(form =>
            {
                if (!(form is ImportFileForm import)) return DialogResult.Cancel;
                // Pointing the private dialog at the folder makes the picker open there.
                PgJobHost.Control<OpenFileDialog>(import, "openFileDialog").InitialDirectory = folder.FullName;
                // the picker's own window lists the files its filter lets through
                using (new Dialogs(picker => { listed.AddRange(Descendants(picker).OfType<ListView>().SelectMany(v => v.Items.Cast<ListViewItem>()).Select(i => i.Text)); return DialogResult.Cancel; }))
                    PgJobHost.Control<Button>(import, "btnSelectSourceFile").PerformClick();
                return DialogResult.Cancel;
            }))
                new ImportFileForm().ShowDialog();
            folder.Delete(true);

            Assert.Equal(new[] { "items.csv", "items.json" }, listed.OrderBy(x => x));
        }

        /// <summary>
        /// Depth-first and recursive: each control comes before its own children, so a ListView at
        /// any depth is found.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
    }
}
