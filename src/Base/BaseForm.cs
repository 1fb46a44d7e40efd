namespace Base
{
    public class BaseForm
    {
        /// <summary>
        /// 数据库类型
        /// </summary>
        public static string strDBType = "SqlServer";
    }
}
