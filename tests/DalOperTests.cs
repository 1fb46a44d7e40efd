using System;
using System.Data;
using System.Data.SqlClient;
using Base;
using DBOp;
using SqlServerStub;
using Xunit;

/// <summary>
/// 每个测试一个新的 SQL Server 替身，DalOper 经 DBOp 和 SqlClient 访问它
/// </summary>
public class DalOperTests
{
    private string myConn;
    private DalOper myDal;
    private string myMessage;

    public DalOperTests()
    {
        TdsServer server = new TdsServer(0, "BackEnd.sql");
        myConn = "Data Source=127.0.0.1," + server.nPort + ";User ID=sa;Password=sa;Encrypt=false";
        myDal = new DalOper(myConn);
    }

    /// <summary>
    /// 直接用 SqlClient 执行，参数依次为 @p0、@p1 ...
    /// </summary>
    private DataTable Sql(string strSql, params object[] arrValues)
    {
        SqlDataAdapter da = new SqlDataAdapter(strSql, myConn);
        for (int i = 0; i < arrValues.Length; i++)
        {
            da.SelectCommand.Parameters.AddWithValue("@p" + i, arrValues[i]);
        }
        DataTable dt = new DataTable();
        da.Fill(dt);
        return dt;
    }

    private void AddUser(string strAccount, string strPhone)
    {
        Assert.True(myDal.AddUser(strAccount, "密码", out myMessage, "软件", 1, "10001", strPhone, new DateTime(2030, 1, 2), "a@b.c"));
    }

    [Fact]
    public void WorkItems()
    {
        Sql("insert into TD_WorkItem (strName, nReg) values (@p0, 1)", "项目甲");
        Sql("insert into TD_WorkItem (strName, nReg) values (@p0, 2)", "项目乙");
        Sql("insert into TD_Info (strContent, nItemId) values (@p0, 1)", "通知");
        AddUser("张三", "");

        DataTable dt = myDal.GetWorkItmesList("甲");
        Assert.Single(dt.Rows);
        Assert.Equal(1, dt.Rows[0]["nUserCount"]);
        Assert.Equal(1, dt.Rows[0]["nInfoCount"]);
        Assert.Equal("删除", dt.Rows[0]["oper"]);
        Assert.Equal("项目乙", myDal.GetWorkItmesList(2).Rows[0]["strName"]);
    }

    [Fact]
    public void About()
    {
        Sql("insert into Td_About (strTitle, strContent) values (@p0, @p1)", "关于", "内容一");
        Sql("insert into Td_About (strTitle, strContent) values (@p0, @p1)", "联系", "内容二");

        Assert.Equal(2, myDal.GetAbout().Rows.Count);
        Assert.Equal("联系", myDal.GetAboutById(2).Rows[0]["strTitle"]);
    }

    [Fact]
    public void Ads()
    {
        for (int i = 0; i < 5; i++)
        {
            Assert.True(myDal.Addad("广告" + i, "工具", new byte[] { 1, 2, 3 }, i, "http://x/", DateTime.Now.AddDays(i == 4 ? -1 : 1)));
        }
        Assert.True(myDal.Editad("新广告", "工具", new byte[9000], 7, "http://y/", DateTime.Now.AddDays(1), 2));
        Assert.True(myDal.Editad("改名", "工具", 2, "http://z/", DateTime.Now.AddDays(1), 3));

        Assert.Equal(9000, ((byte[])myDal.GetadList(2).Rows[0]["strPhoto"]).Length);
        Assert.Equal(new byte[] { 1, 2, 3 }, myDal.GetadList(3).Rows[0]["strPhoto"]);
        DataTable dt = myDal.GetadList();
        Assert.Equal(new object[] { 4, 3, 2 }, new[] { dt.Rows[0]["nid"], dt.Rows[1]["nid"], dt.Rows[2]["nid"] });
        int nCount, nCountPage;
        dt = myDal.GetadList(10, 0, " and nSite>1", out nCount, out nCountPage);
        Assert.Equal(4, dt.Rows.Count);
        Assert.Equal("5 号 广告位", dt.Rows[0]["site"]);
        Assert.True(myDal.Delad(" and nid=5"));
        Assert.Equal(4, myDal.GetadList(""));
    }

