SET IDENTITY_INSERT [dbo].[RightItem] ON
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 10) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (10, N'系统管理', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 30) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (30, N'课程管理', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 40) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (40, N'考务管理', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 50) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (50, N'题库管理', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 60) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (60, N'试卷管理', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 70) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (70, N'考试管理', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 80) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (80, N'学习管理', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 110) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (110, N'作业管理', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 120) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (120, N'课件管理', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 130) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (130, N'扩展功能', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 140) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (140, N'问卷调查', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 150) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (150, N'统计分析', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 200) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (200, N'课程成绩', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 1) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (1, N'用户组管理', 1, 10, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 2) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (2, N'用户管理', 1, 10, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 3) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (3, N'用户查看', 1, 10, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 4) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (4, N'角色管理', 1, 10, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 5) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (5, N'系统设置', 1, 10, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 12) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (12, N'功能设置', 1, 10, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 31) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (31, N'课程编辑删除', 1, 30, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 32) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (32, N'课程用户授权', 1, 30, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 33) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (33, N'章节管理', 1, 30, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 34) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (34, N'题型指标管理', 1, 30, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 51) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (51, N'试题审核', 1, 50, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 52) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (52, N'试题导入', 1, 50, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 53) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (53, N'试题检索', 1, 50, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 54) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (54, N'试题统计', 1, 50, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 55) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (55, N'试题导出', 1, 50, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 61) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (61, N'智能组卷', 1, 60, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 62) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (62, N'试卷编辑', 1, 60, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 63) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (63, N'试卷导入', 1, 60, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 64) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (64, N'试卷分析', 1, 60, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 65) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (65, N'试卷导出', 1, 60, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 66) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (66, N'试卷比对', 1, 60, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 71) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (71, N'考试客户端', 1, 70, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 72) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (72, N'考试安排', 1, 70, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 73) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (73, N'考试监考', 1, 70, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 74) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (74, N'试卷评分', 1, 70, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 75) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (75, N'考试统计', 1, 70, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 76) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (76, N'练习安排', 1, 70, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 77) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (77, N'成绩管理', 1, 70, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 78) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (78, N'成绩调整', 1, 70, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 79) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (79, N'阅卷复核', 1, 70, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 81) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (81, N'课程练习配置', 1, 80, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 82) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (82, N'练习记录', 1, 80, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 83) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (83, N'练习统计', 1, 80, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 84) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (84, N'培训考勤', 1, 80, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 111) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (111, N'作业安排', 1, 110, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 112) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (112, N'作业批改', 1, 110, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 113) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (113, N'作业成绩', 1, 110, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 121) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (121, N'课件上传', 1, 120, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 122) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (122, N'课件管理', 1, 120, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 123) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (123, N'课件浏览', 1, 120, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 124) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (124, N'课件浏览统计', 1, 120, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 125) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (125, N'资料库管理', 1, 120, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 126) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (126, N'练习配置', 1, 120, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 131) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (131, N'扩展功能设置', 1, 130, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 141) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (141, N'问卷管理', 1, 140, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 151) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (151, N'考试统计分析', 1, 150, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 152) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (152, N'成绩统计分析', 1, 150, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 153) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (153, N'学习统计分析', 1, 150, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 154) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (154, N'练习统计分析', 1, 150, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 155) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (155, N'用户统计分析', 1, 150, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 201) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (201, N'课程成绩权限', 1, 200, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 202) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (202, N'课程成绩录入', 1, 200, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 203) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (203, N'课程成绩查询', 1, 200, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 204) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (204, N'课程成绩配置', 1, 200, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 11) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (11, N'指标编辑删除', 1, 10, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 20) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (20, N'学科管理', 0, NULL, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 35) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (35, N'课程导入导出', 1, 30, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 100) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (100, N'试题审核管理', 1, 50, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 160) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (160, N'学生组管理', 1, 10, 0)
IF NOT EXISTS (SELECT * FROM [dbo].[RightItem] WHERE [RightID] = 170) INSERT INTO [dbo].[RightItem] ([RightID], [Name], [Level], [ParentID], [Type]) VALUES (170, N'链接菜单', 1, 10, 0)
SET IDENTITY_INSERT [dbo].[RightItem] OFF
GO

