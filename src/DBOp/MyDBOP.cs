using System.Configuration;

namespace DBOp
{
    /// <summary>
    /// 得到数据操作对象
    /// </summary>
    public class MyDBOP
    {
        /// <summary>
        /// 连接字符串取自配置文件的 connectionStrings 中的 strConn
        /// </summary>
        public static IDBOP GetObject()
        {
            return new SqlDBOP(ConfigurationManager.ConnectionStrings["strConn"].ConnectionString);
        }

        /// <summary>
        /// 数据库类型只有 SQL Server
        /// </summary>
        public static IDBOP GetObject(string strConn, string strDBType)
        {
            return new SqlDBOP(strConn);
        }
    }
}