    [Fact]
    public void Experts()
    {
        Assert.True(myDal.Addzj("王专家", "简介", new byte[] { 1 }));
        Assert.True(myDal.Addzj("李专家", "简介", new byte[] { 2 }));
        Assert.True(myDal.Addzj("赵专家", "简介", new byte[] { 3 }));
        Assert.True(myDal.Editzj("王教授", "新简介", new byte[] { 9 }, 1));
        Assert.True(myDal.Editzj("李教授", "新简介", 2));
        Assert.True(myDal.Delzj(" and nid=3"));

        Assert.Equal(new byte[] { 9 }, myDal.GetzjList(1).Rows[0]["strPhoto"]);
        Assert.Equal(new byte[] { 2 }, myDal.GetzjList(2).Rows[0]["strPhoto"]);
        DataTable dt = myDal.GetzjList();
        Assert.Equal(new object[] { "王教授", "李教授" }, new[] { dt.Rows[0]["strName"], dt.Rows[1]["strName"] });
        int nCount, nCountPage;
        dt = myDal.GetzjList(1, 0, "", out nCount, out nCountPage);
        Assert.Equal("李教授", dt.Rows[0]["strName"]);
        Assert.Equal(2, nCount);
    }

    [Fact]
    public void ExpertArticles()
    {
        myDal.Addzj("王专家", "简介", new byte[] { 1 });
        myDal.Addzj("李专家", "简介", new byte[] { 2 });
        for (int i = 1; i <= 7; i++)
        {
            Assert.True(myDal.Addzjzl("文章" + i, "内容", DateTime.Now, 2 - i % 2));
        }
        Assert.True(myDal.Editzjzl("改过的文章", "新内容", DateTime.Now, 2, 7));
        Assert.True(myDal.Editzjzl("张三,", 7));
        Assert.True(myDal.Editzjzl("李四,", 7));

        Assert.Equal("张三,李四,", myDal.GetzjzlList(7).Rows[0]["strReadman"]);
        DataTable dt = myDal.GetzjzlList();
        Assert.Equal(6, dt.Rows.Count);
        Assert.Equal("改过的文章", dt.Rows[0]["strTitle"]);
        Assert.Equal("李专家", dt.Rows[0]["strname"]);
        Assert.Equal(new byte[] { 2 }, dt.Rows[0]["strPhoto"]);
        int nCount, nCountPage;
        dt = myDal.GetzjzlList(3, 0, " and nZjId=1", out nCount, out nCountPage);
        Assert.Equal(new object[] { "文章5", "文章3", "文章1" }, new[] { dt.Rows[0]["strTitle"], dt.Rows[1]["strTitle"], dt.Rows[2]["strTitle"] });
        Assert.Equal(3, nCount);
    }

    [Fact]
    public void ExpertArticlesPageTwoListsEachArticleOnce()
    {
        myDal.Addzj("王专家", "简介", null);
        myDal.Addzj("李专家", "简介", null);
        for (int i = 1; i <= 4; i++)
        {
            myDal.Addzjzl("文章" + i, "内容", DateTime.Now, 2 - i % 2);
        }

        int nCount, nCountPage;
        DataTable dt = myDal.GetzjzlList(2, 1, "", out nCount, out nCountPage);
        Assert.Equal(2, dt.Rows.Count);
        Assert.Equal(new object[] { "文章2", "李专家" }, new[] { dt.Rows[0]["strTitle"], dt.Rows[0]["strname"] });
        Assert.Equal(new object[] { "文章1", "王专家" }, new[] { dt.Rows[1]["strTitle"], dt.Rows[1]["strname"] });
    }

    [Fact]
    public void InfoNotices()
    {
        Assert.True(myDal.AddInfos("旧通知", DateTime.Now.AddDays(-3)));
        Assert.True(myDal.AddInfos("通知", DateTime.Now));
        Assert.True(myDal.AddInfos("作废", DateTime.Now));
        Assert.True(myDal.EditInfos("新通知", DateTime.Now.AddHours(-1), 2));
        Assert.True(myDal.DelInfos(" and nid=3"));
        int nCount, nCountPage;
        Assert.Equal(2, myDal.GetInfosList(10, 0, "", out nCount, out nCountPage).Rows.Count);

        DataTable dt = myDal.GetInfosList("张三", true, 0);
        Assert.Single(dt.Rows);
        Assert.Equal("新通知", dt.Rows[0]["strContent"]);
        Assert.Contains("张三", myDal.GetInfosList(2).Rows[0]["strReadman"].ToString());
        Assert.Empty(myDal.GetInfosList("张三", false, 0).Rows);
        Assert.Single(myDal.GetInfosList("李四", false, 0).Rows);
    }

