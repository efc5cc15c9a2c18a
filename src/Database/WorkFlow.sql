-- WorkFlowLib's database: the tables that the library's SQL names, with the columns that it uses,
-- and the stored procedures that it calls. Batches are split by GO lines.

CREATE TABLE WF_Flow (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, FlowName nvarchar(200), FlowType varchar(20),
    Summary nvarchar(500), FlowCatalog varchar(20), StyleID bigint, CodeRegular varchar(50), BeginNum varchar(20),
    ArchivesDir varchar(200), DepartmentID bigint, IsCustomer varchar(10), RemindDays int, DealCorp varchar(50),
    RelateFlowID bigint, PrecinctID bigint, GroupHouseId bigint, IsUsing int DEFAULT 1)
GO
CREATE TABLE WF_FlowStep (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, StepID bigint, StepName nvarchar(100),
    StepFlag varchar(10), WakeStatus varchar(10), ExpireDays int, Summary nvarchar(500), IsFeedBack varchar(10),
    InterfaceID varchar(50), FixStepUserWay varchar(10), OrderID int, IsEnd char(1),
    StepType varchar(20), ButtonName nvarchar(50))
GO
CREATE TABLE WF_StepAction (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, StepID bigint, ActionID bigint,
    ActionName nvarchar(100), ActionType varchar(10), ActionFlag varchar(10), RelationShip varchar(20), JumpStep bigint,
    BusinessStatus varchar(20))
GO
CREATE TABLE WF_StepUser (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, StepID bigint, UserID bigint,
    UserType int DEFAULT 0, UserRange int, CreateUserID bigint)
GO
CREATE TABLE WF_FlowUser (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, UserID bigint)
GO
CREATE TABLE WF_FlowJump (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, StepID bigint, ToStepID bigint,
    ConditionCode varchar(100))
GO
CREATE TABLE System_Condition (ID bigint IDENTITY(1,1) PRIMARY KEY, ConditionCode varchar(100))
GO
CREATE TABLE WF_AffixTool (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, StepID bigint, ToolID varchar(50),
    ToolName nvarchar(100), ToolType varchar(20), Portal varchar(200), ToolFlag varchar(10), Message nvarchar(500),
    Summary nvarchar(500), Param1 varchar(200), Param2 varchar(200), Param3 varchar(200), Param4 varchar(200))
GO
CREATE TABLE WF_AffixCatalog (ID bigint IDENTITY(1,1) PRIMARY KEY, ToolID varchar(50), ToolName nvarchar(100))
GO
CREATE TABLE WF_CatalogUrl (ID bigint IDENTITY(1,1) PRIMARY KEY, StyleCatalog varchar(20), TableName nvarchar(100),
    DBTableName varchar(100), Url varchar(200), Url2 varchar(200))
GO
CREATE TABLE System_Style (ID bigint IDENTITY(1,1) PRIMARY KEY, StyleID bigint, StyleName nvarchar(100),
    StyleRemark nvarchar(500), ContentID bigint, StyleCatalog varchar(20))
GO
CREATE TABLE SR_ServiceLevel (ID bigint IDENTITY(1,1) PRIMARY KEY, StyleID varchar(20))
GO
CREATE TABLE WF_Document (ID bigint IDENTITY(1,1) PRIMARY KEY, DocumentID bigint, DocumentCode varchar(50), FlowID bigint,
    Title nvarchar(200), ContentID bigint, Secret varchar(10), SecretTerm varchar(10), Urgency varchar(10), Writer bigint,
    DepartmentID bigint, WriteDate datetime, KeyWord nvarchar(200), DocumentTo varchar(500), DocumentToName nvarchar(500),
    DocumentForward varchar(500), DocumentForwardName nvarchar(500), FileID bigint, CloseFlag int)
GO
CREATE TABLE WF_MainProgress (ID bigint IDENTITY(1,1) PRIMARY KEY, ProgressID bigint, FlowID bigint, BusinessID bigint,
    Title nvarchar(200), Writer bigint, PassDays int, ProgressStatus varchar(2), CurrentStep bigint, BeginDate datetime,
    EndDate datetime)
GO
CREATE TABLE WF_SubProgress (ID bigint IDENTITY(1,1) PRIMARY KEY, ProgressID bigint, SubProgressID bigint, FlowID bigint,
    StepID bigint, UserID bigint DEFAULT 0, OperatorStatus varchar(4), StartDate datetime, DealDate datetime, Advice nvarchar(500),
    MessageID bigint, WakeUserID varchar(500), WakeCount int DEFAULT 0, AgentID bigint)
