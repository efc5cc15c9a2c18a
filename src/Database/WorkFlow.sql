-- WorkFlowLib's database: the tables that the library's SQL names, with the columns that it uses,
-- and the stored procedures that it calls. Batches are split by GO lines.

CREATE TABLE WF_Flow (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, FlowName nvarchar(200), FlowType varchar(20),
    Summary nvarchar(500), FlowCatalog varchar(20), StyleID bigint, CodeRegular varchar(50), BeginNum varchar(20),
    ArchivesDir varchar(200), DepartmentID bigint, IsCustomer varchar(10), RemindDays int, DealCorp varchar(50),
    RelateFlowID bigint, PrecinctID bigint, GroupHouseId bigint, IsUsing int DEFAULT 1)
GO
CREATE TABLE WF_FlowStep (ID bigint IDENTITY(1,1) PRIMARY KEY, FlowID bigint, StepID bigint, StepName nvarchar(100),
    StepFlag varchar(10), WakeStatus varchar(10), ExpireDays int, Summary nvarchar(500), IsFeedBack varchar(10),
    InterfaceID varchar(50), FixStepUserWay varchar(10), OrderID int, StepOrderID int, IsEnd char(1),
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
    StepID bigint, UserID bigint, OperatorStatus varchar(4), StartDate datetime, DealDate datetime, Advice nvarchar(500),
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
