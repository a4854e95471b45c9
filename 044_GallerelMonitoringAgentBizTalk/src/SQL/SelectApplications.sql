-- Applications: id, name, description, default flag.
SELECT A.nID, A.nvcName, A.nvcDescription, A.isDefault
FROM [BizTalkMgmtDb].dbo.bts_application AS A
ORDER BY A.nvcName