IF NOT EXISTS (SELECT * FROM [dbo].[ROLEADMIN] WHERE [RoleID] = 0) INSERT INTO [dbo].[ROLEADMIN] ([RoleID], [RoleName], [Permission], [Description]) VALUES (0, N'超级管理员', 0, N'系统管理员，拥有全部权限')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[ROLEADMIN] WHERE [RoleID] = -1) INSERT INTO [dbo].[ROLEADMIN] ([RoleID], [RoleName], [Permission], [Description]) VALUES (-1, N'学员', 0, N'学员')
GO

INSERT INTO [dbo].[RolesRights] ([RoleID], [RightID]) SELECT 0, ri.[RightID] FROM [dbo].[RightItem] ri WHERE NOT EXISTS (SELECT * FROM [dbo].[RolesRights] rr WHERE rr.[RoleID] = 0 AND rr.[RightID] = ri.[RightID])
GO

IF NOT EXISTS (SELECT * FROM [dbo].[USERINFO] WHERE [Name] = N'vendoradmin') INSERT INTO [dbo].[USERINFO] ([Name], [Password], [ChineseName], [UserCode], [Role], [Locked], [BranchGroupID], [CreateID]) VALUES (N'vendoradmin', N'bf1ed1de0b8c5cf4ca157576c06218f6', N'厂商管理员', N'vendoradmin', 0, 0, 0, 0)
GO

INSERT INTO [dbo].[USERROLE] ([UserID], [RoleID]) SELECT u.[UserID], 0 FROM [dbo].[USERINFO] u WHERE u.[Name] = N'vendoradmin' AND NOT EXISTS (SELECT * FROM [dbo].[USERROLE] ur WHERE ur.[UserID] = u.[UserID] AND ur.[RoleID] = 0)
GO

INSERT INTO [dbo].[CoursesUsers] ([UserID], [CourseID], [Role], [AdminFlag], [StudyFlag]) SELECT u.[UserID], -1, 0, 1, 1 FROM [dbo].[USERINFO] u WHERE u.[Name] = N'vendoradmin' AND NOT EXISTS (SELECT * FROM [dbo].[CoursesUsers] cu WHERE cu.[UserID] = u.[UserID] AND cu.[CourseID] = -1)
GO

SET IDENTITY_INSERT [dbo].[FEATUREFORMAT] ON
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREFORMAT] WHERE [FeatureFormatID] = 1) INSERT INTO [dbo].[FEATUREFORMAT] ([FeatureFormatID], [Format], [Name]) VALUES (1, N'0', N'整数')
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREFORMAT] WHERE [FeatureFormatID] = 2) INSERT INTO [dbo].[FEATUREFORMAT] ([FeatureFormatID], [Format], [Name]) VALUES (2, N'0.00', N'小数')
SET IDENTITY_INSERT [dbo].[FEATUREFORMAT] OFF
GO