    [Fact]
    public void News()
    {
        for (int i = 1; i <= 15; i++)
        {
            Assert.True(myDal.AddNews("新闻" + i, "内容", DateTime.Now, "来源"));
        }
        Assert.True(myDal.EditNews("头条", "新内容", DateTime.Now, "本站", 15));
        Assert.True(myDal.EditNews("张三,", 15));
        Assert.True(myDal.DelNews(" and nid=1"));

        DataTable dt = myDal.GetNewsList();
        Assert.Equal(14, dt.Rows.Count);
        Assert.Equal("头条", dt.Rows[0]["strTitle"]);
        Assert.Equal("张三,", myDal.GetNewsList(15).Rows[0]["strReadman"]);
        int nCount, nCountPage;
        Assert.Equal(5, myDal.GetNewsList(5, 0, " and strTitle like '新闻1%'", out nCount, out nCountPage).Rows.Count);
        Assert.Equal(5, nCount);
    }

    [Fact]
    public void Paging()
    {
        for (int i = 1; i <= 5; i++)
        {
            myDal.AddNews("新闻" + i, "内容", DateTime.Now, "来源");
        }

        int nCount, nCountPage;
        DataTable dt = myDal.GetNewsList(2, 1, "", out nCount, out nCountPage);
        Assert.Equal(5, nCount);
        Assert.Equal(3, nCountPage);
        Assert.Equal(new object[] { 3, 2 }, new[] { dt.Rows[0]["nid"], dt.Rows[1]["nid"] });
        Assert.Equal(new object[] { 3, 4 }, new[] { dt.Rows[0]["id"], dt.Rows[1]["id"] });
        myDal.GetNewsList(5, 0, "", out nCount, out nCountPage);
        Assert.Equal(1, nCountPage);
    }

    [Fact]
    public void FeedbackAndErrorLog()
    {
        myDal.Feedback("张三", "软件", "建议", "希望增加功能");
        myDal.InsertErrLog("空引用", "张三", "软件");

        DataTable dt = Sql("select * from feedback");
        Assert.Equal(new object[] { "张三", "建议", "希望增加功能", 0 }, new[] { dt.Rows[0]["strAccount"], dt.Rows[0]["strTitle"], dt.Rows[0]["strContent"], dt.Rows[0]["nReply"] });
        dt = Sql("select * from ErrLog where dtAddTime > @p0", DateTime.Now.AddMinutes(-1));
        Assert.Equal("空引用", dt.Rows[0]["strLog"]);
    }

    [Fact]
    public void Trial()
    {
        Assert.True(myDal.Trial("机器码", "软件"));
        Assert.True(myDal.Trial("机器码", "软件"));
        Sql("update TrialSoft set dtAddTime = @p0", DateTime.Now.AddDays(-1));
        Assert.False(myDal.Trial("机器码", "软件"));
        Assert.True(myDal.Trial("机器码", "另一软件"));
    }

    [Fact]
    public void CheckVersion()
    {
        Sql("insert into softVersion (strSoftName, strVersion, strFilePath) values (@p0, @p1, @p2)", "软件", "2.0", "http://x/setup.exe");
        string strPath;

        Assert.True(myDal.CheckVersion("2.0", "软件", out strPath));
        Assert.False(myDal.CheckVersion("1.0", "软件", out strPath));
        Assert.Equal("http://x/setup.exe", strPath);
    }

    [Fact]
    public void Register()
    {
        AddUser("张三", "13800000000");
        Assert.Equal("", myMessage);

        Assert.False(myDal.AddUser("张三", "密码", out myMessage, "软件", 1, "", "", DateTime.Now, ""));
        Assert.Equal("用户名已存在", myMessage);
        Assert.False(myDal.AddUser("李四", "密码", out myMessage, "软件", 1, "", "13800000000", DateTime.Now, ""));
        Assert.Equal("该手机号已注册,请填写其他号码", myMessage);
        Assert.Single(Sql("select * from TD_User").Rows);
    }

