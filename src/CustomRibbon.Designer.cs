namespace SyreRo
{
    partial class CustomRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        private System.ComponentModel.IContainer components = null;

        public CustomRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncherImpl1 = this.Factory.CreateRibbonDialogLauncher();
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncherImpl2 = this.Factory.CreateRibbonDialogLauncher();
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncherImpl3 = this.Factory.CreateRibbonDialogLauncher();
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncherImpl4 = this.Factory.CreateRibbonDialogLauncher();
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncherImpl5 = this.Factory.CreateRibbonDialogLauncher();
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncherImpl6 = this.Factory.CreateRibbonDialogLauncher();
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncherImpl7 = this.Factory.CreateRibbonDialogLauncher();
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncherImpl8 = this.Factory.CreateRibbonDialogLauncher();
            this.tabAddIn = this.Factory.CreateRibbonTab();
            this.grpConnect = this.Factory.CreateRibbonGroup();
            this.btnConnect = this.Factory.CreateRibbonButton();
            this.btnAddConnection = this.Factory.CreateRibbonButton();
            this.btnSelectTable = this.Factory.CreateRibbonButton();
            this.grpSyncData = this.Factory.CreateRibbonGroup();
            this.btnSyncConnect = this.Factory.CreateRibbonSplitButton();
            this.btnSyncConnectMenuItem = this.Factory.CreateRibbonButton();
            this.btnSyncTableSelection = this.Factory.CreateRibbonButton();
            this.btnSyncRestore = this.Factory.CreateRibbonButton();
            this.btnImportFromFile = this.Factory.CreateRibbonButton();
            this.btnExportConnect = this.Factory.CreateRibbonButton();
            this.btnSyncLoadStatistics = this.Factory.CreateRibbonButton();
            this.btnSyncDetailBySelection = this.Factory.CreateRibbonButton();
            this.btnSyncData = this.Factory.CreateRibbonButton();
            this.grpData = this.Factory.CreateRibbonGroup();
            this.btnRefresh = this.Factory.CreateRibbonButton();
            this.btnSave = this.Factory.CreateRibbonButton();
            this.btnDataForm = this.Factory.CreateRibbonButton();
            this.btnDelete = this.Factory.CreateRibbonButton();
            this.grpOptions = this.Factory.CreateRibbonGroup();
            this.btnAddToFavorites = this.Factory.CreateRibbonButton();
            this.tglDropdownHelper = this.Factory.CreateRibbonToggleButton();
            this.menuTableProperties = this.Factory.CreateRibbonMenu();
            this.btnTablePropertiesFilters = this.Factory.CreateRibbonButton();
            this.btnTablePropertiesSorting = this.Factory.CreateRibbonButton();
            this.separator1 = this.Factory.CreateRibbonSeparator();
            this.btnTablePropertiesDisplaySettings = this.Factory.CreateRibbonButton();
            this.menuTablePropertiesDropdownListSettings = this.Factory.CreateRibbonMenu();
            this.btnTablePropertiesTableReferenceSettings = this.Factory.CreateRibbonButton();
            this.btnTablePropertiesSimpleListSettings = this.Factory.CreateRibbonButton();
            this.menuTablePropertiesFreezePane = this.Factory.CreateRibbonMenu();
            this.grpFilter = this.Factory.CreateRibbonGroup();
            this.btnFilterBySelection = this.Factory.CreateRibbonButton();
            this.btnClearAllFilters = this.Factory.CreateRibbonButton();
            this.grpNavigation = this.Factory.CreateRibbonGroup();
            this.menuReferencingForeignKeys = this.Factory.CreateRibbonMenu();
            this.grpHistory = this.Factory.CreateRibbonGroup();
            this.btnViewHistory = this.Factory.CreateRibbonButton();
            this.btnRestoreToSelection = this.Factory.CreateRibbonButton();
            this.grpRefresh = this.Factory.CreateRibbonGroup();
            this.btnRefreshValidationLists = this.Factory.CreateRibbonButton();
            this.grpInfo = this.Factory.CreateRibbonGroup();
            this.btnInfo = this.Factory.CreateRibbonButton();
            this.grpSupport = this.Factory.CreateRibbonGroup();
            this.btnContactSupport = this.Factory.CreateRibbonButton();
            this.btnLicenseKey = this.Factory.CreateRibbonButton();
            this.grpVersion = this.Factory.CreateRibbonGroup();
            this.lblIxsalio = this.Factory.CreateRibbonLabel();
            this.lblVersionInfo = this.Factory.CreateRibbonLabel();
            this.menuAppFlags = this.Factory.CreateRibbonMenu();
            this.cbSaveEmptyValueAsNull = this.Factory.CreateRibbonCheckBox();
            this.cbHideAutoIncrementColumns = this.Factory.CreateRibbonCheckBox();
            this.cbKeepSelectedFiltersAndSortingOnSave = this.Factory.CreateRibbonCheckBox();
            this.cbTrimOnSave = this.Factory.CreateRibbonCheckBox();
            this.cbDisplayNullAsBlank = this.Factory.CreateRibbonCheckBox();
            this.cbShowHiddenTables = this.Factory.CreateRibbonCheckBox();
            this.cbShowMyFavoritesByDefault = this.Factory.CreateRibbonCheckBox();
            this.btnPreloadFilterRowCountThreshold = this.Factory.CreateRibbonButton();
            this.btnRemoveConnections = this.Factory.CreateRibbonButton();
            this.menuExportImportSettings = this.Factory.CreateRibbonMenu();
            this.btnExportSettings = this.Factory.CreateRibbonButton();
            this.btnImportSettings = this.Factory.CreateRibbonButton();
            this.cbShowHiddenColumns = this.Factory.CreateRibbonCheckBox();
            this.lblSupported = this.Factory.CreateRibbonLabel();
            this.tabAddIn.SuspendLayout();
            this.grpConnect.SuspendLayout();
            this.grpSyncData.SuspendLayout();
            this.grpData.SuspendLayout();
            this.grpOptions.SuspendLayout();
            this.grpFilter.SuspendLayout();
            this.grpNavigation.SuspendLayout();
            this.grpHistory.SuspendLayout();
            this.grpRefresh.SuspendLayout();
            this.grpInfo.SuspendLayout();
            this.grpSupport.SuspendLayout();
            this.grpVersion.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabAddIn
            // 
            this.tabAddIn.Groups.Add(this.grpConnect);
            this.tabAddIn.Groups.Add(this.grpSyncData);
            this.tabAddIn.Groups.Add(this.grpData);
            this.tabAddIn.Groups.Add(this.grpOptions);
            this.tabAddIn.Groups.Add(this.grpFilter);
            this.tabAddIn.Groups.Add(this.grpNavigation);
            this.tabAddIn.Groups.Add(this.grpHistory);
            this.tabAddIn.Groups.Add(this.grpRefresh);
            this.tabAddIn.Groups.Add(this.grpInfo);
            this.tabAddIn.Groups.Add(this.grpSupport);
            this.tabAddIn.Groups.Add(this.grpVersion);
            this.tabAddIn.Label = "BRALERIX MDM";
            this.tabAddIn.Name = "tabAddIn";
            // 
            // grpConnect
            // 
            this.grpConnect.Items.Add(this.btnConnect);
            this.grpConnect.Items.Add(this.btnAddConnection);
            this.grpConnect.Items.Add(this.btnSelectTable);
            this.grpConnect.Label = "Connect";
            this.grpConnect.Name = "grpConnect";
            // 
            // btnConnect
            // 
            this.btnConnect.Enabled = false;
            this.btnConnect.Label = "Connect";
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.OfficeImageId = "ConnectToServer";
            this.btnConnect.ShowImage = true;
            this.btnConnect.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnConnect_Click);
            // 
            // btnAddConnection
            // 
            this.btnAddConnection.Label = "Add connection";
            this.btnAddConnection.Name = "btnAddConnection";
            this.btnAddConnection.OfficeImageId = "ConnectToServer";
            this.btnAddConnection.ShowImage = true;
            this.btnAddConnection.Visible = false;
            this.btnAddConnection.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAddConnection_Click);
            // 
            // btnSelectTable
            // 
            this.btnSelectTable.Enabled = false;
            this.btnSelectTable.Label = "Show/Hide Tables";
            this.btnSelectTable.Name = "btnSelectTable";
            this.btnSelectTable.OfficeImageId = "ImportMoreMenu";
            this.btnSelectTable.ShowImage = true;
            this.btnSelectTable.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSelectTable_Click);
            // 
            // grpSyncData
            // 
            this.grpSyncData.DialogLauncher = ribbonDialogLauncherImpl1;
            this.grpSyncData.Items.Add(this.btnSyncConnect);
            this.grpSyncData.Items.Add(this.btnSyncLoadStatistics);
            this.grpSyncData.Items.Add(this.btnSyncDetailBySelection);
            this.grpSyncData.Items.Add(this.btnSyncData);
            this.grpSyncData.Label = "Sync";
            this.grpSyncData.Name = "grpSyncData";
            // 
            // btnSyncConnect
            // 
            this.btnSyncConnect.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSyncConnect.Items.Add(this.btnSyncConnectMenuItem);
            this.btnSyncConnect.Items.Add(this.btnSyncTableSelection);
            this.btnSyncConnect.Items.Add(this.btnSyncRestore);
            this.btnSyncConnect.Items.Add(this.btnImportFromFile);
            this.btnSyncConnect.Items.Add(this.btnExportConnect);
            this.btnSyncConnect.Label = "Sync Connect";
            this.btnSyncConnect.Name = "btnSyncConnect";
            this.btnSyncConnect.OfficeImageId = "DatabaseCopyDatabaseFile";
            this.btnSyncConnect.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSyncConnect_Click);
            // 
            // btnSyncConnectMenuItem
            // 
            this.btnSyncConnectMenuItem.Label = "Sync Connect";
            this.btnSyncConnectMenuItem.Name = "btnSyncConnectMenuItem";
            this.btnSyncConnectMenuItem.OfficeImageId = "DatabaseCopyDatabaseFile";
            this.btnSyncConnectMenuItem.ShowImage = true;
            this.btnSyncConnectMenuItem.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSyncConnectMenuItem_Click);
            // 
            // btnSyncTableSelection
            // 
            this.btnSyncTableSelection.Enabled = false;
            this.btnSyncTableSelection.Label = "Sync by Selection";
            this.btnSyncTableSelection.Name = "btnSyncTableSelection";
            this.btnSyncTableSelection.OfficeImageId = "DatabaseAnalyzeTable";
            this.btnSyncTableSelection.ShowImage = true;
            this.btnSyncTableSelection.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSyncTableSelection_Click);
            // 
            // btnSyncRestore
            // 
            this.btnSyncRestore.Label = "Sync Restore";
            this.btnSyncRestore.Name = "btnSyncRestore";
            this.btnSyncRestore.OfficeImageId = "ServerRestoreSqlDatabase";
            this.btnSyncRestore.ShowImage = true;
            this.btnSyncRestore.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSyncRestore_Click);
            // 
            // btnImportFromFile
            // 
            this.btnImportFromFile.Label = "Import from File";
            this.btnImportFromFile.Name = "btnImportFromFile";
            this.btnImportFromFile.OfficeImageId = "SourceControlAddDatabase";
            this.btnImportFromFile.ShowImage = true;
            this.btnImportFromFile.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnImportFromFile_Click);
            // 
            // btnExportConnect
            // 
            this.btnExportConnect.Label = "Export to File(s)";
            this.btnExportConnect.Name = "btnExportConnect";
            this.btnExportConnect.OfficeImageId = "FileBackUpSqlDatabase";
            this.btnExportConnect.ShowImage = true;
            this.btnExportConnect.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnExportConnect_Click);
            // 
            // btnSyncLoadStatistics
            // 
            this.btnSyncLoadStatistics.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSyncLoadStatistics.Label = "Load Statistics";
            this.btnSyncLoadStatistics.Name = "btnSyncLoadStatistics";
            this.btnSyncLoadStatistics.OfficeImageId = "DatabaseLinedTableManager";
            this.btnSyncLoadStatistics.ShowImage = true;
            this.btnSyncLoadStatistics.Visible = false;
            this.btnSyncLoadStatistics.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSyncLoadStatistics_Click);
            // 
            // btnSyncDetailBySelection
            // 
            this.btnSyncDetailBySelection.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSyncDetailBySelection.Label = "Detail by Selection";
            this.btnSyncDetailBySelection.Name = "btnSyncDetailBySelection";
            this.btnSyncDetailBySelection.OfficeImageId = "SourceControlShowDifferences";
            this.btnSyncDetailBySelection.ShowImage = true;
            this.btnSyncDetailBySelection.Visible = false;
            this.btnSyncDetailBySelection.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSyncDetailBySelection_Click);
            // 
            // btnSyncData
            // 
            this.btnSyncData.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSyncData.Label = "Sync";
            this.btnSyncData.Name = "btnSyncData";
            this.btnSyncData.OfficeImageId = "DataAutomaticallyLink";
            this.btnSyncData.ShowImage = true;
            this.btnSyncData.Visible = false;
            this.btnSyncData.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSyncData_Click);
            // 
            // grpData
            // 
            this.grpData.Items.Add(this.btnRefresh);
            this.grpData.Items.Add(this.btnSave);
            this.grpData.Items.Add(this.btnDataForm);
            this.grpData.Items.Add(this.btnDelete);
            this.grpData.Label = "Manage Data";
            this.grpData.Name = "grpData";
            // 
            // btnRefresh
            // 
            this.btnRefresh.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnRefresh.Enabled = false;
            this.btnRefresh.Label = "Refresh";
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.OfficeImageId = "DataRefreshAll";
            this.btnRefresh.ScreenTip = "Refresh sheet";
            this.btnRefresh.ShowImage = true;
            this.btnRefresh.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnRefresh_Click);
            // 
            // btnSave
            // 
            this.btnSave.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSave.Enabled = false;
            this.btnSave.Label = "Save";
            this.btnSave.Name = "btnSave";
            this.btnSave.OfficeImageId = "FileSave";
            this.btnSave.ScreenTip = "Save changes";
            this.btnSave.ShowImage = true;
            this.btnSave.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSave_Click);
            // 
            // btnDataForm
            // 
            this.btnDataForm.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnDataForm.Enabled = false;
            this.btnDataForm.Label = "Data Form";
            this.btnDataForm.Name = "btnDataForm";
            this.btnDataForm.OfficeImageId = "TablePropertiesDialog";
            this.btnDataForm.ScreenTip = "Data Form";
            this.btnDataForm.ShowImage = true;
            this.btnDataForm.SuperTip = "Browse, insert or delete records via a dialog box.";
            this.btnDataForm.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnDataForm_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnDelete.Enabled = false;
            this.btnDelete.Label = "Delete Rows";
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.OfficeImageId = "CellsDelete";
            this.btnDelete.ScreenTip = "Delete selected rows";
            this.btnDelete.ShowImage = true;
            this.btnDelete.SuperTip = "Warning: this operation applies changes instantly and changes cannot be undone.";
            this.btnDelete.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnDelete_Click);
            // 
            // grpOptions
            // 
            this.grpOptions.DialogLauncher = ribbonDialogLauncherImpl2;
            this.grpOptions.Items.Add(this.btnAddToFavorites);
            this.grpOptions.Items.Add(this.tglDropdownHelper);
            this.grpOptions.Items.Add(this.menuTableProperties);
            this.grpOptions.Label = "Options";
            this.grpOptions.Name = "grpOptions";
            // 
            // btnAddToFavorites
            // 
            this.btnAddToFavorites.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnAddToFavorites.Enabled = false;
            this.btnAddToFavorites.Label = "Add to Favorites";
            this.btnAddToFavorites.Name = "btnAddToFavorites";
            this.btnAddToFavorites.OfficeImageId = "AddToFavorites";
            this.btnAddToFavorites.ScreenTip = "Add to Favorites";
            this.btnAddToFavorites.ShowImage = true;
            this.btnAddToFavorites.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAddToFavorites_Click);
            // 
            // tglDropdownHelper
            // 
            this.tglDropdownHelper.Checked = true;
            this.tglDropdownHelper.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.tglDropdownHelper.Enabled = false;
            this.tglDropdownHelper.Label = "Disable Dropdowns";
            this.tglDropdownHelper.Name = "tglDropdownHelper";
            this.tglDropdownHelper.OfficeImageId = "DatasheetColumnLookup";
            this.tglDropdownHelper.ScreenTip = "Enables or disables the dropdown helper task pane.";
            this.tglDropdownHelper.ShowImage = true;
            this.tglDropdownHelper.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.tglDropdownHelper_Click);
            // 
            // menuTableProperties
            // 
            this.menuTableProperties.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.menuTableProperties.Enabled = false;
            this.menuTableProperties.Items.Add(this.btnTablePropertiesFilters);
            this.menuTableProperties.Items.Add(this.btnTablePropertiesSorting);
            this.menuTableProperties.Items.Add(this.separator1);
            this.menuTableProperties.Items.Add(this.btnTablePropertiesDisplaySettings);
            this.menuTableProperties.Items.Add(this.menuTablePropertiesDropdownListSettings);
            this.menuTableProperties.Items.Add(this.menuTablePropertiesFreezePane);
            this.menuTableProperties.Label = "Table Properties";
            this.menuTableProperties.Name = "menuTableProperties";
            this.menuTableProperties.OfficeImageId = "TableDesign";
            this.menuTableProperties.ShowImage = true;
            // 
            // btnTablePropertiesFilters
            // 
            this.btnTablePropertiesFilters.Label = "Filters";
            this.btnTablePropertiesFilters.Name = "btnTablePropertiesFilters";
            this.btnTablePropertiesFilters.OfficeImageId = "AdvancedFilterDialog";
            this.btnTablePropertiesFilters.ShowImage = true;
            this.btnTablePropertiesFilters.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnTablePropertiesFilters_Click);
            // 
            // btnTablePropertiesSorting
            // 
            this.btnTablePropertiesSorting.Label = "Sorting";
            this.btnTablePropertiesSorting.Name = "btnTablePropertiesSorting";
            this.btnTablePropertiesSorting.OfficeImageId = "ShowSortTableRowsDialog";
            this.btnTablePropertiesSorting.ShowImage = true;
            this.btnTablePropertiesSorting.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnTablePropertiesSorting_Click);
            // 
            // separator1
            // 
            this.separator1.Name = "separator1";
            // 
            // btnTablePropertiesDisplaySettings
            // 
            this.btnTablePropertiesDisplaySettings.Label = "Display Settings";
            this.btnTablePropertiesDisplaySettings.Name = "btnTablePropertiesDisplaySettings";
            this.btnTablePropertiesDisplaySettings.OfficeImageId = "ColumnListSetting";
            this.btnTablePropertiesDisplaySettings.ShowImage = true;
            this.btnTablePropertiesDisplaySettings.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnTablePropertiesDisplaySettings_Click);
            // 
            // menuTablePropertiesDropdownListSettings
            // 
            this.menuTablePropertiesDropdownListSettings.Dynamic = true;
            this.menuTablePropertiesDropdownListSettings.Items.Add(this.btnTablePropertiesTableReferenceSettings);
            this.menuTablePropertiesDropdownListSettings.Items.Add(this.btnTablePropertiesSimpleListSettings);
            this.menuTablePropertiesDropdownListSettings.Label = "DropdownList Settings";
            this.menuTablePropertiesDropdownListSettings.Name = "menuTablePropertiesDropdownListSettings";
            this.menuTablePropertiesDropdownListSettings.OfficeImageId = "WebControlDropDownBox";
            this.menuTablePropertiesDropdownListSettings.ShowImage = true;
            // 
            // btnTablePropertiesTableReferenceSettings
            // 
            this.btnTablePropertiesTableReferenceSettings.Label = "Table Reference Lists";
            this.btnTablePropertiesTableReferenceSettings.Name = "btnTablePropertiesTableReferenceSettings";
            this.btnTablePropertiesTableReferenceSettings.ShowImage = true;
            this.btnTablePropertiesTableReferenceSettings.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnTablePropertiesTableReferenceSettings_Click);
            // 
            // btnTablePropertiesSimpleListSettings
            // 
            this.btnTablePropertiesSimpleListSettings.Label = "Simple Lists";
            this.btnTablePropertiesSimpleListSettings.Name = "btnTablePropertiesSimpleListSettings";
            this.btnTablePropertiesSimpleListSettings.ShowImage = true;
            this.btnTablePropertiesSimpleListSettings.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnTablePropertiesSimpleListSettings_Click);
            // 
            // menuTablePropertiesFreezePane
            // 
            this.menuTablePropertiesFreezePane.Dynamic = true;
            this.menuTablePropertiesFreezePane.Label = "Freeze Column";
            this.menuTablePropertiesFreezePane.Name = "menuTablePropertiesFreezePane";
            this.menuTablePropertiesFreezePane.OfficeImageId = "RecordsFreezeColumns";
            this.menuTablePropertiesFreezePane.ShowImage = true;
            // 
            // grpFilter
            // 
            this.grpFilter.DialogLauncher = ribbonDialogLauncherImpl3;
            this.grpFilter.Items.Add(this.btnFilterBySelection);
            this.grpFilter.Items.Add(this.btnClearAllFilters);
            this.grpFilter.Label = "Filter";
            this.grpFilter.Name = "grpFilter";
            // 
            // btnFilterBySelection
            // 
            this.btnFilterBySelection.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnFilterBySelection.Enabled = false;
            this.btnFilterBySelection.Label = "Filter by Selection";
            this.btnFilterBySelection.Name = "btnFilterBySelection";
            this.btnFilterBySelection.OfficeImageId = "FilterBySelection";
            this.btnFilterBySelection.ShowImage = true;
            this.btnFilterBySelection.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnFilterBySelection_Click);
            // 
            // btnClearAllFilters
            // 
            this.btnClearAllFilters.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnClearAllFilters.Enabled = false;
            this.btnClearAllFilters.Label = "Clear all Filters";
            this.btnClearAllFilters.Name = "btnClearAllFilters";
            this.btnClearAllFilters.OfficeImageId = "FilterClearAllFilters";
            this.btnClearAllFilters.ShowImage = true;
            this.btnClearAllFilters.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnClearAllFilters_Click);
            // 
            // grpNavigation
            // 
            this.grpNavigation.DialogLauncher = ribbonDialogLauncherImpl4;
            this.grpNavigation.Items.Add(this.menuReferencingForeignKeys);
            this.grpNavigation.Label = "Navigation";
            this.grpNavigation.Name = "grpNavigation";
            this.grpNavigation.Visible = false;
            // 
            // menuReferencingForeignKeys
            // 
            this.menuReferencingForeignKeys.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.menuReferencingForeignKeys.Dynamic = true;
            this.menuReferencingForeignKeys.Label = "Navigate to Reference";
            this.menuReferencingForeignKeys.Name = "menuReferencingForeignKeys";
            this.menuReferencingForeignKeys.OfficeImageId = "TableFind";
            this.menuReferencingForeignKeys.ShowImage = true;
            // 
            // grpHistory
            // 
            this.grpHistory.DialogLauncher = ribbonDialogLauncherImpl5;
            this.grpHistory.Items.Add(this.btnViewHistory);
            this.grpHistory.Items.Add(this.btnRestoreToSelection);
            this.grpHistory.Label = "History";
            this.grpHistory.Name = "grpHistory";
            this.grpHistory.Visible = false;
            // 
            // btnViewHistory
            // 
            this.btnViewHistory.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnViewHistory.Label = "View History by Selection";
            this.btnViewHistory.Name = "btnViewHistory";
            this.btnViewHistory.OfficeImageId = "SourceControlShowDifferences";
            this.btnViewHistory.ShowImage = true;
            this.btnViewHistory.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnViewHistory_Click);
            // 
            // btnRestoreToSelection
            // 
            this.btnRestoreToSelection.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnRestoreToSelection.Label = "Restore to Selection";
            this.btnRestoreToSelection.Name = "btnRestoreToSelection";
            this.btnRestoreToSelection.OfficeImageId = "SourceControlUndoCheckOut";
            this.btnRestoreToSelection.ShowImage = true;
            this.btnRestoreToSelection.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnRestoreToSelection_Click);
            // 
            // grpRefresh
            // 
            this.grpRefresh.DialogLauncher = ribbonDialogLauncherImpl6;
            this.grpRefresh.Items.Add(this.btnRefreshValidationLists);
            this.grpRefresh.Label = "Refresh";
            this.grpRefresh.Name = "grpRefresh";
            this.grpRefresh.Visible = false;
            // 
            // btnRefreshValidationLists
            // 
            this.btnRefreshValidationLists.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnRefreshValidationLists.Label = "Refresh Dropdowns";
            this.btnRefreshValidationLists.Name = "btnRefreshValidationLists";
            this.btnRefreshValidationLists.OfficeImageId = "FormControlListBox";
            this.btnRefreshValidationLists.ShowImage = true;
            this.btnRefreshValidationLists.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnRefreshValidationLists_Click);
            // 
            // grpInfo
            // 
            this.grpInfo.DialogLauncher = ribbonDialogLauncherImpl7;
            this.grpInfo.Items.Add(this.btnInfo);
            this.grpInfo.Label = "Info";
            this.grpInfo.Name = "grpInfo";
            this.grpInfo.Visible = false;
            // 
            // btnInfo
            // 
            this.btnInfo.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnInfo.Label = "Info";
            this.btnInfo.Name = "btnInfo";
            this.btnInfo.OfficeImageId = "Help";
            this.btnInfo.ShowImage = true;
            this.btnInfo.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnInfo_Click);
            // 
            // grpSupport
            // 
            this.grpSupport.DialogLauncher = ribbonDialogLauncherImpl8;
            this.grpSupport.Items.Add(this.btnContactSupport);
            this.grpSupport.Items.Add(this.btnLicenseKey);
            this.grpSupport.Label = "Support";
            this.grpSupport.Name = "grpSupport";
            // 
            // btnContactSupport
            // 
            this.btnContactSupport.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnContactSupport.Label = "Contact Support";
            this.btnContactSupport.Name = "btnContactSupport";
            this.btnContactSupport.OfficeImageId = "FileNewEmail";
            this.btnContactSupport.ShowImage = true;
            this.btnContactSupport.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnContactSupport_Click);
            // 
            // btnLicenseKey
            // 
            this.btnLicenseKey.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnLicenseKey.Label = "License Info";
            this.btnLicenseKey.Name = "btnLicenseKey";
            this.btnLicenseKey.OfficeImageId = "AdpDiagramKeys";
            this.btnLicenseKey.ShowImage = true;
            this.btnLicenseKey.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnLicenseKey_Click);
            // 
            // grpVersion
            // 
            this.grpVersion.Items.Add(this.lblIxsalio);
            this.grpVersion.Items.Add(this.lblVersionInfo);
            this.grpVersion.Items.Add(this.menuAppFlags);
            this.grpVersion.Items.Add(this.lblSupported);
            this.grpVersion.Label = "Version";
            this.grpVersion.Name = "grpVersion";
            // 
            // lblIxsalio
            // 
            this.lblIxsalio.Label = "Developed by ixsalio";
            this.lblIxsalio.Name = "lblIxsalio";
            // 
            // lblVersionInfo
            // 
            this.lblVersionInfo.Label = "(version information)";
            this.lblVersionInfo.Name = "lblVersionInfo";
            // 
            // menuAppFlags
            // 
            this.menuAppFlags.Items.Add(this.cbSaveEmptyValueAsNull);
            this.menuAppFlags.Items.Add(this.cbHideAutoIncrementColumns);
            this.menuAppFlags.Items.Add(this.cbKeepSelectedFiltersAndSortingOnSave);
            this.menuAppFlags.Items.Add(this.cbTrimOnSave);
            this.menuAppFlags.Items.Add(this.cbDisplayNullAsBlank);
            this.menuAppFlags.Items.Add(this.cbShowHiddenTables);
            this.menuAppFlags.Items.Add(this.cbShowHiddenColumns);
            this.menuAppFlags.Items.Add(this.cbShowMyFavoritesByDefault);
            this.menuAppFlags.Items.Add(this.btnPreloadFilterRowCountThreshold);
            this.menuAppFlags.Items.Add(this.btnRemoveConnections);
            this.menuAppFlags.Items.Add(this.menuExportImportSettings);
            this.menuAppFlags.Label = "Settings";
            this.menuAppFlags.Name = "menuAppFlags";
            this.menuAppFlags.OfficeImageId = "CurrentViewSettings";
            this.menuAppFlags.ShowImage = true;
            // 
            // cbSaveEmptyValueAsNull
            // 
            this.cbSaveEmptyValueAsNull.Label = "Save empty value as NULL";
            this.cbSaveEmptyValueAsNull.Name = "cbSaveEmptyValueAsNull";
            this.cbSaveEmptyValueAsNull.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.cbSaveEmptyValueAsNull_Click);
            // 
            // cbHideAutoIncrementColumns
            // 
            this.cbHideAutoIncrementColumns.Label = "Hide Auto Increment Columns";
            this.cbHideAutoIncrementColumns.Name = "cbHideAutoIncrementColumns";
            this.cbHideAutoIncrementColumns.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.cbHideAutoIncrementColumns_Click);
            // 
            // cbKeepSelectedFiltersAndSortingOnSave
            // 
            this.cbKeepSelectedFiltersAndSortingOnSave.Label = "Keep Filters/Sorting on Save/Delete";
            this.cbKeepSelectedFiltersAndSortingOnSave.Name = "cbKeepSelectedFiltersAndSortingOnSave";
            this.cbKeepSelectedFiltersAndSortingOnSave.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.cbKeepSelectedFiltersAndSortingOnSave_Click);
            // 
            // cbTrimOnSave
            // 
            this.cbTrimOnSave.Label = "Trim on Save";
            this.cbTrimOnSave.Name = "cbTrimOnSave";
            this.cbTrimOnSave.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.cbTrimOnSave_Click);
            // 
            // cbDisplayNullAsBlank
            // 
            this.cbDisplayNullAsBlank.Checked = true;
            this.cbDisplayNullAsBlank.Label = "Display NULL as Blank";
            this.cbDisplayNullAsBlank.Name = "cbDisplayNullAsBlank";
            this.cbDisplayNullAsBlank.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.cbDisplayNullAsBlank_Click);
            // 
            // cbShowHiddenTables
            // 
            this.cbShowHiddenTables.Label = "Show Hidden Tables";
            this.cbShowHiddenTables.Name = "cbShowHiddenTables";
            this.cbShowHiddenTables.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.cbShowHiddenTables_Click);
            // 
            // cbShowMyFavoritesByDefault
            // 
            this.cbShowMyFavoritesByDefault.Label = "Show My Favorites by default";
            this.cbShowMyFavoritesByDefault.Name = "cbShowMyFavoritesByDefault";
            this.cbShowMyFavoritesByDefault.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.cbShowMyFavoritesByDefault_Click);
            // 
            // btnPreloadFilterRowCountThreshold
            // 
            this.btnPreloadFilterRowCountThreshold.Label = "Preload Filter RowCount Threshold...";
            this.btnPreloadFilterRowCountThreshold.Name = "btnPreloadFilterRowCountThreshold";
            this.btnPreloadFilterRowCountThreshold.ShowImage = true;
            this.btnPreloadFilterRowCountThreshold.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnPreloadFilterRowCountThreshold_Click);
            // 
            // btnRemoveConnections
            // 
            this.btnRemoveConnections.Label = "Remove Existing Connection(s)...";
            this.btnRemoveConnections.Name = "btnRemoveConnections";
            this.btnRemoveConnections.ShowImage = true;
            this.btnRemoveConnections.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnRemoveConnections_Click);
            // 
            // menuExportImportSettings
            // 
            this.menuExportImportSettings.Items.Add(this.btnExportSettings);
            this.menuExportImportSettings.Items.Add(this.btnImportSettings);
            this.menuExportImportSettings.Label = "Export / Import Settings";
            this.menuExportImportSettings.Name = "menuExportImportSettings";
            this.menuExportImportSettings.ShowImage = true;
            // 
            // btnExportSettings
            // 
            this.btnExportSettings.Label = "Export Settings...";
            this.btnExportSettings.Name = "btnExportSettings";
            this.btnExportSettings.ShowImage = true;
            this.btnExportSettings.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnExportSettings_Click);
            // 
            // btnImportSettings
            // 
            this.btnImportSettings.Label = "Import Settings...";
            this.btnImportSettings.Name = "btnImportSettings";
            this.btnImportSettings.ShowImage = true;
            this.btnImportSettings.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnImportSettings_Click);
            // 
            // cbShowHiddenColumns
            // 
            this.cbShowHiddenColumns.Label = "Show Hidden Columns";
            this.cbShowHiddenColumns.Name = "cbShowHiddenColumns";
            this.cbShowHiddenColumns.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.cbShowHiddenColumns_Click);
            // 
            // lblSupported
            // 
            this.lblSupported.Label = "(warning supported office version)";
            this.lblSupported.Name = "lblSupported";
            // 
            // CustomRibbon
            // 
            this.Name = "CustomRibbon";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(this.tabAddIn);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.CustomRibbon_Load);
            this.tabAddIn.ResumeLayout(false);
            this.tabAddIn.PerformLayout();
            this.grpConnect.ResumeLayout(false);
            this.grpConnect.PerformLayout();
            this.grpSyncData.ResumeLayout(false);
            this.grpSyncData.PerformLayout();
            this.grpData.ResumeLayout(false);
            this.grpData.PerformLayout();
            this.grpOptions.ResumeLayout(false);
            this.grpOptions.PerformLayout();
            this.grpFilter.ResumeLayout(false);
            this.grpFilter.PerformLayout();
            this.grpNavigation.ResumeLayout(false);
            this.grpNavigation.PerformLayout();
            this.grpHistory.ResumeLayout(false);
            this.grpHistory.PerformLayout();
            this.grpRefresh.ResumeLayout(false);
            this.grpRefresh.PerformLayout();
            this.grpInfo.ResumeLayout(false);
            this.grpInfo.PerformLayout();
            this.grpSupport.ResumeLayout(false);
            this.grpSupport.PerformLayout();
            this.grpVersion.ResumeLayout(false);
            this.grpVersion.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabAddIn;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpConnect;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpData;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpVersion;
        internal Microsoft.Office.Tools.Ribbon.RibbonLabel lblVersionInfo;
        internal Microsoft.Office.Tools.Ribbon.RibbonLabel lblIxsalio;
        internal Microsoft.Office.Tools.Ribbon.RibbonLabel lblSupported;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpOptions;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpInfo;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox cbSaveEmptyValueAsNull;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox cbHideAutoIncrementColumns;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpSupport;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox cbKeepSelectedFiltersAndSortingOnSave;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpFilter;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox cbTrimOnSave;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpRefresh;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox cbShowHiddenTables;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpNavigation;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox cbDisplayNullAsBlank;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox cbShowMyFavoritesByDefault;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpHistory;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpSyncData;
        internal Microsoft.Office.Tools.Ribbon.RibbonSeparator separator1;
        internal Microsoft.Office.Tools.Ribbon.RibbonCheckBox cbShowHiddenColumns;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAddConnection;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAddToFavorites;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnClearAllFilters;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnConnect;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnContactSupport;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnDataForm;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnDelete;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnExportConnect;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnExportSettings;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnFilterBySelection;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnImportFromFile;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnImportSettings;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnInfo;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnLicenseKey;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnPreloadFilterRowCountThreshold;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRefresh;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRefreshValidationLists;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRemoveConnections;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRestoreToSelection;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSave;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSelectTable;
        internal Microsoft.Office.Tools.Ribbon.RibbonSplitButton btnSyncConnect;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSyncConnectMenuItem;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSyncData;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSyncDetailBySelection;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSyncLoadStatistics;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSyncRestore;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSyncTableSelection;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTablePropertiesDisplaySettings;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTablePropertiesFilters;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTablePropertiesSimpleListSettings;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTablePropertiesSorting;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTablePropertiesTableReferenceSettings;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnViewHistory;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuAppFlags;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuExportImportSettings;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuReferencingForeignKeys;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuTableProperties;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuTablePropertiesDropdownListSettings;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuTablePropertiesFreezePane;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton tglDropdownHelper;
    }

    partial class ThisRibbonCollection
    {
        internal CustomRibbon CustomRibbon
        {
            get { return this.GetRibbon<CustomRibbon>(); }
        }
    }
}
