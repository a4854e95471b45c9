-- Orchestrations with their tracking data: GUID, full name, description, status, application id,
-- host id, assembly version, tracking data.
SELECT O.uidGUID, O.nvcFullName, O.nvcDescription, O.nOrchestrationStatus, A.nApplicationID, O.nAdminHostID, A.nvcVersion,
       CAST(T.imgData AS varbinary(max)) AS Tracking
FROM [BizTalkMgmtDb].dbo.bts_orchestration AS O
JOIN [BizTalkMgmtDb].dbo.bts_assembly AS A ON A.nID = O.nAssemblyID
OUTER APPLY (SELECT TOP (1) STI.imgData FROM [BizTalkMgmtDb].dbo.StaticTrackingInfo AS STI WHERE STI.uidServiceId = O.uidGUID) AS T
WHERE O.uidGUID IS NOT NULL
ORDER BY O.nvcFullName