GO
CREATE TABLE WF_ProgressUser (ID bigint IDENTITY(1,1) PRIMARY KEY, ProgressID bigint, FlowID bigint, StepID bigint,
    SubProgressID bigint, UserID bigint, Remark nvarchar(500), [DateTime] datetime)
GO
CREATE TABLE WF_ProgressUserLog (ID bigint IDENTITY(1,1) PRIMARY KEY, ProgressID bigint, SubProgressID bigint,
    StepID bigint, UserID bigint, Remark nvarchar(500), [DateTime] datetime)
GO
CREATE TABLE WF_SubTransfer (ID bigint IDENTITY(1,1) PRIMARY KEY, ProgressID bigint, SubProgressID bigint, FlowID bigint,
    UserID bigint, UserType varchar(10), DealDate datetime, Advice nvarchar(500), IsRead varchar(2))
GO
CREATE TABLE System_Users (ID bigint IDENTITY(1,1) PRIMARY KEY, UserID bigint, UserName nvarchar(50), Account varchar(50),
    DepartmentID bigint, UserStatus int DEFAULT 1, IsDifficulty int DEFAULT 0, Asign varchar(50), Business bigint,
    PhotoID bigint, HeadPicID bigint)
GO
CREATE TABLE System_Department (ID bigint IDENTITY(1,1) PRIMARY KEY, DepartmentID bigint, DepartmentName nvarchar(100),
    AncestorName nvarchar(200), UserID bigint)
GO
CREATE TABLE System_UserPermission (ID bigint IDENTITY(1,1) PRIMARY KEY, UserID bigint, DirectSupervisor bigint)
GO
CREATE TABLE System_RoleUser (ID bigint IDENTITY(1,1) PRIMARY KEY, RoleID bigint, UserID bigint)
GO
CREATE TABLE System_Agent (ID bigint IDENTITY(1,1) PRIMARY KEY, AgentID bigint, UserID bigint)
GO
CREATE TABLE System_ParamType (ID bigint IDENTITY(1,1) PRIMARY KEY, ParamTypeID bigint, ParamTypeFlag varchar(50))
GO
CREATE TABLE System_ParamValue (ID bigint IDENTITY(1,1) PRIMARY KEY, ParamTypeID bigint, ParamValueID varchar(20),
    ParamValue varchar(100), ParamValueName nvarchar(100))
GO
CREATE TABLE System_File (ID bigint IDENTITY(1,1) PRIMARY KEY, FileID bigint, URL varchar(500))
GO
CREATE TABLE System_Message (ID bigint IDENTITY(1,1) PRIMARY KEY, MessageID bigint, SendUserID bigint,
    Content nvarchar(1000), ToUserID bigint, [DateTime] datetime, IsRead varchar(2))
GO
CREATE TABLE System_TimeMessage (ID bigint IDENTITY(1,1) PRIMARY KEY, ToUserID bigint, SendUserID bigint,
    Content nvarchar(1000), Location varchar(500), TypeID int, WorkID bigint, SendDateTime datetime,
    WakeDateTime datetime, BusinessDateTime datetime, IsWork int, IsRead int)
GO
CREATE TABLE System_OperationLog (ID bigint IDENTITY(1,1) PRIMARY KEY, UserID bigint, Content nvarchar(1000),
    OperateDate datetime)
GO
CREATE TABLE SR_ServiceType (ID bigint IDENTITY(1,1) PRIMARY KEY, ServiceTypeID bigint, ServiceTypeName nvarchar(100),
    FlowID bigint)
GO
CREATE TABLE SR_UserWorkload_Summary (ID bigint IDENTITY(1,1) PRIMARY KEY, UserID bigint, ProcessingCount int DEFAULT 0,
    WaitProcessCount int DEFAULT 0, CreateDateTime datetime, UpdateDateTime datetime)
GO
CREATE TABLE SR_UserDayWorkload_Summary (ID bigint IDENTITY(1,1) PRIMARY KEY, UserID bigint, ProcessedCount int,
    SummaryDateTime datetime)
