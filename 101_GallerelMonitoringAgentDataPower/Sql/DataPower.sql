-- The DataPower agent's own database (SQL Server): the tables and the table type its data access classes use.
CREATE TABLE dbo.DataPower (
    DataPowerId uniqueidentifier NOT NULL PRIMARY KEY,
    Name nvarchar(256) NOT NULL UNIQUE,
    Serial nvarchar(128) NULL,
    Version nvarchar(128) NULL,
    Build nvarchar(128) NULL,
    BuildDate datetime2 NULL,
    LastConnected datetimeoffset NOT NULL);

CREATE TABLE dbo.LogNotification (
    LogNotificationId uniqueidentifier NOT NULL PRIMARY KEY,
    DataPowerId uniqueidentifier NOT NULL REFERENCES dbo.DataPower (DataPowerId),
    Type int NOT NULL,
    Severity int NOT NULL,
    Text nvarchar(max) NULL,
    LogDateTime datetime2 NOT NULL,
    Object nvarchar(512) NULL,
    ObjectName nvarchar(512) NULL,
    TransId bigint NOT NULL,
    Domain nvarchar(256) NULL,
    EventCode nvarchar(64) NULL,
    Internal bit NOT NULL);
CREATE INDEX IX_LogNotification_DataPowerId_LogDateTime ON dbo.LogNotification (DataPowerId, LogDateTime);

CREATE TABLE dbo.ObjectStatus (
    ObjectStatusId uniqueidentifier NOT NULL PRIMARY KEY,
    DataPowerId uniqueidentifier NOT NULL REFERENCES dbo.DataPower (DataPowerId),
    Instance nvarchar(256) NOT NULL,
    Class int NOT NULL,
    OpState int NOT NULL,
    AdminState int NOT NULL,
    Name nvarchar(512) NULL,
    EventCode nvarchar(64) NULL,
    ErrorCode nvarchar(512) NULL,
    ConfigState int NOT NULL,
    Domain nvarchar(256) NULL,
    Node nvarchar(256) NULL,
    UNIQUE (DataPowerId, Instance));

CREATE TYPE dbo.ObjectStatusTableType AS TABLE (
    DataPowerId uniqueidentifier NOT NULL,
    Instance nvarchar(256) NOT NULL,
    Class int NOT NULL,
    OpState int NOT NULL,
    AdminState int NOT NULL,
    Name nvarchar(512) NULL,
    EventCode nvarchar(64) NULL,
    ErrorCode nvarchar(512) NULL,
    ConfigState int NOT NULL,
    Domain nvarchar(256) NULL,
    Node nvarchar(256) NULL);

CREATE TABLE dbo.SystemUsage (
    DataPowerId uniqueidentifier NOT NULL PRIMARY KEY REFERENCES dbo.DataPower (DataPowerId),
    [Interval] int NOT NULL,
    [Load] int NOT NULL,
    WorkList int NOT NULL);

CREATE TABLE dbo.MemoryStatus (
    DataPowerId uniqueidentifier NOT NULL PRIMARY KEY REFERENCES dbo.DataPower (DataPowerId),
    Usage bigint NOT NULL,
    TotalMemory bigint NOT NULL,
    UsedMemory bigint NOT NULL,
    FreeMemory bigint NOT NULL,
    ReqMemory bigint NOT NULL,
    StatusHoldMemory bigint NOT NULL,
    ReservedMemory bigint NOT NULL,
    InstalledMemory bigint NOT NULL);

CREATE TABLE dbo.FilesystemStatus (
    DataPowerId uniqueidentifier NOT NULL PRIMARY KEY REFERENCES dbo.DataPower (DataPowerId),
    FreeEncrypted bigint NOT NULL,
    TotalEncrypted bigint NOT NULL,
    FreeTemporary bigint NOT NULL,
    TotalTemporary bigint NOT NULL,
    FreeInternal bigint NOT NULL,
    TotalInternal bigint NOT NULL);
