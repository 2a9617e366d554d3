/*
 * Picks the query controller for a sheet entry from the authentication type of its connection, so
 * that type alone decides which database back end serves the sheet. The chosen controller is
 * handed the entry itself.
 */
using SyreRo.Controller.Databricks;
using SyreRo.Controller.PostgreSql;
using SyreRo.Controller.Sap;
using SyreRo.Controller.SqlServer;
using SyreRo.Model;
using SyreRo.Model.SheetSettings;

namespace SyreRo.Controller
{
    class ControllerInstanceCreator
    {
        internal static DataQueryController CreateDataQueryController(ManagedSheetEntry se)
        {
            switch (se.Connection.SelectedAuthenticationType)
            {
                case AuthenticationType.AuthenticationTypeEnum.SapServerAuthentication:
                    return new SapDataQueryController(se);
                case AuthenticationType.AuthenticationTypeEnum.PostgresServerAuthentication:
                    return new PostgreSqlDataQueryController(se);
                case AuthenticationType.AuthenticationTypeEnum.DatabricksPatAuthentication:
                    return new DatabricksDataQueryController(se);
            }

            // Any authentication type not matched above falls through to the SQL Server
            // controller.
            return new SqlServerDataQueryController(se);
        }
    }
}