SET IDENTITY_INSERT [dbo].[FEATURE] ON
IF NOT EXISTS (SELECT * FROM [dbo].[FEATURE] WHERE [FeatureID] = 1) INSERT INTO [dbo].[FEATURE] ([FeatureID], [FeatureFormatID], [FeatureNumber], [Type], [SubjectSensitive], [UsePartitions], [Minimum], [Maximum], [ValueIncrement], [DefaultValue], [System], [Name]) VALUES (1, 1, 1, 1, 0, 1, 1, 20, 1, 1, 1, N'题型')
IF NOT EXISTS (SELECT * FROM [dbo].[FEATURE] WHERE [FeatureID] = 2) INSERT INTO [dbo].[FEATURE] ([FeatureID], [FeatureFormatID], [FeatureNumber], [Type], [SubjectSensitive], [UsePartitions], [Minimum], [Maximum], [ValueIncrement], [DefaultValue], [System], [Name]) VALUES (2, 1, 2, 0, 0, 1, 1, 5, 1, 3, 1, N'难度等级')
IF NOT EXISTS (SELECT * FROM [dbo].[FEATURE] WHERE [FeatureID] = 3) INSERT INTO [dbo].[FEATURE] ([FeatureID], [FeatureFormatID], [FeatureNumber], [Type], [SubjectSensitive], [UsePartitions], [Minimum], [Maximum], [ValueIncrement], [DefaultValue], [System], [Name]) VALUES (3, 2, 3, 0, 0, 1, 0, 1, 1, 0.5, 1, N'难度')
IF NOT EXISTS (SELECT * FROM [dbo].[FEATURE] WHERE [FeatureID] = 4) INSERT INTO [dbo].[FEATURE] ([FeatureID], [FeatureFormatID], [FeatureNumber], [Type], [SubjectSensitive], [UsePartitions], [Minimum], [Maximum], [ValueIncrement], [DefaultValue], [System], [Name]) VALUES (4, 2, 4, 0, 0, 1, 0, 1, 1, 0.5, 1, N'区分度')
SET IDENTITY_INSERT [dbo].[FEATURE] OFF
GO