GO
CREATE TABLE CRM_HouseInfo (ID bigint IDENTITY(1,1) PRIMARY KEY, HouseName nvarchar(100), ResKind int, ParentID bigint)
GO
CREATE TABLE CRM_OperatorHouse (ID bigint IDENTITY(1,1) PRIMARY KEY, OperatorCode bigint, HouseID bigint)
GO
CREATE TABLE CRM_Record (ID bigint IDENTITY(1,1) PRIMARY KEY, PrecinctID bigint)
GO
CREATE TABLE Project_DepPlanning (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, PlanningID bigint, CloseFlag int)
GO
CREATE TABLE Project_DepConclude (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, ConcludeID bigint, CloseFlag int)
GO
CREATE TABLE Meeting_Meeting (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, MeetingID bigint, CloseFlag int)
GO
CREATE TABLE SR_Services (ID bigint IDENTITY(1,1) PRIMARY KEY, ServicesID bigint, Title nvarchar(200), ContactPhone varchar(20),
    HouseID bigint, CustomerRoomID bigint, ServiceState int, Soures int, ServiceTypeID bigint, CreateDate datetime)
GO
CREATE TABLE SR_OperatorLog (ID bigint IDENTITY(1,1) PRIMARY KEY, ProgressID bigint, UserID bigint, Content nvarchar(200),
    OperateDate datetime)
GO
CREATE TABLE SR_ServiceTimeSet (ID bigint IDENTITY(1,1) PRIMARY KEY, SrTimeName nvarchar(200), FlowID bigint, OverTimeDay int,
    CreateUserID bigint, CreateDate datetime, UpdateUserID bigint, UpdateDate datetime)
GO
CREATE TABLE SR_ServiceTimeSetUser (ID bigint IDENTITY(1,1) PRIMARY KEY, ServiceTimeSetID bigint, UserID bigint)
GO

-- WorkFlow.doBackFlowProgress: the handler of the latest sub progress takes the work order back a step
CREATE PROCEDURE Services_BackFlowProgress @ProgressID bigint, @UserID varchar(200)
AS
BEGIN
    DECLARE @SubProgressID bigint, @FlowID bigint, @StepID bigint, @CurrUserID bigint, @PrevStepID bigint, @PrevUserID bigint
    SELECT @SubProgressID = SubProgressID, @FlowID = FlowID, @StepID = StepID, @CurrUserID = UserID
    FROM WF_SubProgress WHERE ProgressID = @ProgressID ORDER BY SubProgressID
    IF ISNULL(@CurrUserID, 0) <> CONVERT(bigint, @UserID)
        RETURN -1
    SELECT @PrevStepID = StepID, @PrevUserID = UserID FROM WF_SubProgress
    WHERE ProgressID = @ProgressID AND SubProgressID < @SubProgressID AND StepID <> @StepID ORDER BY SubProgressID
    IF @PrevStepID IS NULL
        RETURN 0
    BEGIN TRANSACTION
    UPDATE WF_SubProgress SET OperatorStatus = '3', DealDate = getdate() WHERE ProgressID = @ProgressID AND SubProgressID = @SubProgressID
    INSERT INTO WF_SubProgress (ProgressID, SubProgressID, FlowID, StepID, UserID, OperatorStatus, StartDate)
    VALUES (@ProgressID, @SubProgressID + 1, @FlowID, @PrevStepID, @PrevUserID, '0', getdate())
    UPDATE WF_MainProgress SET CurrentStep = @PrevStepID WHERE ProgressID = @ProgressID
    COMMIT TRANSACTION
    RETURN 100
END
GO

-- WorkFlow.WF_ProgressUserInsert: the one assigned handler accepts the work order
CREATE PROCEDURE PROC_SR_OperatorLog_Accept @MinProgressId bigint, @UserID bigint
AS
    INSERT INTO SR_OperatorLog (ProgressID, UserID, Content, OperateDate) VALUES (@MinProgressId, @UserID, '接单', getdate())
GO

-- WorkFlow.SetMessageAdd: a reminder to each handler of the work order's latest sub progress
CREATE PROCEDURE Sr_ServicesTimeMessageAdd @ProgressId bigint, @UserId bigint
AS
    INSERT INTO System_TimeMessage (ToUserID, SendUserID, Content, Location, TypeID, WorkID, SendDateTime, WakeDateTime, BusinessDateTime, IsWork, IsRead)
    SELECT DISTINCT PU.UserID, @UserId, M.Title, '', 0, @ProgressId, getdate(), getdate(), getdate(), 0, 0
    FROM WF_ProgressUser PU INNER JOIN WF_MainProgress M ON M.ProgressID = PU.ProgressID
    WHERE PU.ProgressID = @ProgressId AND PU.SubProgressID = (SELECT MAX(SubProgressID) FROM WF_SubProgress WHERE ProgressID = @ProgressId)
