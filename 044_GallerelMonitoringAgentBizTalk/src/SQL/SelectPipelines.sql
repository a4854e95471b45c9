-- Pipelines: {0} adds the pipeline's GUID in front; then name, description, category, tracking
-- data, application id and the version of the assembly that deploys the pipeline.
SELECT {0}[P].[Name], [P].[nvcDescription], [P].[Category], ISNULL(CAST(T.imgData AS varbinary(max)), 0x00) AS Tracking, [A].[nApplicationID], [A].[nvcVersion]
FROM [BizTalkMgmtDb].dbo.bts_pipeline AS [P]
JOIN [BizTalkMgmtDb].dbo.bts_assembly AS [A] ON [A].[nID] = [P].[nAssemblyID]
OUTER APPLY (SELECT TOP (1) STI.imgData FROM [BizTalkMgmtDb].dbo.StaticTrackingInfo AS STI WHERE STI.uidServiceId = [P].[PipelineID]) AS T
ORDER BY [P].[Name]
