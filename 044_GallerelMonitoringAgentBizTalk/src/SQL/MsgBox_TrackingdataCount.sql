-- Run on a MessageBox database: the number of tracking data rows waiting to be moved to the
-- tracking database.
SELECT (SELECT COUNT(*) FROM dbo.TrackingData_0_0 WITH (NOLOCK)) + (SELECT COUNT(*) FROM dbo.TrackingData_0_1 WITH (NOLOCK))
     + (SELECT COUNT(*) FROM dbo.TrackingData_0_2 WITH (NOLOCK)) + (SELECT COUNT(*) FROM dbo.TrackingData_0_3 WITH (NOLOCK))
     + (SELECT COUNT(*) FROM dbo.TrackingData_1_0 WITH (NOLOCK)) + (SELECT COUNT(*) FROM dbo.TrackingData_1_1 WITH (NOLOCK))
     + (SELECT COUNT(*) FROM dbo.TrackingData_1_2 WITH (NOLOCK)) + (SELECT COUNT(*) FROM dbo.TrackingData_1_3 WITH (NOLOCK))
