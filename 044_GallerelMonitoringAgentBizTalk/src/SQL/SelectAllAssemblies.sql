-- Deployed assemblies: id, name, version, culture, public key token, full name, version parts,
-- last modified and by whom, type, description, strong name, system assembly, application id.
SELECT A.nID, A.nvcName, A.nvcVersion, ISNULL(A.nvcCulture, N'neutral') AS nvcCulture, ISNULL(A.nvcPublicKeyToken, N'') AS nvcPublicKeyToken,
       A.nvcFullName, A.nVersionMajor, A.nVersionMinor, A.nVersionBuild, A.nVersionRevision, A.dtDateModified, A.nvcModifiedBy,
       ISNULL(A.nvcType, N'') AS nvcType, ISNULL(A.nvcDescription, N'') AS nvcDescription, ISNULL(A.nStrongName, 0) AS nStrongName,
       A.nSystemAssembly, A.nApplicationID
FROM [BizTalkMgmtDb].dbo.bts_assembly AS A
ORDER BY A.nvcName
