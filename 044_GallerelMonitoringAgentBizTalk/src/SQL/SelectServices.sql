-- The services that service instances run: orchestrations, receive ports and send ports, each with
-- its GUID, name, application id, type ({0} orchestration, {1} receive port, {2} send port) and
-- version (the assembly version of an orchestration).
SELECT O.uidGUID, O.nvcFullName, A.nApplicationID, {0} AS ServiceType, A.nvcVersion
FROM [BizTalkMgmtDb].dbo.bts_orchestration AS O
JOIN [BizTalkMgmtDb].dbo.bts_assembly AS A ON A.nID = O.nAssemblyID
WHERE O.uidGUID IS NOT NULL
UNION ALL
SELECT RP.uidGUID, RP.nvcName, RP.nApplicationID, {1}, N''
FROM [BizTalkMgmtDb].dbo.bts_receiveport AS RP
UNION ALL
SELECT SP.uidGUID, SP.nvcName, SP.nApplicationID, {2}, N''
FROM [BizTalkMgmtDb].dbo.bts_sendport AS SP
