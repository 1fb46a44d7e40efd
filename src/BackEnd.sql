create table TD_WorkItem (nid int identity(1,1) primary key, strName varchar(100), nReg int);

create table TD_User (nid int identity(1,1) primary key, strAccount varchar(50), strPwd varchar(50), strPower varchar(50),
    dtOperTime datetime, strSoftName varchar(50), nItemId int, strQQ varchar(50), strPhone varchar(50), dtEndTime datetime,
    strMail varchar(100), strMachineCode varchar(100), nDel int default 0, nLoginTime int default 0, nState int default 0);

create table TD_Info (nid int identity(1,1) primary key, strContent varchar(4000), dtAddTime datetime, strReadman text default '',
    nItemId int default 0);

create table Td_About (nid int identity(1,1) primary key, strTitle varchar(100), strContent varchar(4000));

create table TD_ad (nid int identity(1,1) primary key, strName varchar(100), strTool varchar(100), strPhoto image, nSite int,
    dtTime datetime, strUrl varchar(200));

create table Td_zj (nid int identity(1,1) primary key, strName varchar(50), strRemark varchar(4000), strPhoto image);

create table Td_zjzl (nid int identity(1,1) primary key, strTitle varchar(100), strContent varchar(4000), dtAddTime datetime,
    nZjId int, strReadman varchar(4000) default '');

create table Td_News (nid int identity(1,1) primary key, strTitle varchar(100), strContent varchar(4000), dtAddTime datetime,
    strSource varchar(100), strReadman varchar(4000) default '');

create table feedback (nid int identity(1,1) primary key, strAccount varchar(50), strTitle varchar(100), strContent varchar(4000),
    nReply int, nOK int, strSoftName varchar(50));

create table TrialSoft (nid int identity(1,1) primary key, strMachineCode varchar(100), strSoftName varchar(50),
    dtAddTime datetime default getdate());

create table ErrLog (nid int identity(1,1) primary key, strSoftName varchar(50), strAccount varchar(50), strLog varchar(4000),
    dtAddTime datetime);

create table softVersion (nid int identity(1,1) primary key, strSoftName varchar(50), strVersion varchar(50), strFilePath varchar(200));

create table userInfo (nid int identity(1,1) primary key, strAccount varchar(50), strParent varchar(50), strPower varchar(50),
    dtEndTime datetime, nState int default 0, nDel int default 0);
