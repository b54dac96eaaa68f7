// Stands in for System.Data.SqlClient.SqlConnection (SQL Server): the connection is carried to PostgreSQL through Npgsql.
using System;
using System.Data;
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        string mConnectionString = "";
        internal NpgsqlConnection Inner;

        public SqlConnection() { }

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString
        {
            get { return mConnectionString; }
            set
            {
                mConnectionString = value ?? "";
                // Changing the string while open disposes the live connection and starts a new,
                // closed one here, where SqlClient throws InvalidOperationException instead.
                if (Inner != null) Inner.Dispose();
                Inner = new NpgsqlConnection(ToNpgsql(mConnectionString));
            }
        }

        public ConnectionState State
        {
            get { return Inner == null ? ConnectionState.Closed : Inner.State; }
        }

        public string Database
        {
            get { return Inner == null ? "" : Inner.Database; }
        }

        public void Open()
        {
            if (Inner == null)
                throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            Inner.Open();
        }

        public void Close()
        {
            if (Inner != null) Inner.Close();
        }

        public void Dispose()
        {
            Close();
        }

        // SQL Server keywords: Data Source (host[\instance][,port]), Initial Catalog, User ID, Password; the rest is dropped.
        internal static string ToNpgsql(string sqlConnString)
        {
            NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder();
            foreach (string part in sqlConnString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim().ToLowerInvariant();
                string val = part.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "data source":
                    case "server":
                        // The instance name and port after \ or , are dropped, so Npgsql's default
                        // port is used whatever port SqlClient would have taken.
                        int cut = val.IndexOfAny(new char[] { '\\', ',' });
                        b.Host = cut >= 0 ? val.Substring(0, cut) : val;
                        break;
                    case "initial catalog":
                    case "database":
                        b.Database = val;
                        break;
                    case "user id":
                    case "uid":
                        b.Username = val;
                        break;
                    case "password":
                    case "pwd":
                        b.Password = val;
                        break;
                }
            }
            return b.ConnectionString;
        }
    }
}
