// Stand-in for the SAP HANA client for .NET (Sap.Data.Hana, Sap.Data.Hana.v4.5.dll from the HANA
// client install; on no package registry). Written from SapProviderBase's calls; only the members it
// uses.

using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Fills DataTables from a HanaCommand. Like every DbDataAdapter it opens a closed connection
    /// for the fill and closes it again.
    /// </summary>
    public sealed class HanaDataAdapter : DbDataAdapter
    {
        public HanaDataAdapter(HanaCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
