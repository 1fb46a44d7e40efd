/*
 * Wraps one database helper, chosen when the object is built, behind table-specific methods for
 * work items, about text, ads, experts and their knowledge posts, info units, news, feedback,
 * trial and error logging, and user accounts. Parameterized methods drive the shared helper in a
 * fixed order: SetProcText with the SQL, then AddInProcParam for each placeholder, then ExecProc.
 * The no-argument ExecProc returns a DataTable, and ExecProc(false) returns a bool. The other
 * methods build the whole SQL text and pass it to ExecCommText, ExecuteSql or GetZeroRowData. Each
 * paged list method first calls its matching count method to fill the total and page count, then
 * fetches one page and adds a running row-number column. AddUser runs CheckUserName and CheckPhone
 * first, and CheckUser and CheckTestUser end by calling UpdateUserLoginInfo.
 */
using System;
using System.Data;
using Base;
using DBOp;

public class DalOper
{
    /// <summary>
    /// The one helper every method sends its SQL through; it is assigned once in a constructor, and
    /// each method runs its whole SetProcText, AddInProcParam, Exec sequence on it in one go.
    /// </summary>
    private IDBOP myIDBOP;
    /// <summary>
    /// Only the string-taking constructor sets it; with the default constructor it stays empty.
    /// </summary>
    private string strConnten = string.Empty;

    public DalOper()
    {
        // Takes the helper from the no-argument GetObject, so connection details come from that
        // factory's defaults.
        myIDBOP = DBOp.MyDBOP.GetObject();
    }

    public DalOper(string Connten)
    {
        strConnten = Connten;
        // Picks the helper from the given connection string together with the database type held
        // in BaseForm.strDBType.
        myIDBOP = DBOp.MyDBOP.GetObject(strConnten, BaseForm.strDBType);
    }

    #region RenWu

