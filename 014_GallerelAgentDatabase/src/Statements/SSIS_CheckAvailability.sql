-- Fails when the SSISDB catalog is missing or not readable.
SELECT TOP (1) [folder_id] FROM [SSISDB].[catalog].[folders]
