/*
 * Base contract with a read-only DbConnection that the derived provider contracts share.
 */
using System.Data.Common;

namespace SyreRo.DataAccess
{
    internal interface IMdmDataProvider
    {
        DbConnection Connection { get; }
    }
}
