// Stand-in for the SAP HANA client for .NET (Sap.Data.Hana, Sap.Data.Hana.v4.5.dll from the HANA
// client install; on no package registry). Written from SapProviderBase's calls; only the members it
// uses. No SAP HANA server can be reached from here: opening a connection fails with this exception.

using System;
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// An error reported by the SAP HANA client or server.
    /// </summary>
    [Serializable]
    public class HanaException : DbException
    {
        public HanaException(string message)
            : base(message)
        {
        }
    }
}
