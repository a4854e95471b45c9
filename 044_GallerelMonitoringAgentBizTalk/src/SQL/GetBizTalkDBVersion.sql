-- The version of the BizTalk management database: major, minor, build, revision (e.g. 3.10.229.0).
SELECT TOP (1) V.DatabaseMajor, V.DatabaseMinor, V.DatabaseBuildNumber, V.DatabaseRevision
FROM [BizTalkMgmtDb].dbo.BizTalkDBVersion AS V
ORDER BY V.DatabaseMajor DESC, V.DatabaseMinor DESC, V.DatabaseBuildNumber DESC, V.DatabaseRevision DESC