GO

-- WorkFlow.FindServiceDetailByStyleCatalog: the work orders of those styles with their service rows
CREATE PROCEDURE Services_ToMe_Chuli @AllStyleCatalog varchar(500), @TopNum int, @Condition1 varchar(8000), @Condition2 varchar(8000)
AS
BEGIN
    DECLARE @sql varchar(8000)
    SET @sql = 'SELECT ' + CASE WHEN @TopNum > 0 THEN 'TOP ' + CONVERT(varchar(10), @TopNum) ELSE '' END
        + ' A.*, C.FlowName, D.UserName, F.ServicesID, F.ServiceState, F.ContactPhone, F.CreateDate FROM WF_MainProgress A
 LEFT JOIN WF_Flow C ON A.FlowId = C.FlowId
 LEFT JOIN System_Users D ON D.UserID = A.Writer
 INNER JOIN System_Style E ON C.StyleID = E.StyleID AND E.StyleCatalog IN (' + @AllStyleCatalog + ')
 INNER JOIN SR_Services F ON F.ServicesID = A.BusinessID
 WHERE 1=1 ' + @Condition1 + ' ' + @Condition2
    EXEC(@sql)
END
GO

-- WorkFlow.GetFlowByserviceTypeId: the flows in use bound to the service type
CREATE PROCEDURE Service_GetFlowIdByTypeID @ServiceTypeID bigint
AS
    SELECT B.FlowID, B.FlowName FROM SR_ServiceType A INNER JOIN WF_Flow B ON A.FlowID = B.FlowID
    WHERE A.ServiceTypeID = @ServiceTypeID AND B.IsUsing = 1
GO

