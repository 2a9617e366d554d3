using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SyreRo.Controller;
using SyreRo.Forms;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using AuthenticationTypeEnum = SyreRo.Model.AuthenticationType.AuthenticationTypeEnum;

namespace SyreRo.Tests
{
    public class ModelTests
    {
        [Fact]
        public void AuthenticationTypes_MapToTheirServerTypeAndBackFromTheDialogIndex()
        {
            // stored as integers in the settings and in the saved connections' names
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, new[] { AuthenticationTypeEnum.WindowsAuthentication, AuthenticationTypeEnum.SqlServerAuthentication,
                AuthenticationTypeEnum.ActiveDirectoryIntegrated, AuthenticationTypeEnum.ActiveDirectoryPassword, AuthenticationTypeEnum.ActiveDirectoryInteractive,
                AuthenticationTypeEnum.SapServerAuthentication, AuthenticationTypeEnum.PostgresServerAuthentication, AuthenticationTypeEnum.DatabricksPatAuthentication }.Select(x => (int)x));

            foreach (var serverType in ServerType.GetServerTypes())
            {
                var types = AuthenticationType.GetAuthenticationTypesByServerType(serverType);
                Assert.Equal(types.Count, types.Select(AuthenticationType.GetAuthenticationTypeText).Distinct().Count());
                for (int i = 0; i < types.Count; i++)
                {
                    Assert.Equal(types[i], AuthenticationType.GetAuthenticationType(serverType, i));
                    Assert.Equal(serverType, new MdmConnection { SelectedAuthenticationType = types[i] }.ServerConnectionType);
                }
            }

            var postgres = new MdmConnection { DataSource = "db01", SelectedAuthenticationType = AuthenticationTypeEnum.PostgresServerAuthentication };
            Assert.Equal("postgres", postgres.ConnectionDatabase);
            Assert.Equal("db01#6", postgres.GetServerKey());
        }

        [Fact]
        public void LoginDialog_OffersTheServerTypesAuthenticationsAndBuildsTheConnectionFromTheSelection()
        {
            using (var form = new LoginForm())
            {
                form.Show();
                var serverType = Field<ComboBox>(form, "cmbServerType");
                var authentication = Field<ComboBox>(form, "cmbAuthentication");

                serverType.SelectedItem = ServerType.PostgreSQL;
                Assert.Equal(new[] { "PostgreSQL Authentication" }, authentication.Items.Cast<string>());
                Assert.True(Field<TextBox>(form, "txtUsername").Enabled);

                serverType.SelectedItem = ServerType.SQLServer;
                Assert.Equal(5, authentication.Items.Count);
                authentication.SelectedIndex = 0;
                Assert.False(Field<TextBox>(form, "txtUsername").Enabled);
                authentication.SelectedIndex = 1;
                Assert.True(Field<TextBox>(form, "txtUsername").Enabled);

                Field<ComboBox>(form, "cmbServer").Text = "db01";
                Field<TextBox>(form, "txtUsername").Text = "mdm";
                Field<TextBox>(form, "txtPassword").Text = "secret";
                var connection = (MdmConnection)typeof(LoginForm).GetMethod("GetMdmConnection", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { false });
                Assert.Equal(AuthenticationTypeEnum.SqlServerAuthentication, connection.SelectedAuthenticationType);
                Assert.Equal("db01#1", connection.GetServerKey());
            }
        }

        [Fact]
        public void ChangeTracker_CountsOnlyRowsWithChangedColumnsOrNewRows()
        {
            var tracker = new ChangeTracker { TrackChanges = true };
            tracker.RowsWithChanges.Add(2, new List<int>());
            Assert.False(tracker.DataChanged());
            Assert.Empty(tracker.GetChangedColumnsFor(3));

            tracker.RowsWithChanges[2].Add(4);
            Assert.True(tracker.DataChanged());
            Assert.Equal(new[] { 4 }, tracker.GetChangedColumnsFor(2));

            tracker.Reset();
            tracker.NewRowsAdded.Add(7);
            Assert.True(tracker.DataChanged());

            tracker.Reset();
            Assert.False(tracker.DataChanged());
            Assert.True(tracker.TrackChanges);
        }

        [Fact]
        public void ManagedSheetManager_FindsTheEntryOfItsSheetsAndADummyForOtherSheets()
        {
            using (var host = new AddInHost())
            {
                var otherSheet = (Excel.Worksheet)host.Application.ActiveSheet;
                var connection = new MdmConnection { DataSource = "db01", Database = "mdm", SelectedAuthenticationType = AuthenticationTypeEnum.PostgresServerAuthentication };
                var entry = new ManagedSheetEntry(connection, "mdm", "public.customer", "public.customer", InternalObjectTypes.Table);
                ManagedSheetManager.AddSettings(entry);
                try
                {
                    Assert.Same(entry, ManagedSheetManager.GetSettings());
                    Assert.Same(entry, ManagedSheetManager.GetSettings(entry.Sheet));
                    Assert.Same(entry, ManagedSheetManager.GetSettings(host.Application.GetSheet(entry.NameValidationListSheet)));
                    Assert.True(ManagedSheetManager.GetSettings(otherSheet).IsDummy);
                    Assert.Equal(new[] { entry }, ManagedSheetManager.GetAllSettingsForConnection("db01#6"));

                    // the application state switch carries the entry's tracking flag
                    host.Application.SetApplicationState(false, entry);
                    Assert.False(entry.ChangeTracker.TrackChanges);
                    host.Application.SetApplicationState(true, entry);
                    Assert.True(entry.ChangeTracker.TrackChanges);

                    Assert.False(ManagedSheetManager.UnsavedChangesPresent());
                    entry.ChangeTracker.RowsWithChanges.Add(2, new List<int> { 3 });
                    Assert.True(ManagedSheetManager.UnsavedChangesPresent());
                }
                finally
                {
                    ManagedSheetManager.RemoveSettings(entry.Name);
                    entry.Dispose();
                }

                Assert.False(ManagedSheetManager.UnsavedChangesPresent());
                Assert.True(ManagedSheetManager.GetSettings().IsDummy);
            }
        }

        [Fact]
        public void TSort_PutsReferencedTablesFirstAndSurvivesSelfReferencesAndCycles()
        {
            var references = new Dictionary<string, List<string>>
            {
                { "orders", new List<string> { "customer", "orders" } },
                { "customer", new List<string> { "country" } },
                { "a", new List<string> { "b" } },
                { "b", new List<string> { "a" } }
            };

            var sorted = references.Keys.TSort(x => references.ContainsKey(x) ? references[x] : new List<string>()).ToList();

            Assert.Equal(new[] { "country", "customer", "orders" }, sorted.Where(x => x.Length > 1));
            Assert.Equal(new[] { "a", "b", "country" }, sorted.Except(new[] { "customer", "orders" }).OrderBy(x => x));
            Assert.Equal(5, sorted.Count);
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
