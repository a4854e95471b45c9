-- Run on a MessageBox database: the ids of its service instances.
SELECT I.uidInstanceID FROM dbo.Instances AS I WITH (NOLOCK)
