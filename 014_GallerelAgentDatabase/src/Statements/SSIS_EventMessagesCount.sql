-- Messages of @operation_id.
SELECT COUNT(*) FROM [SSISDB].[catalog].[event_messages] WHERE [operation_id] = @operation_id
