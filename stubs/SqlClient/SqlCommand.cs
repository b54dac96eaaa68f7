// Stands in for System.Data.SqlClient.SqlCommand, SqlParameter and SqlParameterCollection (SQL Server):
// the command's T-SQL is carried to PostgreSQL (see TSql.cs) and run through Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.SqlClient
{
    public class SqlCommand : IDisposable
    {
        public SqlCommand() { Parameters = new SqlParameterCollection(); CommandText = ""; CommandTimeout = 30; }
        public SqlCommand(string cmdText) : this() { CommandText = cmdText; }
        public SqlCommand(string cmdText, SqlConnection connection) : this(cmdText) { Connection = connection; }

        public string CommandText { get; set; }
        public SqlConnection Connection { get; set; }
        public CommandType CommandType { get; set; }
        public int CommandTimeout { get; set; }
        public SqlParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            List<Statement> batch;
            NpgsqlCommand cmd = Build(out batch);
            if (cmd == null)
            {
                int affected;
                TSql.Run(batch, this, out affected).Close();
                return affected;
            }
            using (cmd)
                return cmd.ExecuteNonQuery();
        }

        public SqlDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            List<Statement> batch;
            NpgsqlCommand cmd = Build(out batch);
            // On this statement-by-statement path the behavior argument goes unused, so flags such
            // as CommandBehavior.CloseConnection have no effect here, where SqlClient would close
            // the connection along with the reader.
            if (cmd == null)
            {
                int affected;
                return TSql.Run(batch, this, out affected);
            }
            return new SqlDataReader(cmd.ExecuteReader(behavior), cmd);
        }

        public object ExecuteScalar()
        {
            using (SqlDataReader r = ExecuteReader())
                return r.Read() ? r.GetValue(0) : null;
        }

        /// <summary>
        /// Does nothing in this stub, unlike SqlClient's, which releases the command; the Npgsql
        /// commands are disposed by the execute methods or by the reader's Close instead.
        /// </summary>
        public void Dispose() { }

        // The Npgsql command for plain SQL, or null with the batch when it has to be run statement by statement.
        NpgsqlCommand Build(out List<Statement> batch)
        {
            if (Connection == null || Connection.Inner == null)
                throw new InvalidOperationException("Connection property has not been initialized.");
            string sql;
            batch = null;
            if (CommandType == CommandType.StoredProcedure)
                sql = TSql.CallProcedure(CommandText, Parameters);
            else
            {
                batch = TSql.Parse(CommandText, out sql);
                if (sql == null) return null;
            }
            NpgsqlCommand cmd = new NpgsqlCommand(sql, Connection.Inner);
            cmd.CommandTimeout = CommandTimeout;
            foreach (SqlParameter p in Parameters)
                cmd.Parameters.Add(p.ToNpgsql());
            return cmd;
        }
    }

    public class SqlParameter
    {
        public SqlParameter() { }
        public SqlParameter(string parameterName, SqlDbType dbType) { ParameterName = parameterName; SqlDbType = dbType; }
        public SqlParameter(string parameterName, SqlDbType dbType, int size) : this(parameterName, dbType) { Size = size; }
        public SqlParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; SqlDbType = Infer(value); }

        public string ParameterName { get; set; }
        public SqlDbType SqlDbType { get; set; }
        public int Size { get; set; }
        public object Value { get; set; }

        internal string Name
        {
            get { return (ParameterName ?? "").TrimStart('@'); }
        }

        /// <summary>
        /// short and byte infer Int here, where SqlClient infers SmallInt and TinyInt; a Guid, like
        /// any other unlisted type, infers NVarChar here, where SqlClient gives UniqueIdentifier.
        /// </summary>
        static SqlDbType Infer(object v)
        {
            if (v is bool) return SqlDbType.Bit;
            if (v is int || v is short || v is byte) return SqlDbType.Int;
            if (v is long) return SqlDbType.BigInt;
            if (v is float) return SqlDbType.Real;
            if (v is double) return SqlDbType.Float;
            if (v is decimal) return SqlDbType.Decimal;
            if (v is DateTime) return SqlDbType.DateTime;
            if (v is byte[]) return SqlDbType.VarBinary;
            return SqlDbType.NVarChar;
        }

        // The PostgreSQL type the schema gives each SQL Server type, and the value converted to it.
        internal NpgsqlParameter ToNpgsql()
        {
            NpgsqlDbType t;
            Type clr;
            switch (SqlDbType)
            {
                case SqlDbType.Bit:
                case SqlDbType.TinyInt:
                case SqlDbType.SmallInt: t = NpgsqlDbType.Smallint; clr = typeof(short); break;
                case SqlDbType.Int: t = NpgsqlDbType.Integer; clr = typeof(int); break;
                case SqlDbType.BigInt: t = NpgsqlDbType.Bigint; clr = typeof(long); break;
                case SqlDbType.Real: t = NpgsqlDbType.Real; clr = typeof(float); break;
                case SqlDbType.Float: t = NpgsqlDbType.Double; clr = typeof(double); break;
                case SqlDbType.Decimal:
                case SqlDbType.Money:
                case SqlDbType.SmallMoney: t = NpgsqlDbType.Numeric; clr = typeof(decimal); break;
                case SqlDbType.DateTime:
                case SqlDbType.DateTime2:
                case SqlDbType.SmallDateTime:
                case SqlDbType.Date: t = NpgsqlDbType.Timestamp; clr = typeof(DateTime); break;
                case SqlDbType.Binary:
                case SqlDbType.VarBinary:
                case SqlDbType.Image: t = NpgsqlDbType.Bytea; clr = typeof(byte[]); break;
                default: t = NpgsqlDbType.Citext; clr = typeof(string); break;   // compared without regard to case, as the schema's text
            }
            // A text parameter holding no text (an id, or NULL for one) takes the column's type in SQL Server: sent untyped, it does here too.
            if (clr == typeof(string) && !(Value is string)) t = NpgsqlDbType.Unknown;
            object v = Value;
            if (v == null || v is DBNull) v = DBNull.Value;
            else if (v.GetType() != clr)
            {
                if (v is bool) v = (bool)v ? 1 : 0;
                if (SqlDbType == SqlDbType.Bit) v = Convert.ToBoolean(v) ? 1 : 0;
                v = Convert.ChangeType(v, clr, System.Globalization.CultureInfo.InvariantCulture);
            }
            NpgsqlParameter p = new NpgsqlParameter(Name, t);
            p.Value = v;
            return p;
        }
    }

    public class SqlParameterCollection : IEnumerable<SqlParameter>
    {
        List<SqlParameter> mList = new List<SqlParameter>();

        public int Count { get { return mList.Count; } }

        public SqlParameter this[int index] { get { return mList[index]; } }

        public SqlParameter this[string name]
        {
            get
            {
                foreach (SqlParameter p in mList)
                    if (string.Equals(p.Name, name.TrimStart('@'), StringComparison.OrdinalIgnoreCase)) return p;
                throw new IndexOutOfRangeException("No parameter " + name);
            }
        }

        /// <summary>
        /// No checks in this stub: a null, or a parameter already held by another collection, is
        /// stored as given, where SqlClient throws.
        /// </summary>
        public SqlParameter Add(SqlParameter p) { mList.Add(p); return p; }
        public SqlParameter Add(string name, SqlDbType type) { return Add(new SqlParameter(name, type)); }
        public SqlParameter Add(string name, SqlDbType type, int size) { return Add(new SqlParameter(name, type, size)); }
        public SqlParameter AddWithValue(string name, object value) { return Add(new SqlParameter(name, value)); }
        public void Clear() { mList.Clear(); }

        public IEnumerator<SqlParameter> GetEnumerator() { return mList.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return mList.GetEnumerator(); }
    }
}
