-- The BizTalk group: name, last modified, Windows groups, the server and name of each of its
-- databases, SSO server, tracking option, cache refresh interval, large message settings, default
-- host.
SELECT G.Name, G.DateModified, G.BizTalkAdminGroup, G.BizTalkOperatorGroup, G.BizTalkB2BOperatorGroup,
       G.TrackingDBServerName, G.TrackingDBName, G.SubscriptionDBServerName, G.SubscriptionDBName,
       G.TrackAnalysisServerName, G.TrackAnalysisDBName, G.BamDBServerName, G.BamDBName,
       G.RuleEngineDBServerName, G.RuleEngineDBName, G.SSOServerName, G.GlobalTrackingOption,
       G.ConfigurationCacheRefreshInterval, G.LMSFragmentSize, G.LMSThreshold, ISNULL(H.Name, N'') AS DefaultHostName
FROM [BizTalkMgmtDb].dbo.adm_Group AS G
LEFT JOIN [BizTalkMgmtDb].dbo.adm_Host AS H ON H.Id = G.DefaultHostId
