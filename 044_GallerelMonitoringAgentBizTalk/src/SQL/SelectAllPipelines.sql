-- Pipelines with their tracking data: GUID, name, category, tracking data, application id and
-- assembly version. Callers append their own WHERE clause on [P].
SELECT [P].[PipelineID], [P].[Name], [P].[Category], CAST(T.imgData AS varbinary(max)) AS Tracking, [A].[nApplicationID], [A].[nvcVersion]
FROM [BizTalkMgmtDb].dbo.bts_pipeline AS [P]
JOIN [BizTalkMgmtDb].dbo.bts_assembly AS [A] ON [A].[nID] = [P].[nAssemblyID]
OUTER APPLY (SELECT TOP (1) STI.imgData FROM [BizTalkMgmtDb].dbo.StaticTrackingInfo AS STI WHERE STI.uidServiceId = [P].[PipelineID]) AS T
