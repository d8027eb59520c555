// Stand-in for SQL Server Compact's SqlCeParameter and its collection.
using System.Collections.Generic;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameter
    {
        private static readonly Dictionary<DbType, SqlDbType> SqlTypes = new Dictionary<DbType, SqlDbType>
        {
            [DbType.AnsiString] = SqlDbType.VarChar,
            [DbType.AnsiStringFixedLength] = SqlDbType.Char,
            [DbType.String] = SqlDbType.NVarChar,
            [DbType.StringFixedLength] = SqlDbType.NChar,
            [DbType.Binary] = SqlDbType.VarBinary,
            [DbType.Boolean] = SqlDbType.Bit,
            [DbType.Byte] = SqlDbType.TinyInt,
            [DbType.Int16] = SqlDbType.SmallInt,
            [DbType.Int32] = SqlDbType.Int,
            [DbType.Int64] = SqlDbType.BigInt,
            [DbType.Single] = SqlDbType.Real,
            [DbType.Double] = SqlDbType.Float,
            [DbType.Decimal] = SqlDbType.Decimal,
            [DbType.Currency] = SqlDbType.Money,
            [DbType.Date] = SqlDbType.DateTime,
            [DbType.DateTime] = SqlDbType.DateTime,
            [DbType.Guid] = SqlDbType.UniqueIdentifier
        };

        public string ParameterName { get; set; }

        public string SourceColumn { get; set; }

        public object Value { get; set; }

        public DbType DbType { get; set; } = DbType.String;

        /// <summary>
        /// The SQL Server type that stands for DbType; a DbType with no such type fails.
        /// </summary>
        public SqlDbType SqlDbType
        {
            get
            {
                if (!SqlTypes.TryGetValue(DbType, out var type))
                {
                    throw new ArgumentException($"No SqlDbType maps from DbType {DbType}.");
                }

                return type;
            }
        }
    }

    public sealed class SqlCeParameterCollection : List<SqlCeParameter>
    {
        /// <summary>
        /// A parameter that the adapter fills from sourceColumn of each row it saves.
        /// </summary>
        public SqlCeParameter Add(string parameterName, SqlDbType dbType, int size, string sourceColumn)
        {
            var parameter = new SqlCeParameter { ParameterName = parameterName, SourceColumn = sourceColumn };
            Add(parameter);
            return parameter;
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqlCeParameter { ParameterName = parameterName, Value = value };
            Add(parameter);
            return parameter;
        }
    }
}
