// Stand-in for the SAP HANA client for .NET (Sap.Data.Hana, Sap.Data.Hana.v4.5.dll from the HANA
// client install; on no package registry). Written from SapProviderBase's calls; only the members it
// uses.

using System;
using System.Data;
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <summary>
    /// A value bound to a "?" marker of a HanaCommand. Unless set, its DbType follows the value.
    /// </summary>
    public sealed class HanaParameter : DbParameter
    {
        private DbType? _dbType;
        private object _value;

        public HanaParameter()
        {
        }

        public HanaParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public override DbType DbType
        {
            get { return _dbType ?? GetDbType(_value); }
            set { _dbType = value; }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override void ResetDbType()
        {
            _dbType = null;
        }

        /// <summary>
        /// The type a value is sent as; null and DBNull are sent as a NULL string.
        /// </summary>
        private static DbType GetDbType(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                case string _:
                    return DbType.String;
                case DateTime _:
                    return DbType.DateTime;
                case DateTimeOffset _:
                    return DbType.DateTimeOffset;
                case TimeSpan _:
                    return DbType.Time;
                case bool _:
                    return DbType.Boolean;
                case byte _:
                    return DbType.Byte;
                case short _:
                    return DbType.Int16;
                case int _:
                    return DbType.Int32;
                case long _:
                    return DbType.Int64;
                case decimal _:
                    return DbType.Decimal;
                case float _:
                    return DbType.Single;
                case double _:
                    return DbType.Double;
                case Guid _:
                    return DbType.Guid;
                case byte[] _:
                    return DbType.Binary;
                default:
                    return DbType.Object;
            }
        }
    }
}
