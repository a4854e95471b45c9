-- The table the SQL Server log source reads ([dbo].[LogEvents]) and the id list type its batch delete takes (dbo.IdList).
CREATE TABLE [dbo].[LogEvents] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetimeoffset NOT NULL DEFAULT SYSDATETIMEOFFSET(),
    [LogEvent] nvarchar(max) NOT NULL,
    [ValidationFailed] bit NOT NULL DEFAULT 0,
    [ValidationFailedText] nvarchar(max) NULL
);
GO
CREATE TYPE [dbo].[IdList] AS TABLE ([Id] bigint NOT NULL PRIMARY KEY);
GO
