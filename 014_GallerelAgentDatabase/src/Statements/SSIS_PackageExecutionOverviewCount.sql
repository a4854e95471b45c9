-- Executables run by @operation_id.
SELECT COUNT(*) FROM [SSISDB].[catalog].[executable_statistics] WHERE [execution_id] = @operation_id