    [Fact]
    public void Login()
    {
        AddUser("张三", "");
        string strPower, strEndTime, strItemId;

        Assert.True(myDal.CheckUser("张三", "密码", out myMessage, "TD_User", out strPower, "软件", out strEndTime, out strItemId));
        Assert.Equal(new[] { "100", new DateTime(2030, 1, 2).ToString(), "1" }, new[] { strPower, strEndTime, strItemId });
        Assert.Equal(1, Sql("select nLoginTime from TD_User").Rows[0][0]);
        Assert.False(myDal.CheckUser("张三", "错", out myMessage, "TD_User", out strPower, "软件", out strEndTime, out strItemId));
        Assert.Equal("用户名或密码错误!", myMessage);
    }

    [Fact]
    public void TrialAccount()
    {
        for (int i = 0; i < 4; i++)
        {
            Assert.True(myDal.CheckTestUser("试用者", "软件", out myMessage));
        }
        Assert.False(myDal.CheckTestUser("试用者", "软件", out myMessage));
        Assert.Equal("试用次数已满，请进行免费注册！", myMessage);

        AddUser("张三", "");
        Assert.False(myDal.CheckTestUser("张三", "软件", out myMessage));
        Assert.Equal("您的电脑不能进行试用！", myMessage);
    }

    [Fact]
    public void OnlineStateAndDelete()
    {
        AddUser("张三", "");
        AddUser("李四", "");
        Sql("update TD_User set dtOperTime = @p0, nState = 2", new DateTime(2020, 1, 1));

        myDal.UpdateOnLineInfo("张三", "软件");
        myDal.UpdateUserLoginInfo("张三", "软件");
        DataTable dt = Sql("select * from TD_User where dtOperTime > @p0 and nLoginTime = 1", DateTime.Now.AddMinutes(-1));
        Assert.Equal("张三", dt.Rows[0]["strAccount"]);
        Assert.True(myDal.SetUserLeave("'张三'"));
        Assert.Equal(1, Sql("select nState from TD_User where strAccount = @p0", "张三").Rows[0][0]);
        Assert.True(myDal.SetUserLeave());
        Assert.Equal(0, Sql("select sum(nState) from TD_User").Rows[0][0]);
        Assert.True(myDal.Deluser("李四"));
        Assert.Single(Sql("select * from TD_User").Rows);
    }

    [Fact]
    public void SubAccounts()
    {
        Sql("insert into userInfo (strAccount, strParent, strPower, dtEndTime) values (@p0, @p1, '1', @p2)", "主帐号", "", new DateTime(2030, 5, 6, 7, 8, 9));
        Sql("insert into userInfo (strAccount, strParent, strPower, dtEndTime) values (@p0, @p1, '2', @p2)", "子帐号", "主帐号", DateTime.Now);
        Sql("insert into userInfo (strAccount, strParent, strPower, dtEndTime) values (@p0, @p1, '2', @p2)", "别人", "他人", DateTime.Now);
        string strTime;

        Assert.False(myDal.CanAddUser("主帐号"));
        Assert.True(myDal.CanAddUser("子帐号"));
        Assert.True(myDal.CanNeedUseTime("主帐号", out strTime));
        Assert.Equal("2030-05-06 07:08:09", strTime);
        Assert.False(myDal.CanNeedUseTime("无此人", out strTime));
        Assert.Equal("用户不存在 ", strTime);
        DataTable dt = myDal.GetAlluser("", "", "主帐号");
        Assert.Equal(new object[] { "主帐号", "子帐号" }, new[] { dt.Rows[0]["strAccount"], dt.Rows[1]["strAccount"] });
    }

    [Fact]
    public void DBOpErrorPath()
    {
        IDBOP myIDBOP = MyDBOP.GetObject(myConn, BaseForm.strDBType);

        Assert.False(myIDBOP.ExecuteSql("delete from NoTable"));
        Assert.Contains("NoTable", myIDBOP.strErrMessage);
        Assert.Null(myIDBOP.ExecCommText("select * from NoTable"));
        myIDBOP.SetProcText("insert into NoTable values (@n)");
        myIDBOP.AddInProcParam("@n", DBOPDbType.Integer, 1);
        Assert.False(myIDBOP.ExecProc(false));
        Assert.True(myIDBOP.ExecuteSql("delete from TD_User"));
        Assert.Equal("", myIDBOP.strErrMessage);
    }
}
