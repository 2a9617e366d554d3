using System;
using System.Reflection;
using System.Windows.Forms;
using Npgsql;
using SyreRo.Forms;
using SyreRo.Model;

namespace SyreRo.Tests
{
    /// <summary>
    /// The add-in started behind the licence check (<see cref="AddInHost"/>) and connected, as a user does it
    /// (ribbon Connect, LoginForm), to a PostgreSQL database of its own, owned by a role of its own, on the
    /// server .ci/pg starts (127.0.0.1:SYRERO_PG_PORT, default 55432).
    /// </summary>
    internal sealed class PgJobHost : IDisposable
    {
        public static string Port => Environment.GetEnvironmentVariable("SYRERO_PG_PORT") ?? "55432";
        public static string Server => "127.0.0.1:" + Port;

        public string Database { get; }
        public AddInHost Host { get; }
        public CustomRibbon Ribbon => Host.Ribbon;

        /// <param name="database">database and role name, unique per test class</param>
        /// <param name="schemaSql">statements run as the owner in the new database</param>
        public PgJobHost(string database, string schemaSql, bool connect = true)
        {
            Database = database;
            DropDatabase();
            Execute("postgres", "postgres", $"CREATE ROLE {database} LOGIN PASSWORD '{database}'", $"CREATE DATABASE {database} OWNER {database}");
            Execute(database, database, schemaSql);
            Host = new AddInHost();
            if (connect)
                Connect();
        }

        /// <summary>Ribbon Connect, answering the LoginForm with this database (and OK to any message).</summary>
        public void Connect()
        {
            using (new Dialogs(form => form is LoginForm login ? FillLogin(login) : DialogResult.OK))
                Ribbon.btnConnect.PerformClick();
        }

        /// <summary>Fills the LoginForm as a user types it and presses its Connect button.</summary>
        public DialogResult FillLogin(LoginForm login)
        {
            Control<ComboBox>(login, "cmbServerType").Text = "PostgreSQL";
            Control<ComboBox>(login, "cmbServer").Text = Server;
            Control<TextBox>(login, "txtUsername").Text = Database;
            Control<TextBox>(login, "txtPassword").Text = Database;
            Control<ComboBox>(login, "cmbDatabase").Text = Database;
            Control<Button>(login, "btnConnect").PerformClick();
            return DialogResult.None;
        }

        /// <summary>
        /// Loads "schema.table" of this database into a sheet as a double-click on its node in the table
        /// selector pane does; <paramref name="answer"/> answers the dialogs the load opens (default OK).
        /// </summary>
        public void LoadTable(string schemaDotTable, Func<Form, DialogResult> answer = null)
        {
            var selector = (DatabaseTableSelector)ApplicationState.TaskPanes.TaskPaneDatabaseTableSelector.Control;
            var tree = Control<TreeView>(selector, "treeItems");
            tree.SelectedNode = tree.Nodes.Find(Database + "." + schemaDotTable, true)[0];
            using (new Dialogs(answer ?? (form => DialogResult.OK)))
                typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
        }

        /// <summary>A control field of a form or user control, as the designer declared it.</summary>
        public static T Control<T>(object owner, string name) where T : class
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Runs each text as its own command on the given database as the given role.</summary>
        public static void Execute(string database, string user, params string[] sqls)
        {
            using (var connection = new NpgsqlConnection($"Host=127.0.0.1;Port={Port};Username={user};Password={user};Database={database};Pooling=false"))
            {
                connection.Open();
                foreach (var sql in sqls)
                    using (var command = new NpgsqlCommand(sql, connection))
                        command.ExecuteNonQuery();
            }
        }

        /// <summary>The first column of the first row of a query on this database.</summary>
        public object Scalar(string sql)
        {
            using (var connection = new NpgsqlConnection($"Host=127.0.0.1;Port={Port};Username={Database};Password={Database};Database={Database};Pooling=false"))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        private void DropDatabase()
        {
            NpgsqlConnection.ClearAllPools();
            Execute("postgres", "postgres", $"DROP DATABASE IF EXISTS {Database} WITH (FORCE)", $"DROP ROLE IF EXISTS {Database}");
        }

        public void Dispose()
        {
            Host.Dispose();
            DropDatabase();
        }
    }
}
