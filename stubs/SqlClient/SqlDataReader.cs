// Stands in for System.Data.SqlClient.SqlDataReader (SQL Server): reads an Npgsql result (or a batch's buffered results), converting each value
// to the type the getter asks for (bit and tinyint columns are smallint in PostgreSQL).
using System;
using System.Data;
using System.Globalization;
using System.Data.Common;
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlDataReader : IDisposable
    {
        internal DbDataReader Inner;
        NpgsqlCommand mCommand;

        internal SqlDataReader(DbDataReader inner, NpgsqlCommand command)
        {
            Inner = inner;
            mCommand = command;
        }

        public bool Read() { return Inner.Read(); }
        public bool NextResult() { return Inner.NextResult(); }
        public bool HasRows { get { return Inner.HasRows; } }
        public bool IsClosed { get { return Inner.IsClosed; } }
        public int FieldCount { get { return Inner.FieldCount; } }
        public int RecordsAffected { get { return Inner.RecordsAffected; } }

        public void Close()
        {
            Inner.Close();
            if (mCommand != null) mCommand.Dispose();
        }

        public void Dispose() { Close(); }

        public object this[int i] { get { return GetValue(i); } }
        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public int GetOrdinal(string name) { return Inner.GetOrdinal(name); }
        public string GetName(int i) { return Inner.GetName(i); }
        public bool IsDBNull(int i) { return Inner.IsDBNull(i); }
        public object GetValue(int i) { return Inner.GetValue(i); }

        static CultureInfo Inv { get { return CultureInfo.InvariantCulture; } }

        /// <summary>
        /// Each typed getter converts the value through Convert, so GetBoolean on a smallint 1
        /// gives true and GetInt32 on a numeric string parses it, where SqlClient throws
        /// InvalidCastException when the column's type does not match.
        /// </summary>
        public string GetString(int i) { return Convert.ToString(GetValue(i), Inv); }
        public bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i), Inv); }
        public byte GetByte(int i) { return Convert.ToByte(GetValue(i), Inv); }
        public short GetInt16(int i) { return Convert.ToInt16(GetValue(i), Inv); }
        public int GetInt32(int i) { return Convert.ToInt32(GetValue(i), Inv); }
        public float GetFloat(int i) { return Convert.ToSingle(GetValue(i), Inv); }
        public double GetDouble(int i) { return Convert.ToDouble(GetValue(i), Inv); }
        public decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i), Inv); }
        public DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i), Inv); }
        public Guid GetGuid(int i) { object v = GetValue(i); return v is Guid ? (Guid)v : new Guid(Convert.ToString(v, Inv)); }
    }
}