-- WorkFlowStepUser.BindHouseUser: the step's handlers bound to a house in CRM_OperatorHouse, with their workload
CREATE PROCEDURE Services_GetBindHouseUser @HouseID bigint, @startTime varchar(50), @EndTime varchar(50), @FlowID bigint, @StepID bigint, @sqlwhere varchar(200)
AS
BEGIN
    DECLARE @sql varchar(8000)
    SET @sql = 'select 0 as BusinessId, B.UserID, B.UserName, B.Asign, A.UserType, ''其他'' as ParamValueName,
 isnull(sus.ProcessingCount,0) as ProcessingCount, isnull(sus.WaitProcessCount,0) as WaitProcessCount,
 isnull(suds.ProcessedCount,0) as NowProcessedCount, sd.DepartmentID, sd.AncestorName as DepartmentName, '''' as NameForUserType
 from System_Users B
 inner join WF_StepUser A on B.UserID = A.UserID
 inner join CRM_OperatorHouse OH on OH.OperatorCode = B.UserID and OH.HouseID = ' + CONVERT(varchar(20), @HouseID) + '
 left join System_Department sd on sd.DepartmentID = B.DepartmentID
 left join SR_UserWorkload_Summary sus on sus.UserID = B.UserID
 left join SR_UserDayWorkload_Summary suds on suds.UserID = B.UserID and suds.SummaryDateTime >= ''' + @startTime + ''' and suds.SummaryDateTime < ''' + @EndTime + '''
 where B.IsDifficulty != 3 and B.UserStatus != 2 and A.UserType = 0 and A.FlowID = ' + CONVERT(varchar(20), @FlowID)
        + ' and A.StepID = ' + CONVERT(varchar(20), @StepID) + ISNULL(@sqlwhere, '') + ' order by A.UserType desc, A.UserID'
    EXEC(@sql)
END
GO

CREATE PROCEDURE Services_GetBindHouseUserByRoomId @CustomerRoomID bigint, @startTime varchar(50), @EndTime varchar(50), @FlowID bigint, @StepID bigint, @sqlwhere varchar(200)
AS
    EXEC Services_GetBindHouseUser @HouseID = @CustomerRoomID, @startTime = @startTime, @EndTime = @EndTime, @FlowID = @FlowID, @StepID = @StepID, @sqlwhere = @sqlwhere
GO

CREATE PROCEDURE Services_GetBindHouseUserByPrecinctID @PrecinctID bigint, @startTime varchar(50), @EndTime varchar(50), @FlowID bigint, @StepID bigint, @sqlwhere varchar(200)
AS
    EXEC Services_GetBindHouseUser @HouseID = @PrecinctID, @startTime = @startTime, @EndTime = @EndTime, @FlowID = @FlowID, @StepID = @StepID, @sqlwhere = @sqlwhere
GO

-- ServiceTimeSet: the users of a time set, from a comma-separated list
CREATE PROCEDURE ServiceTimeSetUsersAdd @Id bigint, @UserIds varchar(2000)
AS
BEGIN
    DECLARE @Pos int, @UserId varchar(20)
    SET @UserIds = ISNULL(@UserIds, '') + ','
    SET @Pos = CHARINDEX(',', @UserIds)
    WHILE @Pos > 0
    BEGIN
        SET @UserId = LTRIM(RTRIM(SUBSTRING(@UserIds, 1, @Pos - 1)))
        IF @UserId <> ''
            INSERT INTO SR_ServiceTimeSetUser (ServiceTimeSetID, UserID) VALUES (@Id, @UserId)
        SET @UserIds = SUBSTRING(@UserIds, @Pos + 1, LEN(@UserIds))
        SET @Pos = CHARINDEX(',', @UserIds)
    END
END
GO

CREATE PROCEDURE ServiceTimeSetAdd @SrTimeName varchar(200), @FlowID bigint, @OverTimeDay int, @UserIds varchar(2000), @CreateUserID bigint
AS
BEGIN
    DECLARE @Id bigint
    INSERT INTO SR_ServiceTimeSet (SrTimeName, FlowID, OverTimeDay, CreateUserID, CreateDate) VALUES (@SrTimeName, @FlowID, @OverTimeDay, @CreateUserID, getdate())
    SET @Id = @@IDENTITY
    EXEC ServiceTimeSetUsersAdd @Id = @Id, @UserIds = @UserIds
END
GO

CREATE PROCEDURE ServiceTimeSetEditByid @Id bigint, @SrTimeName varchar(200), @FlowID bigint, @OverTimeDay int, @UserIds varchar(2000), @UpdateUserID bigint
AS
BEGIN
    UPDATE SR_ServiceTimeSet SET SrTimeName = @SrTimeName, FlowID = @FlowID, OverTimeDay = @OverTimeDay, UpdateUserID = @UpdateUserID, UpdateDate = getdate() WHERE ID = @Id
    DELETE FROM SR_ServiceTimeSetUser WHERE ServiceTimeSetID = @Id
    EXEC ServiceTimeSetUsersAdd @Id = @Id, @UserIds = @UserIds
END
GO

CREATE PROCEDURE ServiceTimeSetDel @Id bigint
AS
BEGIN
    DELETE FROM SR_ServiceTimeSetUser WHERE ServiceTimeSetID = @Id
    DELETE FROM SR_ServiceTimeSet WHERE ID = @Id
END
GO

CREATE PROCEDURE ServiceTimeSetGet @Id bigint
AS
BEGIN
    SELECT S.*, F.FlowName FROM SR_ServiceTimeSet S LEFT JOIN WF_Flow F ON F.FlowID = S.FlowID WHERE S.ID = @Id
    SELECT U.*, B.UserName FROM SR_ServiceTimeSetUser U LEFT JOIN System_Users B ON B.UserID = U.UserID WHERE U.ServiceTimeSetID = @Id ORDER BY U.ID
END
GO

-- pages are rows @BeginIndex..@EndIndex (1-based), then the total count
CREATE PROCEDURE ServiceTimeSetList @PrecinctID bigint, @FlowID bigint, @TimeName varchar(200), @BeginIndex int, @EndIndex int
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY S.ID) AS RowNum, S.*, F.FlowName FROM SR_ServiceTimeSet S LEFT JOIN WF_Flow F ON F.FlowID = S.FlowID
        WHERE (@PrecinctID = 0 OR F.PrecinctID = @PrecinctID) AND (@FlowID = 0 OR S.FlowID = @FlowID)
            AND (ISNULL(@TimeName, '') = '' OR S.SrTimeName LIKE '%' + @TimeName + '%')
    ) T WHERE RowNum BETWEEN @BeginIndex AND @EndIndex ORDER BY RowNum
    SELECT COUNT(*) AS Total FROM SR_ServiceTimeSet S LEFT JOIN WF_Flow F ON F.FlowID = S.FlowID
    WHERE (@PrecinctID = 0 OR F.PrecinctID = @PrecinctID) AND (@FlowID = 0 OR S.FlowID = @FlowID)
        AND (ISNULL(@TimeName, '') = '' OR S.SrTimeName LIKE '%' + @TimeName + '%')
END
GO

CREATE PROCEDURE ServiceTimeSetUserList @ServiceTimeSetID bigint, @BeginIndex int, @EndIndex int
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY U.ID) AS RowNum, U.*, B.UserName FROM SR_ServiceTimeSetUser U
        LEFT JOIN System_Users B ON B.UserID = U.UserID WHERE U.ServiceTimeSetID = @ServiceTimeSetID
    ) T WHERE RowNum BETWEEN @BeginIndex AND @EndIndex ORDER BY RowNum
    SELECT COUNT(*) AS Total FROM SR_ServiceTimeSetUser WHERE ServiceTimeSetID = @ServiceTimeSetID
END
GO

-- ServiceTimeSet.SRserviceTimeSetList: unfinished services open longer than their flow's time set allows, for its users
CREATE PROCEDURE SR_serviceTimeSetList @ServicesID varchar(200), @ServiceState int, @CreateDateBegin varchar(50), @BeginIndex int, @EndIndex int,
    @HouseID bigint, @CustomerRoomID bigint, @Soures int, @Title varchar(200), @UserID bigint, @ContactPhone varchar(20),
    @CreateDateEnd varchar(50), @ServiceTypeID bigint
AS
BEGIN
    DECLARE @sql varchar(8000), @where varchar(4000)
    SET @where = ' WHERE M.ProgressStatus <> ''9'' AND datediff(d, F.CreateDate, getdate()) > T.OverTimeDay'
        + ' AND EXISTS (SELECT 1 FROM SR_ServiceTimeSetUser U WHERE U.ServiceTimeSetID = T.ID AND U.UserID = ' + CONVERT(varchar(20), @UserID) + ')'
    IF ISNULL(@ServicesID, '') <> '' SET @where = @where + ' AND F.ServicesID = ' + CONVERT(varchar(20), CONVERT(bigint, @ServicesID))
    IF @ServiceState <> 0 SET @where = @where + ' AND F.ServiceState = ' + CONVERT(varchar(10), @ServiceState)
    IF ISNULL(@CreateDateBegin, '') <> '' SET @where = @where + ' AND F.CreateDate >= ''' + REPLACE(@CreateDateBegin, '''', '''''') + ''''
    IF ISNULL(@CreateDateEnd, '') <> '' SET @where = @where + ' AND F.CreateDate < ''' + REPLACE(@CreateDateEnd, '''', '''''') + ''''
    IF @HouseID <> 0 SET @where = @where + ' AND F.HouseID = ' + CONVERT(varchar(20), @HouseID)
    IF @CustomerRoomID <> 0 SET @where = @where + ' AND F.CustomerRoomID = ' + CONVERT(varchar(20), @CustomerRoomID)
    IF @Soures <> 0 SET @where = @where + ' AND F.Soures = ' + CONVERT(varchar(10), @Soures)
    IF ISNULL(@Title, '') <> '' SET @where = @where + ' AND F.Title LIKE ''%' + REPLACE(@Title, '''', '''''') + '%'''
    IF ISNULL(@ContactPhone, '') <> '' SET @where = @where + ' AND F.ContactPhone = ''' + REPLACE(@ContactPhone, '''', '''''') + ''''
    IF @ServiceTypeID <> 0 SET @where = @where + ' AND F.ServiceTypeID = ' + CONVERT(varchar(20), @ServiceTypeID)
    SET @sql = ' FROM SR_Services F INNER JOIN WF_MainProgress M ON M.BusinessID = F.ServicesID INNER JOIN SR_ServiceTimeSet T ON T.FlowID = M.FlowID' + @where
    EXEC('SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY F.ServicesID) AS RowNum, F.*, M.ProgressID, T.SrTimeName, T.OverTimeDay'
        + @sql + ') R WHERE RowNum BETWEEN ' + CONVERT(varchar(10), @BeginIndex) + ' AND ' + CONVERT(varchar(10), @EndIndex) + ' ORDER BY RowNum')
    EXEC('SELECT COUNT(*) AS Total' + @sql)
END
GO
