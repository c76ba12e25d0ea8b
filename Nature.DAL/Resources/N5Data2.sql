IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'DBVersion') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'DBVersion', N'2.1.5')
GO

GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_CurrentCourse') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_CurrentCourse', N'0')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_ExercisePractice') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_ExercisePractice', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_FavoritesQuestions') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_FavoritesQuestions', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_HistoryCourse') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_HistoryCourse', N'0')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_HistoryPaper') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_HistoryPaper', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_ModifyInformation') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_ModifyInformation', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_ModifyPassword') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_ModifyPassword', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_NotTestPaper') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_NotTestPaper', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_PracticeRecord') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_PracticeRecord', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_RandomPractice') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_RandomPractice', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_SimulationPractice') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_SimulationPractice', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_StatisticsAnalysis') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_StatisticsAnalysis', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_StatisticsEvaluate') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_StatisticsEvaluate', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_TopicsPractice') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_TopicsPractice', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_UnselectCourse') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_UnselectCourse', N'0')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'IndividualCenter_WrongRedo') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'IndividualCenter_WrongRedo', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'Practice_IsSelectCourse') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'Practice_IsSelectCourse', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'Practice_IsShowAnswer') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'Practice_IsShowAnswer', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'Practice_isShowCoursePrice') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'Practice_isShowCoursePrice', N'0')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'Practice_ShowAnswerForFree') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'Practice_ShowAnswerForFree', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'Practice_showMyPractice') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'Practice_showMyPractice', N'1')
GO

IF NOT EXISTS (SELECT * FROM [dbo].[SystemConfig] WHERE [ItemName] = N'Practice_TotalScore') INSERT INTO [dbo].[SystemConfig] ([ItemName], [Value]) VALUES (N'Practice_TotalScore', N'50')
GO
