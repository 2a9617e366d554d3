/*
 * Checks the connection model: the integer values of the authentication types, how they map to
 * server types and dialog indexes, and LoginForm's linked combo boxes up to the MdmConnection it
 * builds. Private members of the form are read through reflection.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SyreRo.Forms;
using SyreRo.Model;
using Xunit;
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

            // For every server type, the authentication texts must be distinct. Position i in the
            // list must map back through GetAuthenticationType, which is how a dialog index
            // becomes a type, and a connection with that type must report the same server type.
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
        }

        [Fact]
        public void LoginDialog_OffersTheServerTypesAuthenticationsAndBuildsTheConnectionFromTheSelection()
        {
            using (var form = new LoginForm())
            {
                form.Show();
                var serverType = Field<ComboBox>(form, "cmbServerType");
                var authentication = Field<ComboBox>(form, "cmbAuthentication");

                // Choosing PostgreSQL leaves exactly one authentication, which takes a user name.
                serverType.SelectedItem = ServerType.PostgreSQL;
                Assert.Equal(new[] { "PostgreSQL Authentication" }, authentication.Items.Cast<string>());
                Assert.True(Field<TextBox>(form, "txtUsername").Enabled);

                // SQL Server offers five authentications; index 0 turns off the user name box and
                // index 1 turns it on again.
                serverType.SelectedItem = ServerType.SQLServer;
                Assert.Equal(5, authentication.Items.Count);
                authentication.SelectedIndex = 0;
                Assert.False(Field<TextBox>(form, "txtUsername").Enabled);
                authentication.SelectedIndex = 1;
                Assert.True(Field<TextBox>(form, "txtUsername").Enabled);

                Field<ComboBox>(form, "cmbServer").Text = "db01";
                Field<TextBox>(form, "txtUsername").Text = "mdm";
                Field<TextBox>(form, "txtPassword").Text = "secret";
                // GetMdmConnection is private and is invoked by reflection with its one argument
                // false.
                var connection = (MdmConnection)typeof(LoginForm).GetMethod("GetMdmConnection", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { false });
                Assert.Equal(AuthenticationTypeEnum.SqlServerAuthentication, connection.SelectedAuthenticationType);
                // The key joins server name and authentication value with '#': db01 with
                // SqlServerAuthentication, value 1, gives "db01#1".
                Assert.Equal("db01#1", connection.GetServerKey());
            }
        }

        /// <summary>
        /// Reads a private instance field by name; an unknown name makes GetField return null and
        /// GetValue throw, which fails the test.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
