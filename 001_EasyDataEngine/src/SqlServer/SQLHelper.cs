/*
 * Runs SQL Server commands and queries, each on its own connection that is opened, used and
 * disposed within the call. GetConn resolves the connection string, falling back to the "connStr"
 * entry of the application configuration, and every execute method goes through it. The conn, cmd
 * and sdr fields are overwritten on each call and hold only the most recent objects. Queries
 * return a fully loaded DataTable, so no reader or connection stays open afterwards.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace EasyDataEngine.SqlServer
{
    public class SQLHelper
    {
        private SqlConnection conn;
        private SqlCommand cmd;
        private SqlDataReader sdr;

        private string connStr;
        public string ConnectionString
        {
            set { connStr = value; }
            get { return connStr; }
        }

        public SqlConnection GetConn()
        {
            // The fallback runs only when the property is null or empty, and the loaded value is
            // stored so later calls skip the configuration lookup; if no "connStr" entry exists,
            // the indexer returns null and reading ConnectionString throws NullReferenceException.
            if(string.IsNullOrEmpty(this.ConnectionString))
            {
                this.ConnectionString = ConfigurationManager.ConnectionStrings["connStr"].ConnectionString;
            }
            // A new, unopened connection is made on every call, and the caller must open and
            // dispose it.
            conn = new SqlConnection(this.ConnectionString);
            return conn;
        }

        public int ExecuteNonQuery(string sqlStr,CommandType ct)
        {
            int result = 0;
            using (conn = GetConn())
            {
                conn.Open();
                using (cmd = new SqlCommand(sqlStr, conn))
                {
                    cmd.CommandType = ct;
                    // Gives the number of rows affected, or -1 for statements such as SELECT that
                    // affect none.
                    result = cmd.ExecuteNonQuery();
                }
            }
            return result;
        }

        /// <summary>
        /// 执行增删改命令（参数sqlStr可以是命令名称、存储过程名称）
        /// </summary>
        /// <param name="sqlStr">执行的命令名称、存储过程名称</param>
        /// <param name="ct">ct='System.Data.CommandType.Text'为命令、ct='System.Data.CommandType.StoredProcedure'为存储过程</param>
        /// <param name="paras">sqlStr(存储过程/命令)的参数</param>
        public int ExecuteNonQuery(string sqlStr, CommandType ct, SqlParameter[] paras)
        {
            int result = 0;
            using (conn = GetConn())
            {
                conn.Open();
                using (cmd = new SqlCommand(sqlStr, conn))
                {
                    cmd.CommandType = ct;
                    // A null array throws ArgumentNullException, and a SqlParameter already added
                    // to another command's collection throws ArgumentException, so parameter
                    // arrays cannot be reused across calls as they stand.
                    cmd.Parameters.AddRange(paras);
                    result = cmd.ExecuteNonQuery();
                }
            }
            return result;
        }

        /// <summary>
        /// 查询（命令/存储过程）返回集合到DateTable
        /// </summary>
        /// <param name="sqlStr">命令/存储过程名称</param>
        /// <param name="ct">ct='System.Data.CommandType.Text'为命令、ct='System.Data.CommandType.StoredProcedure'为存储过程</param>
        public DataTable ExecuteQuery(string sqlStr, CommandType ct)
        {
            DataTable dt = new DataTable();

            using (conn = GetConn())
            {
                conn.Open();
                cmd = new SqlCommand(sqlStr, conn);
                cmd.CommandType = ct;
                // CloseConnection closes the connection when the reader is disposed; the outer
                // using then disposes the already closed connection, which does no harm.
                using (sdr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Load takes its columns from the reader's schema, so a query with no rows
                    // still yields a table with columns but zero rows.
                    dt.Load(sdr);
                }
            }
            return dt;
        }
        /// <summary>
        ///  查询（带参数的存储过程/命令）并返回集合到DataTable
        /// </summary>
        /// <param name="sqlStr">存储过程/命令的名称</param>
        /// <param name="ct">ct='System.Data.CommandType.Text'为命令、ct='System.Data.CommandType.StoredProcedure'为存储过程</param>
        public DataTable ExecuteQuery(string sqlStr, CommandType ct, SqlParameter[] paras)
        {
            DataTable dt = new DataTable();
            using (conn = GetConn())
            {
                conn.Open();
                cmd = new SqlCommand(sqlStr, conn);
                cmd.CommandType = ct;
                cmd.Parameters.AddRange(paras);
                using (sdr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    dt.Load(sdr);
                }
            }
            return dt;
        }
    }
}
