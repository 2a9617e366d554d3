/*
 * Runs a modal connection dialog that collects a server type, server, authentication method,
 * credentials and database, checks them against the server, and records the outcome in the shared
 * ConnectionSettings and ApplicationState. Selection handlers chain together: choosing a server
 * type refills the server and authentication lists, choosing an authentication method resets the
 * credential fields, and choosing a saved server fills in its stored details. The connect button
 * builds a connection from the fields and tests it on a background task. Depending on the
 * constructor arguments, a valid connection is either saved and exposed as ServerKey, or handed
 * back through Connection without being saved. In remove mode, the same button deletes the
 * selected saved connection instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using SyreRo.DataAccess;
using SyreRo.Model;
using SHC = SyreRo.Model.SapHanaClientInstallCheck;

namespace SyreRo.Forms
{
    public class LoginForm : Form
    {
        private const string SapHanaClientDownloadUrl =
            "https://tools.hana.ondemand.com/additional/hanaclient-latest-windows-x64.zip";

        public enum LoginType
        {
            Connect, Sync, Export
        }

        /// <summary>
        /// Sync logins offer only the sync server types. Any login other than Connect requires an
        /// explicit database. Only Connect logins persist the tested connection; the other types
        /// return it through Connection.
        /// </summary>
        public LoginForm(LoginType loginType = LoginType.Connect, bool isInRemoveConnectionMode = false)
        {
            ServerTypes = (loginType == LoginType.Sync) ? ServerType.GetSyncServerTypes() : ServerType.GetServerTypes();
            IsMandatoryDatabase = loginType != LoginType.Connect;
            StoreValidConnection = loginType == LoginType.Connect;
            IsInRemoveConnectionMode = isInRemoveConnectionMode;
            InitializeComponent();
        }

        private string[] ServerTypes { get; set; }
        private bool IsMandatoryDatabase { get; set; }
        public bool StoreValidConnection { get; set; }
        public bool IsInRemoveConnectionMode { get; set; }

        /// <summary>
        /// Key of the stored connection, set only after a successful Connect-type login.
        /// </summary>
        public string ServerKey { get; set; }
        /// <summary>
        /// The tested connection, set only after a successful login when StoreValidConnection is
        /// false.
        /// </summary>
        public MdmConnection Connection { get; set; }
        /// <summary>
        /// Encryption choice carried between the selection handlers and GetMdmConnection.
        /// ToggleControls resets it to true, loading a saved connection copies that connection's
        /// flag, and a test that cannot encrypt turns it off.
        /// </summary>
        public bool IsEncrypt { get; set; }

        /// <summary>
        /// In connect mode, each guard returns early and leaves the dialog open. The finally block
        /// still hides the progress bar on those early returns.
        /// </summary>
        private async void btnConnect_Click(object sender, EventArgs e)
        {
            if (!IsInRemoveConnectionMode)
            {
                // Connecting to database . . .
                try
                {
                    var connection = GetMdmConnection();
                    // A null connection means a required field is empty, so nothing is attempted.
                    if (connection == null)
                    {
                        return;
                    }

                    // For Sync and Export logins, stops when the connection would fall back to the
                    // default database instead of a chosen one.
                    if (IsMandatoryDatabase && connection.ConnectUsingDefaultDatabase)
                    {
                        MessageBox.Show(DialogMessages.LoginMandatoryDatabase, @"Mandatory Database",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // SAP HANA via SAP HANA driver
                    if (connection.ServerConnectionType == ServerType.SAP &&
                        !SHC.IsSapHanaClientInstalled())
                    {
                        // For the SAP server type, a missing client driver stops the login. The
                        // user may open the download in the shell's default handler, but the
                        // dialog returns either way.
                        if (MessageBox.Show(DialogMessages.InstallSapHanaClientDriver, @"SAP Hana Client Driver",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            var sInfo = new ProcessStartInfo(SapHanaClientDownloadUrl)
                            {
                                UseShellExecute = true
                            };
                            Process.Start(sInfo);
                        }
                        return;
                    }

                    StartContinuousProgressBar();

                    // The test runs off the UI thread so the marquee keeps moving. Its result is
                    // written to the shared flag that callers read after the dialog closes.
                    ConnectionSettings.ValidServerCredentials = await Task.Run(() => TestConnection(connection));
                    if (ConnectionSettings.ValidServerCredentials)
                    {
                        if (StoreValidConnection)
                        {
                            ServerKey = StoreLastUsedConnection(connection);
                        }
                        else
                        {
                            Connection = connection;
                        }

                        Close();
                    }
                }
                finally
                {
                    ResetProgressBar();
                }
            }
            else
            {
                var connection = GetMdmConnection();
                if (connection == null)
                {
                    // In remove mode, a null connection usually means no saved server is selected,
                    // because the credential fields are disabled.
                    MessageBox.Show(@"Please select a connection before clicking the Remove button please.",
                        @"Select Connection", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                if (MessageBox.Show(@"Are you sure to remove this connection?",
                    @"Are you sure?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // Removes the stored connection string first, then the matching list entry. If
                    // entries remain, the first one is selected, which reloads its details through
                    // cmbServer_SelectedIndexChanged.
                    ApplicationConfig.RemoveConnectionString(connection.DataSource, connection.SelectedAuthenticationType);
                    cmbServer.Items.RemoveAt(cmbServer.SelectedIndex);
                    if (cmbServer.Items.Count > 0)
                        cmbServer.SelectedIndex = 0;
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Clears the shared flag so a cancelled dialog never reads as a valid login.
            ConnectionSettings.ValidServerCredentials = false;
            this.Close();
        }

        private void LoginForm_Load(object sender, EventArgs e)
        {
            // Only a successful test in this dialog counts as a valid login.
            ConnectionSettings.ValidServerCredentials = false;
            // Adding the types and then setting cmbServerType.Text fires
            // cmbServerType_SelectedIndexChanged. That refills the server and authentication lists
            // before the saved settings below are applied on top.
            cmbServerType.Items.AddRange(ServerTypes);
            if (ApplicationState.AvailableConnections.Count == 0)
                cmbServerType.Text = ServerType.SQLServer;
            var selectedServerType = AuthenticationType.GetServerType(ConnectionSettings.SelectedAuthenticationType);
            // The last used settings are restored only if their server type is offered in this
            // dialog. For example, a SAP connection is ignored when the Sync list does not include
            // that type.
            if (ServerTypes.Contains(selectedServerType))
            {
                cmbServerType.Text = selectedServerType;
                cmbServer.Text = ConnectionSettings.ServerHost;
                cmbAuthentication.Text = AuthenticationType.GetAuthenticationTypeText(ConnectionSettings.SelectedAuthenticationType);
                txtUsername.Text = ConnectionSettings.ServerUser;
                // Looks up the password among the saved connections by host, authentication type
                // and user, because ConnectionSettings alone is not used to fill the password box
                // here.
                var connection = ApplicationState.AvailableConnections.Values.FirstOrDefault(x => x.DataSource == ConnectionSettings.ServerHost && x.SelectedAuthenticationType == ConnectionSettings.SelectedAuthenticationType && x.UserID == ConnectionSettings.ServerUser);
                if (connection != null)
                    txtPassword.Text = connection.Password ?? string.Empty;
                cmbDatabase.DataSource = GetDatabaseNamesFromSelection(ConnectionSettings.Database);
                cmbDatabase.Text = ConnectionSettings.Database;
                IsEncrypt = ConnectionSettings.IsEncrypt;
            }
            else
            {
                cmbServerType.Text = ServerType.SQLServer;
            }

            // Remove mode turns the server box into a pick-only list and locks every other field,
            // so only saved entries can be chosen.
            if (IsInRemoveConnectionMode)
            {
                cmbServer.DropDownStyle = ComboBoxStyle.DropDownList;
                cmbAuthentication.Enabled = false;
                txtUsername.Enabled = false;
                txtPassword.Enabled = false;
                cmbDatabase.Enabled = false;
                btnConnect.Text = @"Remove";
                btnCancel.Text = @"Close";
            }
        }

        /// <summary>
        /// Maps the list position back to an enum value for the current server type. This works
        /// because the list was filled in the order GetAuthenticationTypesByServerType returns.
        /// </summary>
        private void cmbAuthentication_SelectedIndexChanged(object sender, EventArgs e)
        {
            var serverType = cmbServerType.SelectedItem?.ToString();
            var selectedItem = AuthenticationType.GetAuthenticationType(serverType, cmbAuthentication.SelectedIndex);
            ToggleControls(selectedItem);
        }

        /// <summary>
        /// The authentication type is set first because that can fire ToggleControls, which clears
        /// the credentials, the database and IsEncrypt. Setting the user, password, database and
        /// IsEncrypt afterwards keeps the saved values from being wiped.
        /// </summary>
        private void cmbServer_SelectedIndexChanged(object sender, EventArgs e)
        {
            var connection = GetConnectionFromComboBox();
            if (connection != null)
            {
                cmbAuthentication.Text =
                    AuthenticationType.GetAuthenticationTypeText(connection.SelectedAuthenticationType);
                txtUsername.Text = connection.UserID;
                txtPassword.Text = connection.Password;
                cmbDatabase.DataSource = GetDatabaseNamesFromSelection(connection.Database);
                cmbDatabase.Text = connection.Database;
                IsEncrypt = connection.IsEncrypt;
            }
        }

        /// <summary>
        /// Builds the connection against "master" so databases can be listed before one is chosen.
        /// The list is replaced with whatever the server returns.
        /// </summary>
        private async void cmbDatabase_DropDown(object sender, EventArgs e)
        {
            try
            {
                var connection = GetMdmConnection(true);
                StartContinuousProgressBar();
                var databaseNames = await Task.Run(() => GetDatabaseNamesFromServer(connection));
                cmbDatabase.DataSource = databaseNames;
            }
            finally
            {
                ResetProgressBar();
            }
        }

        private void cmbServerType_SelectedIndexChanged(object sender, EventArgs e)
        {
            var serverType = cmbServerType.SelectedItem?.ToString();
            FillServerComboBox(serverType);
            // With no saved servers, selecting index 0 fires ToggleControls so the credential
            // fields match the first authentication method. Otherwise the first saved server's
            // name is put into the box.
            if (cmbServer.Items.Count == 0)
            {
                cmbServer.Text = string.Empty;
                FillAuthenticationComboBox(serverType);
                cmbAuthentication.SelectedIndex = 0;
            }
            else
            {
                FillAuthenticationComboBox(serverType);
                cmbServer.Text = cmbServer.Items[0].ToString();
            }
        }

        /// <summary>
        /// Creates a test provider for the connection's database with an argument of 10 and
        /// validates it. If the provider ends up unencrypted while encryption was requested, both
        /// the connection and the form are downgraded so later saves match what actually worked.
        /// </summary>
        private bool TestConnection(MdmConnection connection)
        {
            var testConnectionProvider =
                ProviderInstanceCreator.CreateTestConnectionProvider(connection, connection.ConnectionDatabase, 10);
            var result = testConnectionProvider.ValidateConnection();
            if (!testConnectionProvider.IsEncrypt && connection.IsEncrypt)
            {
                connection.IsEncrypt = false;
                this.IsEncrypt = false;
            }

            testConnectionProvider.Dispose();
            return result;
        }

        /// <summary>
        /// Copies the connection into ConnectionSettings and the config, then registers it under
        /// the key "DataSource#authTypeNumber". For example, server "db01" with an authentication
        /// value of 2 gives "db01#2". For methods that need no login details, the current Windows
        /// account is saved as the user.
        /// </summary>
        private string StoreLastUsedConnection(MdmConnection connection)
        {
            ConnectionSettings.ServerHost = connection.DataSource;
            ConnectionSettings.ServerUser = AuthenticationType.IsLoginDetailsRequired(connection.SelectedAuthenticationType)
                ? connection.UserID
                : GetWindowsUserName();
            ConnectionSettings.ServerPassword = connection.Password;
            ConnectionSettings.SelectedAuthenticationType = connection.SelectedAuthenticationType;
            ConnectionSettings.Database = connection.Database;
            ConnectionSettings.IsEncrypt = connection.IsEncrypt;
            ApplicationConfig.SetConnectionString(connection.DataSource, connection.SelectedAuthenticationType,
                connection.UserID, connection.Password, connection.Database, IsEncrypt);
            var connectionName = connection.DataSource + "#" + ((int)connection.SelectedAuthenticationType).ToString();
            // A new key is given the next position in AvailableConnectionsIndex. An existing key
            // keeps its position and only has its connection object replaced.
            if (!ApplicationState.AvailableConnections.ContainsKey(connectionName))
            {
                var index = ApplicationState.AvailableConnectionsIndex.Count;
                ApplicationState.AvailableConnections.Add(connectionName, connection);
                ApplicationState.AvailableConnectionsIndex.Add(connectionName, index);
            }
            else
            {
                ApplicationState.AvailableConnections[connectionName] = connection;
            }

            // The key is added to OpenConnections at most once, so reconnecting does not create
            // duplicates.
            if (!ApplicationState.OpenConnections.Contains(connectionName))
            {
                ApplicationState.OpenConnections.Add(connectionName);
            }

            return connectionName;
        }

        /// <summary>
        /// Returns null when the server is blank, when an enabled username is blank, or when an
        /// enabled password is blank. The exception is ActiveDirectoryInteractive, where the
        /// password field holds an optional client ID.
        /// </summary>
        private MdmConnection GetMdmConnection(bool useMaster = false)
        {
            var dataSource = cmbServer.Text;
            var userId = txtUsername.Text;
            var password = txtPassword.Text;
            var serverType = cmbServerType.SelectedItem?.ToString();
            var selectedItem = AuthenticationType.GetAuthenticationType(serverType, cmbAuthentication.SelectedIndex);
            var database = useMaster ? "master" : cmbDatabase.Text;

            if (dataSource == string.Empty
                || (txtUsername.Enabled && userId == string.Empty)
                || (txtPassword.Enabled && password == string.Empty && selectedItem != AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryInteractive))
                return null;
            return new MdmConnection()
            {
                DataSource = dataSource,
                UserID = userId,
                Password = password,
                SelectedAuthenticationType = selectedItem,
                Database = database,
                IsEncrypt = cmbServer.SelectedIndex == -1 || this.IsEncrypt
            };
        }

        private static string GetWindowsUserName()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        private bool IsLoginDetailsRequired()
        {
            var serverType = cmbServerType.SelectedItem?.ToString();
            var selectedItem = AuthenticationType.GetAuthenticationType(serverType, cmbAuthentication.SelectedIndex);
            return AuthenticationType.IsLoginDetailsRequired(selectedItem);
        }

        /// <summary>
        /// Resets the fields for a newly chosen authentication method. Integrated methods prefill
        /// the Windows user name, and all other listed methods start empty. An unlisted method
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private void ToggleControls(AuthenticationType.AuthenticationTypeEnum selectedItem)
        {
            switch (selectedItem)
            {
                case AuthenticationType.AuthenticationTypeEnum.WindowsAuthentication:
                case AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryIntegrated:
                    txtUsername.Text = GetWindowsUserName();
                    txtPassword.Text = @"";
                    break;
                case AuthenticationType.AuthenticationTypeEnum.SqlServerAuthentication:
                case AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryPassword:
                case AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryInteractive:
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    txtUsername.Text = @"";
                    txtPassword.Text = @"";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // In remove mode the fields stay disabled, as set in LoginForm_Load.
            if (!IsInRemoveConnectionMode)
            {
                var isLoginDetailsRequired = IsLoginDetailsRequired();
                lblUsername.Enabled = isLoginDetailsRequired;
                txtUsername.Enabled = isLoginDetailsRequired;
                lblPassword.Enabled = isLoginDetailsRequired;
                txtPassword.Enabled = isLoginDetailsRequired;
            }

            switch (selectedItem)
            {
                case AuthenticationType.AuthenticationTypeEnum.WindowsAuthentication:
                case AuthenticationType.AuthenticationTypeEnum.SqlServerAuthentication:
                case AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryPassword:
                case AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryIntegrated:
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    lblUsername.Text = @"Username";
                    lblPassword.Text = @"Password";
                    break;
                case AuthenticationType.AuthenticationTypeEnum.ActiveDirectoryInteractive:
                    lblUsername.Text = @"Username";
                    lblPassword.Text = @"Opt. Client ID";
                    break;
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    lblUsername.Text = @"HttpPath";
                    lblPassword.Text = @"Token";
                    break;
            }
            // Any previous database choice and encryption downgrade are discarded when the method
            // changes.
            cmbDatabase.Text = string.Empty;
            IsEncrypt = true;
        }

        /// <summary>
        /// Relies on cmbServer holding the same connections, in the same order, that
        /// GetConnectionsByServerType returns. A selected index of -1 or one past the end yields
        /// null.
        /// </summary>
        private MdmConnection GetConnectionFromComboBox()
        {
            var serverType = cmbServerType.SelectedItem?.ToString();
            var connections = GetConnectionsByServerType(serverType);
            return connections.ElementAtOrDefault(cmbServer.SelectedIndex);
        }

        /// <summary>
        /// The list always starts with an empty entry so "no database" can be picked. For example,
        /// "Sales" gives ["", "Sales"], and null or empty gives [""].
        /// </summary>
        private List<string> GetDatabaseNamesFromSelection(string databaseName)
        {
            var databaseNames = new List<string>() { string.Empty };
            if (!string.IsNullOrEmpty(databaseName))
                databaseNames.Add(databaseName);
            return databaseNames;
        }

        /// <summary>
        /// Any failure while listing is swallowed, leaving only the empty entry. Databases flagged
        /// IsAzureSynapse are left out.
        /// </summary>
        private List<string> GetDatabaseNamesFromServer(MdmConnection connection)
        {
            var databaseNames = new List<string>() { string.Empty };
            if (connection != null)
            {
                IDatabaseProvider databaseProvider = null;
                try
                {
                    var defaultDatabase = ServerType.GetDefaultDatabaseName(connection.ServerConnectionType);
                    databaseProvider = ProviderInstanceCreator.CreateDatabaseProvider(connection,
                        defaultDatabase, true);
                    var databases = databaseProvider.GetDatabases();
                    foreach (var item in databases)
                    {
                        if (item.IsAzureSynapse)
                            continue;
                        databaseNames.Add(item.DatabaseName);
                    }
                }
                catch
                {
                }
                finally
                {
                    databaseProvider?.Dispose();
                }
            }
            return databaseNames;
        }

        /// <summary>
        /// Filled in the same order that GetAuthenticationType later uses to turn a SelectedIndex
        /// back into an enum value.
        /// </summary>
        private void FillAuthenticationComboBox(string serverType)
        {
            cmbAuthentication.Items.Clear();
            var authenticationTypes = AuthenticationType.GetAuthenticationTypesByServerType(serverType);
            foreach (var authenticationType in authenticationTypes)
            {
                cmbAuthentication.Items.Add(AuthenticationType.GetAuthenticationTypeText(authenticationType));
            }
        }

        private void FillServerComboBox(string serverType = null)
        {
            cmbServer.Items.Clear();
            var connections = GetConnectionsByServerType(serverType);
            foreach (var connection in connections)
                cmbServer.Items.Add(connection.DataSource);
        }

        /// <summary>
        /// Pairs each saved connection with the text after '#' in its key, filters to the
        /// authentication types of the given server type when one is given, and sorts by that text
        /// as a string. A null or empty serverType returns every saved connection.
        /// </summary>
        private List<MdmConnection> GetConnectionsByServerType(string serverType)
        {
            var connections = ApplicationState.AvailableConnections.Keys.Select(x =>
                new
                {
                    Index = x.Split('#')[1],
                    MdmConnection = ApplicationState.AvailableConnections[x]
                });
            if (!string.IsNullOrEmpty(serverType))
                connections = connections.Where(x =>
                    AuthenticationType.GetAuthenticationTypesByServerType(serverType).Contains(x.MdmConnection
                        .SelectedAuthenticationType));
            return connections.OrderBy(x => x.Index).Select(x => x.MdmConnection).ToList();
        }

        /// <summary>
        /// Marquee style animates on its own, so the Value set here has no effect on the display.
        /// </summary>
        private void StartContinuousProgressBar()
        {
            LoginProgressBar.Visible = true;
            LoginProgressBar.Style = ProgressBarStyle.Marquee;
            LoginProgressBar.Value = 30;
        }

        private void ResetProgressBar()
        {
            LoginProgressBar.Value = 0;
            LoginProgressBar.Style = ProgressBarStyle.Blocks;
            LoginProgressBar.Visible = false;
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Standard form disposal. The designer container is released only on an explicit Dispose,
        /// before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires the events. Enter triggers the connect button, and Escape
        /// or Cancel closes the dialog with DialogResult.Cancel after btnCancel_Click clears the
        /// credentials flag.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblUsername = new Label();
            this.lblPassword = new Label();
            this.txtUsername = new TextBox();
            this.txtPassword = new TextBox();
            this.btnConnect = new Button();
            this.btnCancel = new Button();
            this.lblServer = new Label();
            this.groupBox1 = new GroupBox();
            this.cmbServerType = new ComboBox();
            this.lblServerType = new Label();
            this.cmbDatabase = new ComboBox();
            this.lblDatabase = new Label();
            this.cmbServer = new ComboBox();
            this.lblAuthentication = new Label();
            this.cmbAuthentication = new ComboBox();
            this.LoginProgressBar = new ProgressBar();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new Point(6, 116);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new Size(70, 16);
            this.lblUsername.TabIndex = 2;
            this.lblUsername.Text = "Username";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point(6, 144);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(67, 16);
            this.lblPassword.TabIndex = 3;
            this.lblPassword.Text = "Password";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new Point(110, 113);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new Size(320, 22);
            this.txtUsername.TabIndex = 3;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(110, 141);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(320, 22);
            this.txtPassword.TabIndex = 4;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // btnConnect
            // 
            this.btnConnect.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnConnect.Location = new Point(294, 232);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new Size(75, 31);
            this.btnConnect.TabIndex = 0;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new EventHandler(this.btnConnect_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(375, 232);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 31);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // lblServer
            // 
            this.lblServer.AutoSize = true;
            this.lblServer.Location = new Point(6, 56);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new Size(47, 16);
            this.lblServer.TabIndex = 10;
            this.lblServer.Text = "Server";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbServerType);
            this.groupBox1.Controls.Add(this.lblServerType);
            this.groupBox1.Controls.Add(this.cmbDatabase);
            this.groupBox1.Controls.Add(this.lblDatabase);
            this.groupBox1.Controls.Add(this.cmbServer);
            this.groupBox1.Controls.Add(this.lblAuthentication);
            this.groupBox1.Controls.Add(this.cmbAuthentication);
            this.groupBox1.Controls.Add(this.lblServer);
            this.groupBox1.Controls.Add(this.lblUsername);
            this.groupBox1.Controls.Add(this.lblPassword);
            this.groupBox1.Controls.Add(this.txtUsername);
            this.groupBox1.Controls.Add(this.txtPassword);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(438, 211);
            this.groupBox1.TabIndex = 64;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Authenticate with server";
            // 
            // cmbServerType
            // 
            this.cmbServerType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbServerType.FormattingEnabled = true;
            this.cmbServerType.Location = new Point(110, 23);
            this.cmbServerType.MaxDropDownItems = 20;
            this.cmbServerType.Name = "cmbServerType";
            this.cmbServerType.Size = new Size(320, 24);
            this.cmbServerType.TabIndex = 1;
            this.cmbServerType.SelectedIndexChanged += new EventHandler(this.cmbServerType_SelectedIndexChanged);
            // 
            // lblServerType
            // 
            this.lblServerType.AutoSize = true;
            this.lblServerType.Location = new Point(6, 26);
            this.lblServerType.Name = "lblServerType";
            this.lblServerType.Size = new Size(76, 16);
            this.lblServerType.TabIndex = 67;
            this.lblServerType.Text = "Server type";
            // 
            // cmbDatabase
            // 
            this.cmbDatabase.FormattingEnabled = true;
            this.cmbDatabase.Location = new Point(110, 169);
            this.cmbDatabase.MaxDropDownItems = 20;
            this.cmbDatabase.Name = "cmbDatabase";
            this.cmbDatabase.Size = new Size(320, 24);
            this.cmbDatabase.TabIndex = 5;
            this.cmbDatabase.DropDown += new EventHandler(this.cmbDatabase_DropDown);
            // 
            // lblDatabase
            // 
            this.lblDatabase.AutoSize = true;
            this.lblDatabase.Location = new Point(6, 172);
            this.lblDatabase.Name = "lblDatabase";
            this.lblDatabase.Size = new Size(67, 16);
            this.lblDatabase.TabIndex = 65;
            this.lblDatabase.Text = "Database";
            // 
            // cmbServer
            // 
            this.cmbServer.FormattingEnabled = true;
            this.cmbServer.Location = new Point(110, 53);
            this.cmbServer.MaxDropDownItems = 20;
            this.cmbServer.Name = "cmbServer";
            this.cmbServer.Size = new Size(320, 24);
            this.cmbServer.TabIndex = 0;
            this.cmbServer.SelectedIndexChanged += new EventHandler(this.cmbServer_SelectedIndexChanged);
            // 
            // lblAuthentication
            // 
            this.lblAuthentication.AutoSize = true;
            this.lblAuthentication.Location = new Point(6, 86);
            this.lblAuthentication.Name = "lblAuthentication";
            this.lblAuthentication.Size = new Size(90, 16);
            this.lblAuthentication.TabIndex = 64;
            this.lblAuthentication.Text = "Authentication";
            // 
            // cmbAuthentication
            // 
            this.cmbAuthentication.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbAuthentication.FormattingEnabled = true;
            this.cmbAuthentication.Location = new Point(110, 83);
            this.cmbAuthentication.Name = "cmbAuthentication";
            this.cmbAuthentication.Size = new Size(320, 24);
            this.cmbAuthentication.TabIndex = 2;
            this.cmbAuthentication.SelectedIndexChanged += new EventHandler(this.cmbAuthentication_SelectedIndexChanged);
            // 
            // LoginProgressBar
            // 
            this.LoginProgressBar.Location = new Point(12, 236);
            this.LoginProgressBar.Name = "LoginProgressBar";
            this.LoginProgressBar.Size = new Size(276, 23);
            this.LoginProgressBar.TabIndex = 65;
            this.LoginProgressBar.Visible = false;
            // 
            // LoginForm
            // 
            this.AcceptButton = this.btnConnect;
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(461, 271);
            this.Controls.Add(this.LoginProgressBar);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MaximumSize = new Size(479, 318);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(479, 300);
            this.Name = "LoginForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Connect";
            this.Load += new EventHandler(this.LoginForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Controls created in InitializeComponent. The event handlers above read and write them
        /// directly.
        /// </summary>
        private Label lblUsername;
        private Label lblPassword;
        private TextBox txtUsername;
        private TextBox txtPassword;
        private Button btnConnect;
        private Button btnCancel;
        private Label lblServer;
        private GroupBox groupBox1;
        private Label lblAuthentication;
        private ComboBox cmbAuthentication;
        private ComboBox cmbServer;
        private Label lblDatabase;
        private ComboBox cmbDatabase;
        private Label lblServerType;
        private ComboBox cmbServerType;
        private ProgressBar LoginProgressBar;
    }
}
