-- Run on the tracking database: the ids of the service instances it still tracks as running (no
-- end time); those that no MessageBox holds are orphaned.
SELECT SI.uidServiceInstanceId FROM dbo.dta_ServiceInstances AS SI WITH (NOLOCK) WHERE SI.dtEndTime IS NULL
