// Stands in for System.Data.SqlClient.SqlDataAdapter (SQL Server): fills a DataSet or DataTable from the
// command's results as read through Npgsql (one table per result set: Table, Table1, ...).
using System;
using System.Data;
using System.Data.Common;

namespace System.Data.SqlClient
{
    public class SqlDataAdapter : DataAdapter
    {
        public SqlDataAdapter() { }
        public SqlDataAdapter(SqlCommand selectCommand) { SelectCommand = selectCommand; }
        public SqlDataAdapter(string selectCommandText, SqlConnection connection) { SelectCommand = new SqlCommand(selectCommandText, connection); }

        public SqlCommand SelectCommand { get; set; }

        public override int Fill(DataSet dataSet)
        {
            return Run(r => Fill(dataSet, "Table", r, 0, 0));
        }

        public int Fill(DataTable dataTable)
        {
            return Run(r => Fill(new DataTable[] { dataTable }, r, 0, 0));
        }

        int Run(Func<IDataReader, int> fill)
        {
            SqlConnection conn = SelectCommand.Connection;
            bool open = conn.State != ConnectionState.Open;
            if (open) conn.Open();
            try
            {
                using (SqlDataReader r = SelectCommand.ExecuteReader())
                    return fill(r.Inner);
            }
            finally
            {
                if (open) conn.Close();
            }
        }
    }
}
