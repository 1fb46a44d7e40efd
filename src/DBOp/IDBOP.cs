using System.Data;

namespace DBOp
{
    /// <summary>
    /// 参数类型
    /// </summary>
    public enum DBOPDbType
    {
        String,
        Integer,
        Date,
        Binary
    }

    /// <summary>
    /// 数据操作接口
    /// </summary>
    public interface IDBOP
    {
        /// <summary>
        /// 最后一次执行的错误信息
        /// </summary>
        string strErrMessage { get; }

        /// <summary>
        /// 设置命令文本，清除原有参数
        /// </summary>
        void SetProcText(string strText);

        /// <summary>
        /// 添加输入参数
        /// </summary>
        void AddInProcParam(string strName, DBOPDbType nType, object oValue);

        /// <summary>
        /// 执行命令，返回结果表，出错返回 null
        /// </summary>
        DataTable ExecProc();

        /// <summary>
        /// 执行增、删、改命令
        /// </summary>
        bool ExecProc(bool bProc);

        /// <summary>
        /// 执行查询语句，返回结果表，出错返回 null
        /// </summary>
        DataTable ExecCommText(string strSql);

        /// <summary>
        /// 执行增、删、改语句
        /// </summary>
        bool ExecuteSql(string strSql);

        /// <summary>
        /// 得到第一行第一列的值
        /// </summary>
        int GetZeroRowData(string strSql);
    }
}
