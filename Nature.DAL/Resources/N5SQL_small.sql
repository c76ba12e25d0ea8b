CREATE TABLE [dbo].[USERINFO] (
    [UserID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(100) NULL,
    [Password] nvarchar(100) NULL,
    [PWD] nvarchar(100) NULL,
    [ChineseName] nvarchar(max) NULL,
    [UserCode] nvarchar(max) NULL,
    [DefaultSubjectID] int NULL,
    [COURSEID] int NULL,
    [Role] int NULL DEFAULT (0),
    [Locked] bit NULL DEFAULT (0),
    [CreateID] int NULL,
    [Created] datetime NULL DEFAULT (getdate()),
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    [LastContacted] datetime NULL,
    [LoginPosition] nvarchar(max) NULL,
    [IDCard] nvarchar(max) NULL,
    [Mobile] nvarchar(max) NULL,
    [Mail] nvarchar(max) NULL,
    [QQ] nvarchar(max) NULL,
    [WEIXIN] nvarchar(max) NULL,
    [OPENID] nvarchar(max) NULL,
    [BranchGroupID] int NULL DEFAULT (0),
    [PhotoType] nvarchar(max) NULL,
    [Photo] image NULL,
    CONSTRAINT [PK_USERINFO] PRIMARY KEY ([UserID])
)
GO

CREATE TABLE [dbo].[USERROLE] (
    [UserID] int NULL,
    [RoleID] int NULL
)
GO

CREATE TABLE [dbo].[ROLEADMIN] (
    [RoleID] int NOT NULL,
    [RoleName] nvarchar(max) NULL,
    [Permission] int NULL DEFAULT (0),
    [Description] nvarchar(max) NULL,
    [BranchGroupID] int NULL,
    [CreateID] int NULL,
    [Created] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_ROLEADMIN] PRIMARY KEY ([RoleID])
)
GO

