-- Run on a MessageBox database: the number of messages whose reference count total is negative;
-- the cleanup jobs never remove those.
SELECT COUNT(*) FROM dbo.MessageRefCountLogTotals WITH (NOLOCK) WHERE snRefCount < 0