    /// <summary>
    /// 得到任务列表
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetWorkItmesList(string strName)
    {
        string strSql = string.Empty;

        // For each work item whose strName contains the given text, two correlated subqueries add
        // nUserCount (TD_User rows with that nItemid) and nInfoCount (TD_Info rows with that
        // nItemid), newest nid first. An empty strName makes the pattern '%%', which matches every
        // non-null name.
        strSql = "select *,(select count(nid) from TD_User where nItemid=TD_WorkItem.nid) as nUserCount ,(select count(nid) from TD_Info where nItemid=TD_WorkItem.nid) as nInfoCount from TD_WorkItem where strName like '%' + @strName + '%'  order by nid desc";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strName", DBOPDbType.String, strName);
        DataTable dt = myIDBOP.ExecProc();
        // The row number and operation columns are added only to the returned table, after the
        // query; id runs 1, 2, 3 in result order.
        dt.Columns.Add("id", System.Type.GetType("System.Int32"));
        dt.Columns.Add("oper");
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            dt.Rows[i]["id"] = i + 1;
            // Every row gets the same fixed operation label text.
            dt.Rows[i]["oper"] = "删除";
        }
        return dt;
    }

    /// <summary>
    /// 得到任务列表
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetWorkItmesList(int nReg)
    {
        string strSql = string.Empty;

        // nReg is an int, so only digits go into the SQL; the result gets the same id and label
        // columns as the name overload.
        strSql = "select * from TD_WorkItem where nreg =" + nReg + "  order by nid desc";
        DataTable dt = myIDBOP.ExecCommText(strSql);
        dt.Columns.Add("id", System.Type.GetType("System.Int32"));
        dt.Columns.Add("oper");
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            dt.Rows[i]["id"] = i + 1;
            dt.Rows[i]["oper"] = "删除";
        }
        return dt;
    }

    #endregion

    #region 关于信息
    /// <summary>
    /// 得到关于信息
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetAbout()
    {
        string strSql = string.Empty;

        // Returns every about row in nid order; GetAboutById below uses the same query filtered to
        // one nid.
        strSql = @"select * from  Td_About order by nid";
        return myIDBOP.ExecCommText(strSql);
    }

    /// <summary>
    /// 得到关于信息
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetAboutById(int nId)
    {
        string strSql = string.Empty;

        strSql = @"select * from  Td_About where nid=" + nId.ToString() + " order by nid";
        return myIDBOP.ExecCommText(strSql);
    }

    #endregion

    #region 广告

    /// <summary>
    /// 删除广告
    /// </summary>
    /// <param name="strWhere"></param>
    /// <returns></returns>
    public bool Delad(string strWhere)
    {
        string strSql = string.Empty;

        // strWhere is appended after "where 0=0", so it must be empty or start with a connector
        // such as " and ..."; an empty strWhere leaves only 0=0 and removes every TD_ad row.
        strSql = "delete from TD_ad where 0=0  " + strWhere;
        return myIDBOP.ExecuteSql(strSql);
    }

    /// <summary>
    ///添加广告
    /// </summary>
    /// <returns></returns>
    public bool Addad(string strName, string strTool, byte[] b, int nSite, string strUrl, DateTime dtTime)
    {
        string strSql = @"insert into TD_ad ( strName, strTool, strPhoto,nSite,dtTime,strUrl) values";
        strSql = strSql + " ( @strName, @strTool, @strPhoto,@nSite,@dtTime,@strUrl) ";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strName", DBOPDbType.String, strName);
        // The image goes in as raw bytes through a Binary parameter; ExecProc(false) hands back
        // the helper's success flag.
        myIDBOP.AddInProcParam("@strPhoto", DBOPDbType.Binary, b);
        myIDBOP.AddInProcParam("@strTool", DBOPDbType.String, strTool);
        myIDBOP.AddInProcParam("@dtTime", DBOPDbType.Date, dtTime);
        myIDBOP.AddInProcParam("@nSite", DBOPDbType.Integer, nSite);
        myIDBOP.AddInProcParam("@strUrl", DBOPDbType.String, strUrl);
        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    ///修改
    /// </summary>
    /// <returns></returns>
    public bool Editad(string strName, string strTool, byte[] b, int nSite, string strUrl, DateTime dtTime, int nId)
    {
        // Full update including the photo bytes; the overload without a byte array keeps the
        // stored strPhoto.
        string strSql = @"update TD_ad set  strName=@strName, strTool= @strTool, strPhoto= @strPhoto,";
        strSql = strSql + "nSite=@nSite, dtTime= @dtTime, strUrl= @strUrl where nid=@nId";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strName", DBOPDbType.String, strName);
        myIDBOP.AddInProcParam("@strPhoto", DBOPDbType.Binary, b);
        myIDBOP.AddInProcParam("@strTool", DBOPDbType.String, strTool);
        myIDBOP.AddInProcParam("@dtTime", DBOPDbType.Date, dtTime);
        myIDBOP.AddInProcParam("@nSite", DBOPDbType.Integer, nSite);
        myIDBOP.AddInProcParam("@strUrl", DBOPDbType.String, strUrl);
        myIDBOP.AddInProcParam("@nId", DBOPDbType.Integer, nId);

        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    ///修改
    /// </summary>
    /// <returns></returns>
    public bool Editad(string strName, string strTool, int nSite, string strUrl, DateTime dtTime, int nId)
    {

        // Same update with strPhoto left out, so the existing image stays unchanged.
        string strSql = @"update TD_ad set  strName=@strName, strTool= @strTool, ";
        strSql = strSql + "nSite=@nSite, dtTime= @dtTime, strUrl= @strUrl where nid=@nId";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strName", DBOPDbType.String, strName);
        myIDBOP.AddInProcParam("@strTool", DBOPDbType.String, strTool);
        myIDBOP.AddInProcParam("@dtTime", DBOPDbType.Date, dtTime);
        myIDBOP.AddInProcParam("@nSite", DBOPDbType.Integer, nSite);
        myIDBOP.AddInProcParam("@strUrl", DBOPDbType.String, strUrl);
        myIDBOP.AddInProcParam("@nId", DBOPDbType.Integer, nId);

        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    /// 得到广告
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetadList(int nId)
    {
        string strSql = string.Empty;

        // Lookup by nid; nId is an int, so only digits are concatenated.
        strSql = "select  * from TD_ad where nid= " + nId;
        DataTable dt = myIDBOP.ExecCommText(strSql);
        return dt;
    }

    /// <summary>
    /// 得到广告
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetadList()
    {
        string strSql = string.Empty;

        // Returns up to three ads whose dtTime is still later than the database server's current
        // time, newest nid first, so an ad drops out once that time passes.
        strSql = "select top 3 * from TD_ad where dtTime> getdate() order by nid desc";
        DataTable dt = myIDBOP.ExecCommText(strSql);
        return dt;
    }

    /// <summary>
    /// 得到广告数量
    /// </summary>
    /// <returns></returns>
    public int GetadList(string strWhere)
    {
        // The "0=0" start lets strWhere be appended as-is when it begins with " and ..."; an empty
        // strWhere counts every row, and GetZeroRowData's integer result is returned as the count.
        string strSql = "select count(nid)  from TD_ad where 0=0 ";
        if (strWhere != "")
        {
            strSql = strSql + strWhere;
        }

        return myIDBOP.GetZeroRowData(strSql);
    }

    /// <summary>
    /// 得到广告
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetadList(int nPageSize, int nCurrent, string strWhere, out int nCount, out int nCounPage)
    {
        // The count uses the same strWhere as the page query, so nCount and nCounPage describe the
        // filtered set.
        nCount = this.GetadList(strWhere);
        // Page count is the ceiling of nCount / nPageSize. For example, 23 rows at 10 per page
        // gives 23 % 10 = 3 > 0, so 2 + 1 = 3 pages; 20 rows gives exactly 2; 0 rows gives 0. An
        // nPageSize of 0 makes the % throw DivideByZeroException.
        nCounPage = nCount % nPageSize > 0 ? nCount / nPageSize + 1 : nCount / nPageSize;

        string strSql = string.Empty;

        // nCurrent is a zero-based page index; page 0 simply takes the first nPageSize rows by
        // descending nid.
        if (nCurrent == 0)
        {
            strSql = "select top " + nPageSize + " * from TD_ad where 0=0  " + strWhere + "  order by nid desc";
        }
        else
        {
            // Later pages use NOT IN to skip the first nCurrent * nPageSize nids of the filtered,
            // descending list, then take the next nPageSize. With nCurrent 2 and nPageSize 10, the
            // subquery holds the top 20 nids and rows 21 to 30 come back. strWhere appears twice,
            // in the subquery and after the NOT IN, so here it must start with " and".
            strSql = "select top " + nPageSize + @" * from TD_ad where nid not in (select top " + nCurrent * nPageSize + " nid from TD_ad where 0=0  " + strWhere + " order by nid desc) " + strWhere + " order by nid desc";
        }

        DataTable dt = myIDBOP.ExecCommText(strSql);
        dt.Columns.Add("id", System.Type.GetType("System.Int32"));
        dt.Columns.Add("site");
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            // Numbering continues across pages: page 2 at 10 per page numbers its rows 21, 22 and
            // so on.
            dt.Rows[i]["id"] = nCurrent * nPageSize + i + 1;
            // nsite is cast to int and one is added before the text is appended, so a stored 0
            // shows as "1 号 广告位"; a null or non-int nsite makes the cast throw.
            dt.Rows[i]["site"] = (int)dt.Rows[i]["nsite"] + 1 + " 号 广告位";
        }

        return dt;
    }
    #endregion

    #region 专家知识

    public System.Data.DataTable GetzjList()
    {
        string strSql = string.Empty;

        // Returns only nid and strName of every expert, in no stated order.
        strSql = "select  nid,strName from Td_zj  ";
        DataTable dt = myIDBOP.ExecCommText(strSql);
        return dt;
    }

    /// <summary>
    /// 删除专家知识轮
    /// </summary>
    /// <param name="strWhere"></param>
    /// <returns></returns>
    public bool Delzjzl(string strWhere)
    {
        string strSql = string.Empty;

        // Same strWhere rule as Delad: an empty strWhere deletes every Td_zjzl row.
        strSql = "delete from TD_zjzl where 0=0  " + strWhere;
        return myIDBOP.ExecuteSql(strSql);
    }

    /// <summary>
    /// 得到专家知识轮数量
    /// </summary>
    /// <returns></returns>
    public int GetzjzlCount(string strWhere)
    {
        // Counts knowledge rows joined to their expert through nZjId, so rows whose nZjId matches
        // no expert are not counted; strWhere follows the join condition and may name columns of
        // either table.
        string strSql = "select count(Td_zjzl.nid)  from Td_zjzl,TD_zj  where TD_zj.nid= nZjId ";
        if (strWhere != "")
        {
            strSql = strSql + strWhere;
        }

        return myIDBOP.GetZeroRowData(strSql);
    }

    /// <summary>
    /// 得到资讯轮
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetzjzlList(int nId)
    {
        string strSql = string.Empty;

        // Plain lookup of one knowledge row by nid, without the expert join.
        strSql = "select  * from Td_zjzl where nid= " + nId;
        DataTable dt = myIDBOP.ExecCommText(strSql);
        return dt;
    }

    /// <summary>
    /// 得到资讯轮
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetzjzlList()
    {
        string strSql = string.Empty;

        // The six newest knowledge rows, each with the expert's name and photo taken from the
        // joined TD_zj row.
        strSql = "select top 6  Td_zjzl.*,TD_zj.strname,TD_zj.strPhoto from Td_zjzl,TD_zj where TD_zj.nid= nZjId order by Td_zjzl.nid desc";
        DataTable dt = myIDBOP.ExecCommText(strSql);

        return dt;
    }

    /// <summary>
    /// 得到专家知识轮
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetzjzlList(int nPageSize, int nCurrent, string strWhere, out int nCount, out int nCounPage)
    {
        // Uses the join-based count, so the totals match the joined page query.
        nCount = GetzjzlCount(strWhere);
        nCounPage = nCount % nPageSize > 0 ? nCount / nPageSize + 1 : nCount / nPageSize;

        string strSql = string.Empty;

        if (nCurrent == 0)
        {
            strSql = "select top " + nPageSize + " Td_zjzl.*,TD_zj.strname from Td_zjzl,TD_zj where TD_zj.nid= nZjId " + strWhere + "  order by Td_zjzl.nid desc";
        }
        else
        {
            // The NOT IN subquery reads Td_zjzl alone with "where 0=0" plus strWhere, while the
            // outer query applies strWhere after the join. Any column named in strWhere must
            // therefore resolve both in Td_zjzl by itself and in the join.
            strSql = "select top " + nPageSize + @" Td_zjzl.*,TD_zj.strname from Td_zjzl,TD_zj where TD_zj.nid= nZjId and Td_zjzl.nid not in (select top " + nCurrent * nPageSize + " nid from Td_zjzl where 0=0  " + strWhere + " order by nid desc) " + strWhere + " order by Td_zjzl.nid desc";
        }

        DataTable dt = myIDBOP.ExecCommText(strSql);
        dt.Columns.Add("id", System.Type.GetType("System.Int32"));
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            // Same running number as the other paged lists: nCurrent * nPageSize + position + 1.
            dt.Rows[i]["id"] = nCurrent * nPageSize + i + 1;
        }

        return dt;
    }

    /// <summary>
    ///添加专家知识
    /// </summary>
    /// <returns></returns>
    public bool Addzjzl(string strTitle, string strContent, DateTime dtAddTime, int zjid)
    {
        // Links the new knowledge row to expert zjid through nZjId.
        string strSql = @"insert into Td_zjzl ( strTitle, strContent, dtAddTime,  nZjId) values";
        strSql = strSql + " ( @strTitle, @strContent, @dtAddTime,   @nZjId) ";

        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@dtAddTime", DBOPDbType.Date, dtAddTime);
        myIDBOP.AddInProcParam("@nZjId", DBOPDbType.Integer, zjid);
        myIDBOP.AddInProcParam("@strTitle", DBOPDbType.String, strTitle);
        myIDBOP.AddInProcParam("@strContent", DBOPDbType.String, strContent);
        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    ///修改
    /// </summary>
    /// <returns></returns>
    public bool Editzjzl(string strTitle, string strContent, DateTime dtAddTime, int zjid, int nId)
    {
        // Here the expert id is bound as @zjid, not as @nZjId the way Addzjzl binds it.
        string strSql = @"update Td_zjzl set strTitle=@strTitle, strContent=@strContent, dtAddTime= @dtAddTime,  nZjId=@zjid where nid=@nId";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@dtAddTime", DBOPDbType.Date, dtAddTime);
        myIDBOP.AddInProcParam("@zjid", DBOPDbType.Integer, zjid);
        myIDBOP.AddInProcParam("@strTitle", DBOPDbType.String, strTitle);
        myIDBOP.AddInProcParam("@strContent", DBOPDbType.String, strContent);
        myIDBOP.AddInProcParam("@nId", DBOPDbType.Integer, nId);
        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    ///修改
    /// </summary>
    /// <returns></returns>
    public bool Editzjzl(string strAccount, int nId)
    {
        // Appends strAccount to this row's strReadman with no check for an existing entry, so
        // calling twice for the same account adds it twice.
        string strSql = @"update Td_zjzl set strReadman=strReadman+@strAccount where nid=@nId";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strAccount", DBOPDbType.String, strAccount);
        myIDBOP.AddInProcParam("@nId", DBOPDbType.Integer, nId);
        return myIDBOP.ExecProc(false);
    }
    #endregion

    #region 专家
    /// <summary>
    /// 删除专家
    /// </summary>
    /// <param name="strWhere"></param>
    /// <returns></returns>
    public bool Delzj(string strWhere)
    {
        string strSql = string.Empty;

        // Same strWhere rule; an empty strWhere deletes every expert. Knowledge rows that point to
        // a deleted expert then stop matching the joins in GetzjzlCount and the knowledge list
        // queries.
        strSql = "delete from Td_zj where 0=0  " + strWhere;
        return myIDBOP.ExecuteSql(strSql);
    }

    /// <summary>
    ///添加专家
    /// </summary>
    /// <returns></returns>
    public bool Addzj(string strName, string strRemark, byte[] b)
    {
        // The photo is stored from the byte array through a Binary parameter, as in Addad.
        string strSql = @"insert into Td_zj ( strName, strRemark, strPhoto) values";
        strSql = strSql + " ( @strName, @strRemark, @strPhoto) ";

        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strName", DBOPDbType.String, strName);
        myIDBOP.AddInProcParam("@strPhoto", DBOPDbType.Binary, b);
        myIDBOP.AddInProcParam("@strRemark", DBOPDbType.String, strRemark);

        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    ///修改
    /// </summary>
    /// <returns></returns>
    public bool Editzj(string strName, string strRemark, byte[] b, int nId)
    {
        string strSql = @"update Td_zj set  strName=@strName, strRemark= @strRemark, strPhoto= @strPhoto where nid=@nId";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strName", DBOPDbType.String, strName);
        myIDBOP.AddInProcParam("@strPhoto", DBOPDbType.Binary, b);
        myIDBOP.AddInProcParam("@strRemark", DBOPDbType.String, strRemark);
        myIDBOP.AddInProcParam("@nId", DBOPDbType.Integer, nId);
        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    ///修改
    /// </summary>
    /// <returns></returns>
    public bool Editzj(string strName, string strRemark,  int nId)
    {
        // Leaves strPhoto untouched, for edits that don't replace the image.
        string strSql = @"update Td_zj set  strName=@strName, strRemark= @strRemark where nid=@nId";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strName", DBOPDbType.String, strName);
        myIDBOP.AddInProcParam("@strRemark", DBOPDbType.String, strRemark);
        myIDBOP.AddInProcParam("@nId", DBOPDbType.Integer, nId);
        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    /// 得到专家
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetzjList(int nId)
    {
        string strSql = string.Empty;

        strSql = "select  * from Td_zj where nid= " + nId;
        DataTable dt = myIDBOP.ExecCommText(strSql);
        return dt;
    }

    /// <summary>
    /// 得到专家数量
    /// </summary>
    /// <returns></returns>
    public int GetzjList(string strWhere)
    {
        // Same "0=0" pattern as the ad count: strWhere starts with " and" or is empty.
        string strSql = "select count(nid)  from Td_zj where 0=0 ";
        if (strWhere != "")
        {
            strSql = strSql + strWhere;
        }

        return myIDBOP.GetZeroRowData(strSql);
    }

    /// <summary>
    /// 得到专家
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetzjList(int nPageSize, int nCurrent, string strWhere, out int nCount, out int nCounPage)
    {
        // Count first, then a page query built the same way as the ad list, with only an id column
        // added.
        nCount = GetzjList(strWhere);
        nCounPage = nCount % nPageSize > 0 ? nCount / nPageSize + 1 : nCount / nPageSize;

        string strSql = string.Empty;

        if (nCurrent == 0)
        {
            strSql = "select top " + nPageSize + " * from Td_zj where 0=0  " + strWhere + "  order by nid desc";
        }
        else
        {
            // NOT IN skips the first nCurrent * nPageSize expert nids; strWhere is used in both
            // the subquery and the outer filter.
            strSql = "select top " + nPageSize + @" * from Td_zj where nid not in (select top " + nCurrent * nPageSize + " nid from Td_zj where 0=0  " + strWhere + " order by nid desc) " + strWhere + " order by nid desc";
        }

        DataTable dt = myIDBOP.ExecCommText(strSql);
        dt.Columns.Add("id", System.Type.GetType("System.Int32"));

        for (int i = 0; i < dt.Rows.Count; i++)
        {
            dt.Rows[i]["id"] = nCurrent * nPageSize + i + 1;            
        }    

        return dt;
    }
    #endregion

    #region  信息单位

    /// <summary>
    /// 删除信息单位
    /// </summary>
    /// <param name="strWhere"></param>
    /// <returns></returns>
    public bool DelInfos(string strWhere)
    {
        string strSql = string.Empty;

        // Same strWhere rule; an empty strWhere deletes every TD_Info row across all items.
        strSql = "delete from TD_Info where 0=0  " + strWhere;
        return myIDBOP.ExecuteSql(strSql);
    }

    /// <summary>
    /// 得到信息单位数量
    /// </summary>
    /// <returns></returns>
    public int GetInfosCount(string strWhere)
    {
        string strSql = "select count(nid)  from TD_Info where 0=0 ";
        if (strWhere != "")
        {
            strSql = strSql + strWhere;
        }

        return myIDBOP.GetZeroRowData(strSql);
    }

    /// <summary>
    /// 得到信息单位
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetInfosList(int nId)
    {
        string strSql = string.Empty;

        strSql = "select  * from TD_Info where nid= " + nId;
        DataTable dt = myIDBOP.ExecCommText(strSql);
        return dt;
    }

    /// <summary>
    /// 得到信息单位
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetInfosList(string strAccount, bool bFirst, int nItemId)
    {
        string strSql = string.Empty;

        DataTable dt;

        // Selects this item's rows from the last day that the account has not read yet, meaning
        // strReadman doesn't contain strAccount, in ascending nid order. The cutoff and nItemId
        // are written into the SQL as quoted text, with the cutoff formatted by the current
        // culture.
        strSql = "select  * from TD_Info where strReadman not like '%' + @strAccount + '%' and dtaddtime>= '" + DateTime.Now.AddDays(-1) + "' and nItemId='" + nItemId + "' order by nid ";

        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strAccount", DBOPDbType.String, strAccount);
        dt = myIDBOP.ExecProc();
        // Rows are marked as read only when unread rows were found.
        if (dt.Rows.Count > 0)
        {
            // Appends the account to strReadman on the same unread, recent rows of this item,
            // capped at the highest nid just returned. Rows inserted after the select have larger
            // nids and so stay unread for the next call.
            strSql = "update TD_Info set strReadman=cast(strReadman as varchar(8000))+@strAccount where strReadman not like '%' + @strAccount + '%' and dtaddtime>=@dtAddTime and nItemId=@nItemId and nid<=@nId";
            myIDBOP.SetProcText(strSql);
            myIDBOP.AddInProcParam("@strAccount", DBOPDbType.String, strAccount);
            myIDBOP.AddInProcParam("@dtAddTime", DBOPDbType.Date, DateTime.Now.AddDays(-1));
            myIDBOP.AddInProcParam("@nItemId", DBOPDbType.Integer, nItemId);
            // The last row holds the largest nid because the select orders by nid ascending.
            myIDBOP.AddInProcParam("@nId", DBOPDbType.Integer, dt.Rows[dt.Rows.Count - 1]["nid"]);
            myIDBOP.ExecProc(false);
        }
        // With bFirst, the returned table is replaced by all of the item's rows from the last day,
        // read or not, newest first; the unread ones were already marked read above.
        if (bFirst)
        {
            strSql = "select   * from TD_Info where nItemId='" + nItemId + "' and dtaddtime>= '" + DateTime.Now.AddDays(-1) + "' order by nid desc";

            dt = myIDBOP.ExecCommText(strSql);
        }

        return dt;
    }

    /// <summary>
    /// 得到信息单位
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetInfosList(int nPageSize, int nCurrent, string strWhere, out int nCount, out int nCounPage)
    {
        nCount = GetInfosCount(strWhere);
        // Same ceiling division as the other page counts: 23 rows at 10 per page gives 3 pages.
        nCounPage = nCount % nPageSize > 0 ? nCount / nPageSize + 1 : nCount / nPageSize;

        string strSql = string.Empty;

        if (nCurrent == 0)
        {
            strSql = "select top " + nPageSize + " * from TD_Info where 0=0  " + strWhere + "  order by nid desc";
        }
        else
        {
            // Page skip via NOT IN over the first nCurrent * nPageSize nids; strWhere must start
            // with " and".
            strSql = "select top " + nPageSize + @" * from TD_Info where nid not in (select top " + nCurrent * nPageSize + " nid from TD_Info where 0=0  " + strWhere + " order by nid desc) " + strWhere + " order by nid desc";
        }

        DataTable dt = myIDBOP.ExecCommText(strSql);
        dt.Columns.Add("id", System.Type.GetType("System.Int32"));
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            dt.Rows[i]["id"] = nCurrent * nPageSize + i + 1;
        }

        return dt;
    }

    /// <summary>
    ///添加信息单位
    /// </summary>
    /// <returns></returns>
    public bool AddInfos(string strContent, DateTime dtAddTime)
    {
        // Only content and time are written; nItemId and strReadman get no value from this insert.
        string strSql = @"insert into TD_Info ( strContent, dtAddTime) values";
        strSql = strSql + " ( @strContent, @dtAddTime) ";

        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@dtAddTime", DBOPDbType.Date, dtAddTime);
        myIDBOP.AddInProcParam("@strContent", DBOPDbType.String, strContent);
        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    ///修改
    /// </summary>
    /// <returns></returns>
    public bool EditInfos(string strContent, DateTime dtAddTime, int nId)
    {
        // Replaces content and time for one nid; nItemId and strReadman are left unchanged.
        string strSql = @"update TD_Info set  strContent=@strContent, dtAddTime= @dtAddTime where nid=@nId";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@dtAddTime", DBOPDbType.Date, dtAddTime);
        myIDBOP.AddInProcParam("@strContent", DBOPDbType.String, strContent);
        myIDBOP.AddInProcParam("@nId", DBOPDbType.Integer, nId);
        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    ///修改
    /// </summary>
    /// <returns></returns>
    public bool EditInfos(string strAccount)
    {
        // Marks every TD_Info row, across all items and dates, as read by the account; rows whose
        // strReadman already contains it are excluded by the NOT LIKE, so repeated calls don't
        // append it again.
        string strSql = @"update TD_Info set strReadman=cast(strReadman as varchar(8000))+@strAccount where strReadman not like '%' + @strAccount + '%'";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strAccount", DBOPDbType.String, strAccount);
        return myIDBOP.ExecProc(false);
    }

    #endregion

    #region 新闻动态
    /// <summary>
    /// 删除新闻
    /// </summary>
    /// <param name="strWhere"></param>
    /// <returns></returns>
    public bool DelNews(string strWhere)
    {
        string strSql = string.Empty;

        // Same strWhere rule; an empty strWhere deletes every news row.
        strSql = "delete from Td_News where 0=0  " + strWhere;
        return myIDBOP.ExecuteSql(strSql);
    }

    /// <summary>
    /// 得到新闻数量
    /// </summary>
    /// <returns></returns>
    public int GetNewsCount(string strWhere)
    {
        // Count for the news pager; strWhere is empty or starts with " and".
        string strSql = "select count(nid)  from Td_News where 0=0 ";
        if (strWhere != "")
        {
            strSql = strSql + strWhere;
        }

        return myIDBOP.GetZeroRowData(strSql);
    }

    /// <summary>
    /// 得到新闻
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetNewsList(int nId)
    {
        string strSql = string.Empty;

        strSql = "select  * from Td_News where nid= " + nId;
        DataTable dt = myIDBOP.ExecCommText(strSql);
        return dt;
    }

    /// <summary>
    /// 得到新闻
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetNewsList()
    {
        string strSql = string.Empty;

        // The fourteen newest news rows by nid.
        strSql = "select top 14 * from Td_News order by nid desc";
        DataTable dt = myIDBOP.ExecCommText(strSql);

        return dt;
    }

    /// <summary>
    /// 得到新闻
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetNewsList(int nPageSize, int nCurrent, string strWhere, out int nCount, out int nCounPage)
    {
        // Fills nCount and nCounPage from the filtered count before fetching the page.
        nCount = GetNewsCount(strWhere);
        nCounPage = nCount % nPageSize > 0 ? nCount / nPageSize + 1 : nCount / nPageSize;

        string strSql = string.Empty;

        if (nCurrent == 0)
        {
            strSql = "select top " + nPageSize + " * from Td_News where 0=0  " + strWhere + "  order by nid desc";
        }
        else
        {
            // Later pages skip the first nCurrent * nPageSize news nids with NOT IN and take the
            // next nPageSize.
            strSql = "select top " + nPageSize + @" * from Td_News where nid not in (select top " + nCurrent * nPageSize + " nid from Td_News where 0=0  " + strWhere + " order by nid desc ) " + strWhere + " order by nid desc";
        }

        DataTable dt = myIDBOP.ExecCommText(strSql);
        dt.Columns.Add("id", System.Type.GetType("System.Int32"));
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            dt.Rows[i]["id"] = nCurrent * nPageSize + i + 1;
        }

        return dt;
    }

    /// <summary>
    ///添加新闻
    /// </summary>
    /// <returns></returns>
    public bool AddNews(string strTitle, string strContent, DateTime dtAddTime, string strSource)
    {
        // Inserts title, content, time and source; strReadman gets no value from this insert.
        string strSql = @"insert into Td_News ( strTitle, strContent, dtAddTime,  strSource) values";
        strSql = strSql + " ( @strTitle, @strContent, @dtAddTime,   @strSource) ";

        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@dtAddTime", DBOPDbType.Date, dtAddTime);
        myIDBOP.AddInProcParam("@strSource", DBOPDbType.String, strSource);
        myIDBOP.AddInProcParam("@strTitle", DBOPDbType.String, strTitle);
        myIDBOP.AddInProcParam("@strContent", DBOPDbType.String, strContent);
        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    ///修改
    /// </summary>
    /// <returns></returns>
    public bool EditNews(string strTitle, string strContent, DateTime dtAddTime, string strSource, int nId)
    {
        string strSql = @"update Td_News set strTitle=@strTitle, strContent=@strContent, dtAddTime= @dtAddTime,  strSource=@strSource where nid=@nId";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@dtAddTime", DBOPDbType.Date, dtAddTime);
        myIDBOP.AddInProcParam("@strSource", DBOPDbType.String, strSource);
        myIDBOP.AddInProcParam("@strTitle", DBOPDbType.String, strTitle);
        myIDBOP.AddInProcParam("@strContent", DBOPDbType.String, strContent);
        myIDBOP.AddInProcParam("@nId", DBOPDbType.Integer, nId);
        return myIDBOP.ExecProc(false);
    }

    /// <summary>
    ///修改
    /// </summary>
    /// <returns></returns>
    public bool EditNews(string strAccount, int nId)
    {
        // Like Editzjzl with an account: appends to strReadman of one row without a duplicate
        // check.
        string strSql = @"update Td_News set strReadman=strReadman+@strAccount where nid=@nId";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strAccount", DBOPDbType.String, strAccount);
        myIDBOP.AddInProcParam("@nId", DBOPDbType.Integer, nId);
        return myIDBOP.ExecProc(false);
    }
    #endregion


    #region 意见反馈

    public void Feedback(string strAccount, string strSoftName, string strTitle, string strContent)
    {
        // NReply and nOK are written as literal 0 for each new row; the helper's result is
        // discarded, so the caller gets no success flag.
        string strSql = @"insert into feedback (strAccount,  strTitle, strContent, NReply,  nOK, strSoftName) values";
        strSql = strSql + " (@strAccount,  @strTitle, @strContent, 0,  0, @strSoftName) ";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strAccount", DBOPDbType.String, strAccount);
        myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
        myIDBOP.AddInProcParam("@strTitle", DBOPDbType.String, strTitle);
        myIDBOP.AddInProcParam("@strContent", DBOPDbType.String, strContent);
        myIDBOP.ExecProc(false);
    }
    #endregion

    #region 试用

    /// <summary>
    /// 试用
    /// </summary>
    /// <param name="strUserKey"></param>
    /// <param name="strSoftName"></param>
    /// <returns></returns>
    public bool Trial(string strUserKey, string strSoftName)
    {
        bool bOK = false;
        string strSql;

        // Looks up the trial row by machine code and software name together.
        strSql = @"select * from TrialSoft where strmachinecode=@strUserKey and strSoftName=@strSoftName ";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strUserKey", DBOPDbType.String, strUserKey);
        myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
        DataTable dt = myIDBOP.ExecProc();
        if (dt.Rows.Count > 0)
        {
            // An existing row allows the trial only on the calendar day stored in dtaddtime. Both
            // sides are compared as short date strings in the current culture, so a row added
            // earlier today returns true and one from yesterday returns false.
            if (DateTime.Parse(dt.Rows[0]["dtaddtime"].ToString()).ToShortDateString() == DateTime.Now.ToShortDateString())
            {
                bOK = true;
            }
        }
        else
        {
            // The first request for this machine code and software name succeeds and records a
            // row; dtaddtime is not supplied by this insert.
            bOK = true;
            strSql = "insert into TrialSoft (strmachinecode,strSoftName) values (@strUserKey,@strSoftName)";
            myIDBOP.SetProcText(strSql);
            myIDBOP.AddInProcParam("@strUserKey", DBOPDbType.String, strUserKey);
            myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
            myIDBOP.ExecProc(false);
        }

        return bOK;
    }


    /// <summary>
    /// 插入错误日志
    /// </summary>
    /// <param name="strErrConten"></param>
    /// <param name="struserAccount"></param>
    /// <param name="strSoftName"></param>
    public void InsertErrLog(string strErrConten, string struserAccount, string strSoftName)
    {
        string strSql;
        // The app's local time is written into the SQL as a quoted string formatted by the current
        // culture; the other three values are bound as parameters.
        strSql = @"insert into ErrLog(strSoftName,straccount,strlog,dtAddtime) values(@strSoftName,@struserAccount,@strlog,'" + DateTime.Now.ToString() + "')";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@struserAccount", DBOPDbType.String, struserAccount);
        myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
        myIDBOP.AddInProcParam("@strlog", DBOPDbType.String, strErrConten);
        myIDBOP.ExecProc(false);
    }
    #endregion

    #region 用户相关信息

    /// <summary>
    /// 检查用户名是否存在
    /// </summary>
    /// <param name="account"></param>
    /// <returns></returns>
    public bool CanAddUser(string account)
    {
        bool bOK = true;
        // Returns false when any userinfo row has strParent equal to the account and an nState
        // other than -1, and true when there is no such row.
        string strSql = @"select * from userinfo where  strParent = @straccount and nState<>-1";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@straccount", DBOPDbType.String, account);
        DataTable dt = myIDBOP.ExecProc();
        int nRows = dt.Rows.Count;
        if (nRows > 0)
        {
            bOK = false;
        }

        return bOK;
    }

    /// <summary>
    /// 检查程序版本
    /// </summary>
    /// <param name="strVersion"></param>
    /// <param name="strSoftName"></param>
    /// <param name="strPath"></param>
    /// <returns></returns>
    public bool CheckVersion(string strVersion, string strSoftName, out string strPath)
    {
        strPath = "";
        bool bOK = true;
        string strSql = @"select * from softVersion where  strSoftName = @strSoftName ";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
        DataTable dt = myIDBOP.ExecProc();
        int nRows = dt.Rows.Count;
        // Only the first row is compared, by plain string inequality. Any different stored
        // version, newer or older, returns false and hands back strfilePath; no row or an equal
        // version returns true with strPath empty.
        if (nRows > 0 && dt.Rows[0]["strVersion"].ToString() != strVersion)
        {
            strPath = dt.Rows[0]["strfilePath"].ToString();
            bOK = false;
        }

        return bOK;
    }

    /// <summary>
    /// 检查用户名是否存在
    /// </summary>
    /// <param name="account"></param>
    /// <returns></returns>
    public bool CheckUserName(string account, string strTableName, out string message, string strSoftName)
    {
        bool bOK = true;
        message = "";
        // strTableName is placed into the SQL text, so the caller picks the table. A match needs
        // both account and software name, so the same account may exist under another strSoftName.
        string strSql = @"select * from " + strTableName + " where  strAccount = @straccount and strSoftName=@strSoftName";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@straccount", DBOPDbType.String, account);
        myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
        DataTable dt = myIDBOP.ExecProc();
        int nRows = dt.Rows.Count;
        if (nRows > 0)
        {
            bOK = false;
            message = "用户名已存在";
        }

        return bOK;
    }

    /// <summary>
    /// 检查手机号是否存在
    /// </summary>
    /// <param name="strPhone"></param>
    /// <returns></returns>
    public bool CheckPhone(string strPhone, string strTableName, out string message, string strSoftName)
    {
        bool bOK = true;
        message = "";
        // Same pattern as CheckUserName, matching on phone and software name.
        string strSql = @"select * from " + strTableName + " where  strPhone = @strPhone and strSoftName=@strSoftName";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strPhone", DBOPDbType.String, strPhone);
        myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
        DataTable dt = myIDBOP.ExecProc();
        int nRows = dt.Rows.Count;
        if (nRows > 0)
        {
            bOK = false;
            message = "该手机号已注册,请填写其他号码";
        }

        return bOK;
    }

    /// <summary>
    /// 增加用户信息
    /// </summary>
    /// <param name="account">账户名</param>
    /// <param name="pwd">密码</param>
    public bool AddUser(string account, string pwd, out string message, string strSoftName, int nItemId, string strQQ, string strPhone, DateTime dtEndTime, string strMail)
    {
        bool bOK = true;
        message = "";

        string strSql = string.Empty;

        // Each check fills message on failure, and that text is what the caller gets back; the
        // username check runs before the phone check.
        if (!CheckUserName(account, "TD_User", out message, strSoftName))
        {
            bOK = false;
            return bOK;
        }

        // An empty phone skips the phone check, so several accounts without a phone can be added.
        if (strPhone != "")
        {
            if (!CheckPhone(strPhone, "TD_User", out message, strSoftName))
            {
                bOK = false;
                return bOK;
            }
        }

        strSql = @"insert into TD_User (straccount,strpwd,strpower,dtopertime,strSoftName,nItemId,strQQ,strPhone,dtEndTime,strMail) values";
        strSql = strSql + "(@straccount,@strpwd,@strpower,@dtopertime,@strSoftName,@nItemId,@strQQ,@strPhone,@dtEndTime,@strMail)";

        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@straccount", DBOPDbType.String, account);
        myIDBOP.AddInProcParam("@strpwd", DBOPDbType.String, pwd);
        // New accounts get the power string "100", the same default CheckUser puts in strPower
        // before its lookup.
        myIDBOP.AddInProcParam("@strpower", DBOPDbType.String, "100");
        myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
        // The operation time is passed as a string under the Date parameter type.
        myIDBOP.AddInProcParam("@dtopertime", DBOPDbType.Date, DateTime.Now.ToString());
        myIDBOP.AddInProcParam("@nItemId", DBOPDbType.Integer, nItemId);
        myIDBOP.AddInProcParam("@strQQ", DBOPDbType.String, strQQ);
        myIDBOP.AddInProcParam("@strPhone", DBOPDbType.String, strPhone);
        myIDBOP.AddInProcParam("@dtEndTime", DBOPDbType.Date, dtEndTime);
        myIDBOP.AddInProcParam("@strMail", DBOPDbType.String, strMail);
        bOK = myIDBOP.ExecProc(false);
        // After the insert, message is replaced by the helper's strErrMessage, whatever text the
        // helper holds there, even on success.
        message = myIDBOP.strErrMessage;

        return bOK;
    }

    public bool Deluser(string strAccount)
    {
        string strSql = string.Empty;

        // Deletes every row with this account, across all software names.
        strSql = "delete from Td_user where straccount=@strAccount";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strAccount", DBOPDbType.String, strAccount);
        return myIDBOP.ExecProc(false);
    }

    public bool CanNeedUseTime(string account, out string strTime)
    {
        bool bOK = true;
        strTime = "";

        // Only rows with ndel = 0 in userInfo count.
        string strSql = "select * from userInfo where ndel =0 and  strAccount = @account";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@account", DBOPDbType.String, account);
        DataTable dt = myIDBOP.ExecProc();
        if (dt == null || dt.Rows.Count == 0)
        {
            bOK = false;
            strTime = "用户不存在 ";
            return bOK;
        }


        // The first row's dtendtime is reparsed and rewritten as "yyyy-MM-dd HH:mm:ss". A null end
        // time turns into an empty string, and DateTime.Parse throws FormatException. When the
        // user is missing, strTime carries message text instead of a time.
        strTime = DateTime.Parse(dt.Rows[0]["dtendtime"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");

        return bOK;
    }

    /// <summary>
    /// 检查用户是否存在以及该用户密码是否正确
    /// </summary>
    /// <returns></returns>
    public bool CheckUser(string strAccount, string strPwd, out string message, string strTableName, out string strPower, string strSoftName, out string strEndTime, out string nItemId)
    {
        bool bOK = true;
        message = "";
        // The out values get defaults first, so the failure return still leaves them assigned:
        // power "100", end time now, item "0".
        strPower = "100";
        strEndTime = System.DateTime.Now.ToString();
        nItemId = "0";

        // Account, password and software name must all match a row with ndel = 0 in the given
        // table; the password is compared as passed in, with no transformation here.
        string strSql = "select * from " + strTableName + " where ndel =0 and strAccount = @strAccount and strPwd=@strPwd and strSoftName=@strSoftName";

        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strAccount", DBOPDbType.String, strAccount);
        myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
        myIDBOP.AddInProcParam("@strPwd", DBOPDbType.String, strPwd);
        DataTable dt = myIDBOP.ExecProc();

        if (dt == null || dt.Rows.Count == 0)
        {
            bOK = false;
            message = "用户名或密码错误!";
            return bOK;
        }

        string strMachineCode = dt.Rows[0]["strMachineCode"].ToString();
        strPower = dt.Rows[0]["strPower"].ToString();
        // Values are handed back as strings; the end time goes through the default DateTime
        // ToString of the value read.
        strEndTime = dt.Rows[0]["dtEndTime"].ToString();
        nItemId = dt.Rows[0]["nItemId"].ToString();

        // Only a successful check bumps nlogintime and dtopertime for the account.
        UpdateUserLoginInfo(strAccount, strSoftName);
        return bOK;
    }

    public bool CheckTestUser(string strAccount, string strSoftName, out string strMessage)
    {
        bool bOK = true;
        strMessage = "";
        string strSql = @"select * from td_user where  strAccount = @straccount and strSoftName=@strSoftName";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@straccount", DBOPDbType.String, strAccount);
        myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
        DataTable dt = myIDBOP.ExecProc();
        int nRows = dt.Rows.Count;
        if (nRows > 0)
        {
            // An existing account passes only when its password and mail fields hold the two fixed
            // values that the else branch below writes on creation; any other account with that
            // name fails.
            if (dt.Rows[0]["strPwd"].ToString() == "9527" && dt.Rows[0]["strMail"].ToString() == "试用帐号")
            {
            }
            else
            {
                strMessage = "您的电脑不能进行试用！";
                bOK = false;
                return bOK;
            }

            // An nlogintime above 3 blocks the trial. A stored 3 still passes, and
            // UpdateUserLoginInfo below raises it to 4, so the next call fails.
            if (int.Parse(dt.Rows[0]["nlogintime"].ToString()) > 3)
            {
                strMessage = "试用次数已满，请进行免费注册！";
                bOK = false;

                return bOK;
            }
        }
        else
        {
            // A missing account is created as a trial account for item 1, ending three days from
            // now. Its result is not checked, so bOK stays true while strMessage holds AddUser's
            // message.
            AddUser(strAccount, "9527", out strMessage, strSoftName, 1, "", "", System.DateTime.Now.AddDays(3), "试用帐号");
        }

        // Runs for both an existing and a newly created account, raising nlogintime by one on each
        // passing call.
        UpdateUserLoginInfo(strAccount, strSoftName);
        return bOK;
    }

    public void UpdateUserLoginInfo(string strAccount, string strSoftName)
    {
        // Sets the last operation time and increments nlogintime for matching non-deleted rows;
        // nothing changes when none match.
        string strSql = @"UPDATE TD_User SET dtopertime = '" + DateTime.Now.ToString() + "',nlogintime=nlogintime+1  WHERE ndel =0 and strAccount =@strAccount and strSoftName=@strSoftName";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strAccount", DBOPDbType.String, strAccount);
        myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
        myIDBOP.ExecProc(false);
    }

    public void UpdateOnLineInfo(string strAccount, string strSoftName)
    {
        // Same match as UpdateUserLoginInfo, but only dtopertime is refreshed.
        string strSql = @"UPDATE TD_User SET dtopertime = '" + DateTime.Now.ToString() + "'  WHERE ndel =0 and strAccount =@strAccount and strSoftName=@strSoftName";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@strAccount", DBOPDbType.String, strAccount);
        myIDBOP.AddInProcParam("@strSoftName", DBOPDbType.String, strSoftName);
        myIDBOP.ExecProc(false);
    }

    public bool SetUserLeave(string strUserArr)
    {
        bool bOK = true;

        // strUserArr goes inside IN ( ) as written, so it must be a comma-separated list of quoted
        // account literals such as 'a','b'. Each listed non-deleted user has nState lowered by one
        // rather than set to a fixed value.
        string strSql = "UPDATE TD_User SET dtopertime = '" + System.DateTime.Now.ToString() + "',nState =nState-1  WHERE ndel =0 and strAccount in (" + strUserArr + ")";
        bOK = myIDBOP.ExecuteSql(strSql);
        return bOK;
    }

    /// <summary>
    /// 设置用户离线
    /// </summary>
    /// <returns></returns>
    public bool SetUserLeave()
    {
        bool bOK = true;

        // Resets nState to 0 for every non-deleted user, whatever its software name.
        string strSql = "UPDATE TD_User SET nState =0  WHERE ndel =0 ";
        bOK = myIDBOP.ExecuteSql(strSql);
        return bOK;
    }

    /// <summary>
    /// 得到所有用户
    /// </summary>
    /// <returns></returns>
    public System.Data.DataTable GetAlluser(string account, string strUserType, string operuser)
    {
        string strSql = string.Empty;
        // AND binds before OR, so ndel = 0 applies only to the first branch: children of operuser
        // whose account contains the search text. The second branch adds operuser's own row.
        // Results sort by strPower, then dtendtime.
        strSql = @"select * from userInfo where ndel =0 and (strParent=@operuser and strAccount like '%' + @account + '%')  or (strAccount=@operuser) order by strPower, dtendtime ";
        myIDBOP.SetProcText(strSql);
        myIDBOP.AddInProcParam("@operuser", DBOPDbType.String, operuser);
        myIDBOP.AddInProcParam("@account", DBOPDbType.String, account);
        DataTable dt = myIDBOP.ExecProc();
        return dt;
    }

    #endregion
}