CREATE TABLE [dbo].[RightItem] (
    [RightID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(max) NULL,
    [Level] int NULL DEFAULT (0),
    [ParentID] int NULL,
    [Type] int NULL DEFAULT (0),
    [Description] nvarchar(max) NULL,
    CONSTRAINT [PK_RightItem] PRIMARY KEY ([RightID])
)
GO

CREATE TABLE [dbo].[RolesRights] (
    [RoleID] int NULL,
    [RightID] int NULL
)
GO

CREATE TABLE [dbo].[UsersRights] (
    [UserID] int NULL,
    [RightID] int NULL
)
GO

CREATE TABLE [dbo].[UserCoursePermissions] (
    [UserID] int NULL,
    [CourseID] int NULL,
    [RightID] int NULL
)
GO

CREATE TABLE [dbo].[GROUPINFO] (
    [GroupID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(max) NULL,
    [GroupCode] nvarchar(max) NULL,
    [ParentGroupID] int NULL,
    [Sort] int NULL DEFAULT (0),
    [Description] nvarchar(max) NULL,
    [Type] nvarchar(100) NULL,
    [CreateID] int NULL,
    CONSTRAINT [PK_GROUPINFO] PRIMARY KEY ([GroupID])
)
GO

CREATE TABLE [dbo].[GROUPUSER] (
    [GroupID] int NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[GROUPROLE] (
    [GroupID] int NULL,
    [RoleID] int NULL
)
GO

CREATE TABLE [dbo].[Branch_Modules] (
    [BranchGroupID] int NULL,
    [APP] int NULL DEFAULT (0),
    [Study] int NULL DEFAULT (0),
    [Paper] int NULL DEFAULT (0),
    [Exam] int NULL DEFAULT (0),
    [Problem] int NULL DEFAULT (0),
    [Score] int NULL DEFAULT (0),
    [Questionnaire] int NULL DEFAULT (0),
    [ExpirationDate] datetime NULL,
    [BranchCode] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[BranchConfig] (
    [BranchGroupID] int NULL,
    [ItemName] nvarchar(100) NULL,
    [Value] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[SystemConfig] (
    [ItemName] nvarchar(100) NOT NULL,
    [Value] nvarchar(max) NULL,
    CONSTRAINT [PK_SystemConfig] PRIMARY KEY ([ItemName])
)
GO

CREATE TABLE [dbo].[UserConfig] (
    [UserID] int NULL,
    [ItemName] nvarchar(100) NULL,
    [Value] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[UserAdminObjects] (
    [UserID] int NULL,
    [ObjectID] int NULL,
    [Category] nvarchar(max) NULL,
    [Settings] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[UserDetailFields] (
    [FieldID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(max) NULL,
    [Type] int NULL DEFAULT (0),
    [Enums] nvarchar(max) NULL,
    [Sort] int NULL DEFAULT (0),
    [Enabled] bit NULL DEFAULT (1),
    [IsRequired] bit NULL DEFAULT (0),
    [Visible] bit NULL DEFAULT (1),
    [BranchGroupID] int NULL,
    [CreateID] int NULL,
    CONSTRAINT [PK_UserDetailFields] PRIMARY KEY ([FieldID])
)
GO

CREATE TABLE [dbo].[UserDetails] (
    [UserID] int NULL,
    [FieldID] int NULL,
    [Value] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[userDeviceBind] (
    [Name] nvarchar(100) NULL,
    [Device] nvarchar(max) NULL,
    [Updated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[USERLOG] (
    [LogID] int IDENTITY(1,1) NOT NULL,
    [UserID] int NULL,
    [ActionTime] datetime NULL DEFAULT (getdate()),
    [IP] nvarchar(max) NULL,
    [Action] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [Parameters] nvarchar(max) NULL,
    CONSTRAINT [PK_USERLOG] PRIMARY KEY ([LogID])
)
GO

CREATE TABLE [dbo].[UserLog_History] (
    [LogID] int NULL,
    [UserID] int NULL,
    [ActionTime] datetime NULL,
    [IP] nvarchar(max) NULL,
    [Action] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [Parameters] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[User_Delete] (
    [Name] nvarchar(100) NULL
)
GO

CREATE TABLE [dbo].[UserTextSettings] (
    [SettingID] int IDENTITY(1,1) NOT NULL,
    [UserID] int NULL,
    [Name] nvarchar(max) NULL,
    [Settings] nvarchar(max) NULL,
    CONSTRAINT [PK_UserTextSettings] PRIMARY KEY ([SettingID])
)
GO

CREATE TABLE [dbo].[UserFavoriteType] (
    [FavoriteID] int IDENTITY(1,1) NOT NULL,
    [UserID] int NULL,
    [Name] nvarchar(max) NULL,
    [Color] nvarchar(max) NULL,
    CONSTRAINT [PK_UserFavoriteType] PRIMARY KEY ([FavoriteID])
)
GO

CREATE TABLE [dbo].[UserProblem] (
    [UserID] int NULL,
    [ProblemID] int NULL,
    [FavoriteID] int NULL,
    [Point] float NULL,
    [Description] nvarchar(max) NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[UserAnswer] (
    [UserID] int NULL,
    [ProblemID] int NULL,
    [FavoriteID] int NULL,
    [Result] nvarchar(max) NULL,
    [Score] float NULL,
    [Description] nvarchar(max) NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[Account] (
    [UserID] int NULL,
    [Points] float NULL DEFAULT (0),
    [LastPoints] float NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[AccountChange] (
    [UserID] int NULL,
    [EventDate] datetime NULL DEFAULT (getdate()),
    [Category] int NULL DEFAULT (0),
    [Type] int NULL DEFAULT (0),
    [Description] nvarchar(max) NULL,
    [Points] float NULL DEFAULT (0),
    [Money] float NULL DEFAULT (0),
    [SaleUserID] int NULL,
    [CardID] nvarchar(max) NULL,
    [CourseID] int NULL,
    [PaperID] int NULL,
    [StartTime] datetime NULL,
    [EndTime] datetime NULL,
    [During] int NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[PayAmountType] (
    [AmountTypeID] int IDENTITY(1,1) NOT NULL,
    [Money] float NULL DEFAULT (0),
    [Points] float NULL DEFAULT (0),
    CONSTRAINT [PK_PayAmountType] PRIMARY KEY ([AmountTypeID])
)
GO

CREATE TABLE [dbo].[prepaycard] (
    [CardID] nvarchar(100) NULL,
    [CardPassword] nvarchar(max) NULL,
    [CreateDate] datetime NULL DEFAULT (getdate()),
    [CreateID] int NULL,
    [ValidDate] datetime NULL,
    [Price] float NULL DEFAULT (0),
    [Points] float NULL DEFAULT (0),
    [IsSold] bit NULL DEFAULT (0),
    [IsUsed] bit NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[Bill] (
    [BillID] nvarchar(100) NULL,
    [UserID] int NULL,
    [CreateDate] datetime NULL DEFAULT (getdate()),
    [FinishedDate] datetime NULL,
    [ProductID] int NULL,
    [ProductName] nvarchar(max) NULL,
    [ProductInfo] nvarchar(max) NULL,
    [Amount] float NULL DEFAULT (0),
    [Status] int NULL DEFAULT (0),
    [Third_Category] nvarchar(max) NULL,
    [Third_OrderID] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[CourseOrder] (
    [OrderID] int IDENTITY(1,1) NOT NULL,
    [OrderCode] nvarchar(max) NULL,
    [CourseID] int NULL,
    [CourseName] nvarchar(max) NULL,
    [UserID] int NULL,
    [PayStatus] int NULL DEFAULT (0),
    [PayMode] nvarchar(max) NULL,
    [OrderMoney] float NULL DEFAULT (0),
    [PayDate] datetime NULL,
    [CreateDate] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_CourseOrder] PRIMARY KEY ([OrderID])
)
GO

CREATE TABLE [dbo].[SUBJECT] (
    [SUBJECTID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(max) NULL,
    [SubjectCode] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    [Created] datetime NULL DEFAULT (getdate()),
    [CreateID] int NULL,
    CONSTRAINT [PK_SUBJECT] PRIMARY KEY ([SUBJECTID])
)
GO

CREATE TABLE [dbo].[COURSE] (
    [CourseID] int IDENTITY(1,1) NOT NULL,
    [KeySubjectID] int NULL,
    [SubjectSensitive] int NULL DEFAULT (0),
    [MultiSubject] int NULL DEFAULT (0),
    [ContentHierarchy] nvarchar(max) NULL,
    [ContentHieyarchy] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [ChineseName] nvarchar(max) NULL,
    [UserCode] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [CourseCode] nvarchar(max) NULL,
    [Revision] int NULL DEFAULT (0),
    [SN] uniqueidentifier NULL DEFAULT (newid()),
    [Locked] int NULL DEFAULT (0),
    [Cover] nvarchar(max) NULL,
    [Author] nvarchar(max) NULL,
    [IsPrivate] bit NULL DEFAULT (0),
    [Price] float NULL DEFAULT (0),
    [BranchGroupID] int NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    [Created] datetime NULL DEFAULT (getdate()),
    [CreateID] int NULL,
    [CourseSN] int NULL,
    CONSTRAINT [PK_COURSE] PRIMARY KEY ([CourseID])
)
GO

CREATE TABLE [dbo].[Course_Map] (
    [OldCourseID] int NULL,
    [NewCourseID] int NULL
)
GO

CREATE TABLE [dbo].[CourseExt] (
    [CourseID] int NULL,
    [Price] float NULL DEFAULT (0),
    [Deadline] int NULL DEFAULT (0),
    [DefaultPaperDesign] int NULL
)
GO

CREATE TABLE [dbo].[CourseTrial] (
    [UserID] int NULL,
    [Second] int NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[CONTENT] (
    [ContentID] int IDENTITY(1,1) NOT NULL,
    [CourseID] int NULL,
    [Name] nvarchar(max) NULL,
    [Name2] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [ParentContentID] int NULL,
    [Level] int NULL DEFAULT (0),
    [Sort] int NULL DEFAULT (0),
    [SN] uniqueidentifier NULL DEFAULT (newid()),
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_CONTENT] PRIMARY KEY ([ContentID])
)
GO

CREATE TABLE [dbo].[COURSESSUBJECTS] (
    [CourseID] int NULL,
    [SubjectID] int NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[SYLLABUS] (
    [ContentID] int NULL,
    [SubjectID] int NULL,
    [DefaultWeight] float NULL DEFAULT (0),
    [Requirement] nvarchar(max) NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[CoursesUsers] (
    [UserID] int NULL,
    [CourseID] int NULL,
    [Role] int NULL DEFAULT (0),
    [AdminFlag] int NULL DEFAULT (0),
    [StudyFlag] int NULL DEFAULT (0),
    [Status] int NULL DEFAULT (0),
    [SubmitDate] datetime NULL,
    [CheckDate] datetime NULL,
    [StartDate] datetime NULL,
    [EndDate] datetime NULL,
    [LastConsumeTime] datetime NULL,
    [During] int NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[CoursesGroups] (
    [GroupID] int NULL,
    [CourseID] int NULL,
    [Role] int NULL DEFAULT (0),
    [AdminFlag] int NULL DEFAULT (0),
    [StudyFlag] int NULL DEFAULT (0),
    [Status] int NULL DEFAULT (0),
    [StartDate] datetime NULL,
    [EndDate] datetime NULL
)
GO

CREATE TABLE [dbo].[course_list] (
    [id] int IDENTITY(1,1) NOT NULL,
    [coursecode] nvarchar(max) NULL,
    [name] nvarchar(max) NULL,
    [description] nvarchar(max) NULL,
    [sn] nvarchar(100) NULL,
    [author] nvarchar(max) NULL,
    [revision] int NULL DEFAULT (0),
    [lastupdated] datetime NULL DEFAULT (getdate()),
    [problemcount] int NULL DEFAULT (0),
    [minUpdated] datetime NULL,
    [maxUpdated] datetime NULL,
    [deleteflag] int NULL DEFAULT (0),
    CONSTRAINT [PK_course_list] PRIMARY KEY ([id])
)
GO

CREATE TABLE [dbo].[CoursePermission] (
    [CourseID] int NULL,
    [UserID] int NULL,
    [Role] int NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[CoursesUsersStat] (
    [CourseID] int NULL,
    [UserID] int NULL,
    [ProblemCount] int NULL DEFAULT (0),
    [FinishedProblemCount] int NULL DEFAULT (0),
    [ResourceCount] int NULL DEFAULT (0),
    [FinishedRecourseCount] int NULL DEFAULT (0),
    [SumDuring] int NULL DEFAULT (0),
    [StudyStartDate] datetime NULL
)
GO

CREATE TABLE [dbo].[CoursePracticeSetting] (
    [CourseID] int NULL,
    [IsShowAnswer] bit NULL DEFAULT (0),
    [PracticeArrange] nvarchar(max) NULL,
    [PracticeOpen] bit NULL DEFAULT (0),
    [Price] float NULL DEFAULT (0),
    [Points] float NULL DEFAULT (0),
    [Deadline] datetime NULL,
    [During] int NULL DEFAULT (0),
    [ConsumeType] nvarchar(50) NULL,
    [OpenReg] bit NULL DEFAULT (0),
    [IsRegCheck] bit NULL DEFAULT (0),
    [PaperID] int NULL
)
GO

CREATE TABLE [dbo].[BranchCourseSettings] (
    [CourseID] int NULL,
    [BranchGroupID] int NULL,
    [IsShowAnswer] bit NULL DEFAULT (0),
    [PracticeArrange] nvarchar(max) NULL,
    [PracticeOpen] bit NULL DEFAULT (0),
    [Price] float NULL DEFAULT (0),
    [Points] float NULL DEFAULT (0),
    [Deadline] datetime NULL,
    [During] int NULL DEFAULT (0),
    [ConsumeType] nvarchar(50) NULL,
    [OpenReg] bit NULL DEFAULT (0),
    [IsRegCheck] bit NULL DEFAULT (0),
    [PaperID] int NULL
)
GO

CREATE TABLE [dbo].[CourseScoreSetting] (
    [CourseID] int NULL,
    [Fomula] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[FEATUREFORMAT] (
    [FeatureFormatID] int IDENTITY(1,1) NOT NULL,
    [Format] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_FEATUREFORMAT] PRIMARY KEY ([FeatureFormatID])
)
GO

CREATE TABLE [dbo].[FEATURE] (
    [FeatureID] int IDENTITY(1,1) NOT NULL,
    [FeatureFormatID] int NULL,
    [FeatureNumber] int NULL DEFAULT (0),
    [Type] int NULL DEFAULT (0),
    [SubjectSensitive] int NULL DEFAULT (0),
    [UsePartitions] int NULL DEFAULT (0),
    [Minimum] float NULL,
    [Maximum] float NULL,
    [ValueIncrement] float NULL,
    [DefaultValue] float NULL,
    [System] int NULL DEFAULT (0),
    [Significance] nvarchar(max) NULL,
    [ExtPropertiesMeta] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [Scripts] nvarchar(max) NULL,
    [FeatureCode] nvarchar(max) NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    [Created] datetime NULL DEFAULT (getdate()),
    [CreateID] int NULL,
    CONSTRAINT [PK_FEATURE] PRIMARY KEY ([FeatureID])
)
GO

CREATE TABLE [dbo].[FEATUREPARTITION] (
    [FeaturePartitionID] int IDENTITY(1,1) NOT NULL,
    [FeatureID] int NULL,
    [FeaturePartitionNumber] int NULL DEFAULT (0),
    [Minimum] float NULL,
    [Maximum] float NULL,
    [ExtProperties] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [FeaturePartitionCode] nvarchar(max) NULL,
    [Sort] int NULL DEFAULT (0),
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    [Created] datetime NULL DEFAULT (getdate()),
    [CreateID] int NULL,
    CONSTRAINT [PK_FEATUREPARTITION] PRIMARY KEY ([FeaturePartitionID])
)
GO

CREATE TABLE [dbo].[COURSESFEATUREPARTITIONS] (
    [CourseID] int NULL,
    [FeaturePartitionID] int NULL,
    [DefaultWeight] float NULL DEFAULT (0),
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[PROBLEMGROUP] (
    [ProblemGroupID] int IDENTITY(1,1) NOT NULL,
    [CourseID] int NULL,
    [Preamble] nvarchar(max) NULL,
    [ProblemHierarchy] nvarchar(max) NULL,
    [Scripts] nvarchar(max) NULL,
    [Data] image NULL,
    [Hash] varbinary(max) NULL,
    [ProblemHash] nvarchar(max) NULL,
    [SN] uniqueidentifier NULL DEFAULT (newid()),
    [Revision] int NULL DEFAULT (0),
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_PROBLEMGROUP] PRIMARY KEY ([ProblemGroupID])
)
GO

CREATE TABLE [dbo].[PROBLEM] (
    [ProblemID] int IDENTITY(1,1) NOT NULL,
    [ProblemGroupID] int NULL,
    [OldProblemGroupID] int NULL,
    [CourseID] int NULL,
    [Details] nvarchar(max) NULL,
    [Scripts] nvarchar(max) NULL,
    [Directive] nvarchar(max) NULL,
    [ProblemHierarchy] nvarchar(max) NULL,
    [ProblemCode] nvarchar(max) NULL,
    [Data] image NULL,
    [Hash] varbinary(max) NULL,
    [ProblemHash] nvarchar(max) NULL,
    [SN] uniqueidentifier NULL DEFAULT (newid()),
    [Revision] int NULL DEFAULT (0),
    [EncryptMode] int NULL DEFAULT (0),
    [Sort] int NULL DEFAULT (0),
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    [Created] datetime NULL DEFAULT (getdate()),
    [CreateID] int NULL,
    CONSTRAINT [PK_PROBLEM] PRIMARY KEY ([ProblemID])
)
GO

CREATE TABLE [dbo].[ProblemLock] (
    [ProblemID] int NULL,
    [SubjectID] int NULL,
    [LockToDate] datetime NULL
)
GO

CREATE TABLE [dbo].[PROBLEMSCONTENTS] (
    [ProblemID] int NULL,
    [ContentID] int NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[PROBLEMSFEATURES] (
    [ProblemID] int NULL,
    [FeatureID] int NULL,
    [SubjectID] int NULL,
    [Value] float NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[ProblemsFeatures_Multi] (
    [ProblemID] int NULL,
    [FeatureID] int NULL,
    [Value] float NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[ProblemExt] (
    [ProblemID] int NULL,
    [SN] nvarchar(max) NULL,
    [Revision] int NULL DEFAULT (0),
    [Times] int NULL DEFAULT (0),
    [KeyWords] nvarchar(max) NULL,
    [Directive] nvarchar(max) NULL,
    [Hash] nvarchar(max) NULL,
    [ModifyUserID] int NULL,
    [ModifyDate] datetime NULL DEFAULT (getdate()),
    [ModifyReason] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[ProblemHistory] (
    [ProblemID] int NULL,
    [Revision] int NULL DEFAULT (0),
    [Details] nvarchar(max) NULL,
    [BeforeDetails] nvarchar(max) NULL,
    [ModifyUserID] int NULL,
    [ModifyDate] datetime NULL DEFAULT (getdate()),
    [ModifyReason] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[ProblemAuditLog] (
    [AuditID] int IDENTITY(1,1) NOT NULL,
    [UserID] int NULL,
    [UserName] nvarchar(max) NULL,
    [ChineseName] nvarchar(max) NULL,
    [ProblemID] int NULL,
    [AuditStatus] nvarchar(max) NULL,
    [AuditDateTime] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_ProblemAuditLog] PRIMARY KEY ([AuditID])
)
GO

CREATE TABLE [dbo].[problemcomments] (
    [CommentID] int IDENTITY(1,1) NOT NULL,
    [ProblemID] int NULL,
    [UserID] int NULL,
    [FromJob] nvarchar(max) NULL,
    [Point] float NULL DEFAULT (0),
    [Comments] nvarchar(max) NULL,
    [CommentDate] datetime NULL DEFAULT (getdate()),
    [Type] int NULL DEFAULT (0),
    CONSTRAINT [PK_problemcomments] PRIMARY KEY ([CommentID])
)
GO

CREATE TABLE [dbo].[MEDIA] (
    [Hash] nvarchar(100) NULL,
    [Type] nvarchar(max) NULL,
    [Data] image NULL
)
GO

CREATE TABLE [dbo].[ProblemMedia] (
    [SN] nvarchar(max) NULL,
    [Type] nvarchar(max) NULL,
    [Data] image NULL
)
GO

CREATE TABLE [dbo].[ProblemMediaUsed] (
    [ProblemID] int NULL,
    [MediaHash] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[PAPERDESIGN] (
    [PaperDesignID] int IDENTITY(1,1) NOT NULL,
    [SubjectID] int NULL,
    [PaperType] int NULL DEFAULT (0),
    [Weight] float NULL,
    [Score] float NULL DEFAULT (0),
    [TimeAllocated] int NULL,
    [PassingScore] float NULL DEFAULT (0),
    [LockProblemsToDate] datetime NULL,
    [ContentsUsed] nvarchar(max) NULL,
    [RulesUsed] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [DatePublish] datetime NULL,
    [Description] nvarchar(max) NULL,
    [Template] bit NULL,
    [TemplateDescription] nvarchar(max) NULL,
    [BranchGroupID] int NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_PAPERDESIGN] PRIMARY KEY ([PaperDesignID])
)
GO

CREATE TABLE [dbo].[PAPER] (
    [PaperID] int IDENTITY(1,1) NOT NULL,
    [PaperDesignID] int NULL,
    [Problems] nvarchar(max) NULL,
    [DateUsed] datetime NULL,
    [DateStarted] datetime NULL,
    [DateEnded] datetime NULL,
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [PWD] nvarchar(max) NULL,
    [FixedTime] bit NULL DEFAULT (0),
    [AutoChange] bit NULL DEFAULT (0),
    [HideFlag] int NULL DEFAULT (0),
    [AuditState] int NULL DEFAULT (0),
    [IsPrivate] bit NULL DEFAULT (0),
    [DeleteFlag] int NULL DEFAULT (0),
    [BranchGroupID] int NULL,
    [KeyWords] nvarchar(max) NULL,
    [PaperSN] uniqueidentifier NULL DEFAULT (newid()),
    [ExtProperties] nvarchar(max) NULL,
    [TotalScore] float NULL,
    [PassingScore] float NULL,
    [TimeAllocated] int NULL,
    [RandomTest] nvarchar(max) NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    [Created] datetime NULL DEFAULT (getdate()),
    [CreateID] int NULL,
    CONSTRAINT [PK_PAPER] PRIMARY KEY ([PaperID])
)
GO

CREATE TABLE [dbo].[PAPER_DELETE] (
    [PaperID] int NULL,
    [PaperDesignID] int NULL,
    [Problems] nvarchar(max) NULL,
    [DateUsed] datetime NULL,
    [DateStarted] datetime NULL,
    [DateEnded] datetime NULL,
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [PWD] nvarchar(max) NULL,
    [FixedTime] bit NULL DEFAULT (0),
    [AutoChange] bit NULL DEFAULT (0),
    [HideFlag] int NULL DEFAULT (0),
    [SubjectID] int NULL,
    [PaperType] int NULL,
    [Weight] float NULL,
    [Score] float NULL,
    [TimeAllocated] int NULL,
    [PassingScore] float NULL,
    [LockProblemsToDate] datetime NULL,
    [ContentsUsed] nvarchar(max) NULL,
    [RulesUsed] nvarchar(max) NULL,
    [DatePublish] datetime NULL,
    [Template] nvarchar(max) NULL,
    [TemplateDescription] nvarchar(max) NULL,
    [SN] uniqueidentifier NULL,
    [LastUpdated] datetime NULL,
    [Created] datetime NULL,
    [CreateID] int NULL
)
GO

CREATE TABLE [dbo].[PaperCourse] (
    [PaperID] int NULL,
    [CourseID] int NULL
)
GO

CREATE TABLE [dbo].[PaperProblemUsed] (
    [PaperID] int NULL,
    [ProblemID] int NULL,
    [Mark] float NULL
)
GO

CREATE TABLE [dbo].[PaperMediaUsed] (
    [PaperID] int NULL,
    [MediaHash] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[PaperAnalyze] (
    [PaperID] int NULL,
    [SubjectID] int NULL,
    [StudentCount] int NULL DEFAULT (0),
    [AnalyzeDate] datetime NULL DEFAULT (getdate()),
    [Comments] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[PaperAuditSetting] (
    [AuditID] int NULL,
    [Name] nvarchar(max) NULL,
    [Enabled] bit NULL DEFAULT (1)
)
GO

CREATE TABLE [dbo].[PaperAuditRecord] (
    [PaperID] int NULL,
    [AuditUserID] int NULL,
    [BeforeAuditID] int NULL,
    [AuditID] int NULL,
    [AuditTime] datetime NULL DEFAULT (getdate()),
    [Reason] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[PaperCompareRecord] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [PaperID] int NULL,
    [CompareDate] datetime NULL DEFAULT (getdate()),
    [Results] nvarchar(max) NULL,
    [TeacherUserID] int NULL,
    CONSTRAINT [PK_PaperCompareRecord] PRIMARY KEY ([ID])
)
GO

CREATE TABLE [dbo].[PaperDictionary] (
    [SN] varbinary(max) NULL,
    [Name] nvarchar(max) NULL,
    [OriginText] nvarchar(max) NULL,
    [Problems] varbinary(max) NULL,
    [FileID] int NULL,
    [Type] int NULL DEFAULT (0),
    [CourseIDs] nvarchar(max) NULL,
    [TotalProblems] int NULL DEFAULT (0),
    [Score] float NULL DEFAULT (0),
    [PassingScore] float NULL DEFAULT (0),
    [Class] nvarchar(max) NULL,
    [Credit] float NULL DEFAULT (0),
    [Status] int NULL DEFAULT (0),
    [CreateUserID] int NULL,
    [CreatedDate] datetime NULL DEFAULT (getdate()),
    [UpdateDate] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[PaperPrintSetting] (
    [PaperID] int NULL,
    [IsTemplate] bit NULL DEFAULT (0),
    [TemplateName] nvarchar(max) NULL,
    [Settings] nvarchar(max) NULL,
    [BranchGroupID] int NULL,
    [CreateID] int NULL
)
GO

CREATE TABLE [dbo].[TestTicketFormat] (
    [PaperID] int NULL,
    [TicketFormat] nvarchar(max) NULL,
    [PrintCount] int NULL DEFAULT (0),
    [IsTemplate] bit NULL DEFAULT (0),
    [IsOnlyName] bit NULL DEFAULT (0),
    [TemplateName] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[PaperUsed] (
    [UsedID] int IDENTITY(1,1) NOT NULL,
    [PaperSN] varbinary(max) NULL,
    [TimeUsed] datetime NULL DEFAULT (getdate()),
    [ClassName] nvarchar(max) NULL,
    [StudyHour] int NULL DEFAULT (0),
    [TestArrangeID] int NULL,
    [SN] varbinary(max) NULL,
    [Problems] varbinary(max) NULL,
    CONSTRAINT [PK_PaperUsed] PRIMARY KEY ([UsedID])
)
GO

CREATE TABLE [dbo].[paperteacher] (
    [PaperID] int NULL,
    [TeacherUserID] int NULL,
    [ScoreRule] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[paperteacherproblem] (
    [PaperID] int NULL,
    [TeacherUserID] int NULL,
    [ProblemID] int NULL
)
GO

CREATE TABLE [dbo].[paperteacherstudent] (
    [PaperID] int NULL,
    [TeacherUserID] int NULL,
    [StudentUserID] int NULL
)
GO

CREATE TABLE [dbo].[TESTSETTING] (
    [PaperID] int NULL,
    [Status] int NULL DEFAULT (0),
    [IsInRandomGroup] bit NULL DEFAULT (0),
    [Settings] nvarchar(max) NULL,
    [TestMode] int NULL DEFAULT (0),
    [PaperIDs] nvarchar(max) NULL,
    [OpenReg] bit NULL DEFAULT (0),
    [IsRegCheck] bit NULL DEFAULT (0),
    [RegStartTime] datetime NULL,
    [RegEndTime] datetime NULL,
    [RegFee] float NULL DEFAULT (0),
    [RegUserGroup] nvarchar(max) NULL,
    [Category] int NULL DEFAULT (0),
    [FixedTime] bit NULL DEFAULT (0),
    [AutoChange] bit NULL DEFAULT (0),
    [ReviewDisabled] bit NULL DEFAULT (0),
    [RepeatCount] int NULL DEFAULT (0),
    [IsPasswordLogin] bit NULL DEFAULT (0),
    [IsExamClient] bit NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[TESTARRANGE] (
    [TestArrangeID] int IDENTITY(1,1) NOT NULL,
    [PaperID] int NULL,
    [AdminUserID] int NULL,
    [TestArrangeName] nvarchar(max) NULL,
    [TestBeginTime] datetime NULL,
    [TestEndTime] datetime NULL,
    [BeginTestFlag] bit NULL DEFAULT (0),
    [AlreadyTest] bit NULL DEFAULT (0),
    [IsFreeTimeStart] int NULL DEFAULT (0),
    [IsInRandomGroup] bit NULL DEFAULT (0),
    [IPLimitType] int NULL DEFAULT (0),
    [IPRange] nvarchar(max) NULL,
    [IPRangeDirection] int NULL DEFAULT (0),
    [TimeAllocated] int NULL,
    [AddTime] int NULL DEFAULT (0),
    [MaxStudentCount] int NULL DEFAULT (0),
    [Place] nvarchar(max) NULL,
    [SN] nvarchar(max) NULL,
    CONSTRAINT [PK_TESTARRANGE] PRIMARY KEY ([TestArrangeID])
)
GO

CREATE TABLE [dbo].[TESTARRANGE_DELETE] (
    [TestArrangeID] int NULL,
    [PaperID] int NULL,
    [AdminUserID] int NULL,
    [TestArrangeName] nvarchar(max) NULL,
    [TestBeginTime] datetime NULL,
    [TestEndTime] datetime NULL,
    [BeginTestFlag] bit NULL,
    [AlreadyTest] bit NULL,
    [IsFreeTimeStart] int NULL,
    [IsInRandomGroup] bit NULL,
    [IPLimitType] int NULL,
    [IPRange] nvarchar(max) NULL,
    [IPRangeDirection] int NULL,
    [TimeAllocated] int NULL,
    [AddTime] int NULL,
    [MaxStudentCount] int NULL,
    [Place] nvarchar(max) NULL,
    [SN] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[ExamInvigilator] (
    [TestArrangeID] int NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[TESTSTUDENT] (
    [TestArrangeID] int NULL,
    [StudentUserID] int NULL,
    [PaperID] int NULL,
    [Position] nvarchar(max) NULL,
    [CurPosition] nvarchar(max) NULL,
    [TotalProblems] int NULL DEFAULT (0),
    [FinishedProblems] int NULL DEFAULT (0),
    [LoginTime] datetime NULL,
    [LoginTimes] int NULL DEFAULT (0),
    [BeginTime] datetime NULL,
    [CommitTime] datetime NULL,
    [CommitStatus] int NULL,
    [Status] nvarchar(max) NULL,
    [TimeSpell] float NULL DEFAULT (0),
    [AddTime] int NULL DEFAULT (0),
    [HasPrivatePaper] bit NULL DEFAULT (0),
    [PrivatePaper] image NULL,
    [PrivatePaperProblems] nvarchar(max) NULL,
    [PrivatePaperID] int NULL,
    [PrivatePaperSN] nvarchar(max) NULL,
    [ProblemIDs] nvarchar(max) NULL,
    [ProblemOrder] nvarchar(max) NULL,
    [ServerName] nvarchar(max) NULL,
    [RegStatus] int NULL DEFAULT (0),
    [RegTime] datetime NULL,
    [RegCheckTime] datetime NULL,
    [TestPassword] nvarchar(max) NULL,
    [ForceReason] nvarchar(max) NULL,
    [Device] nvarchar(max) NULL,
    [UseClient] nvarchar(max) NULL,
    [AllowEnter] int NULL DEFAULT (0),
    [ExamTimes] int NULL,
    [MaxScore] float NULL,
    [CreateTime] datetime NULL DEFAULT (getdate()),
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[TESTSTUDENT_DELETE] (
    [TestArrangeID] int NULL,
    [StudentUserID] int NULL,
    [PaperID] int NULL,
    [Position] nvarchar(max) NULL,
    [CurPosition] nvarchar(max) NULL,
    [TotalProblems] int NULL,
    [FinishedProblems] int NULL,
    [LoginTime] datetime NULL,
    [LoginTimes] int NULL,
    [BeginTime] datetime NULL,
    [CommitTime] datetime NULL,
    [CommitStatus] int NULL,
    [Status] nvarchar(max) NULL,
    [TimeSpell] float NULL,
    [AddTime] int NULL,
    [HasPrivatePaper] bit NULL,
    [PrivatePaper] image NULL,
    [PrivatePaperProblems] nvarchar(max) NULL,
    [PrivatePaperID] int NULL,
    [PrivatePaperSN] nvarchar(max) NULL,
    [ProblemIDs] nvarchar(max) NULL,
    [ProblemOrder] nvarchar(max) NULL,
    [ServerName] nvarchar(max) NULL,
    [RegStatus] int NULL,
    [RegTime] datetime NULL,
    [RegCheckTime] datetime NULL,
    [TestPassword] nvarchar(max) NULL,
    [ForceReason] nvarchar(max) NULL,
    [Device] nvarchar(max) NULL,
    [UseClient] nvarchar(max) NULL,
    [AllowEnter] int NULL,
    [ExamTimes] int NULL,
    [MaxScore] float NULL,
    [CreateTime] datetime NULL,
    [LastUpdated] datetime NULL,
    [DeleteTime] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[TESTSTUDENT_HISTORY] (
    [TestArrangeID] int NULL,
    [StudentUserID] int NULL,
    [PaperID] int NULL,
    [Position] nvarchar(max) NULL,
    [CurPosition] nvarchar(max) NULL,
    [TotalProblems] int NULL,
    [FinishedProblems] int NULL,
    [LoginTime] datetime NULL,
    [LoginTimes] int NULL,
    [BeginTime] datetime NULL,
    [CommitTime] datetime NULL,
    [CommitStatus] int NULL,
    [Status] nvarchar(max) NULL,
    [TimeSpell] float NULL,
    [AddTime] int NULL,
    [HasPrivatePaper] bit NULL,
    [PrivatePaper] image NULL,
    [PrivatePaperProblems] nvarchar(max) NULL,
    [PrivatePaperID] int NULL,
    [PrivatePaperSN] nvarchar(max) NULL,
    [ProblemIDs] nvarchar(max) NULL,
    [ProblemOrder] nvarchar(max) NULL,
    [ServerName] nvarchar(max) NULL,
    [RegStatus] int NULL,
    [RegTime] datetime NULL,
    [RegCheckTime] datetime NULL,
    [TestPassword] nvarchar(max) NULL,
    [ForceReason] nvarchar(max) NULL,
    [Device] nvarchar(max) NULL,
    [UseClient] nvarchar(max) NULL,
    [AllowEnter] int NULL,
    [ExamTimes] int NULL,
    [MaxScore] float NULL,
    [CreateTime] datetime NULL,
    [LastUpdated] datetime NULL
)
GO

CREATE TABLE [dbo].[TESTSTUDENT_Filed] (
    [TestArrangeID] int NULL,
    [StudentUserID] int NULL,
    [PaperID] int NULL,
    [Position] nvarchar(max) NULL,
    [CurPosition] nvarchar(max) NULL,
    [TotalProblems] int NULL,
    [FinishedProblems] int NULL,
    [LoginTime] datetime NULL,
    [LoginTimes] int NULL,
    [BeginTime] datetime NULL,
    [CommitTime] datetime NULL,
    [CommitStatus] int NULL,
    [Status] nvarchar(max) NULL,
    [TimeSpell] float NULL,
    [AddTime] int NULL,
    [HasPrivatePaper] bit NULL,
    [PrivatePaper] image NULL,
    [PrivatePaperProblems] nvarchar(max) NULL,
    [PrivatePaperID] int NULL,
    [ProblemIDs] nvarchar(max) NULL,
    [ServerName] nvarchar(max) NULL,
    [TestMode] int NULL,
    [ForceReason] nvarchar(max) NULL,
    [UseClient] nvarchar(max) NULL,
    [LastUpdated] datetime NULL
)
GO

CREATE TABLE [dbo].[StudentExamSwitch] (
    [UserID] int NULL,
    [ArrangeID] int NULL,
    [Times] int NULL DEFAULT (0),
    [TotalTimes] int NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[ExamSwitchRecord] (
    [ArrangeID] int NULL,
    [UserID] int NULL,
    [DeleteFlag] int NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[ANSWERSHEET] (
    [StudentID] nvarchar(100) NULL,
    [PaperID] int NULL,
    [StudentName] nvarchar(max) NULL,
    [DateSubmitted] datetime NULL DEFAULT (getdate()),
    [Results] nvarchar(max) NULL,
    [Valid] int NULL DEFAULT (1),
    [Score] float NULL DEFAULT (0),
    [Scored] int NULL DEFAULT (0),
    [Passed] bit NULL DEFAULT (0),
    [Notes] nvarchar(max) NULL,
    [OfflineMode] int NULL DEFAULT (0),
    [StudentComments] nvarchar(max) NULL,
    [TeacherSummary] nvarchar(max) NULL,
    [AdjustScore] float NULL,
    [AdjustReason] nvarchar(max) NULL,
    [FinalScore] float NULL,
    [ApplyAdjust] int NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[ANSWERSHEET_DELETE] (
    [StudentID] nvarchar(100) NULL,
    [PaperID] int NULL,
    [StudentName] nvarchar(max) NULL,
    [DateSubmitted] datetime NULL,
    [Results] nvarchar(max) NULL,
    [Valid] int NULL,
    [Score] float NULL,
    [Scored] int NULL,
    [Passed] bit NULL,
    [Notes] nvarchar(max) NULL,
    [OfflineMode] int NULL,
    [LastUpdated] datetime NULL
)
GO

CREATE TABLE [dbo].[ANSWERSHEET_HISTORY] (
    [StudentID] nvarchar(100) NULL,
    [TestArrangeID] int NULL,
    [PaperID] int NULL,
    [StudentName] nvarchar(max) NULL,
    [DateSubmitted] datetime NULL,
    [Results] nvarchar(max) NULL,
    [Valid] int NULL,
    [Score] float NULL,
    [Scored] int NULL,
    [Passed] bit NULL,
    [Notes] nvarchar(max) NULL,
    [OfflineMode] int NULL,
    [PrivatePaper] image NULL,
    [PrivatePaperID] int NULL,
    [BeginTime] datetime NULL,
    [CommitTime] datetime NULL,
    [TimeSpell] float NULL,
    [StudentComments] nvarchar(max) NULL,
    [TeacherSummary] nvarchar(max) NULL,
    [LastUpdated] datetime NULL
)
GO

CREATE TABLE [dbo].[ANSWERSHEET_Filed] (
    [StudentID] nvarchar(100) NULL,
    [TestArrangeID] int NULL,
    [PaperID] int NULL,
    [StudentName] nvarchar(max) NULL,
    [DateSubmitted] datetime NULL,
    [Results] nvarchar(max) NULL,
    [Valid] int NULL,
    [Score] float NULL,
    [Scored] int NULL,
    [Passed] bit NULL,
    [Notes] nvarchar(max) NULL,
    [OfflineMode] int NULL,
    [StudentComments] nvarchar(max) NULL,
    [TeacherSummary] nvarchar(max) NULL,
    [AdjustScore] float NULL,
    [AdjustReason] nvarchar(max) NULL,
    [FinalScore] float NULL,
    [ApplyAdjust] int NULL,
    [LastUpdated] datetime NULL
)
GO

CREATE TABLE [dbo].[ANSWERSHEET_HISTORY_Filed] (
    [StudentID] nvarchar(100) NULL,
    [TestArrangeID] int NULL,
    [PaperID] int NULL,
    [StudentName] nvarchar(max) NULL,
    [DateSubmitted] datetime NULL,
    [Results] nvarchar(max) NULL,
    [Valid] int NULL,
    [Score] float NULL,
    [Scored] int NULL,
    [Passed] bit NULL,
    [Notes] nvarchar(max) NULL,
    [LastUpdated] datetime NULL
)
GO

CREATE TABLE [dbo].[ANSWERSHEET_CACHE] (
    [StudentUserID] int NULL,
    [StudentUserName] nvarchar(max) NULL,
    [PaperID] int NULL,
    [ProblemID] int NULL,
    [Type] int NULL DEFAULT (0),
    [Value] nvarchar(max) NULL,
    [ValueText] nvarchar(max) NULL,
    [Scored] int NULL DEFAULT (0),
    [Score] float NULL DEFAULT (0),
    [FullScore] float NULL DEFAULT (0),
    [SubjectiveTotalScore] float NULL,
    [Right] int NULL DEFAULT (0),
    [TimeSpend] int NULL DEFAULT (0),
    [Index] int NULL DEFAULT (0),
    [Marked] int NULL DEFAULT (0),
    [Revision] int NULL DEFAULT (0),
    [Comments] nvarchar(max) NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[TESTRESULTS] (
    [StudentUserID] int NULL,
    [StudentUserName] nvarchar(max) NULL,
    [PaperID] int NULL,
    [ProblemID] int NULL,
    [Type] int NULL DEFAULT (0),
    [Value] nvarchar(max) NULL,
    [ValueText] nvarchar(max) NULL,
    [Scored] int NULL DEFAULT (0),
    [Score] float NULL DEFAULT (0),
    [FullScore] float NULL DEFAULT (0),
    [Right] int NULL DEFAULT (0),
    [TimeSpend] int NULL DEFAULT (0),
    [Index] int NULL DEFAULT (0),
    [Marked] int NULL DEFAULT (0),
    [Revision] int NULL DEFAULT (0),
    [Comments] nvarchar(max) NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[TESTRESULTS_HISTORY] (
    [StudentUserID] int NULL,
    [StudentUserName] nvarchar(max) NULL,
    [PaperID] int NULL,
    [ProblemID] int NULL,
    [Type] int NULL DEFAULT (0),
    [Value] nvarchar(max) NULL,
    [ValueText] nvarchar(max) NULL,
    [Scored] int NULL DEFAULT (0),
    [Score] float NULL DEFAULT (0),
    [FullScore] float NULL DEFAULT (0),
    [Right] int NULL DEFAULT (0),
    [TimeSpend] int NULL DEFAULT (0),
    [Index] int NULL DEFAULT (0),
    [Marked] int NULL DEFAULT (0),
    [Revision] int NULL DEFAULT (0),
    [Comments] nvarchar(max) NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[TESTRESULTS_Revisal] (
    [StudentUserID] int NULL,
    [StudentUserName] nvarchar(max) NULL,
    [PaperID] int NULL,
    [ProblemID] int NULL,
    [Type] int NULL DEFAULT (0),
    [Value] nvarchar(max) NULL,
    [ValueText] nvarchar(max) NULL,
    [Scored] int NULL DEFAULT (0),
    [Score] float NULL DEFAULT (0),
    [FullScore] float NULL DEFAULT (0),
    [Right] int NULL DEFAULT (0),
    [TimeSpend] int NULL DEFAULT (0),
    [Index] int NULL DEFAULT (0),
    [Marked] int NULL DEFAULT (0),
    [Revision] int NULL DEFAULT (0),
    [Comments] nvarchar(max) NULL,
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[ExamLog] (
    [EventID] int IDENTITY(1,1) NOT NULL,
    [PaperID] int NULL,
    [TestArrangeID] int NULL,
    [TeacherUserID] int NULL,
    [StudentUserIDs] nvarchar(max) NULL,
    [Position] nvarchar(max) NULL,
    [EventTime] datetime NULL DEFAULT (getdate()),
    [EventType] nvarchar(max) NULL,
    [EventMessage] nvarchar(max) NULL,
    [EventInfo] nvarchar(max) NULL,
    [Responsed] int NULL DEFAULT (0),
    CONSTRAINT [PK_ExamLog] PRIMARY KEY ([EventID])
)
GO

CREATE TABLE [dbo].[ExamMessage] (
    [EventID] int NULL,
    [PaperID] int NULL,
    [TestArrangeID] int NULL,
    [TeacherUserID] int NULL,
    [StudentUserID] int NULL,
    [Type] nvarchar(max) NULL,
    [Message] nvarchar(max) NULL,
    [Response] int NULL DEFAULT (0),
    [ResponseExt] nvarchar(max) NULL,
    [MessageTime] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[Message] (
    [MessageID] int IDENTITY(1,1) NOT NULL,
    [FromUserID] int NULL,
    [ToUserID] int NULL,
    [Type] nvarchar(max) NULL,
    [Title] nvarchar(max) NULL,
    [Message] nvarchar(max) NULL,
    [Recieved] int NULL DEFAULT (0),
    [SendTime] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_Message] PRIMARY KEY ([MessageID])
)
GO

CREATE TABLE [dbo].[PRACTICE] (
    [PracticeID] int IDENTITY(1,1) NOT NULL,
    [UserID] int NULL,
    [ContentID] int NULL,
    [CourseID] int NULL,
    [PracticeTitle] nvarchar(max) NULL,
    [StartTime] datetime NULL DEFAULT (getdate()),
    [EndTime] datetime NULL,
    [During] int NULL DEFAULT (0),
    [Finished] bit NULL DEFAULT (0),
    [PracticeType] int NULL DEFAULT (0),
    [TotalCount] int NULL DEFAULT (0),
    [ObjectiveCount] int NULL DEFAULT (0),
    [ObjectiveRightCount] int NULL DEFAULT (0),
    CONSTRAINT [PK_PRACTICE] PRIMARY KEY ([PracticeID])
)
GO

CREATE TABLE [dbo].[PracticeResult] (
    [PracticeID] int NULL,
    [ProblemID] int NULL,
    [PartitionID] int NULL,
    [Result] nvarchar(max) NULL,
    [BigResult] nvarchar(max) NULL,
    [Scored] int NULL DEFAULT (0),
    [Score] float NULL DEFAULT (0),
    [FullScore] float NULL DEFAULT (0),
    [Right] int NULL DEFAULT (0),
    [TimeSpend] int NULL DEFAULT (0),
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[PracticeResult_History] (
    [PracticeID] int NULL,
    [ProblemID] int NULL,
    [PartitionID] int NULL,
    [Result] nvarchar(max) NULL,
    [BigResult] nvarchar(max) NULL,
    [Scored] int NULL,
    [Score] float NULL,
    [FullScore] float NULL,
    [Right] int NULL,
    [TimeSpend] int NULL,
    [LastUpdated] datetime NULL
)
GO

CREATE TABLE [dbo].[PracticeResult_Now] (
    [PracticeID] int NULL,
    [ProblemID] int NULL,
    [PartitionID] int NULL,
    [Result] nvarchar(max) NULL,
    [BigResult] nvarchar(max) NULL,
    [Scored] int NULL DEFAULT (0),
    [Score] float NULL DEFAULT (0),
    [FullScore] float NULL DEFAULT (0),
    [Right] int NULL DEFAULT (0),
    [TimeSpend] int NULL DEFAULT (0),
    [LastUpdated] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[PracticeInit] (
    [UserID] int NULL,
    [Current_PracticeID] int NULL,
    [Current_LastDuring] int NULL DEFAULT (0),
    [Current_StartTime] datetime NULL
)
GO

CREATE TABLE [dbo].[LearnClockIn] (
    [UserID] int NULL,
    [Year] int NULL,
    [Month] int NULL,
    [Day] int NULL
)
GO

CREATE TABLE [dbo].[SignProject] (
    [ProjectID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [CreateID] int NULL,
    [LastDatetime] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_SignProject] PRIMARY KEY ([ProjectID])
)
GO

CREATE TABLE [dbo].[LearnSignRecord] (
    [SignID] int IDENTITY(1,1) NOT NULL,
    [UserID] int NULL,
    [ProjectID] int NULL,
    [Longitude] float NULL,
    [Latitude] float NULL,
    [LastDatetime] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_LearnSignRecord] PRIMARY KEY ([SignID])
)
GO

CREATE TABLE [dbo].[AttendancePlace] (
    [PlaceID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(max) NULL,
    [Longitude] float NULL,
    [Latitude] float NULL,
    [CreateID] int NULL,
    [Created] datetime NULL DEFAULT (getdate()),
    [LastUpdated] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_AttendancePlace] PRIMARY KEY ([PlaceID])
)
GO

CREATE TABLE [dbo].[AttendanceRecords] (
    [AttendanceRecordID] int IDENTITY(1,1) NOT NULL,
    [UserID] int NULL,
    [DeviceID] nvarchar(max) NULL,
    [DeviceModel] nvarchar(max) NULL,
    [Longitude] float NULL,
    [Latitude] float NULL,
    [Flag] int NULL DEFAULT (0),
    [Type] nvarchar(50) NULL,
    [Info] nvarchar(max) NULL,
    [Created] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_AttendanceRecords] PRIMARY KEY ([AttendanceRecordID])
)
GO

CREATE TABLE [dbo].[AttendanceStat] (
    [UserID] int NULL,
    [AttendanceDate] datetime NULL,
    [AttendanceType] nvarchar(50) NULL,
    [StartTime] datetime NULL,
    [EndTime] datetime NULL,
    [DutyHour] float NULL DEFAULT (0),
    [TotalLate] int NULL,
    [TotalDeparture] int NULL,
    [CreateID] int NULL
)
GO

CREATE TABLE [dbo].[ResourcesCategory] (
    [CategoryID] int IDENTITY(1,1) NOT NULL,
    [CategoryName] nvarchar(max) NULL,
    [CategoryDescript] nvarchar(max) NULL,
    [ModifyDateTime] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_ResourcesCategory] PRIMARY KEY ([CategoryID])
)
GO

CREATE TABLE [dbo].[ResourcesRecord] (
    [FileID] int IDENTITY(1,1) NOT NULL,
    [CategoryID] int NULL,
    [ParentID] int NULL,
    [FileName] nvarchar(max) NULL,
    [Downloads] int NULL DEFAULT (0),
    [Author] nvarchar(max) NULL,
    [Hash] nvarchar(max) NULL,
    [Extension] nvarchar(max) NULL,
    [FileType] nvarchar(max) NULL,
    [FSPath] nvarchar(max) NULL,
    [Size] float NULL DEFAULT (0),
    [Description] nvarchar(max) NULL,
    [OuterLink] nvarchar(max) NULL,
    [Length] int NULL DEFAULT (0),
    [StudyDuration] int NULL DEFAULT (0),
    [IsDownload] bit NULL DEFAULT (0),
    [ShowProgress] bit NULL DEFAULT (0),
    [DeleteFlag] int NULL DEFAULT (0),
    [MirrorUrl1] nvarchar(max) NULL,
    [MirrorUrl2] nvarchar(max) NULL,
    [SN] nvarchar(max) NULL,
    [Data] nvarchar(max) NULL,
    [SortIndex] int NULL DEFAULT (0),
    [ModifyDateTime] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_ResourcesRecord] PRIMARY KEY ([FileID])
)
GO

CREATE TABLE [dbo].[ResourcesUser] (
    [FileID] int NULL,
    [UserID] int NULL,
    [Progress] float NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[ResourcesLearningRecord] (
    [RecordID] int IDENTITY(1,1) NOT NULL,
    [ResourceID] int NULL,
    [ResourceType] int NULL DEFAULT (0),
    [UserID] int NULL,
    [StartTime] datetime NULL,
    [During] int NULL DEFAULT (0),
    [EndTime] datetime NULL,
    CONSTRAINT [PK_ResourcesLearningRecord] PRIMARY KEY ([RecordID])
)
GO

CREATE TABLE [dbo].[FileGroups] (
    [GroupID] int NULL,
    [FileID] int NULL,
    [CategoryID] int NULL
)
GO

CREATE TABLE [dbo].[FileUsers] (
    [UserID] int NULL,
    [FileID] int NULL,
    [CategoryID] int NULL
)
GO

CREATE TABLE [dbo].[ContentResourcesRecord] (
    [ContentID] int NULL,
    [FileID] int NULL
)
GO

CREATE TABLE [dbo].[CoursewareBrowseRecord] (
    [UserID] int NULL,
    [FileID] int NULL,
    [Browses] int NULL DEFAULT (0),
    [During] int NULL DEFAULT (0),
    [Created] datetime NULL DEFAULT (getdate()),
    [LastUpdate] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[Library] (
    [LibraryID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(max) NULL,
    [Author] nvarchar(max) NULL,
    [Attachment] nvarchar(max) NULL,
    [Content] nvarchar(max) NULL,
    [Reads] int NULL DEFAULT (0),
    [LastDatetime] datetime NULL DEFAULT (getdate()),
    CONSTRAINT [PK_Library] PRIMARY KEY ([LibraryID])
)
GO

CREATE TABLE [dbo].[ContentLibrary] (
    [ContentID] int NULL,
    [LibraryID] int NULL
)
GO

CREATE TABLE [dbo].[LibraryBrowseRecord] (
    [UserID] int NULL,
    [LibraryID] int NULL,
    [Browses] int NULL DEFAULT (0),
    [During] int NULL DEFAULT (0),
    [LastUpdate] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[StudyPointSettings] (
    [ID] int NULL,
    [StudyPointType] nvarchar(max) NULL,
    [Points] float NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[StudyPointGainRecord] (
    [StudentID] int NULL,
    [StudyPointType] nvarchar(max) NULL,
    [ID] int NULL,
    [Points] float NULL DEFAULT (0),
    [ModifyDateTime] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[Semester] (
    [SemesterID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(max) NULL,
    [SemesterEnglishName] nvarchar(max) NULL,
    [StartDate] datetime NULL,
    [EndDate] datetime NULL,
    [DueDate] datetime NULL,
    [StartReviewDate] datetime NULL,
    [EndReviewDate] datetime NULL,
    CONSTRAINT [PK_Semester] PRIMARY KEY ([SemesterID])
)
GO

CREATE TABLE [dbo].[serverconfig] (
    [Name] nvarchar(100) NULL,
    [URL] nvarchar(max) NULL,
    [InnerURL] nvarchar(max) NULL,
    [Capacity] int NULL DEFAULT (0),
    [Enabled] bit NULL DEFAULT (1),
    [Status] int NULL DEFAULT (0),
    [Type] int NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[task] (
    [TaskID] int IDENTITY(1,1) NOT NULL,
    [PlanRunTime] datetime NULL,
    [Status] int NULL DEFAULT (0),
    CONSTRAINT [PK_task] PRIMARY KEY ([TaskID])
)
GO

CREATE TABLE [dbo].[ZP_Subject] (
    [SubjectID] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(max) NULL,
    CONSTRAINT [PK_ZP_Subject] PRIMARY KEY ([SubjectID])
)
GO

CREATE TABLE [dbo].[ZP_CheckItem] (
    [CheckID] int IDENTITY(1,1) NOT NULL,
    [CheckName] nvarchar(max) NULL,
    CONSTRAINT [PK_ZP_CheckItem] PRIMARY KEY ([CheckID])
)
GO

CREATE TABLE [dbo].[ZP_SubjectExamArrange] (
    [SubjectID] int NULL,
    [PaperID] int NULL,
    [CheckID] int NULL
)
GO

CREATE TABLE [dbo].[talnoza_examplan] (
    [EXAMPLANDETAILID] int NULL,
    [CourseID] int NULL,
    [TOTALPERIOD] nvarchar(max) NULL,
    [KHLB] nvarchar(max) NULL,
    [KCXZ] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[talnoza_uploadpaper_record] (
    [PaperID] int NULL,
    [EXAMPLANDETAILID] int NULL,
    [CourseCode] nvarchar(max) NULL,
    [TeacherUserID] int NULL,
    [UploadTime] datetime NULL DEFAULT (getdate())
)
GO

CREATE TABLE [dbo].[EXAMDATA_PAPERS] (
    [PaperSN] nvarchar(100) NULL,
    [OriginPaperID] int NULL,
    [FromCustomer] nvarchar(max) NULL,
    [TestBeginTime] datetime NULL,
    [TestEndTime] datetime NULL,
    [TestMode] int NULL,
    [FullScore] float NULL,
    [UploadTime] datetime NULL DEFAULT (getdate()),
    [StudentCount] int NULL DEFAULT (0),
    [StudentProblemCount] int NULL DEFAULT (0)
)
GO

CREATE TABLE [dbo].[EXAMDATA_PAPERS_Merged] (
    [PaperSN] nvarchar(100) NULL,
    [MergePaperSN] nvarchar(100) NULL,
    [OriginPaperID] int NULL,
    [FromCustomer] nvarchar(max) NULL,
    [TestBeginTime] datetime NULL,
    [TestEndTime] datetime NULL,
    [TestMode] int NULL,
    [FullScore] float NULL,
    [UploadTime] datetime NULL,
    [StudentCount] int NULL,
    [StudentProblemCount] int NULL
)
GO

CREATE TABLE [dbo].[EXAMDATA_RESULTS] (
    [PaperSN] nvarchar(100) NULL,
    [UserName] nvarchar(100) NULL,
    [Cloud_ProblemID] int NULL,
    [ProblemSN] nvarchar(max) NULL,
    [ProblemHash] nvarchar(max) NULL,
    [BasicType] nvarchar(max) NULL,
    [CourseSN] nvarchar(max) NULL,
    [CourseCode] nvarchar(max) NULL,
    [FullScore] float NULL,
    [GetScore] float NULL
)
GO

CREATE TABLE [dbo].[EXAMDATA_RESULTS1] (
    [PaperSN] nvarchar(100) NULL,
    [UserName] nvarchar(100) NULL,
    [Cloud_ProblemID] int NULL,
    [ProblemSN] nvarchar(max) NULL,
    [ProblemHash] nvarchar(max) NULL,
    [BasicType] nvarchar(max) NULL,
    [CourseSN] nvarchar(max) NULL,
    [CourseCode] nvarchar(max) NULL,
    [FullScore] float NULL,
    [GetScore] float NULL
)
GO

CREATE TABLE [dbo].[EXAMDATA_STUDENTS] (
    [PaperSN] nvarchar(100) NULL,
    [UserName] nvarchar(100) NULL,
    [FinishedProblems] int NULL,
    [TotalProblems] int NULL,
    [TimeSpell] float NULL,
    [CommitTime] datetime NULL,
    [MaxScore] float NULL,
    [RankRate] float NULL
)
GO

CREATE TABLE [dbo].[ProblemUsedTotal] (
    [ProblemID] int NULL,
    [TotalUserCount] int NULL DEFAULT (0),
    [RightCount] int NULL DEFAULT (0),
    [HighUserCount] int NULL DEFAULT (0),
    [HighRightCount] int NULL DEFAULT (0),
    [LowUserCount] int NULL DEFAULT (0),
    [LowRightCount] int NULL DEFAULT (0),
    [ProblemHash] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[ProblemUsedTotal_Calc] (
    [ProblemID] int NULL,
    [Cloud_ProblemID] int NULL,
    [TotalUserCount] int NULL DEFAULT (0),
    [RightCount] int NULL DEFAULT (0),
    [HighUserCount] int NULL DEFAULT (0),
    [HighRightCount] int NULL DEFAULT (0),
    [LowUserCount] int NULL DEFAULT (0),
    [LowRightCount] int NULL DEFAULT (0),
    [ProblemHash] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[ProblemUsedTotal_History] (
    [ProblemID] int NULL,
    [TotalUserCount] int NULL,
    [RightCount] int NULL,
    [HighUserCount] int NULL,
    [HighRightCount] int NULL,
    [LowUserCount] int NULL,
    [LowRightCount] int NULL,
    [ProblemHash] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[ProblemUsedTotal_Merge] (
    [ProblemID] int NULL,
    [TotalUserCount] int NULL,
    [RightCount] int NULL,
    [HighUserCount] int NULL,
    [HighRightCount] int NULL,
    [LowUserCount] int NULL,
    [LowRightCount] int NULL,
    [ProblemHash] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[ClassCodeContrast] (
    [CodeName] nvarchar(50) NULL,
    [Department] nvarchar(max) NULL,
    [EnglishDepartment] nvarchar(max) NULL,
    [Major] nvarchar(max) NULL,
    [EnglishMajor] nvarchar(max) NULL,
    [LengthSchooling] nvarchar(50) NULL,
    [years] nvarchar(50) NULL
)
GO

CREATE TABLE [dbo].[bralelor_nq_semester] (
    [SEMESTER_ID] int NULL,
    [SEMESTER_CODE] nvarchar(max) NULL,
    [BEGIN_ON] datetime NULL
)
GO

CREATE TABLE [dbo].[bralelor_nq_exambatch] (
    [ID] int NULL,
    [EXAM_CODE] nvarchar(max) NULL,
    [SEMESTER_ID] int NULL,
    [COURSE_ID] int NULL,
    [COURSE_NAME] nvarchar(max) NULL,
    [COURSE_CODE] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[bralelor_nq_exambatch_history] (
    [ID] int NULL,
    [EXAM_CODE] nvarchar(max) NULL,
    [SEMESTER_ID] int NULL,
    [COURSE_ID] int NULL,
    [COURSE_NAME] nvarchar(max) NULL,
    [COURSE_CODE] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[bralelor_nq_lesson] (
    [XQ] nvarchar(max) NULL,
    [KCXH] nvarchar(max) NULL,
    [KCDM] nvarchar(max) NULL,
    [KCMC] nvarchar(max) NULL,
    [KKXY] nvarchar(max) NULL,
    [KKJYS] nvarchar(max) NULL,
    [KHFS] nvarchar(max) NULL,
    [JXBDM] nvarchar(max) NULL,
    [JXBMC] nvarchar(max) NULL,
    [JSGH] nvarchar(max) NULL,
    [JSXM] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[bralelor_nq_lesson_history] (
    [XQ] nvarchar(max) NULL,
    [KCXH] nvarchar(max) NULL,
    [KCDM] nvarchar(max) NULL,
    [KCMC] nvarchar(max) NULL,
    [KKXY] nvarchar(max) NULL,
    [KKJYS] nvarchar(max) NULL,
    [KHFS] nvarchar(max) NULL,
    [JXBDM] nvarchar(max) NULL,
    [JXBMC] nvarchar(max) NULL,
    [JSGH] nvarchar(max) NULL,
    [JSXM] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[bralelor_nq_students] (
    [GRADE] nvarchar(max) NULL,
    [STD_CODE] nvarchar(max) NULL,
    [STD_NAME] nvarchar(max) NULL,
    [DEP_NAME] nvarchar(max) NULL,
    [MAJ_NAME] nvarchar(max) NULL,
    [ADMIN_NAME] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[bralelor_nq_students_history] (
    [GRADE] nvarchar(max) NULL,
    [STD_CODE] nvarchar(max) NULL,
    [STD_NAME] nvarchar(max) NULL,
    [DEP_NAME] nvarchar(max) NULL,
    [MAJ_NAME] nvarchar(max) NULL,
    [ADMIN_NAME] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[bralelor_nq_teachers] (
    [TEA_CODE] nvarchar(max) NULL,
    [TEA_NAME] nvarchar(max) NULL,
    [DEP_CODE] nvarchar(max) NULL,
    [DEP_NAME] nvarchar(max) NULL,
    [SEC_CODE] nvarchar(max) NULL,
    [SEC_NAME] nvarchar(max) NULL,
    [MOBILE] nvarchar(max) NULL,
    [MAIL] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[bralelor_nq_teachers_history] (
    [TEA_CODE] nvarchar(max) NULL,
    [TEA_NAME] nvarchar(max) NULL,
    [DEP_CODE] nvarchar(max) NULL,
    [DEP_NAME] nvarchar(max) NULL,
    [SEC_CODE] nvarchar(max) NULL,
    [SEC_NAME] nvarchar(max) NULL,
    [MOBILE] nvarchar(max) NULL,
    [MAIL] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[xm_AllActiveStaff] (
    [StaffNo] nvarchar(100) NULL,
    [NameInEnglish] nvarchar(max) NULL,
    [StaffName] nvarchar(max) NULL,
    [StaffHomeSection] nvarchar(max) NULL,
    [StaffCurrentSection] nvarchar(max) NULL,
    [StaffPosition] nvarchar(max) NULL,
    [Trade] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[xm_AllCourseInfoforReexam] (
    [CourseCode] nvarchar(100) NULL,
    [VersionID] nvarchar(max) NULL,
    [InstanceID] nvarchar(max) NULL,
    [EndDate] datetime NULL,
    [PhaseID] nvarchar(max) NULL,
    [PhaseDescription] nvarchar(max) NULL,
    [ExamMinutes] int NULL,
    [StaffNo] nvarchar(100) NULL
)
GO

CREATE TABLE [dbo].[xm_AllCourseListforInitialExam] (
    [CourseCode] nvarchar(100) NULL,
    [VersionID] nvarchar(max) NULL,
    [InstanceID] nvarchar(max) NULL,
    [EndDate] datetime NULL,
    [ExamType] nvarchar(max) NULL,
    [ClassSize] int NULL,
    [PhaseID] nvarchar(max) NULL,
    [PhaseDescription] nvarchar(max) NULL,
    [ExamMinutes] int NULL
)
GO

CREATE TABLE [dbo].[xm_AllStudentListforInitialExam] (
    [CourseCode] nvarchar(100) NULL,
    [VersionID] nvarchar(max) NULL,
    [InstanceID] nvarchar(max) NULL,
    [EndDate] datetime NULL,
    [ClassSize] int NULL,
    [PhaseID] nvarchar(max) NULL,
    [PhaseDescription] nvarchar(max) NULL,
    [ExamMinutes] int NULL,
    [StaffNo] nvarchar(100) NULL
)
GO

CREATE TABLE [dbo].[xm_CourseInformation] (
    [CourseCode] nvarchar(100) NULL,
    [CourseTitle] nvarchar(max) NULL,
    [VersionID] nvarchar(max) NULL,
    [MsiIndex] nvarchar(max) NULL,
    [MsiLevel] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[xm_CourseInstanceInformation] (
    [CourseCode] nvarchar(100) NULL,
    [InstanceID] nvarchar(max) NULL,
    [VersionID] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[xm_CourseInstructor] (
    [StaffNo] nvarchar(100) NULL,
    [CourseCode] nvarchar(100) NULL,
    [InstanceID] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[xm_CoursePhaseInformation] (
    [CourseCode] nvarchar(100) NULL,
    [VersionID] nvarchar(max) NULL,
    [PhaseID] nvarchar(max) NULL,
    [PhaseDescription] nvarchar(max) NULL,
    [ExamType] nvarchar(max) NULL,
    [QuestionNumber] int NULL,
    [ExamMinutes] int NULL
)
GO

CREATE TABLE [dbo].[xm_DeptList] (
    [Department] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[xm_EarmarkGroupMapStaff] (
    [EarmarkID] nvarchar(max) NULL,
    [EarmarkDescription] nvarchar(max) NULL,
    [StaffNo] nvarchar(100) NULL
)
GO

CREATE TABLE [dbo].[xm_ProgramMapCourse] (
    [ProgramID] nvarchar(max) NULL,
    [ProgramDescription] nvarchar(max) NULL,
    [CourseCode] nvarchar(100) NULL
)
GO

CREATE VIEW [dbo].[View_CurrentExamList] AS
SELECT ta.[TestArrangeID], ta.[PaperID], ta.[TestArrangeName], ta.[TestBeginTime], ta.[TestEndTime], ta.[TimeAllocated],
    ta.[IsFreeTimeStart], ta.[BeginTestFlag], ta.[AlreadyTest], ta.[IsInRandomGroup], ta.[IPLimitType], ta.[IPRange],
    ta.[IPRangeDirection], ta.[AddTime], ta.[MaxStudentCount], ta.[Place], ta.[AdminUserID],
    p.[Name], p.[PaperDesignID], p.[HideFlag], p.[FixedTime], p.[AutoChange], p.[PWD], p.[BranchGroupID],
    pd.[Score], pd.[PassingScore], st.[TestMode], st.[Settings], st.[Category], st.[OpenReg]
FROM [dbo].[TESTARRANGE] ta
    INNER JOIN [dbo].[PAPER] p ON ta.[PaperID] = p.[PaperID]
    INNER JOIN [dbo].[PAPERDESIGN] pd ON p.[PaperDesignID] = pd.[PaperDesignID]
    LEFT JOIN [dbo].[TESTSETTING] st ON st.[PaperID] = p.[PaperID]
WHERE p.[DeleteFlag] = 0 AND ta.[TestEndTime] >= getdate()
GO

CREATE VIEW [dbo].[View_CurrentStudentExamList] AS
SELECT ts.[TestArrangeID], ts.[StudentUserID], ts.[PaperID], p.[Name] AS [PaperName], ta.[TestArrangeName],
    ts.[Position], ts.[AddTime], ts.[CommitStatus], ts.[Status], ts.[ExamTimes], ts.[RegStatus], ts.[TestPassword]
FROM [dbo].[TESTSTUDENT] ts
    INNER JOIN [dbo].[TESTARRANGE] ta ON ts.[TestArrangeID] = ta.[TestArrangeID]
    INNER JOIN [dbo].[PAPER] p ON ts.[PaperID] = p.[PaperID]
WHERE p.[DeleteFlag] = 0 AND ta.[TestEndTime] >= getdate()
GO

CREATE VIEW [dbo].[View_ProblemTotal] AS
SELECT ct.[CourseID], count(distinct pc.[ProblemID]) AS [TotalCount]
FROM [dbo].[PROBLEMSCONTENTS] pc
    INNER JOIN [dbo].[CONTENT] ct ON ct.[ContentID] = pc.[ContentID]
GROUP BY ct.[CourseID]
GO

CREATE VIEW [dbo].[View_Content_Stat] AS
SELECT pc.[ContentID], count(distinct pc.[ProblemID]) AS [ProblemCount]
FROM [dbo].[PROBLEMSCONTENTS] pc
GROUP BY pc.[ContentID]
GO

CREATE VIEW [dbo].[View_CourseStat] AS
SELECT p.[CourseID], count(p.[ProblemID]) AS [ProblemCount], min(p.[LastUpdated]) AS [MinUpdated], max(p.[LastUpdated]) AS [MaxUpdated]
FROM [dbo].[PROBLEM] p
GROUP BY p.[CourseID]
GO

CREATE VIEW [dbo].[View_CoursewareTotal] AS
SELECT ct.[CourseID], count(distinct rr.[FileID]) AS [ResourceCount]
FROM [dbo].[ResourcesRecord] rr
    INNER JOIN [dbo].[CONTENT] ct ON rr.[CategoryID] = ct.[ContentID]
WHERE rr.[DeleteFlag] = 0
GROUP BY ct.[CourseID]
GO

CREATE VIEW [dbo].[View_FinishedCoursewareTotal] AS
SELECT ru.[UserID], ct.[CourseID], count(distinct ru.[FileID]) AS [FinishedCount]
FROM [dbo].[ResourcesUser] ru
    INNER JOIN [dbo].[ResourcesRecord] rr ON rr.[FileID] = ru.[FileID]
    INNER JOIN [dbo].[CONTENT] ct ON rr.[CategoryID] = ct.[ContentID]
WHERE ru.[Progress] >= 100
GROUP BY ru.[UserID], ct.[CourseID]
GO

CREATE VIEW [dbo].[View_Answersheet] AS
SELECT an.[StudentID], an.[PaperID], an.[StudentName], an.[DateSubmitted], an.[Score], an.[Scored], an.[Passed]
FROM [dbo].[ANSWERSHEET] an
GO

CREATE VIEW [dbo].[View_Answersheet_Score] AS
SELECT an.[PaperID], an.[StudentID], 1 AS [ExamTimes], an.[Score] AS [FirstScore], an.[Score] AS [LastScore], an.[Score] AS [MaxScore]
FROM [dbo].[ANSWERSHEET] an
GO

CREATE VIEW [dbo].[View_Arrange] AS
SELECT ta.[TestArrangeID], ta.[PaperID], ta.[TestArrangeName], ta.[TestBeginTime], ta.[TestEndTime]
FROM [dbo].[TESTARRANGE] ta
GO

CREATE VIEW [dbo].[View_CourseUser] AS
SELECT cu.[CourseID], cu.[UserID] FROM [dbo].[CoursesUsers] cu
UNION
SELECT cg.[CourseID], gu.[UserID] FROM [dbo].[CoursesGroups] cg INNER JOIN [dbo].[GROUPUSER] gu ON gu.[GroupID] = cg.[GroupID]
GO

CREATE VIEW [dbo].[View_AdminCourseUser] AS
SELECT cu.[CourseID], cu.[UserID] FROM [dbo].[CoursesUsers] cu WHERE cu.[AdminFlag] = 1
UNION
SELECT cg.[CourseID], gu.[UserID] FROM [dbo].[CoursesGroups] cg INNER JOIN [dbo].[GROUPUSER] gu ON gu.[GroupID] = cg.[GroupID] WHERE cg.[AdminFlag] = 1
GO

CREATE VIEW [dbo].[View_StudyCourseUser] AS
SELECT cu.[CourseID], cu.[UserID] FROM [dbo].[CoursesUsers] cu WHERE cu.[StudyFlag] = 1
UNION
SELECT cg.[CourseID], gu.[UserID] FROM [dbo].[CoursesGroups] cg INNER JOIN [dbo].[GROUPUSER] gu ON gu.[GroupID] = cg.[GroupID] WHERE cg.[StudyFlag] = 1
GO

CREATE VIEW [dbo].[View_StudyRank] AS
SELECT p.[UserID], count(distinct pr.[ProblemID]) AS [DoneProblemCount]
FROM [dbo].[PRACTICE] p
    INNER JOIN [dbo].[PracticeResult] pr ON pr.[PracticeID] = p.[PracticeID]
GROUP BY p.[UserID]
GO

CREATE VIEW [dbo].[V_Practice_ScoreRate] AS
SELECT pr.[PracticeID], CASE WHEN sum(pr.[FullScore]) > 0 THEN sum(pr.[Score]) * 100 / sum(pr.[FullScore]) ELSE 0 END AS [ScoreRate]
FROM [dbo].[PracticeResult] pr
GROUP BY pr.[PracticeID]
GO

CREATE VIEW [dbo].[View_UserInfo] AS
SELECT [UserID], [Name], [Password], [PWD], [ChineseName], [UserCode], [DefaultSubjectID], [COURSEID], [Role], [Locked], [CreateID], [Created], [LastUpdated], [LastContacted], [LoginPosition], [IDCard], [Mobile], [Mail], [QQ], [WEIXIN], [OPENID], [BranchGroupID], [PhotoType], [Photo]
FROM [dbo].[USERINFO]
GO

CREATE PROCEDURE [dbo].[sp_drop_user] @userid int AS
BEGIN
    DELETE FROM [dbo].[USERROLE] WHERE [UserID] = @userid
    DELETE FROM [dbo].[GROUPUSER] WHERE [UserID] = @userid
    DELETE FROM [dbo].[UsersRights] WHERE [UserID] = @userid
    DELETE FROM [dbo].[CoursesUsers] WHERE [UserID] = @userid
    DELETE FROM [dbo].[UserDetails] WHERE [UserID] = @userid
    DELETE FROM [dbo].[UserConfig] WHERE [UserID] = @userid
    DELETE FROM [dbo].[USERINFO] WHERE [UserID] = @userid
END
GO

CREATE PROCEDURE [dbo].[sp_drop_role] @roleid int AS
BEGIN
    DELETE FROM [dbo].[RolesRights] WHERE [RoleID] = @roleid
    DELETE FROM [dbo].[USERROLE] WHERE [RoleID] = @roleid
    DELETE FROM [dbo].[GROUPROLE] WHERE [RoleID] = @roleid
    DELETE FROM [dbo].[ROLEADMIN] WHERE [RoleID] = @roleid
END
GO

CREATE PROCEDURE [dbo].[sp_drop_group] @groupid int AS
BEGIN
    DELETE FROM [dbo].[GROUPUSER] WHERE [GroupID] = @groupid
    DELETE FROM [dbo].[GROUPROLE] WHERE [GroupID] = @groupid
    DELETE FROM [dbo].[CoursesGroups] WHERE [GroupID] = @groupid
    DELETE FROM [dbo].[GROUPINFO] WHERE [GroupID] = @groupid
END
GO

CREATE PROCEDURE [dbo].[sp_drop_subject] @subjectid int AS
BEGIN
    DELETE FROM [dbo].[COURSESSUBJECTS] WHERE [SubjectID] = @subjectid
    DELETE FROM [dbo].[SYLLABUS] WHERE [SubjectID] = @subjectid
    DELETE FROM [dbo].[SUBJECT] WHERE [SubjectID] = @subjectid
END
GO

CREATE PROCEDURE [dbo].[sp_drop_content] @contentid int AS
BEGIN
    DELETE FROM [dbo].[PROBLEMSCONTENTS] WHERE [ContentID] = @contentid
    DELETE FROM [dbo].[SYLLABUS] WHERE [ContentID] = @contentid
    DELETE FROM [dbo].[CONTENT] WHERE [ContentID] = @contentid
END
GO

CREATE PROCEDURE [dbo].[sp_drop_course] @courseid int AS
BEGIN
    DELETE FROM [dbo].[PROBLEMSCONTENTS] WHERE [ContentID] IN (SELECT [ContentID] FROM [dbo].[CONTENT] WHERE [CourseID] = @courseid)
    DELETE FROM [dbo].[CONTENT] WHERE [CourseID] = @courseid
    DELETE FROM [dbo].[COURSESSUBJECTS] WHERE [CourseID] = @courseid
    DELETE FROM [dbo].[COURSESFEATUREPARTITIONS] WHERE [CourseID] = @courseid
    DELETE FROM [dbo].[CoursesUsers] WHERE [CourseID] = @courseid
    DELETE FROM [dbo].[CoursesGroups] WHERE [CourseID] = @courseid
    DELETE FROM [dbo].[PaperCourse] WHERE [CourseID] = @courseid
    DELETE FROM [dbo].[COURSE] WHERE [CourseID] = @courseid
END
GO

CREATE PROCEDURE [dbo].[sp_drop_feature] @featureid int AS
BEGIN
    DELETE FROM [dbo].[PROBLEMSFEATURES] WHERE [FeatureID] = @featureid
    DELETE FROM [dbo].[COURSESFEATUREPARTITIONS] WHERE [FeaturePartitionID] IN (SELECT [FeaturePartitionID] FROM [dbo].[FEATUREPARTITION] WHERE [FeatureID] = @featureid)
    DELETE FROM [dbo].[FEATUREPARTITION] WHERE [FeatureID] = @featureid
    DELETE FROM [dbo].[FEATURE] WHERE [FeatureID] = @featureid
END
GO

CREATE PROCEDURE [dbo].[sp_drop_featurepartition] @featurepartitionid int AS
BEGIN
    DELETE FROM [dbo].[COURSESFEATUREPARTITIONS] WHERE [FeaturePartitionID] = @featurepartitionid
    DELETE FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = @featurepartitionid
END
GO

CREATE PROCEDURE [dbo].[sp_drop_paper] @paperid int AS
BEGIN
    DELETE FROM [dbo].[PaperCourse] WHERE [PaperID] = @paperid
    DELETE FROM [dbo].[PaperProblemUsed] WHERE [PaperID] = @paperid
    DELETE FROM [dbo].[TESTSETTING] WHERE [PaperID] = @paperid
    DELETE FROM [dbo].[TESTSTUDENT] WHERE [PaperID] = @paperid
    DELETE FROM [dbo].[TESTARRANGE] WHERE [PaperID] = @paperid
    DELETE FROM [dbo].[PAPER] WHERE [PaperID] = @paperid
END
GO

CREATE PROCEDURE [dbo].[sp_Update_ProblemsContents] @PROBLEMID int, @CONTENTID int AS
BEGIN
    IF NOT EXISTS (SELECT * FROM [dbo].[PROBLEMSCONTENTS] WHERE [ProblemID] = @PROBLEMID AND [ContentID] = @CONTENTID)
        INSERT INTO [dbo].[PROBLEMSCONTENTS] ([ProblemID], [ContentID]) VALUES (@PROBLEMID, @CONTENTID)
END
GO
