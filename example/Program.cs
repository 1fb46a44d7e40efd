using System;
using System.Configuration;
using System.Data;

/// <summary>
/// 例子：像调用方一样使用 DalOper，先启动 SQL Server 替身（见 README）
/// </summary>
public class Program
{
    public static void Main()
    {
        string strMessage, strPower, strEndTime, strItemId;
        string strAccount = "用户" + DateTime.Now.ToString("HHmmss");

        // 连接字符串取自 App.config
        DalOper myDal = new DalOper();
        bool bOK = myDal.AddUser(strAccount, "123456", out strMessage, "示例软件", 1, "", "", DateTime.Now.AddDays(30), "");
        Console.WriteLine("注册 " + strAccount + ": " + bOK + " " + strMessage);
        bOK = myDal.CheckUser(strAccount, "123456", out strMessage, "TD_User", out strPower, "示例软件", out strEndTime, out strItemId);
        Console.WriteLine("登录: " + bOK + " 权限 " + strPower + " 到期 " + strEndTime + " " + strMessage);

        // 连接字符串由调用方给出，数据库类型取 BaseForm.strDBType
        DalOper myNewsDal = new DalOper(ConfigurationManager.ConnectionStrings["strConn"].ConnectionString);
        myNewsDal.AddNews("新版本发布", "修正了若干问题", DateTime.Now, "本站");
        foreach (DataRow dr in myNewsDal.GetNewsList().Rows)
        {
            Console.WriteLine("新闻 " + dr["nid"] + ": " + dr["strTitle"] + " " + dr["dtAddTime"]);
        }

        myDal.Addad("春季广告", "示例软件", new byte[] { 0x89, 0x50, 0x4E, 0x47 }, 0, "http://localhost/", DateTime.Now.AddDays(7));
        foreach (DataRow dr in myDal.GetadList().Rows)
        {
            Console.WriteLine("广告 " + dr["nid"] + ": " + dr["strName"] + " 图片 " + ((byte[])dr["strPhoto"]).Length + " 字节 到期 " + dr["dtTime"]);
        }

        myDal.Feedback(strAccount, "示例软件", "建议", "界面很好用");
        Console.WriteLine("反馈已发送");
    }
}
