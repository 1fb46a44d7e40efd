using System;
using System.Data;
using System.Data.SqlClient;

namespace DBOp
{
    /// <summary>
    /// SQL Server 数据操作，每次执行打开并关闭一个连接
    /// </summary>
    public class SqlDBOP : IDBOP
    {
        private static SqlDbType[] myTypes = { SqlDbType.NVarChar, SqlDbType.Int, SqlDbType.DateTime, SqlDbType.Image };
        private string myConn;
        private SqlCommand myCommand = new SqlCommand();
        private string myErrMessage = string.Empty;

        public SqlDBOP(string strConn)
        {
            myConn = strConn;
        }

        public string strErrMessage
        {
            get { return myErrMessage; }
        }

        public void SetProcText(string strText)
        {
            myCommand = new SqlCommand(strText);
        }

        public void AddInProcParam(string strName, DBOPDbType nType, object oValue)
        {
            myCommand.Parameters.Add(strName, myTypes[(int)nType]).Value = oValue ?? DBNull.Value;
        }

        public DataTable ExecProc()
        {
            return Fill(myCommand);
        }

        public bool ExecProc(bool bProc)
        {
            return Run(myCommand, delegate { myCommand.ExecuteNonQuery(); });
        }

        public DataTable ExecCommText(string strSql)
        {
            return Fill(new SqlCommand(strSql));
        }

        public bool ExecuteSql(string strSql)
        {
            SqlCommand cmd = new SqlCommand(strSql);
            return Run(cmd, delegate { cmd.ExecuteNonQuery(); });
        }

        public int GetZeroRowData(string strSql)
        {
            int nValue = 0;
            SqlCommand cmd = new SqlCommand(strSql);
            Run(cmd, delegate { nValue = Convert.ToInt32(cmd.ExecuteScalar()); });
            return nValue;
        }

        /// <summary>
        /// 执行查询，出错返回 null
        /// </summary>
        private DataTable Fill(SqlCommand cmd)
        {
            DataTable dt = new DataTable();
            return Run(cmd, delegate { new SqlDataAdapter(cmd).Fill(dt); }) ? dt : null;
        }

        /// <summary>
        /// 在新连接上执行，出错时记下错误信息并返回 false
        /// </summary>
        private bool Run(SqlCommand cmd, Action action)
        {
            myErrMessage = string.Empty;
            try
            {
                using (SqlConnection conn = new SqlConnection(myConn))
                {
                    cmd.Connection = conn;
                    conn.Open();
                    action();
                }
                return true;
            }
            catch (SqlException ex)
            {
                myErrMessage = ex.Message;
                return false;
            }
        }
    }
}
