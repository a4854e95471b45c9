-- Send port groups: name, description, status, application id.
SELECT SPG.nvcName, SPG.nvcDescription, SPG.nPortStatus, SPG.nApplicationID
FROM [BizTalkMgmtDb].dbo.bts_sendportgroup AS SPG
ORDER BY SPG.nvcName
