-- Run on a MessageBox database: the number of messages in the spool.
SELECT COUNT(*) FROM dbo.Spool WITH (NOLOCK)
