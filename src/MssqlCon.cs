/*
 * Runs SQL text against one SQL Server database through iDBConn. setDB builds the connection
 * string once, and every later call opens its own connection for a single statement and closes it.
 * getCount builds a COUNT query and reads it through getData. setDB must run first, because with
 * no connection string the connection cannot open.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace BSControl
{
    public interface iDBConn
    {
        void setDB(string server, string database, string id, string password, string port, int timeout);
        DataTable getData(string sql);
        bool executeQuery(string sql, bool isLog);
        int getCount(string table, string where);
    }

    /// <summary>
    /// KIOSK 디비(SQL Server) 접속. 문장마다 연결을 열고 닫는다.
    /// </summary>
    public class MssqlCon : iDBConn
    {
        private string connectionString;

        public void setDB(string server, string database, string id, string password, string port, int timeout)
        {
            // The server and port are joined as "host,port", for example "dbhost" and "1433"
            // become "dbhost,1433". timeout is in seconds.
            connectionString = new SqlConnectionStringBuilder
            {
                DataSource = server + "," + port,
                InitialCatalog = database,
                UserID = id,
                Password = password,
                ConnectTimeout = timeout
            }.ConnectionString;
        }

        public DataTable getData(string sql)
        {
            DataTable table = new DataTable();
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, conn))
            {
                // Fill opens and closes the connection itself. Errors, SqlException included,
                // reach the caller, unlike in executeQuery.
                adapter.Fill(table);
            }
            return table;
        }

        public bool executeQuery(string sql, bool isLog)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
                // True means the statement ran, even if it affected no rows.
                return true;
            }
            catch (SqlException ex)
            {
                // Only SqlException becomes false; other exceptions still propagate. isLog decides
                // only whether the message is written to the console.
                if (isLog)
                {
                    Console.WriteLine("executeQuery 실패: " + ex.Message);
                }
                return false;
            }
        }

        public int getCount(string table, string where)
        {
            // where is inserted as given, without the keyword; null or "" counts the whole table.
            // For example, ("바이오인증", "인증구분 = '1'") gives SELECT COUNT(*) FROM 바이오인증 WHERE 인증구분 =
            // '1'.
            string sql = "SELECT COUNT(*) FROM " + table + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where);
            return Convert.ToInt32(getData(sql).Rows[0][0]);
        }
    }
}