SET IDENTITY_INSERT [dbo].[FEATUREPARTITION] ON
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = 1) INSERT INTO [dbo].[FEATUREPARTITION] ([FeaturePartitionID], [FeatureID], [FeaturePartitionNumber], [Minimum], [Maximum], [ExtProperties], [Name], [Sort]) VALUES (1, 1, 1, 1, 1, N'<EXT><GROUP TYPE="BOOL">false</GROUP><SERIAL TYPE="BOOL">true</SERIAL><RANDOM TYPE="BOOL">false</RANDOM><SHAREGROUP TYPE="BOOL">false</SHAREGROUP><SEL TYPE="INTEGER">0</SEL><BASICTYPE TYPE="INTEGER">4</BASICTYPE><NUMCHOICES TYPE="INTEGER">0</NUMCHOICES><NUMSEL TYPE="INTEGER">0</NUMSEL><DEFINECHOICES TYPE="STRING"></DEFINECHOICES><LOWDEDUCT TYPE="INTEGER">0</LOWDEDUCT><UPDEDUCT TYPE="INTEGER">0</UPDEDUCT><HELP TYPE="STRING">每题只有一个正确答案</HELP></EXT>', N'单选题', 1)
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = 2) INSERT INTO [dbo].[FEATUREPARTITION] ([FeaturePartitionID], [FeatureID], [FeaturePartitionNumber], [Minimum], [Maximum], [ExtProperties], [Name], [Sort]) VALUES (2, 1, 2, 2, 2, N'<EXT><GROUP TYPE="BOOL">false</GROUP><SERIAL TYPE="BOOL">true</SERIAL><RANDOM TYPE="BOOL">false</RANDOM><SHAREGROUP TYPE="BOOL">false</SHAREGROUP><SEL TYPE="INTEGER">0</SEL><BASICTYPE TYPE="INTEGER">5</BASICTYPE><NUMCHOICES TYPE="INTEGER">0</NUMCHOICES><NUMSEL TYPE="INTEGER">0</NUMSEL><DEFINECHOICES TYPE="STRING"></DEFINECHOICES><LOWDEDUCT TYPE="INTEGER">100</LOWDEDUCT><UPDEDUCT TYPE="INTEGER">100</UPDEDUCT><HELP TYPE="STRING">每题可有一项或多项正确,多选或少选均不得分</HELP></EXT>', N'多选题', 2)
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = 3) INSERT INTO [dbo].[FEATUREPARTITION] ([FeaturePartitionID], [FeatureID], [FeaturePartitionNumber], [Minimum], [Maximum], [ExtProperties], [Name], [Sort]) VALUES (3, 1, 3, 3, 3, N'<EXT><GROUP TYPE="BOOL">false</GROUP><SERIAL TYPE="BOOL">true</SERIAL><RANDOM TYPE="BOOL">false</RANDOM><SHAREGROUP TYPE="BOOL">false</SHAREGROUP><SEL TYPE="INTEGER">0</SEL><BASICTYPE TYPE="INTEGER">2</BASICTYPE><NUMCHOICES TYPE="INTEGER">0</NUMCHOICES><NUMSEL TYPE="INTEGER">0</NUMSEL><DEFINECHOICES TYPE="STRING"></DEFINECHOICES><LOWDEDUCT TYPE="INTEGER">0</LOWDEDUCT><UPDEDUCT TYPE="INTEGER">0</UPDEDUCT><HELP TYPE="STRING">判断下列说法正确与否</HELP></EXT>', N'判断题', 3)
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = 4) INSERT INTO [dbo].[FEATUREPARTITION] ([FeaturePartitionID], [FeatureID], [FeaturePartitionNumber], [Minimum], [Maximum], [ExtProperties], [Name], [Sort]) VALUES (4, 1, 4, 5, 5, N'<EXT><GROUP TYPE="BOOL">false</GROUP><SERIAL TYPE="BOOL">true</SERIAL><RANDOM TYPE="BOOL">false</RANDOM><SHAREGROUP TYPE="BOOL">false</SHAREGROUP><SEL TYPE="INTEGER">0</SEL><BASICTYPE TYPE="INTEGER">3</BASICTYPE><NUMCHOICES TYPE="INTEGER">0</NUMCHOICES><NUMSEL TYPE="INTEGER">0</NUMSEL><DEFINECHOICES TYPE="STRING"></DEFINECHOICES><LOWDEDUCT TYPE="INTEGER">0</LOWDEDUCT><UPDEDUCT TYPE="INTEGER">0</UPDEDUCT><HELP TYPE="STRING">在空白处填上正确的文字、得数、编号或图形</HELP></EXT>', N'填空题', 4)
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = 5) INSERT INTO [dbo].[FEATUREPARTITION] ([FeaturePartitionID], [FeatureID], [FeaturePartitionNumber], [Minimum], [Maximum], [ExtProperties], [Name], [Sort]) VALUES (5, 1, 5, 13, 13, N'<EXT><GROUP TYPE="BOOL">false</GROUP><SERIAL TYPE="BOOL">true</SERIAL><RANDOM TYPE="BOOL">false</RANDOM><SHAREGROUP TYPE="BOOL">false</SHAREGROUP><SEL TYPE="INTEGER">0</SEL><BASICTYPE TYPE="INTEGER">1</BASICTYPE><NUMCHOICES TYPE="INTEGER">0</NUMCHOICES><NUMSEL TYPE="INTEGER">0</NUMSEL><DEFINECHOICES TYPE="STRING"></DEFINECHOICES><LOWDEDUCT TYPE="INTEGER">0</LOWDEDUCT><UPDEDUCT TYPE="INTEGER">0</UPDEDUCT><HELP TYPE="STRING">回答下列问题</HELP></EXT>', N'问答题', 5)
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = 6) INSERT INTO [dbo].[FEATUREPARTITION] ([FeaturePartitionID], [FeatureID], [FeaturePartitionNumber], [Minimum], [Maximum], [ExtProperties], [Name], [Sort]) VALUES (6, 2, 6, 1, 5, N'', N'一般', 6)
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = 7) INSERT INTO [dbo].[FEATUREPARTITION] ([FeaturePartitionID], [FeatureID], [FeaturePartitionNumber], [Minimum], [Maximum], [ExtProperties], [Name], [Sort]) VALUES (7, 3, 7, 0, 0.3, N'', N'易', 7)
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = 8) INSERT INTO [dbo].[FEATUREPARTITION] ([FeaturePartitionID], [FeatureID], [FeaturePartitionNumber], [Minimum], [Maximum], [ExtProperties], [Name], [Sort]) VALUES (8, 3, 8, 0.3, 0.7, N'', N'中', 8)
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = 9) INSERT INTO [dbo].[FEATUREPARTITION] ([FeaturePartitionID], [FeatureID], [FeaturePartitionNumber], [Minimum], [Maximum], [ExtProperties], [Name], [Sort]) VALUES (9, 3, 9, 0.7, 1, N'', N'难', 9)
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = 10) INSERT INTO [dbo].[FEATUREPARTITION] ([FeaturePartitionID], [FeatureID], [FeaturePartitionNumber], [Minimum], [Maximum], [ExtProperties], [Name], [Sort]) VALUES (10, 4, 10, 0, 1, N'', N'一般', 10)
IF NOT EXISTS (SELECT * FROM [dbo].[FEATUREPARTITION] WHERE [FeaturePartitionID] = 11) INSERT INTO [dbo].[FEATUREPARTITION] ([FeaturePartitionID], [FeatureID], [FeaturePartitionNumber], [Minimum], [Maximum], [ExtProperties], [Name], [Sort]) VALUES (11, 1, 11, 15, 15, N'<EXT><GROUP TYPE="BOOL">true</GROUP><SERIAL TYPE="BOOL">true</SERIAL><RANDOM TYPE="BOOL">false</RANDOM><SHAREGROUP TYPE="BOOL">false</SHAREGROUP><SEL TYPE="INTEGER">0</SEL><BASICTYPE TYPE="INTEGER">4</BASICTYPE><NUMCHOICES TYPE="INTEGER">0</NUMCHOICES><NUMSEL TYPE="INTEGER">0</NUMSEL><DEFINECHOICES TYPE="STRING"></DEFINECHOICES><LOWDEDUCT TYPE="INTEGER">0</LOWDEDUCT><UPDEDUCT TYPE="INTEGER">0</UPDEDUCT><HELP TYPE="STRING">每组题共用题干,每题仅一个最佳答案</HELP></EXT>', N'共用题干单选题', 11)
SET IDENTITY_INSERT [dbo].[FEATUREPARTITION] OFF
GO
SET IDENTITY_INSERT [dbo].[SUBJECT] ON
IF NOT EXISTS (SELECT * FROM [dbo].[SUBJECT] WHERE [SUBJECTID] = 1) INSERT INTO [dbo].[SUBJECT] ([SUBJECTID], [Name], [SubjectCode], [Description], [CreateID]) VALUES (1, N'默认学科', N'01', N'', 1)
SET IDENTITY_INSERT [dbo].[SUBJECT] OFF
GO

SET IDENTITY_INSERT [dbo].[UserDetailFields] ON
IF NOT EXISTS (SELECT * FROM [dbo].[UserDetailFields] WHERE [FieldID] = 4) INSERT INTO [dbo].[UserDetailFields] ([FieldID], [Name], [Type], [Sort], [Enabled], [IsRequired], [Visible]) VALUES (4, N'教学地点', 0, 4, 1, 0, 1)
SET IDENTITY_INSERT [dbo].[UserDetailFields] OFF
GO

SET IDENTITY_INSERT [dbo].[SUBJECT] ON
IF NOT EXISTS (SELECT * FROM [dbo].[SUBJECT] WHERE [SUBJECTID] = -1) INSERT INTO [dbo].[SUBJECT] ([SUBJECTID], [Name], [SubjectCode], [Description], [CreateID]) VALUES (-1, N'通用', N'00', N'', 0)
SET IDENTITY_INSERT [dbo].[SUBJECT] OFF
GO
